using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BleGatewayStandIn;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;
using GatewayConfigShared.Workers;
using Melsarel;
using Plugin.BluetoothLE;
using Xunit;

// Workers share one static connection subscription (BaseWorker.deviceConnected): one exchange at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GatewayConfigShared.Tests
{
    public class GatewayExchangeTests
    {
        static Task<T> Within<T>(Task<T> task) => task.WaitAsync(TimeSpan.FromSeconds(60));

        static GatewayStandIn Gateway(string name = "VALLEVIK_000001")
        {
            var gateway = new GatewayStandIn(name);
            gateway.AccessPoints.Add(new AccessPoint { Ssid = "Office", Passphrase = "office-pass", Rssi = -70, Lease = "10.20.0.7" });
            gateway.AccessPoints.Add(new AccessPoint { Ssid = "Guest", Passphrase = null, Auth = WifiAuthMode.Open, Rssi = -40 });
            gateway.AccessPoints.Add(new AccessPoint { Ssid = "Office", Passphrase = "office-pass", Rssi = -30, Lease = "10.20.0.7" });
            gateway.AccessPoints.Add(new AccessPoint { Ssid = "Corp", Passphrase = "corp-pass", Auth = WifiAuthMode.Wpa2Enterprise, Rssi = -55, Lease = "10.30.0.9" });
            return gateway;
        }

        static async Task<AdvertizedGateway> ScanFor(GatewayStandIn gateway, GatewayStandIn other)
        {
            var adapter = (Adapter)CrossBleAdapter.Current;
            adapter.PutInRange(gateway);
            adapter.PutInRange(other);
            var found = new ConcurrentQueue<AdvertizedGateway>();
            newGatewayDelegate onNew = found.Enqueue;
            var manager = Manager.instance();
            manager.NewGateway += onNew;
            manager.StartScanForGateways();
            for (int i = 0; i < 50 && !found.Any(g => g.Name == gateway.Name); i++) await Task.Delay(100);
            manager.StopScanForGateways();
            manager.NewGateway -= onNew;
            adapter.TakeOutOfRange(gateway);
            adapter.TakeOutOfRange(other);
            Assert.DoesNotContain(found, g => g.Name == other.Name);
            return found.First(g => g.Name == gateway.Name);
        }

        [Fact]
        public async Task ManagerFindsGatewaysAndReadsFirmwareAndMacAddresses()
        {
            var gateway = Gateway("VALLEVIK_0A1B2C");
            gateway.FirmwareVersion = "2.3.4";
            gateway.EthernetMac = new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
            gateway.WifiMac = new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5F };
            var advertized = await ScanFor(gateway, new GatewayStandIn("Headset"));
            Assert.Equal(gateway.Rssi, advertized.Rssi);

            var manager = Manager.instance();
            Assert.Equal("2.3.4", await Within(manager.GetFirmwareVersion(advertized)));
            var macs = await Within(manager.GetMacAddresses(advertized));
            Assert.Equal("00:1A:2B:3C:4D:5E", macs.EthernetMac);
            Assert.Equal("00:1A:2B:3C:4D:5F", macs.WiFiMac);

            var unknown = new AdvertizedGateway { Name = "VALLEVIK_NOTSEEN" };
            Assert.Equal("Device not found", (await Assert.ThrowsAsync<Exception>(() => manager.GetFirmwareVersion(unknown))).Message);
        }

        [Fact]
        public async Task SystemOptionsSetThroughManagerAreReadBack()
        {
            var gateway = Gateway("VALLEVIK_SYS001");
            var advertized = await ScanFor(gateway, new GatewayStandIn("Watch"));
            Assert.True(await Within(Manager.instance().SetSystemOptions(advertized, true, true, -85, false)));

            var options = await Within(new GetSystemOptionsWorker().GetSystemOptions(new Device(gateway)));
            Assert.True(options.hideWebServer);
            Assert.True(options.enableSecurityMode);
            Assert.Equal(-85, options.securityThresholdDbm);
            Assert.False(options.automaticUpdates);
        }

        [Fact]
        public async Task CloudOptionsSetThroughManagerAreReadBack()
        {
            var gateway = Gateway("VALLEVIK_CLD001");
            var advertized = await ScanFor(gateway, new GatewayStandIn("Speaker"));
            var manager = Manager.instance();
            Assert.True(await Within(manager.SetHttpCloud(advertized, true, true, false, "https://example.test/push", "", "secret-1")));
            Assert.True(await Within(manager.SetMqttCloud(advertized, false, false, true, "mqtts://example.test:8883", "user", "secret-2")));
            Assert.Equal("https://example.test/push", gateway.HttpCloud.Url);
            Assert.Equal("secret-2", gateway.MqttCloud.SecretKey);
            Assert.True(gateway.MqttCloud.UsingClientCertificates);

            var options = await Within(new GetCloudOptionsWorker().GetCloudOptions(new Device(gateway)));
            Assert.True(options.httpEnabled);
            Assert.False(options.mqttEnabled);
        }

        [Fact]
        public async Task WifiScanMergesRepeatedNamesAndSortsStrongestFirst()
        {
            var gateway = Gateway("VALLEVIK_SCN001");
            var advertized = await ScanFor(gateway, new GatewayStandIn("Phone"));
            var networks = await Within(Manager.instance().GetWifiScan(advertized));
            Assert.Equal(new[] { "Office", "Guest", "Corp" }, networks.Select(n => n.Name));
            Assert.Equal(new[] { -30, -40, -55 }, networks.Select(n => n.Rssi));
            Assert.Equal(new[] { false, true, false }, networks.Select(n => n.IsOpen));
        }

        class ShortListGateway : GatewayStandIn
        {
            public ShortListGateway() : base("VALLEVIK_SHORT1") { }
            protected override IEnumerable<AccessPoint> ScanResults(List<AccessPoint> found, int start, int count)
                => base.ScanResults(found.Take(2).ToList(), start, count);
        }

        [Fact]
        public async Task WifiScanEndsWhenGatewayHasNoMoreEntriesThanItCounted()
        {
            var gateway = new ShortListGateway();
            gateway.AccessPoints.AddRange(Gateway().AccessPoints);
            var networks = await Within(new GetWifiScanWorker().GetWifiScan(new Device(gateway)));
            Assert.Equal(new[] { "Guest", "Office" }, networks.Select(n => n.Name));
        }

        [Fact]
        public async Task WifiConfigJoinsNetworks()
        {
            var gateway = Gateway("VALLEVIK_WIFI01");
            var dhcp = await Within(new SetWifiConfigWorker().SetWifiConfig(new Device(gateway), true, "Office", "office-pass", true, 0, 0, 0, 0, 0, null));
            Assert.Equal(OperationResult.Success, dhcp.operationResult);
            Assert.Equal("10.20.0.7", dhcp.ipAddress);

            var enterprise = new EnterpriseOptions { bEnabled = true, bUseClientLogin = true, username = "alice", anonymousIdentity = "anonymous@corp.test" };
            var ip = ValidationHelper.ConvertFromIpAddressToInteger("10.30.0.50");
            var fixedIp = await Within(new SetWifiConfigWorker().SetWifiConfig(new Device(gateway), true, "Corp", "corp-pass", false, ip, 0, 0, 0, 0, enterprise));
            Assert.Equal(OperationResult.Success, fixedIp.operationResult);
            Assert.Equal("10.30.0.50", fixedIp.ipAddress);
            Assert.Equal("alice", gateway.EnterpriseOptions.Username.ToStringUtf8());
        }

        [Theory]
        [InlineData(true, "Office", "wrong-pass", OperationResult.AuthenticationFailed)]
        [InlineData(true, "Elsewhere", "office-pass", OperationResult.AccessPointNotFound)]
        [InlineData(false, "Office", "office-pass", OperationResult.InterfaceDisabled)]
        public async Task WifiConfigReportsWhyItDidNotConnect(bool enabled, string ssid, string password, OperationResult expected)
        {
            var gateway = Gateway("VALLEVIK_WIFI02");
            var result = await Within(new SetWifiConfigWorker().SetWifiConfig(new Device(gateway), enabled, ssid, password, true, 0, 0, 0, 0, 0, null));
            Assert.Equal(expected, result.operationResult);
            Assert.Null(result.ipAddress);
        }

        [Fact]
        public async Task EthernetConfigIsWrittenAndReadBack()
        {
            var gateway = Gateway("VALLEVIK_ETH001");
            uint A(string ip) => ValidationHelper.ConvertFromIpAddressToInteger(ip);
            Assert.True(await Within(new SetEthernetConfigWorker().SetEthernetConfig(new Device(gateway), false, A("10.9.8.7"), A("255.255.255.0"), A("10.9.8.1"), A("10.9.8.2"), A("10.9.8.3"))));

            var config = await Within(new GetEthernetConfigWorker().GetEthernetConfig(new Device(gateway)));
            Assert.False(config.dhcpEnabled);
            Assert.Equal(new[] { "10.9.8.7", "255.255.255.0", "10.9.8.1", "10.9.8.2", "10.9.8.3" },
                new[] { config.ipAddress, config.mask, config.ipGateway, config.primaryDns, config.secondaryDns });
        }

        [Fact]
        public async Task SystemResetAndBoardTestAreAnswered()
        {
            var gateway = Gateway("VALLEVIK_RST001");
            Assert.True(await Within(new SystemResetWorker().SystemReset(new Device(gateway))));
            Assert.Equal(1, gateway.Resets);

            Assert.True(await Within(new TestBoardHardwareWorker().TestBoardHardware(new Device(gateway), "SN-0042")));
            Assert.Equal("SN-0042", gateway.TestedSerialNumber);
        }

        class ImpostorGateway : GatewayStandIn
        {
            public ImpostorGateway() : base("VALLEVIK_FAKE01") { }
            protected override byte[] DeviceVerifyData(byte[] clientPublicKey)
            {
                var data = base.DeviceVerifyData(clientPublicKey);
                data[0] ^= 1;
                return data;
            }
        }

        [Fact]
        public async Task HandshakeWithWrongVerifyDataIsAbandoned()
        {
            var gateway = new ImpostorGateway();
            var device = new Device(gateway);
            var error = await Assert.ThrowsAsync<Exception>(() => Within(new SetSystemOptionsWorker().SetSystemOptions(device, true, true, -50, true)));
            Assert.Equal("Transaction abandoned", error.Message);
            Assert.False(gateway.SystemOptions.HideWebServer);
            Assert.False(device.IsConnected);
        }
    }
}
