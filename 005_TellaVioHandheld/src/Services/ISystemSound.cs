namespace TellaVio.Handheld.Services
{
    /// <summary>
    /// System sound.
    /// </summary>
    public interface ISystemSound
    {
        /// <summary>
        /// Plays the system sound identified by id.
        /// </summary>
        void SystemSound(int id);
    }
}
