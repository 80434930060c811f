namespace syterex
{
    /// <summary>
    /// Values of CaptureViewModel.FlashState: the torch is on (0 is off, 2 is no torch).
    /// </summary>
    public static class CameraFlash
    {
        public const int Torch = 1;
    }
}
