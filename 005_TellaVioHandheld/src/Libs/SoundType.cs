namespace TellaVio.Handheld.Libs
{
    /// <summary>The sound ids ISystemSound.SystemSound plays.</summary>
    public static class SoundType
    {
        public const int SUCCESS = 2;
        public const int BARCODE_SCANNED = 3;
    }
}
