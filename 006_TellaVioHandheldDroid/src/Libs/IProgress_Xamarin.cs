/*
 * Adapts the IProgress interface to one Acr.UserDialogs progress dialog created with the object.
 * Every member forwards to that dialog, so setting Title or PercentComplete updates what the user
 * sees.
 */
using Acr.UserDialogs;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.Handheld.Droid.Libs
{
    /// <summary>A sync's progress, shown as a progress dialog (Acr.UserDialogs) from creation until disposed.</summary>
    public class IProgress_Xamarin : IProgress
    {
        private readonly IProgressDialog dialog = UserDialogs.Instance.Progress("Syncing");

        public string Title { get => dialog.Title; set => dialog.Title = value; }
        public int PercentComplete { get => dialog.PercentComplete; set => dialog.PercentComplete = value; }
        public bool IsShowing => dialog.IsShowing;
        public void Show() => dialog.Show();
        public void Hide() => dialog.Hide();
        /// <summary>
        /// Disposing closes the dialog; this object has no other way to end it.
        /// </summary>
        public void Dispose() => dialog.Dispose();
    }
}
