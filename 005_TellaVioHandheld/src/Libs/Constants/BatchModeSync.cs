/*
 * Display strings for when batch-mode sync runs: startup, battery plugin, or manually.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    public class BatchModeSync
    {
        public const string ONAPPSTARTUP = "On App Startup";
        public const string ONBATTERYPLUGIN = "On Battery Plugin";
        public const string MANUALLY = "Manually";
    }
}
