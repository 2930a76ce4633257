namespace TellaVio.Handheld
{
    /// <summary>Named sound ids for ISystemSound.SystemSound: the sound of a read landing in a field.</summary>
    public static class SystemSound
    {
        public const int PrimaryModal = 3;

        public static class SystemSound_type
        {
            public const int Ok_Select = 3;
        }
    }
}
