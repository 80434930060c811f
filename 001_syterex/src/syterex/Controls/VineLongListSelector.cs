using Telerik.Windows.Controls;

namespace syterex.Controls
{
    /// <summary>
    /// The app's long list: a bound list with pull-to-refresh (RefreshRequested,
    /// StopPullToRefreshLoading) and on-demand paging (DataRequested).
    /// </summary>
    public class VineLongListSelector : RadDataBoundListBox
    {
    }
}
