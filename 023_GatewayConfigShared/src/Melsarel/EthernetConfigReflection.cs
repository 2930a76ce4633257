/*
 * Builds the protobuf file descriptor for the ethernet configuration messages once, when the class
 * is first used, and keeps it in a static field that the message types can read through
 * Descriptor. The static constructor decodes an embedded base64 block into the serialized
 * descriptor bytes. It then hands those bytes to the protobuf runtime together with the CLR types
 * to bind to them: one enum and five message classes, each with its parser and its property names.
 * The runtime needs this binding for reflection, JSON formatting and descriptor lookups on those
 * message classes.
 */
using pbr = global::Google.Protobuf.Reflection;

namespace Melsarel {

  /// <summary>Holder for reflection information generated from ethernet_config.proto</summary>
  public static class EthernetConfigReflection {
    #region Descriptor
    /// <summary>File descriptor for ethernet_config.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Set exactly once by the static constructor, which the runtime completes before any caller
    /// can read Descriptor, so readers never see it unset.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static EthernetConfigReflection() {
      // The decoded bytes are the serialized descriptor that FromGeneratedCode parses. Altering
      // any character of the concatenated text changes or corrupts the resulting descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChVldGhlcm5ldF9jb25maWcucHJvdG8SCWVzcHJlc3NpZiJ9Cg9DbWRTZXRF",
            "dGhDb25maWcSEwoLZGhjcEVuYWJsZWQYASABKAgSCgoCaXAYAiABKAcSDAoE",
            "bWFzaxgDIAEoBxIPCgdnYXRld2F5GAQgASgHEhMKC3ByaW1hcnlfZG5zGAUg",
            "ASgHEhUKDXNlY29uZGFyeV9kbnMYBiABKAciOQoQUmVzcFNldEV0aENvbmZp",
            "ZxIPCgdzdWNjZXNzGAEgASgIEhQKDHBsZWFzZV9yZXRyeRgCIAEoCCIRCg9D",
            "bWRHZXRFdGhDb25maWcifgoQUmVzcEdldEV0aENvbmZpZxITCgtkaGNwRW5h",
            "YmxlZBgBIAEoCBIKCgJpcBgCIAEoBxIMCgRtYXNrGAMgASgHEg8KB2dhdGV3",
            "YXkYBCABKAcSEwoLcHJpbWFyeV9kbnMYBSABKAcSFQoNc2Vjb25kYXJ5X2Ru",
            "cxgGIAEoByKjAgoQRXRoQ29uZmlnUGF5bG9hZBIoCgNtc2cYASABKA4yGy5l",
            "c3ByZXNzaWYuRXRoQ29uZmlnTXNnVHlwZRI0Cg5jbWRfc2V0X2NvbmZpZxgK",
            "IAEoCzIaLmVzcHJlc3NpZi5DbWRTZXRFdGhDb25maWdIABI2Cg9yZXNwX3Nl",
            "dF9jb25maWcYCyABKAsyGy5lc3ByZXNzaWYuUmVzcFNldEV0aENvbmZpZ0gA",
            "EjQKDmNtZF9nZXRfY29uZmlnGAwgASgLMhouZXNwcmVzc2lmLkNtZEdldEV0",
            "aENvbmZpZ0gAEjYKD3Jlc3BfZ2V0X2NvbmZpZxgNIAEoCzIbLmVzcHJlc3Np",
            "Zi5SZXNwR2V0RXRoQ29uZmlnSABCCQoHcGF5bG9hZCp4ChBFdGhDb25maWdN",
            "c2dUeXBlEhcKE1R5cGVDbWRTZXRFdGhDb25maWcQABIYChRUeXBlUmVzcFNl",
            "dEV0aENvbmZpZxABEhcKE1R5cGVDbWRHZXRFdGhDb25maWcQAhIYChRUeXBl",
            "UmVzcEdldEV0aENvbmZpZxADYgZwcm90bzM="));
      // The empty array means the file imports no other descriptors. Each nested
      // GeneratedClrTypeInfo is paired by position with a message in the decoded descriptor, and
      // its name array lists properties in field order. Only the last entry names a oneof
      // ("Payload"); the zero-field message passes null names.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Melsarel.EthConfigMsgType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Melsarel.CmdSetEthConfig), global::Melsarel.CmdSetEthConfig.Parser, new[]{ "DhcpEnabled", "Ip", "Mask", "Gateway", "PrimaryDns", "SecondaryDns" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Melsarel.RespSetEthConfig), global::Melsarel.RespSetEthConfig.Parser, new[]{ "Success", "PleaseRetry" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Melsarel.CmdGetEthConfig), global::Melsarel.CmdGetEthConfig.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Melsarel.RespGetEthConfig), global::Melsarel.RespGetEthConfig.Parser, new[]{ "DhcpEnabled", "Ip", "Mask", "Gateway", "PrimaryDns", "SecondaryDns" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Melsarel.EthConfigPayload), global::Melsarel.EthConfigPayload.Parser, new[]{ "Msg", "CmdSetConfig", "RespSetConfig", "CmdGetConfig", "RespGetConfig" }, new[]{ "Payload" }, null, null, null)
          }));
    }
    #endregion

  }
}
