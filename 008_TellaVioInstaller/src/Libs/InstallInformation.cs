using System.ComponentModel;

namespace TellaVio.Installer.Libs
{
    /// <summary>
    /// What the screens gather for the install; one instance is shared by every screen (a singleton
    /// of ViewModelHandler.Kernel).
    /// </summary>
    public class InstallInformation : INotifyPropertyChanged
    {
        private string _authenticationServer;
        private string _baseUrl;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The external OpenID Connect server; empty when the site signs users in itself.
        /// </summary>
        public string AuthenticationServer
        {
            get { return _authenticationServer; }
            set { _authenticationServer = value; OnPropertyChanged("AuthenticationServer"); }
        }

        /// <summary>
        /// The site's base address; the certificate whose Subject equals it is preselected.
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; OnPropertyChanged("BaseUrl"); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
