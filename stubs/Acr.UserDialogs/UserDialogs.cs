// Stand-in for Acr.UserDialogs (not served here): an OS dialog service. Alerts go to the Forms main
// page's DisplayAlert (nothing is shown without one); loading and progress dialogs keep their title,
// percentage and whether they show.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    public class FormsUserDialogs : IUserDialogs
    {
        /// <summary>
        /// Disposing this handle closes nothing, unlike Acr.UserDialogs, where it dismisses the
        /// alert.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            AlertAsync(message, title, okText);
            return new ProgressDialog(null, false);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            var page = Application.Current?.MainPage;
            return page == null ? Task.CompletedTask : page.DisplayAlert(title ?? string.Empty, message, okText ?? "OK");
        }

        /// <summary>
        /// Loading and Progress show nothing and ignore onCancel, cancelText and maskType, unlike
        /// Acr.UserDialogs, which opens a native dialog.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            => new ProgressDialog(title, show);

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            => new ProgressDialog(title, show);
    }

    public class ProgressDialog : IProgressDialog
    {
        public ProgressDialog(string title, bool show)
        {
            Title = title;
            IsShowing = show;
        }

        public string Title { get; set; }
        public int PercentComplete { get; set; }
        public bool IsShowing { get; private set; }
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
        public void Dispose() => Hide();
    }
}
