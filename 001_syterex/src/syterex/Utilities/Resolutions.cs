/*
 * Lists three display resolution options with explicit values zero to two.
 */
namespace syterex.Utilities
{
    public enum Resolutions
    {
        WVGA = 0,
        WXGA = 1,
        HD720p = 2,
    }
}
