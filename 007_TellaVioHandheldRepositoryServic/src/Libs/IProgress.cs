using System;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// What a sync reports its progress to; each host shows it its own way.
    /// </summary>
    public interface IProgress : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }
}
