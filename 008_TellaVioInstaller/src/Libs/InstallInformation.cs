using System.ComponentModel;

namespace TellaVio.Installer.Libs
{
    /// <summary>
    /// The database servers the installer has a DatabaseInstaller for.
    /// </summary>
    public enum DatabaseServerType { PostgreSQL, SqlServer }

    /// <summary>
    /// What the screens gather for the install; one instance is shared by every screen (a singleton
    /// of ViewModelHandler.Kernel).
    /// </summary>
    public class InstallInformation : INotifyPropertyChanged
    {
        private string _authenticationServer;
        private string _baseUrl;
        private DatabaseServerType _databaseType;
        private string _databaseServer;
        private string _databasePort;
        private string _databaseName;
        private string _databaseUsername;
        private string _databasePassword;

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

        /// <summary>
        /// Which DatabaseInstaller creates and installs the database.
        /// </summary>
        public DatabaseServerType DatabaseType
        {
            get { return _databaseType; }
            set { _databaseType = value; OnPropertyChanged("DatabaseType"); }
        }

        public string DatabaseServer
        {
            get { return _databaseServer; }
            set { _databaseServer = value; OnPropertyChanged("DatabaseServer"); }
        }

        /// <summary>
        /// Empty for the server type's default port.
        /// </summary>
        public string DatabasePort
        {
            get { return _databasePort; }
            set { _databasePort = value; OnPropertyChanged("DatabasePort"); }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; OnPropertyChanged("DatabaseName"); }
        }

        public string DatabaseUsername
        {
            get { return _databaseUsername; }
            set { _databaseUsername = value; OnPropertyChanged("DatabaseUsername"); }
        }

        public string DatabasePassword
        {
            get { return _databasePassword; }
            set { _databasePassword = value; OnPropertyChanged("DatabasePassword"); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
