/*
 * Holds connectivity choices for a settings screen, loading the cloud address, connection mode and
 * batch sync option from Settings in the constructor. The mode string drives two derived flags,
 * UsingCloud and UsingLocal, which compare it against the two entries of ConnectivityModes.
 */
using System.Collections.Generic;
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    public class SoftwareConnectivityViewModel : BaseViewModel
    {
        public SoftwareConnectivityViewModel()
        {
            Title = "Software Connectivity";
            CloudAddress = Settings.CloudAddress;
            ConnectivityMode = Settings.ConnectionMode;
            BatchModeSync = Settings.BatchModeSync;
        }

        public List<string> ConnectivityModes
        {
            get => new List<string> { "Web Services", "Batch Mode" };
        }

        public List<string> BatchModeSyncs
        {
            get => new List<string> { "On App Startup", "On Battery Plugin", "Manually" };
        }

        string batchModeSync;
        public string BatchModeSync
        {
            get => batchModeSync;
            set => SetProperty(ref batchModeSync, value);
        }

        string connectivityMode;
        public string ConnectivityMode
        {
            get => connectivityMode;
            set
            {
                SetProperty(ref connectivityMode, value);
                // Both flags are derived from connectivityMode and must be re-raised on every set,
                // or views bound to them keep stale values.
                RaisePropertyChanged(() => UsingCloud);
                RaisePropertyChanged(() => UsingLocal);
            }
        }

        /// <summary>
        /// A mode matching neither string, such as null, makes both flags false.
        /// </summary>
        public bool UsingCloud
        {
            get => ConnectivityMode == "Web Services";
        }

        public bool UsingLocal
        {
            get => ConnectivityMode == "Batch Mode";
        }

        string cloudAddress;
        public string CloudAddress
        {
            get => cloudAddress;
            set => SetProperty(ref cloudAddress, value);
        }
    }
}
