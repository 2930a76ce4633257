/*
 * Builds the byte messages exchanged with a peer during a session. Each method fills a protobuf
 * command, wraps it in its payload type with the matching message-type tag and serializes it;
 * after the handshake it also encrypts the result with the session's AES-CTR helper. The handshake
 * has a fixed order. prepareSessionStartMsg1 creates a Curve25519 key pair and returns the public
 * key in plain SessionData. The caller then stores the peer's public key and random bytes in the
 * SecurityKeyHolder. prepareSessionStartMsg2 derives the shared key, builds the AesCtrHelper and
 * returns encrypted verify data, and verifyMessage decrypts Verify and compares it with this
 * side's public key. All other prepare methods and decode use that AesCtrHelper, so the handshake
 * has to be done first.
 */
using System;
using System.Security.Cryptography;
using Google.Protobuf;
using Elliptic;
using Melsarel;
using GatewayConfigShared.Entities;
using Boardtest;
using System.Text;
using Cloud;

namespace GatewayConfigShared.Lib
{
    class MessageHelper
    {
        /// <summary>
        /// Byte length of a Curve25519 key, and of the random seed that becomes the private key.
        /// </summary>
        public const int KEY_SIZE = 32;

        /// <summary>
        /// First handshake message. It creates this side's key pair and stores it in the holder for
        /// step two. The output is serialized but not encrypted, because no shared key exists yet.
        /// </summary>
        public static byte[] prepareSessionStartMsg1(SecurityKeyHolder security_key_holder)
        {
            //Generate random seed
            byte[] random_seed = new byte[KEY_SIZE];
            // A cryptographic RNG fills all 32 seed bytes, because a predictable seed would make
            // the private key predictable.
            RNGCryptoServiceProvider prov = new RNGCryptoServiceProvider();
            prov.GetBytes(random_seed);
            //Generate curve25519 keys
            security_key_holder.MyCurve25519private = Curve25519.ClampPrivateKey(random_seed);
            security_key_holder.MyCurve25519public = Curve25519.GetPublicKey(security_key_holder.MyCurve25519private);
            //Generate protobufs
            SessionCmd0 cmd = new SessionCmd0();
            cmd.ClientPubkey = ByteString.CopyFrom(security_key_holder.MyCurve25519public);
            Sec1Payload pay = new Sec1Payload();
            pay.Msg = Sec1MsgType.SessionCommand0;
            pay.Sc0 = cmd;
            SessionData sessionData = new SessionData();

            sessionData.SecVer = SecSchemeVersion.SecScheme1;
            sessionData.Sec1 = pay;

            return sessionData.ToByteArray();
        }

        /// <summary>
        /// Second handshake message. It needs MyCurve25519private from step one, plus
        /// RemoteCurve25519public and RemoteRandom stored by the caller from the peer's reply. It
        /// creates the AesCtrHelper that every later call uses.
        /// </summary>
        public static byte[] prepareSessionStartMsg2(SecurityKeyHolder security_key_holder)
        {
            // The peer combines its own private key with our public key to get the same secret, so
            // both sides end up with the same AES key.
            security_key_holder.SharedKey = Curve25519.GetSharedSecret(security_key_holder.MyCurve25519private, security_key_holder.RemoteCurve25519public);
            security_key_holder.AesCtrHelper = new AesCtrHelper();
            security_key_holder.AesCtrHelper.set_key(security_key_holder.SharedKey);
            // The peer's random bytes become the CTR nonce, so the keystream depends on both the
            // shared key and the peer's value.
            security_key_holder.AesCtrHelper.set_nonce(security_key_holder.RemoteRandom);
            // Verify is sized to our public key (32 bytes); the peer's key has the same length, so
            // it fits exactly.
            security_key_holder.Verify = new byte[security_key_holder.MyCurve25519public.Length];
            // Sending the peer's own public key encrypted lets the peer confirm that this side
            // derived the same shared key.
            security_key_holder.AesCtrHelper.encrypt_message(security_key_holder.RemoteCurve25519public, security_key_holder.Verify, security_key_holder.MyCurve25519public.Length);

            //Generate protobufs
            SessionCmd1 cmd = new SessionCmd1();
            cmd.ClientVerifyData = ByteString.CopyFrom(security_key_holder.Verify);
            Sec1Payload pay = new Sec1Payload();
            pay.Msg = Sec1MsgType.SessionCommand1;
            pay.Sc1 = cmd;
            SessionData sessionData = new SessionData();

            sessionData.SecVer = SecSchemeVersion.SecScheme1;
            sessionData.Sec1 = pay;

            return sessionData.ToByteArray();
        }

        /// <summary>
        /// Decrypts the bytes currently in Verify and compares them byte by byte with
        /// MyCurve25519public, returning true only when every byte matches. Right after
        /// prepareSessionStartMsg2, Verify holds the encrypted peer key, so the check can pass only
        /// once Verify holds data that decrypts to this side's public key.
        /// </summary>
        public static bool verifyMessage(SecurityKeyHolder securityKeyHolder)
        {
            byte[] clientPublicKeyDecrypted = new byte[securityKeyHolder.Verify.Length];
            securityKeyHolder.AesCtrHelper.decrypt_message(securityKeyHolder.Verify, clientPublicKeyDecrypted, securityKeyHolder.Verify.Length);

            // The loop runs to Verify.Length, so a Verify longer than 32 bytes would index past
            // MyCurve25519public and throw.
            for(int i=0; i<securityKeyHolder.Verify.Length; i++)
            {
                if(clientPublicKeyDecrypted[i] != securityKeyHolder.MyCurve25519public[i])
                {
                    // Stops at the first differing byte.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the four enterprise flags and any non-null strings, turning the strings into
        /// UTF-8 bytes fields, then serializes and encrypts the payload.
        /// </summary>
        public static byte[] prepareEnterpriseOptionsMsg(SecurityKeyHolder securityKeyHolder, EnterpriseOptions enterpriseOptions)
        {
            CmdSetEnterpriseOptions cmd = new CmdSetEnterpriseOptions();
            cmd.BEnabled = enterpriseOptions.bEnabled;
            cmd.BCaCert = enterpriseOptions.bUseCaCert;
            cmd.BClientCert = enterpriseOptions.bUseClientCert;
            cmd.BUsername = enterpriseOptions.bUseClientLogin;

            // A null string leaves its field unset, because the generated protobuf setters reject
            // null; an unset field reads as empty on the receiving side.
            if(enterpriseOptions.username != null)
            {
                cmd.Username = ByteString.CopyFromUtf8(enterpriseOptions.username);
            }
            if(enterpriseOptions.anonymousIdentity != null)
            {
                cmd.AnonymousIdentity = ByteString.CopyFromUtf8(enterpriseOptions.anonymousIdentity);
            }
            if(enterpriseOptions.privateKeyPassword != null)
            {
                cmd.PrivateKeyPassword = ByteString.CopyFromUtf8(enterpriseOptions.privateKeyPassword);
            }

            WiFiConfigPayload payload = new WiFiConfigPayload();
            payload.Msg = WiFiConfigMsgType.TypeCmdSetEnterpriseOptions;
            payload.CmdSetEnterpriseOptions = cmd;
            // Every later prepare method ends the same way: serialize the payload, then encrypt
            // into a buffer of equal length, since CTR mode keeps the size unchanged.
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// Builds the Wi-Fi configuration command. The uint address arguments are copied unchanged,
        /// so their byte order must already be the one the receiver expects.
        /// </summary>
        public static byte[] prepareWiFiConfigMsg(SecurityKeyHolder securityKeyHolder, bool enabled, string ssid, string passphrase, bool dhcpEnabled, uint ipAddress, uint mask, uint ipGateway, uint primaryDns, uint secondaryDns)
        {
            CmdSetConfig cmd = new CmdSetConfig();
            cmd.Enabled = enabled;
            // ssid and passphrase are optional; a null leaves the field unset instead of throwing
            // in the protobuf setter.
            if(ssid != null)
            {
                cmd.Ssid = ByteString.CopyFromUtf8(ssid);
            }
            if(passphrase != null)
            {
                cmd.Passphrase = ByteString.CopyFromUtf8(passphrase);
            }
            cmd.DhcpEnabled = dhcpEnabled;
            cmd.Ip = ipAddress;
            cmd.Mask = mask;
            cmd.Gateway = ipGateway;
            cmd.PrimaryDns = primaryDns;
            cmd.SecondaryDns = secondaryDns;

            WiFiConfigPayload payload = new WiFiConfigPayload();
            payload.Msg = WiFiConfigMsgType.TypeCmdSetConfig;
            payload.CmdSetConfig = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty command; only the TypeCmdApplyConfig tag distinguishes it from the other Wi-Fi
        /// config messages.
        /// </summary>
        public static byte[] prepareApplyWiFiConfigMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdApplyConfig cmd = new CmdApplyConfig();

            WiFiConfigPayload payload = new WiFiConfigPayload();
            payload.Msg = WiFiConfigMsgType.TypeCmdApplyConfig;
            payload.CmdApplyConfig = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty status request. The encrypted reply is turned back into plaintext with decode.
        /// </summary>
        public static byte[] prepareGetWiFiConfigStatusMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdGetStatus cmd = new CmdGetStatus();

            WiFiConfigPayload payload = new WiFiConfigPayload();
            payload.Msg = WiFiConfigMsgType.TypeCmdGetStatus;
            payload.CmdGetStatus = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// Ethernet counterpart of prepareWiFiConfigMsg, without the enable flag, SSID and
        /// passphrase; the addresses are copied unchanged.
        /// </summary>
        public static byte[] prepareSetEthernetConfigMsg(SecurityKeyHolder securityKeyHolder, bool dhcpEnabled, uint ipAddress, uint mask, uint ipGateway, uint primaryDns, uint secondaryDns)
        {
            CmdSetEthConfig cmd = new CmdSetEthConfig();
            cmd.DhcpEnabled = dhcpEnabled;
            cmd.Ip = ipAddress;
            cmd.Mask = mask;
            cmd.Gateway = ipGateway;
            cmd.PrimaryDns = primaryDns;
            cmd.SecondaryDns = secondaryDns;

            EthConfigPayload payload = new EthConfigPayload();
            payload.Msg = EthConfigMsgType.TypeCmdSetEthConfig;
            payload.CmdSetConfig = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty get request carried in EthConfigPayload through its CmdGetConfig field.
        /// </summary>
        public static byte[] prepareGetEthernetConfigMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdGetEthConfig cmd = new CmdGetEthConfig();

            EthConfigPayload payload = new EthConfigPayload();
            payload.Msg = EthConfigMsgType.TypeCmdGetEthConfig;
            payload.CmdGetConfig = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// Mode comes from isMqtt, and the three strings are optional and left unset when null.
        /// Unlike the Wi-Fi messages, these fields are plain strings, not UTF-8 bytes.
        /// </summary>
        public static byte[] prepareCloudConfigMsg(SecurityKeyHolder securityKeyHolder, bool isMqtt, bool enabled, bool usingTellaVio, bool usingClientCertificates, String url, String username, String cloudPassword)
        {
            CmdSetCloudOptions cmd = new CmdSetCloudOptions();
            // isMqtt true gives ModeMqtt and false gives ModeHttp, so this method can produce only
            // these two modes.
            cmd.Mode = isMqtt ? CloudConfigMode.ModeMqtt : CloudConfigMode.ModeHttp;
            cmd.Enabled = enabled;
            cmd.UsingTellaVio = usingTellaVio;
            cmd.UsingClientCertificates = usingClientCertificates;
            if(url != null) cmd.Url = url;
            if (username != null) cmd.Username = username;
            // cloudPassword travels in the SecretKey field.
            if (cloudPassword != null) cmd.SecretKey = cloudPassword;

            CloudConfigPayload payload = new CloudConfigPayload();
            payload.Msg = CloudConfigMsgType.TypeCmdSetCloudOptions;
            payload.CmdSetCloudOptions = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty board-test start command inside BoardTestPayload.
        /// </summary>
        public static byte[] prepareStartTestMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdStartTest cmd = new CmdStartTest();

            BoardTestPayload payload = new BoardTestPayload();
            payload.Msg = BoardTestMsgType.TypeCmdStartTest;
            payload.CmdStartTest = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// serialNumber is assigned without a null check, so unlike the optional strings elsewhere
        /// it must not be null.
        /// </summary>
        public static byte[] prepareEndTestMsg(SecurityKeyHolder securityKeyHolder, String serialNumber)
        {
            CmdEndTest cmd = new CmdEndTest();
            cmd.Id = serialNumber;

            BoardTestPayload payload = new BoardTestPayload();
            payload.Msg = BoardTestMsgType.TypeCmdEndTest;
            payload.CmdEndTest = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// WiFiScanPayload is used by three commands here: start, status and result. This one
        /// carries no fields.
        /// </summary>
        public static byte[] prepareWifiScanMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdScanStart cmd = new CmdScanStart();

            WiFiScanPayload payload = new WiFiScanPayload();
            payload.Msg = WiFiScanMsgType.TypeCmdScanStart;
            payload.CmdScanStart = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty scan status request.
        /// </summary>
        public static byte[] prepareWifiStatusMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdScanStatus cmd = new CmdScanStatus();

            WiFiScanPayload payload = new WiFiScanPayload();
            payload.Msg = WiFiScanMsgType.TypeCmdScanStatus;
            payload.CmdScanStatus = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// Requests a window of count scan results beginning at start_index.
        /// </summary>
        public static byte[] prepareWifiResultMsg(SecurityKeyHolder securityKeyHolder, int start_index, int count)
        {
            CmdScanResult cmd = new CmdScanResult();
            // Casts to uint without checks: start_index -1 becomes 4294967295, and a negative
            // count wraps the same way.
            cmd.StartIndex = (uint)start_index;
            cmd.Count = (uint)count;

            WiFiScanPayload payload = new WiFiScanPayload();
            payload.Msg = WiFiScanMsgType.TypeCmdScanResult;
            payload.CmdScanResult = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty request for system options, carried in SystemConfigPayload.
        /// </summary>
        public static byte[] prepareGetOptionsMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdGetSystemOptions cmd = new CmdGetSystemOptions();

            System.SystemConfigPayload payload = new System.SystemConfigPayload();
            payload.Msg = System.SystemConfigMsgType.TypeCmdGetSystemOptions;
            payload.CmdGetSystemOptions = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty MAC address request; the payload field is named CmdSystemMacAddresses.
        /// </summary>
        public static byte[] prepareGetMacAddressesMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdGetSystemMacAddresses cmd = new CmdGetSystemMacAddresses();

            System.SystemConfigPayload payload = new System.SystemConfigPayload();
            payload.Msg = System.SystemConfigMsgType.TypeCmdGetSystemMacAddresses;
            payload.CmdSystemMacAddresses = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty cloud options request in CloudConfigPayload, the same payload type that
        /// prepareCloudConfigMsg uses.
        /// </summary>
        public static byte[] prepareGetCloudOptionsMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdGetCloudOptions cmd = new CmdGetCloudOptions();

            Cloud.CloudConfigPayload payload = new Cloud.CloudConfigPayload();
            payload.Msg = Cloud.CloudConfigMsgType.TypeCmdGetCloudOptions;
            payload.CmdGetCloudOptions = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// Copies the system options one to one. automaticUpdates goes into the AutoUpgrade field,
        /// and the dBm threshold stays a signed int, so negative values pass through unchanged.
        /// </summary>
        public static byte[] prepareSetOptionsMsg(SecurityKeyHolder securityKeyHolder, bool hideWebServer, bool securityModeEnabled, int securityThreshDbm, bool automaticUpdates)
        {
            CmdSetSystemOptions cmd = new CmdSetSystemOptions();
            cmd.HideWebServer = hideWebServer;
            cmd.SecurityModeEnabled = securityModeEnabled;
            cmd.SecurityThresholdDbm = securityThreshDbm;
            cmd.AutoUpgrade = automaticUpdates;

            System.SystemConfigPayload payload = new System.SystemConfigPayload();
            payload.Msg = System.SystemConfigMsgType.TypeCmdSetSystemOptions;
            payload.CmdSetSystemOptions = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// An empty reset command; its tag alone identifies it.
        /// </summary>
        public static byte[] prepareSystemResetMsg(SecurityKeyHolder securityKeyHolder)
        {
            CmdSystemReset cmd = new CmdSystemReset();

            System.SystemConfigPayload payload = new System.SystemConfigPayload();
            payload.Msg = System.SystemConfigMsgType.TypeCmdSystemReset;
            payload.CmdSystemReset = cmd;
            byte[] cmdArray = payload.ToByteArray();
            byte[] encryptedCommand = new byte[cmdArray.Length];
            securityKeyHolder.AesCtrHelper.encrypt_message(cmdArray, encryptedCommand, cmdArray.Length);

            return encryptedCommand;
        }

        /// <summary>
        /// Decrypts an incoming message with the session AesCtrHelper into a buffer of the same
        /// length. It returns plaintext bytes, not a parsed message, and a null message throws at
        /// message.Length.
        /// </summary>
        public static byte[] decode(SecurityKeyHolder securityKeyHolder, byte[] message)
        {
            byte[] out_buf = new byte[message.Length];
            securityKeyHolder.AesCtrHelper.decrypt_message(message, out_buf, message.Length);
            return out_buf;
        }
    }
}
