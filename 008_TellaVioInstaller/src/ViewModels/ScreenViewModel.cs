using System.ComponentModel;
using System.Threading.Tasks;

namespace TellaVio.Installer.ViewModels
{
    /// <summary>
    /// Base of every installer screen. MainViewModel calls Validate before leaving a screen and shows
    /// lastError when it fails, and calls Loaded when a screen is shown.
    /// </summary>
    public abstract class ScreenViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Why the last Validate failed.
        /// </summary>
        protected internal string lastError = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string Name { get; }

        /// <summary>
        /// The label of the next action on this screen.
        /// </summary>
        public virtual string NextText { get { return "Next"; } }

        public virtual Task<bool> Validate()
        {
            return Task.FromResult(true);
        }

        public virtual void Loaded()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
