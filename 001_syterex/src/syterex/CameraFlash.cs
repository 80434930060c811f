namespace syterex
{
    /// <summary>
    /// Values of CaptureViewModel.FlashState: 1 is the torch on (0 is off, 2 is no torch).
    /// </summary>
    public enum CameraFlash
    {
        Torch = 1,
    }
}
