namespace TellaVio.Installer.ViewModels
{
    /// <summary>
    /// Screen that shows the install summary text.
    /// </summary>
    public class InstallSummaryViewModel : ScreenViewModel
    {
        private string _installSummary;

        public const string InstallSummaryProperty = "InstallSummary";

        public override string Name { get { return "Install Summary"; } }

        public string InstallSummary
        {
            get { return _installSummary; }
            set
            {
                _installSummary = value;
                OnPropertyChanged(InstallSummaryProperty);
            }
        }

        /// <summary>
        /// Replaces the label of the next action on this screen.
        /// </summary>
        public override string NextText { get { return "Install More Features"; } }

        
    }
}
