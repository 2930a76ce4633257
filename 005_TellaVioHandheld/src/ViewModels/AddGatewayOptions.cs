/*
 * Holds the form state for setting up one discovered gateway: cloud connection, Wi-Fi, wired
 * network, security, HTTP server and update choices. Each choice field has a default, and a
 * property that returns a fresh array of its allowed strings. Flags such as MqttEnabled or
 * WifiNetworkModeStatic are computed from the chosen strings, and the cloud, SSID and network mode
 * setters raise change notices for them. Every async method reads AdvertizedGateway, so it must be
 * set first. Three of them fill fields from the gateway through Manager.instance(), and
 * SaveGateway writes a Reader record through the repository.
 */
using TellaVio.Client.Interface;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.ViewModels;
using GatewayConfigShared.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using GatewayConfigShared;

namespace TellaVio.Handheld.ViewModels
{
    public class AddGatewayOptions : ObservableObject
    {
        private readonly IReaderRepository readerRepository;

        public AddGatewayOptions(IReaderRepository readerRepository)
        {
            this.readerRepository = readerRepository;
        }

        /// <summary>
        /// The gateway chosen during discovery. GetMacAddresses, GetFirmwareVersion and
        /// DiscoverSsids pass it to the manager. SaveGateway derives the reader's physical ID from
        /// its Name, so a null gateway makes that call fail.
        /// </summary>
        public AdvertizedGateway AdvertizedGateway { get; set; }

        // Mac
        private string ethernetMac = "Unavailable";
        /// <summary>
        /// Both MAC properties read "Unavailable" until GetMacAddresses overwrites them with the
        /// values the gateway reports.
        /// </summary>
        public string EthernetMac { get { return ethernetMac; } set { SetProperty(ref ethernetMac, value); } }
        private string wifiMac = "Unavailable";
        public string WifiMac { get { return wifiMac; } set { SetProperty(ref wifiMac, value); } }

        //FirmwareVersion
        private string firmwareVersion;
        public string FirmwareVersion { get { return firmwareVersion; } set { SetProperty(ref firmwareVersion, value); } }
        //HttpServer
        public const string ENABLED = "Enabled";
        public const string DISABLED = "Disabled";
        /// <summary>
        /// HttpServerModes, EnableDisableList and the later EnabledDisabledList each build a new
        /// array with the same two strings on every read.
        /// </summary>
        public string[] HttpServerModes { get { return new string[] { ENABLED, DISABLED }; } }
        public string[] EnableDisableList { get { return new string[] { ENABLED, DISABLED }; } }
        private string httpServerMode = "Enabled";
        public string HttpServerMode { get { return httpServerMode; } set { SetProperty(ref httpServerMode, value); } }
        //Security Mode
        public const string SECURITY_MODE_ON = "On";
        public const string SECURITY_MODE_OFF = "Off";
        /// <summary>
        /// The ON and OFF strings here match the automatic-update ones ("On" and "Off"), so a view
        /// may bind either list to the same picker style.
        /// </summary>
        public string[] SecurityModes { get { return new string[] { SECURITY_MODE_ON, SECURITY_MODE_OFF }; } }
        private string securityMode = SECURITY_MODE_OFF;
        public string SecurityMode { get { return securityMode; } set { SetProperty(ref securityMode, value); } }
        //Automatic Update
        public const string AUTOMATIC_UPDATES_ON = "On";
        public const string AUTOMATIC_UPDATES_OFF = "Off";
        public string[] AutomaticUpdateOptions { get { return new string[] { AUTOMATIC_UPDATES_ON, AUTOMATIC_UPDATES_OFF }; } }
        /// <summary>
        /// True only when the stored string equals AUTOMATIC_UPDATES_ON exactly. The
        /// AutomaticUpdates setter raises no change notice for this property, so a binding to it is
        /// not refreshed when the choice changes.
        /// </summary>
        public bool AutomaticUpdatesEnabled { get { return this.automaticUpdates == AUTOMATIC_UPDATES_ON; } }
        private string automaticUpdates = AUTOMATIC_UPDATES_ON;
        public string AutomaticUpdates { get { return automaticUpdates; } set { SetProperty(ref automaticUpdates, value); } }
        //SecurityThreshold
        private int securityThreshold = -100;
        public int SecurityThreshold { get { return securityThreshold; } set { SetProperty(ref securityThreshold, value); } }
        //ConfigureCloud
        private bool configureCloud;
        public bool ConfigureCloud { get { return configureCloud; } set { SetProperty(ref configureCloud, value); } }
        public const string CLOUD_CONNECTION_MODE_HTTP_PUSH = "HTTP Push";
        public const string CLOUD_CONNECTION_MODE_MQTT = "MQTT";
        public string[] CloudConnectionModes
        {
            get
            {
                return new string[] { CLOUD_CONNECTION_MODE_HTTP_PUSH, CLOUD_CONNECTION_MODE_MQTT };
            }
        }

        public string[] EnabledDisabledList
        {
            get
            {
                return new string[] { ENABLED, DISABLED };
            }
        }

        private string cloudConnectionMode = CLOUD_CONNECTION_MODE_MQTT;
        public string CloudConnectionMode
        {
            get { return cloudConnectionMode; }
            // Raises HttpPushEnabled and MqttEnabled after its own change, because both are
            // computed from this value. Without this, bound panels would keep showing the previous
            // mode's fields.
            set
            {
                SetProperty(ref cloudConnectionMode, value);
                RaisePropertyChanged(() => HttpPushEnabled);
                RaisePropertyChanged(() => MqttEnabled);
            }
        }

        /// <summary>
        /// With one of the two listed strings, exactly one of HttpPushEnabled and MqttEnabled is
        /// true. Any other string leaves both false.
        /// </summary>
        public bool HttpPushEnabled { get { return CloudConnectionMode == CLOUD_CONNECTION_MODE_HTTP_PUSH; } }
        private string httpPushAddress = "";
        public string HttpPushAddress
        {
            get { return httpPushAddress; }
            set { SetProperty(ref httpPushAddress, value); }
        }
        /// <summary>
        /// Each instance starts with its own random password: a GUID in "N" format, 32 hex digits
        /// and no hyphens. MqttPassword is seeded the same way.
        /// </summary>
        private string httpPushPassword = Guid.NewGuid().ToString("N");
        public string HttpPushPassword
        {
            get { return httpPushPassword; }
            set { SetProperty(ref httpPushPassword, value); }
        }

        public bool MqttEnabled { get { return CloudConnectionMode == CLOUD_CONNECTION_MODE_MQTT; } }
        private string mqttHost = "";
        public string MqttHost
        {
            get { return mqttHost; }
            set { SetProperty(ref mqttHost, value); }
        }
        public string MqttAddress
        {
            // Computed on each read by putting the mqtts scheme in front of MqttHost. MqttHost's
            // setter raises no notice for this property, so a binding to it does not update when
            // the host changes.
            get { return $"mqtts://{MqttHost}"; }
        }
        private string mqttPassword = Guid.NewGuid().ToString("N");
        public string MqttPassword
        {
            get { return mqttPassword; }
            set { SetProperty(ref mqttPassword, value); }
        }

        //ConfigureWifi
        private bool configureWifi = true;
        public bool ConfigureWifi { get { return configureWifi; } set { SetProperty(ref configureWifi, value); } }

        //Enterprise fields
        private bool useEnterpriseWifi;
        public bool UseEnterpriseWifi { get { return useEnterpriseWifi; } set { SetProperty(ref useEnterpriseWifi, value); } }
        private bool enterpriseUseCaCert;
        public bool EnterpriseUseCaCert { get { return enterpriseUseCaCert; } set { SetProperty(ref enterpriseUseCaCert, value); } }
        private bool enterpriseUseClientCert;
        public bool EnterpriseUseClientCert { get { return enterpriseUseClientCert; } set { SetProperty(ref enterpriseUseClientCert, value); } }
        private bool enterpriseUseClientLogin;
        public bool EnterpriseUseClientLogin { get { return enterpriseUseClientLogin; } set { SetProperty(ref enterpriseUseClientLogin, value); } }
        private string enterpriseUsername = string.Empty;
        public string EnterpriseUsername { get { return enterpriseUsername; } set { SetProperty(ref enterpriseUsername, value); } }
        private string enterpriseAnonymousIdentity = string.Empty;
        public string EnterpriseAnonymousIdentity { get { return enterpriseAnonymousIdentity; } set { SetProperty(ref enterpriseAnonymousIdentity, value); } }
        private string enterprisePrivateKeyPassword = string.Empty;
        public string EnterprisePrivateKeyPassword { get { return enterprisePrivateKeyPassword; } set { SetProperty(ref enterprisePrivateKeyPassword, value); } }
        public const string WIFI_SSID_MODE_BROADCAST = "Broadcast";
        public const string WIFI_SSID_MODE_HIDDEN = "Hidden";
        public string[] WifiSsidModes { get { return new string[] { WIFI_SSID_MODE_BROADCAST, WIFI_SSID_MODE_HIDDEN }; } }
        public bool UsingSsidBroadcastMode { get { return WifiSsidMode == WIFI_SSID_MODE_BROADCAST; } }
        public bool UsingSsidHiddenMode { get { return WifiSsidMode == WIFI_SSID_MODE_HIDDEN; } }
        private string wifiSsidMode = WIFI_SSID_MODE_BROADCAST;
        /// <summary>
        /// Raises both SSID mode flags after the change, because each is computed from this string.
        /// A value other than the two constants leaves both flags false.
        /// </summary>
        public string WifiSsidMode { get { return wifiSsidMode; } set { SetProperty(ref wifiSsidMode, value); RaisePropertyChanged(() => UsingSsidBroadcastMode); RaisePropertyChanged(() => UsingSsidHiddenMode); } }

        //WifiNetworks
        private List<WifiNetwork> wifiNetworks;
        public List<WifiNetwork> WifiNetworks { get { return wifiNetworks; } set { SetProperty(ref wifiNetworks, value); } }
        private WifiNetwork selectedWifiNetwork;
        /// <summary>
        /// DiscoverSsids sets this to the first scan result, or to null when the scan returns no
        /// networks.
        /// </summary>
        public WifiNetwork SelectedWifiNetwork { get { return selectedWifiNetwork; } set { SetProperty(ref selectedWifiNetwork, value); } }
        private string wifiNetwork;
        public string WifiNetwork { get { return wifiNetwork; } set { SetProperty(ref wifiNetwork, value); } }
        private string wifiPassword;
        public string WifiPassword { get { return wifiPassword; } set { SetProperty(ref wifiPassword, value); } }
        /// <summary>
        /// A plain auto-property. Unlike its neighbours, it raises no change notice when set.
        /// </summary>
        public string WifiDhcpIpAddress { get; set; }

        public const string NETWORK_MODE_DHCP = "DHCP";
        public const string NETWORK_MODE_Static = "Static";
        public string[] WifiNetworkModes { get { return new string[] { NETWORK_MODE_DHCP, NETWORK_MODE_Static }; } }
        private string wifiNetworkMode = NETWORK_MODE_DHCP;
        public string WifiNetworkMode
        {
            get { return wifiNetworkMode; }
            // Raises WifiNetworkModeStatic so static-address inputs bound to it show or hide as
            // the mode changes.
            set { SetProperty(ref wifiNetworkMode, value); RaisePropertyChanged(() => WifiNetworkModeStatic); }
        }

        /// <summary>
        /// True only for the Static string. DHCP, or any other value, hides the static fields.
        /// </summary>
        public bool WifiNetworkModeStatic { get { return WifiNetworkMode == NETWORK_MODE_Static; } }
        private string wifiStaticIpAddress;
        public string WifiStaticIpAddress { get { return wifiStaticIpAddress; } set { SetProperty(ref wifiStaticIpAddress, value); } }
        private string wifiStaticNetMask;
        public string WifiStaticNetMask { get { return wifiStaticNetMask; } set { SetProperty(ref wifiStaticNetMask, value); } }
        private string wifiStaticGateway;
        public string WifiStaticGateway { get { return wifiStaticGateway; } set { SetProperty(ref wifiStaticGateway, value); } }
        private string wifiStaticDns;
        public string WifiStaticDns { get { return wifiStaticDns; } set { SetProperty(ref wifiStaticDns, value); } }
        private string wifiStaticDns2;
        public string WifiStaticDns2 { get { return wifiStaticDns2; } set { SetProperty(ref wifiStaticDns2, value); } }

        //Configure Wired
        private bool configureWired;
        public bool ConfigureWired { get { return configureWired; } set { SetProperty(ref configureWired, value); } }
        /// <summary>
        /// The wired settings mirror the Wi-Fi ones and share the DHCP and Static constants.
        /// WiredNetworkModeStatic is true only for the Static string.
        /// </summary>
        public string[] WiredNetworkModes { get { return new string[] { NETWORK_MODE_DHCP, NETWORK_MODE_Static }; } }
        public bool WiredNetworkModeStatic { get { return WiredNetworkMode == NETWORK_MODE_Static; } }
        private string wiredNetworkMode = NETWORK_MODE_DHCP;
        /// <summary>
        /// Raises WiredNetworkModeStatic for the same reason as the Wi-Fi mode setter.
        /// </summary>
        public string WiredNetworkMode { get { return wiredNetworkMode; } set { SetProperty(ref wiredNetworkMode, value); RaisePropertyChanged(() => WiredNetworkModeStatic); } }
        private string wiredStaticIpAddress;
        public string WiredStaticIpAddress { get { return wiredStaticIpAddress; } set { SetProperty(ref wiredStaticIpAddress, value); } }
        private string wiredStaticNetMask;
        public string WiredStaticNetMask { get { return wiredStaticNetMask; } set { SetProperty(ref wiredStaticNetMask, value); } }
        private string wiredStaticGateway;
        public string WiredStaticGateway { get { return wiredStaticGateway; } set { SetProperty(ref wiredStaticGateway, value); } }
        private string wiredStaticDns;
        public string WiredStaticDns { get { return wiredStaticDns; } set { SetProperty(ref wiredStaticDns, value); } }
        private string wiredStaticDns2;
        public string WiredStaticDns2 { get { return wiredStaticDns2; } set { SetProperty(ref wiredStaticDns2, value); } }

        /// <summary>
        /// Asks the manager for the gateway's MAC addresses and copies both into the bindable
        /// properties, which replaces the "Unavailable" defaults.
        /// </summary>
        public async Task GetMacAddresses()
        {
            var macs = await Manager.instance().GetMacAddresses(this.AdvertizedGateway);
            this.EthernetMac = macs.EthernetMac;
            this.WifiMac = macs.WiFiMac;
        }

        /// <summary>
        /// Replaces FirmwareVersion, which is null until this runs, with the version the manager
        /// returns for the gateway.
        /// </summary>
        public async Task GetFirmwareVersion()
        {
            this.FirmwareVersion = await Manager.instance().GetFirmwareVersion(this.AdvertizedGateway);
        }

        /// <summary>
        /// Stores the scan result list and preselects its first entry, or clears the selection when
        /// the list is empty.
        /// </summary>
        public async Task DiscoverSsids()
        {
            this.WifiNetworks = await Manager.instance().GetWifiScan(this.AdvertizedGateway);
            this.SelectedWifiNetwork = this.WifiNetworks.Count > 0 ? this.WifiNetworks[0] : null;
        }

        /// <summary>
        /// Creates or updates the Reader record for the current gateway in the repository, with the
        /// password for the chosen cloud mode.
        /// </summary>
        public async Task SaveGateway()
        {
            // The physical ID is the advertised name with the "VALLEVIK_" prefix taken out; it also
            // serves as the reader's name and username.
            var physicalID = this.AdvertizedGateway.Name.Replace("VALLEVIK_", "");
            // HTTP Push uses httpPushPassword. Every other mode value, MQTT included, falls back
            // to mqttPassword.
            var password = this.CloudConnectionMode == CLOUD_CONNECTION_MODE_HTTP_PUSH ? httpPushPassword : mqttPassword;
            // A null result means no reader has this physical ID yet, so a new one is inserted.
            // Otherwise the existing record is updated.
            var reader = await readerRepository.GetByPhysicalID(physicalID);
            if (reader == null)
            {
                // The new reader uses the physical ID as its name, physical ID and username, with
                // a fixed model string and the chosen password.
                reader = new Reader() { Name = physicalID, ReaderModel = "JalreVex VG200-1", PhysicalID = physicalID, Username = physicalID, Password = password };
                await readerRepository.Insert(reader, "HANDHELDAPP");
            }
            else
            {
                // Only the password changes on an existing reader. Its name, model and username
                // stay as stored.
                reader.Password = password;
                await readerRepository.Update(reader, "HANDHELDAPP");
            }
        }

        /// <summary>
        /// Sets cloud, Wi-Fi and wired configuration on and clears the hosts, addresses, masks,
        /// gateways and first DNS entries. The Dns2 fields and the SSID, security and update
        /// choices are not touched.
        /// </summary>
        public void Reset()
        {
            //Permanent Configurations
            ConfigureCloud = true;
            CloudConnectionMode = CLOUD_CONNECTION_MODE_MQTT;
            HttpPushAddress = "";
            // Both new passwords use the default GUID format, with hyphens (36 characters), not
            // the 32-digit "N" format of the field initializers.
            HttpPushPassword = Guid.NewGuid().ToString();
            MqttHost = "";
            MqttPassword = Guid.NewGuid().ToString();

            ConfigureWifi = true;
            WifiStaticIpAddress = string.Empty;
            WifiStaticNetMask = string.Empty;
            WifiStaticGateway = string.Empty;
            WifiStaticDns = string.Empty;

            ConfigureWired = true;
            WiredStaticIpAddress = string.Empty;
            WiredStaticNetMask = string.Empty;
            WiredStaticGateway = string.Empty;
            WiredStaticDns = string.Empty;
        }
    }
}
