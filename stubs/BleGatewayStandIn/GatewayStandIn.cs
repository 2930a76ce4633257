// Stand-in for a ValleVik BLE gateway (a device): the GATT server the workers of
// 023_GatewayConfigShared talk to. It answers the Sec1 session handshake (X25519 by BouncyCastle,
// then AES-256-CTR keyed by the shared secret with its random as the nonce) and each request on the
// config, scan, cloud, system, ethernet and test characteristics, keeping what it is told as its
// own state; the version characteristic answers in the clear. Put it in range of the
// Plugin.BluetoothLE stand-in (Adapter.PutInRange) or wrap it in a Device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Boardtest;
using Cloud;
using Google.Protobuf;
using Melsarel;
using Org.BouncyCastle.Math.EC.Rfc7748;
using Org.BouncyCastle.Security;
using Plugin.BluetoothLE;
using W = GatewayConfigShared.Workers.BaseWorker;

namespace BleGatewayStandIn
{
    /// <summary>
    /// Imitates the gateway's GATT server wholly in memory. Each write to a characteristic is
    /// answered at once inside Write, and the answer is kept for the next Read. Wi-Fi, cloud,
    /// system and Ethernet settings it is told are only stored in its properties. Joining a
    /// network, scanning and the board test are decided from AccessPoints and HardwareOk, not by
    /// any radio or hardware.
    /// </summary>
    public class GatewayStandIn : IPeripheral
    {
        static readonly Guid Service = new Guid(W.VALLEVIK_SERVICE);
        static readonly Guid Version = new Guid(W.VALLEVIK_CHARACTERISTIC_VERSION);
        static readonly Guid Session = new Guid(W.VALLEVIK_CHARACTERISTIC_SESSION);
        static readonly Guid Config = new Guid(W.VALLEVIK_CHARACTERISTIC_CONFIG);
        static readonly Guid CloudCharacteristic = new Guid(W.VALLEVIK_CHARACTERISTIC_CLOUD);
        static readonly Guid Scan = new Guid(W.VALLEVIK_CHARACTERISTIC_SCAN);
        static readonly Guid SystemCharacteristic = new Guid(W.VALLEVIK_CHARACTERISTIC_SYSTEM);
        static readonly Guid Ethernet = new Guid(W.VALLEVIK_CHARACTERISTIC_ETHERNET);
        static readonly Guid Test = new Guid(W.VALLEVIK_CHARACTERISTIC_TEST);
        static readonly Guid[] Characteristics = { Version, Session, Config, CloudCharacteristic, Scan, SystemCharacteristic, Ethernet, Test };

        readonly object link = new object();
        readonly SecureRandom random = new SecureRandom();
        readonly Dictionary<Guid, byte[]> values = new Dictionary<Guid, byte[]>();
        byte[] devicePrivate, devicePublic, clientPublic;
        AesCtr cipher;
        bool secured;
        List<AccessPoint> scanned;
        bool testing;

        public GatewayStandIn(string name)
        {
            Name = name;
            FactoryReset();
        }

        public string Name { get; }
        public int Rssi { get; set; } = -60;
        public string FirmwareVersion { get; set; } = "1.0.0";
        public byte[] EthernetMac { get; set; } = { 0x02, 0x00, 0x00, 0x00, 0x00, 0x01 };
        public byte[] WifiMac { get; set; } = { 0x02, 0x00, 0x00, 0x00, 0x00, 0x02 };
        /// <summary>The Wi-Fi networks within reach.</summary>
        public List<AccessPoint> AccessPoints { get; } = new List<AccessPoint>();
        /// <summary>Whether the board passes its hardware test.</summary>
        public bool HardwareOk { get; set; } = true;

        // What the gateway has been told; a system reset brings back the factory state.
        public System.CmdSetSystemOptions SystemOptions { get; private set; }
        public CmdSetCloudOptions HttpCloud { get; private set; }
        public CmdSetCloudOptions MqttCloud { get; private set; }
        public CmdSetEthConfig EthernetConfig { get; private set; }
        public CmdSetConfig WifiConfig { get; private set; }
        public CmdSetEnterpriseOptions EnterpriseOptions { get; private set; }
        public WifiStationState WifiState { get; private set; }
        public string TestedSerialNumber { get; private set; }
        public int Resets { get; private set; }

        void FactoryReset()
        {
            SystemOptions = new System.CmdSetSystemOptions { SecurityThresholdDbm = -70, AutoUpgrade = true };
            HttpCloud = new CmdSetCloudOptions { Mode = CloudConfigMode.ModeHttp };
            MqttCloud = new CmdSetCloudOptions { Mode = CloudConfigMode.ModeMqtt };
            EthernetConfig = new CmdSetEthConfig { DhcpEnabled = true };
            WifiConfig = null;
            EnterpriseOptions = null;
            WifiState = WifiStationState.Disconnected;
        }

        public bool Accept()
        {
            lock (link) { EndSession(); return true; }
        }

        public void Disconnected()
        {
            lock (link) EndSession();
        }

        void EndSession()
        {
            cipher = null;
            secured = false;
            values.Clear();
        }

        public bool HasCharacteristic(Guid serviceUuid, Guid characteristicUuid)
        {
            return serviceUuid == Service && Characteristics.Contains(characteristicUuid);
        }

        public byte[] Read(Guid characteristicUuid)
        {
            lock (link) return values.TryGetValue(characteristicUuid, out var value) ? value : new byte[0];
        }

        public void Write(Guid characteristicUuid, byte[] value)
        {
            lock (link)
            {
                if (characteristicUuid == Version)
                    values[Version] = Encoding.UTF8.GetBytes(FirmwareVersion);
                else if (characteristicUuid == Session)
                    values[Session] = Handshake(SessionData.Parser.ParseFrom(value)).ToByteArray();
                else
                {
                    if (!secured) throw new BleException("Insufficient authentication");
                    byte[] request = cipher.Transform(value);
                    values[characteristicUuid] = cipher.Transform(Answer(characteristicUuid, request).ToByteArray());
                }
            }
        }

        SessionData Handshake(SessionData request)
        {
            var command = request.Sec1;
            var reply = new Sec1Payload();
            if (request.SecVer == SecSchemeVersion.SecScheme1 && command?.Msg == Sec1MsgType.SessionCommand0)
            {
                clientPublic = command.Sc0.ClientPubkey.ToByteArray();
                devicePrivate = new byte[X25519.ScalarSize];
                devicePublic = new byte[X25519.PointSize];
                X25519.GeneratePrivateKey(random, devicePrivate);
                X25519.GeneratePublicKey(devicePrivate, 0, devicePublic, 0);
                var nonce = new byte[16];
                random.NextBytes(nonce);
                var shared = new byte[X25519.PointSize];
                bool agreed = clientPublic.Length == X25519.PointSize && X25519.CalculateAgreement(devicePrivate, 0, clientPublic, 0, shared, 0);
                cipher = agreed ? new AesCtr(shared, nonce) : null;
                reply.Msg = Sec1MsgType.SessionResponse0;
                reply.Sr0 = new SessionResp0
                {
                    Status = agreed ? Status.Success : Status.InternalError,
                    DevicePubkey = ByteString.CopyFrom(devicePublic),
                    DeviceRandom = ByteString.CopyFrom(nonce),
                };
            }
            else if (command?.Msg == Sec1MsgType.SessionCommand1 && cipher != null && !secured)
            {
                // The client proves the key by sending our public key encrypted; we answer with theirs.
                secured = cipher.Transform(command.Sc1.ClientVerifyData.ToByteArray()).SequenceEqual(devicePublic);
                reply.Msg = Sec1MsgType.SessionResponse1;
                reply.Sr1 = secured
                    ? new SessionResp1 { Status = Status.Success, DeviceVerifyData = ByteString.CopyFrom(DeviceVerifyData(clientPublic)) }
                    : new SessionResp1 { Status = Status.InternalError };
            }
            else
            {
                reply.Msg = command?.Msg == Sec1MsgType.SessionCommand1 ? Sec1MsgType.SessionResponse1 : Sec1MsgType.SessionResponse0;
                if (reply.Msg == Sec1MsgType.SessionResponse1) reply.Sr1 = new SessionResp1 { Status = Status.InternalError };
                else reply.Sr0 = new SessionResp0 { Status = Status.InternalError };
            }
            return new SessionData { SecVer = SecSchemeVersion.SecScheme1, Sec1 = reply };
        }

        /// <summary>The client's public key, encrypted with the session cipher.</summary>
        protected virtual byte[] DeviceVerifyData(byte[] clientPublicKey)
        {
            return cipher.Transform(clientPublicKey);
        }

        IMessage Answer(Guid characteristic, byte[] request)
        {
            if (characteristic == Config) return Answer(WiFiConfigPayload.Parser.ParseFrom(request));
            if (characteristic == Scan) return Answer(WiFiScanPayload.Parser.ParseFrom(request));
            if (characteristic == CloudCharacteristic) return Answer(CloudConfigPayload.Parser.ParseFrom(request));
            if (characteristic == SystemCharacteristic) return Answer(System.SystemConfigPayload.Parser.ParseFrom(request));
            if (characteristic == Ethernet) return Answer(EthConfigPayload.Parser.ParseFrom(request));
            return Answer(BoardTestPayload.Parser.ParseFrom(request));
        }

        WiFiConfigPayload Answer(WiFiConfigPayload request)
        {
            switch (request.Msg)
            {
                case WiFiConfigMsgType.TypeCmdSetEnterpriseOptions:
                    EnterpriseOptions = request.CmdSetEnterpriseOptions;
                    return new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeRespSetEnterpriseOptions, RespSetEnterpriseOptions = new RespSetEnterpriseOptions { Status = Status.Success } };
                case WiFiConfigMsgType.TypeCmdSetConfig:
                    WifiConfig = request.CmdSetConfig;
                    if (!WifiConfig.Enabled) WifiState = WifiStationState.Disconnected;
                    return new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeRespSetConfig, RespSetConfig = new RespSetConfig { Status = Status.Success } };
                case WiFiConfigMsgType.TypeCmdApplyConfig:
                    bool applicable = WifiConfig != null && WifiConfig.Enabled;
                    if (applicable) WifiState = WifiStationState.Connecting;
                    return new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeRespApplyConfig, RespApplyConfig = new RespApplyConfig { Status = applicable ? Status.Success : Status.InternalError } };
                case WiFiConfigMsgType.TypeCmdGetStatus:
                    return new WiFiConfigPayload { Msg = WiFiConfigMsgType.TypeRespGetStatus, RespGetStatus = WifiStatusNow() };
                default:
                    throw new BleException("Request not supported");
            }
        }

        /// <summary>A station that is connecting joins the configured network, or fails, when asked.</summary>
        RespGetStatus WifiStatusNow()
        {
            var status = new RespGetStatus { Status = Status.Success };
            // The join is settled at the first status poll after apply by matching the configured
            // SSID against AccessPoints, not by an attempt over the air. For example, a network
            // with passphrase "a" and a config carrying "b" gives ConnectionFailed with AuthError.
            if (WifiState == WifiStationState.Connecting)
            {
                var ap = AccessPoints.FirstOrDefault(a => a.Ssid == WifiConfig.Ssid.ToStringUtf8());
                bool enterprise = ap != null && ap.Auth == WifiAuthMode.Wpa2Enterprise;
                if (ap == null || enterprise != (EnterpriseOptions != null && EnterpriseOptions.BEnabled))
                {
                    WifiState = WifiStationState.ConnectionFailed;
                    status.FailReason = WifiConnectFailedReason.NetworkNotFound;
                }
                else if (ap.Passphrase != null && ap.Passphrase != WifiConfig.Passphrase.ToStringUtf8())
                {
                    WifiState = WifiStationState.ConnectionFailed;
                    status.FailReason = WifiConnectFailedReason.AuthError;
                }
                else
                {
                    WifiState = WifiStationState.Connected;
                    status.Connected = new WifiConnectedState { Ip4Addr = WifiConfig.DhcpEnabled ? ap.Lease : new IPAddress((long)WifiConfig.Ip).ToString() };
                }
            }
            status.StaState = WifiState;
            return status;
        }

        WiFiScanPayload Answer(WiFiScanPayload request)
        {
            switch (request.Msg)
            {
                case WiFiScanMsgType.TypeCmdScanStart:
                    // The scan copies AccessPoints at once, so the next status query already
                    // reports it finished with that count, where a real radio scan takes time.
                    scanned = AccessPoints.ToList();
                    return new WiFiScanPayload { Msg = WiFiScanMsgType.TypeRespScanStart, Status = WifiStatus.WifiSuccess, RespScanStart = new RespScanStart() };
                case WiFiScanMsgType.TypeCmdScanStatus:
                    if (scanned == null) return new WiFiScanPayload { Msg = WiFiScanMsgType.TypeRespScanStatus, Status = WifiStatus.WifiFailure, RespScanStatus = new RespScanStatus() };
                    return new WiFiScanPayload { Msg = WiFiScanMsgType.TypeRespScanStatus, Status = WifiStatus.WifiSuccess, RespScanStatus = new RespScanStatus { ScanFinished = true, ResultCount = (uint)scanned.Count } };
                case WiFiScanMsgType.TypeCmdScanResult:
                    var result = new RespScanResult();
                    if (scanned != null)
                        result.Entries.Add(ScanResults(scanned, (int)request.CmdScanResult.StartIndex, (int)request.CmdScanResult.Count)
                            .Select(a => new WiFiScanResult { Ssid = ByteString.CopyFromUtf8(a.Ssid), Rssi = a.Rssi, Auth = a.Auth }));
                    return new WiFiScanPayload { Msg = WiFiScanMsgType.TypeRespScanResult, Status = scanned == null ? WifiStatus.WifiFailure : WifiStatus.WifiSuccess, RespScanResult = result };
                default:
                    throw new BleException("Request not supported");
            }
        }

        /// <summary>The networks found by the last scan from start, at most count of them.</summary>
        protected virtual IEnumerable<AccessPoint> ScanResults(List<AccessPoint> found, int start, int count)
        {
            return found.Skip(start).Take(count);
        }

        CloudConfigPayload Answer(CloudConfigPayload request)
        {
            switch (request.Msg)
            {
                case CloudConfigMsgType.TypeCmdSetCloudOptions:
                    // The options are only stored, and no HTTP or MQTT connection is made from
                    // them.
                    if (request.CmdSetCloudOptions.Mode == CloudConfigMode.ModeMqtt) MqttCloud = request.CmdSetCloudOptions;
                    else HttpCloud = request.CmdSetCloudOptions;
                    return new CloudConfigPayload { Msg = CloudConfigMsgType.TypeRespSetCloudOptions, RespSetCloudOptions = new RespSetCloudOptions { Status = 0 } };
                case CloudConfigMsgType.TypeCmdGetCloudOptions:
                    return new CloudConfigPayload { Msg = CloudConfigMsgType.TypeRespGetCloudOptions, RespGetCloudOptions = new RespGetCloudOptions { HttpEnabled = HttpCloud.Enabled, MqttEnabled = MqttCloud.Enabled } };
                default:
                    throw new BleException("Request not supported");
            }
        }

        System.SystemConfigPayload Answer(System.SystemConfigPayload request)
        {
            var reply = new System.SystemConfigPayload();
            switch (request.Msg)
            {
                case System.SystemConfigMsgType.TypeCmdGetSystemOptions:
                    reply.Msg = System.SystemConfigMsgType.TypeRespGetSystemOptions;
                    reply.RespGetSystemOptions = new System.RespGetSystemOptions
                    {
                        HideWebServer = SystemOptions.HideWebServer,
                        SecurityModeEnabled = SystemOptions.SecurityModeEnabled,
                        SecurityThresholdDbm = SystemOptions.SecurityThresholdDbm,
                        AutoUpgrade = SystemOptions.AutoUpgrade,
                    };
                    break;
                case System.SystemConfigMsgType.TypeCmdSetSystemOptions:
                    SystemOptions = request.CmdSetSystemOptions;
                    reply.Msg = System.SystemConfigMsgType.TypeRespSetSystemOptions;
                    reply.RespSetSystemOptions = new System.RespSetSystemOptions();
                    break;
                case System.SystemConfigMsgType.TypeCmdSystemReset:
                    FactoryReset();
                    Resets++;
                    reply.Msg = System.SystemConfigMsgType.TypeRespSystemReset;
                    reply.RespSystemReset = new System.RespSystemReset();
                    break;
                case System.SystemConfigMsgType.TypeCmdGetSystemMacAddresses:
                    reply.Msg = System.SystemConfigMsgType.TypeRespGetSystemMacAddresses;
                    reply.RespSystemMacAddresses = new System.RespGetSystemMacAddresses { EthernetMac = ByteString.CopyFrom(EthernetMac), WiFiMac = ByteString.CopyFrom(WifiMac) };
                    break;
                default:
                    throw new BleException("Request not supported");
            }
            return reply;
        }

        EthConfigPayload Answer(EthConfigPayload request)
        {
            switch (request.Msg)
            {
                case EthConfigMsgType.TypeCmdSetEthConfig:
                    // The config is stored and returned by the get command but applied to no
                    // network interface.
                    EthernetConfig = request.CmdSetConfig;
                    return new EthConfigPayload { Msg = EthConfigMsgType.TypeRespSetEthConfig, RespSetConfig = new RespSetEthConfig { Success = true } };
                case EthConfigMsgType.TypeCmdGetEthConfig:
                    var c = EthernetConfig;
                    return new EthConfigPayload
                    {
                        Msg = EthConfigMsgType.TypeRespGetEthConfig,
                        RespGetConfig = new RespGetEthConfig { DhcpEnabled = c.DhcpEnabled, Ip = c.Ip, Mask = c.Mask, Gateway = c.Gateway, PrimaryDns = c.PrimaryDns, SecondaryDns = c.SecondaryDns },
                    };
                default:
                    throw new BleException("Request not supported");
            }
        }

        BoardTestPayload Answer(BoardTestPayload request)
        {
            switch (request.Msg)
            {
                case BoardTestMsgType.TypeCmdStartTest:
                    testing = true;
                    return new BoardTestPayload { Msg = BoardTestMsgType.TypeRespStartTest, RespStartTest = new RespStartTest() };
                case BoardTestMsgType.TypeCmdEndTest:
                    TestedSerialNumber = request.CmdEndTest.Id;
                    // Passing depends only on a prior start command and the HardwareOk flag, and
                    // no hardware is exercised.
                    bool passed = testing && HardwareOk;
                    testing = false;
                    return new BoardTestPayload { Msg = BoardTestMsgType.TypeRespEndTest, RespEndTest = new RespEndTest { Success = passed } };
                default:
                    throw new BleException("Request not supported");
            }
        }
    }
}
