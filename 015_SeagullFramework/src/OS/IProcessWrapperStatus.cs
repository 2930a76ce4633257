using System.Diagnostics;

namespace Seagull.Framework.OS
{
    /// <summary>
    /// The state of a process started by ProcessWrapper.
    /// </summary>
    public interface IProcessWrapperStatus
    {
        string FileName { get; }
        string Arguments { get; }
        bool AutoRestart { get; set; }
        bool IsStarted { get; }
        bool IsElevated { get; set; }
        Process Process { get; }
    }
}
