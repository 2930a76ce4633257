using System;

namespace Seagull.Framework.Threading
{
    /// <summary>
    /// The work a TemplateThread runs: Initialize once, Execute on every wake-up, Shutdown at the end.
    /// </summary>
    public interface IThreadWorker
    {
        bool NeedsReset { get; }
        bool Initialize(TemplateThread templateThread);
        bool Execute(TemplateThread templateThread);
        void Reset(TemplateThread templateThread);
        void Shutdown(TemplateThread templateThread);
        void OnException(Exception ex);
    }
}
