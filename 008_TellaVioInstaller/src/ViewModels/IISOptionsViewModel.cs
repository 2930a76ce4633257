/*
 * Options screen for IIS setup. It holds the authentication choices, lists certificates from the
 * local machine's personal store and picks one for the site. The constructor loads certificates
 * right away, and RefreshCertsCommand reloads them. Selection prefers a certificate whose Subject
 * equals InstallInformation.BaseUrl, then the first one listed, then none. Validate requires a
 * server URL when external authentication is on, and checks any URL it is given by fetching its
 * OpenID Connect discovery document. Setters raise change notifications so bound controls update.
 */
using TellaVio.Installer.Libs;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TellaVio.Installer.ViewModels
{
    public class IISOptionsViewModel : ScreenViewModel
    {
        CertificateHelper certHelper = new CertificateHelper();
        bool _useExternalAuthentication;

        public bool UseExternalAuthentication
        {
            get { return _useExternalAuthentication; }
            // The literal passed to OnPropertyChanged must match the property name, or bound
            // controls never refresh.
            set { _useExternalAuthentication = value; OnPropertyChanged("UseExternalAuthentication"); }
        }

        bool _introspectRequiresMutualAuthentication;

        public bool IntrospectRequiresMutualAuthentication
        {
            get { return _introspectRequiresMutualAuthentication; }
            set { _introspectRequiresMutualAuthentication = value; OnPropertyChanged("IntrospectRequiresMutualAuthentication"); }
        }

        /// <summary>
        /// A new array is built on every read; the choices are fixed.
        /// </summary>
        public string[] TokenTypes
        {
            get
            {
                return new string[] { "JWT", "Opaque" };
            }
        }

        public string[] StorageModes
        {
            get
            {
                return new string[] { "LocalStorage", "Session" };
            }
        }


        public override string Name { get { return "IIS Options"; } }

        private InstallInformation installInformation;

        public InstallInformation InstallInformation
        {
            get { return installInformation; }
            set { installInformation = value; OnPropertyChanged("InstallInformation"); }
        }

        /// <summary>
        /// Names passed to OnPropertyChanged; each must keep matching its property name.
        /// </summary>
        public const string CertificatesProperty = "Certificates";

        private List<X509Certificate2> _certificates = new List<X509Certificate2>();

        public List<X509Certificate2> Certificates
        {
            get { return _certificates; }
            // Only assigning a new list raises a notification; adding items to the current list
            // does not.
            set
            {
                _certificates = value;
                OnPropertyChanged(CertificatesProperty);
            }
        }

        public const string SelectedCertificateProperty = "SelectedCertificate";

        private X509Certificate2 _selectedCertificate;

        public X509Certificate2 SelectedCertificate
        {
            get { return _selectedCertificate; }
            set
            {
                _selectedCertificate = value;
                OnPropertyChanged(SelectedCertificateProperty);
            }   
        }

        public const string ConfigureIISProperty = "ConfigureIIS";

        /// <summary>
        /// IIS configuration is on by default.
        /// </summary>
        private bool _configureIIS = true;

        public bool ConfigureIIS
        {
            get { return _configureIIS; }
            set
            {
                _configureIIS = value;
                OnPropertyChanged(ConfigureIISProperty);
            }
        }

        public IISOptionsViewModel(InstallInformation installInformation)
        {
            // InstallInformation must be set before RefreshCerts, because certificate selection
            // reads BaseUrl.
            InstallInformation = installInformation;

            string publicKeyPath = Path.Combine(Constants.APPDIR, "JalreVex Technologies.cer");
            string apiPublicKeyPath = Path.Combine(Constants.APPPARENTDIR, "JalreVex Technologies.cer");

            RefreshCerts();
        }

        public override async Task<bool> Validate()
        {
            // The URL is required only with external authentication, but a URL that is present is
            // checked either way.
            if(UseExternalAuthentication && string.IsNullOrWhiteSpace(InstallInformation.AuthenticationServer))
            {
                lastError = "If using External Authentication, please enter a server URL.";
                return false;
            }

            if(!string.IsNullOrWhiteSpace(InstallInformation.AuthenticationServer))
            {
                // errored is true when discovery succeeded, because CheckServerUrl returns the
                // negation of IsError.
                var errored = await CheckServerUrl(InstallInformation.AuthenticationServer);
                if (!errored)
                {
                    lastError = "Authentication Server is not a valid OpenID Connect Server";

                    return false;
                }
            }

            // Clearing lastError on success stops an earlier message from lingering.
            lastError = string.Empty;

            return true;
        }

        public override void Loaded()
        {
            base.Loaded();
        }
        
        public async Task<bool> CheckServerUrl(string url)
        {
            var client = new HttpClient();
            var request = new DiscoveryDocumentRequest();
            request.Address = url;
            // Turning off RequireHttps lets plain http addresses pass discovery.
            request.Policy.RequireHttps = false;
            DiscoveryDocumentResponse response = await client.GetDiscoveryDocumentAsync(request);

            // Failures the library reports through the response make IsError true, so Validate
            // fails with the OpenID message.
            return !response.IsError;
        }

        private void RefreshCerts()
        {
            Certificates = certHelper.GetCertificates(StoreName.My, StoreLocation.LocalMachine);
            // The match is exact, ordinal equality with the full Subject text; e.g. a Subject of
            // "CN=host" matches only a BaseUrl that is exactly "CN=host".
            X509Certificate2 cert = Certificates.FirstOrDefault<X509Certificate2>(p => p.Subject == InstallInformation.BaseUrl);
            if(cert != null)
            {
                SelectedCertificate = cert;
            }
            else
            {
                if (Certificates.Count > 0)
                {
                    SelectedCertificate = Certificates[0];
                }
                else
                {
                    // An empty store clears any earlier selection.
                    SelectedCertificate = null;
                }
            }
        }

        private ICommand _refreshCertsCommand;

        public ICommand RefreshCertsCommand
        {
            get
            {
                // The command is created on first access and then reused.
                if (_refreshCertsCommand == null)
                {
                    _refreshCertsCommand = new DelegateCommand(() =>
                    {
                        RefreshCerts();
                    });
                }
                return _refreshCertsCommand;
            }
        }

    }
}
