using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using TellaVio.Installer.Libs;

namespace TellaVio.Installer.ViewModels
{
    /// <summary>
    /// Steps through the installer's screens: AMS options, IIS options, install summary. Next
    /// validates the current screen first and shows its error instead of moving on; moving on to the
    /// summary runs the install and shows what failed; from the summary ("Install More Features") it
    /// starts over at the first screen.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private readonly WindowMediator windowMediator;
        private readonly List<ScreenViewModel> screens;
        private readonly InstallSummaryViewModel installSummary;
        private int index;

        public MainViewModel(AmsOptionsViewModel amsOptions, IISOptionsViewModel iisOptions, InstallSummaryViewModel installSummary, WindowMediator windowMediator)
        {
            this.windowMediator = windowMediator;
            this.installSummary = installSummary;
            screens = new List<ScreenViewModel> { amsOptions, iisOptions, installSummary };
            CurrentScreen.Loaded();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ScreenViewModel CurrentScreen { get { return screens[index]; } }

        public bool CanGoBack { get { return index > 0; } }

        public ICommand NextCommand { get { return new DelegateCommand(async () => await Next()); } }

        public ICommand PreviousCommand { get { return new DelegateCommand(Previous); } }

        public async Task Next()
        {
            if (!await CurrentScreen.Validate())
            {
                windowMediator.ShowWindow(CurrentScreen.Name, CurrentScreen.lastError);
                return;
            }
            Show((index + 1) % screens.Count);
            if (CurrentScreen == installSummary && !await installSummary.Install())
                windowMediator.ShowWindow(installSummary.Name, installSummary.lastError);
        }

        public void Previous()
        {
            if (CanGoBack)
                Show(index - 1);
        }

        private void Show(int newIndex)
        {
            index = newIndex;
            OnPropertyChanged("CurrentScreen");
            OnPropertyChanged("CanGoBack");
            CurrentScreen.Loaded();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
