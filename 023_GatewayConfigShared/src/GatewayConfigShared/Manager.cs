/*
 * Keeps one shared instance whose BLE scan subscription fills a name-to-device map and raises
 * NewGateway for matching scan results. Each request method looks up the device stored under the
 * gateway's advertised name and returns the task of a new worker started on it. A gateway can
 * therefore be queried only after some scan has reported it. Stopping the scan ends the
 * subscription but keeps the map, so gateways already seen stay reachable. The map is locked
 * because the scan callback writes it while requests read it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Workers;

namespace GatewayConfigShared
{
    /// <summary>
    /// The one entry point the app's gateway pages use: a BLE scan that reports each advertising
    /// gateway through NewGateway, and one worker run per request on a gateway found by that scan.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Gateways advertise under names starting with this; the app strips it to get the physical ID.
        /// </summary>
        public const string GATEWAY_NAME_PREFIX = "VALLEVIK_";

        private static Manager manager;

        public static Manager instance()
        {
            // The instance is created on the first call and returned by every later one, so all
            // pages share one device map and one set of NewGateway subscribers.
            if (manager == null) manager = new Manager();
            return manager;
        }

        public event newGatewayDelegate NewGateway;

        private IDisposable scan;
        private readonly Dictionary<string, IDevice> devices = new Dictionary<string, IDevice>();

        public void StartScanForGateways()
        {
            // Dropping any earlier subscription first means only one scan feeds the map and raises
            // events.
            StopScanForGateways();
            // Devices with no advertised name, or a name without the prefix, are filtered out
            // before the map is touched.
            scan = CrossBleAdapter.Current.Scan()
                .Where(result => result.Device.Name != null && result.Device.Name.StartsWith(GATEWAY_NAME_PREFIX))
                .Subscribe(result =>
                {
                    // The indexer overwrites, so repeated results for one name keep only the
                    // latest device object.
                    lock (devices) devices[result.Device.Name] = result.Device;
                    // This is raised for each scan result, so one gateway may be reported several
                    // times with different Rssi values; the null check makes it harmless when
                    // nothing has subscribed.
                    NewGateway?.Invoke(new AdvertizedGateway { Name = result.Device.Name, Rssi = result.Rssi });
                });
        }

        public void StopScanForGateways()
        {
            scan?.Dispose();
            scan = null;
        }

        public Task<MacAddresses> GetMacAddresses(AdvertizedGateway gateway)
        {
            // A fresh worker per call means no worker state carries over between requests.
            return new GetMacAddressesWorker().GetMacAddresses(deviceOf(gateway));
        }

        public Task<string> GetFirmwareVersion(AdvertizedGateway gateway)
        {
            return new GetFirmwareVersionWorker().GetFirmwareVersion(deviceOf(gateway));
        }

        public Task<List<WifiNetwork>> GetWifiScan(AdvertizedGateway gateway)
        {
            return new GetWifiScanWorker().GetWifiScan(deviceOf(gateway));
        }

        public Task<bool> SetHttpCloud(AdvertizedGateway gateway, bool enabled, bool usingTellaVio, bool usingClientCertificates, string url, string username, string password)
        {
            return new SetHttpCloudWorker().SetHttpCloud(deviceOf(gateway), enabled, usingTellaVio, usingClientCertificates, url, username, password);
        }

        public Task<bool> SetMqttCloud(AdvertizedGateway gateway, bool enabled, bool usingTellaVio, bool usingClientCertificates, string url, string username, string password)
        {
            return new SetMqttCloudWorker().SetMqttCloud(deviceOf(gateway), enabled, usingTellaVio, usingClientCertificates, url, username, password);
        }

        public Task<bool> SetSystemOptions(AdvertizedGateway gateway, bool hideWebServer, bool enableSecurityMode, int securityThreshDbm, bool automaticUpdates)
        {
            return new SetSystemOptionsWorker().SetSystemOptions(deviceOf(gateway), hideWebServer, enableSecurityMode, securityThreshDbm, automaticUpdates);
        }

        public Task<IpAddressResult> SetWifiConfig(AdvertizedGateway gateway, bool enabled, string ssid, string password, bool dhcpEnabled, uint ipAddress, uint mask, uint ipGateway, uint primaryDns, uint secondaryDns, EnterpriseOptions enterpriseOptions)
        {
            return new SetWifiConfigWorker().SetWifiConfig(deviceOf(gateway), enabled, ssid, password, dhcpEnabled, ipAddress, mask, ipGateway, primaryDns, secondaryDns, enterpriseOptions);
        }

        /// <summary>
        /// A gateway the scan has not seen gives a null device, which the worker reports as "Device
        /// not found".
        /// </summary>
        private IDevice deviceOf(AdvertizedGateway gateway)
        {
            lock (devices)
            {
                // The key is the full advertised name, prefix included, so gateway.Name must be
                // passed on unchanged from the NewGateway event.
                devices.TryGetValue(gateway.Name, out IDevice device);
                return device;
            }
        }
    }
}
