/*
 * Defines the protobuf message types for system options, system reset and MAC address requests and
 * replies, along with the reflection data that describes them. A static class decodes an embedded,
 * base64-encoded file descriptor once and ties each message type, its parser and its property
 * names to that descriptor. Each message class reports its own descriptor by looking up its
 * position in the shared file descriptor. Serialization and parsing go through the library's
 * buffer interfaces: WriteTo and MergeFrom(CodedInputStream) hand control back to the explicit
 * InternalWriteTo and InternalMergeFrom methods. Fields left at their default value are neither
 * written nor merged, and tags that are not recognised are kept as unknown fields so they survive
 * a round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace System {

  /// <summary>Holder for reflection information generated from system.proto</summary>
  public static class SystemReflection {
    #region Descriptor
    /// <summary>
    /// Returns the file descriptor built by the static constructor. The runtime runs that
    /// constructor before the first access, so the value is never observed unset.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once in the static constructor and only read afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Builds the descriptor from the embedded bytes. A malformed string would make the decode or
    /// the build throw, and the type initializer would then fail for every later use of this class.
    /// </summary>
    static SystemReflection() {
      // The concatenated chunks form a single base64 text, so the split between chunks has no
      // effect. The decoded bytes are a serialized file descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgxzeXN0ZW0ucHJvdG8SBnN5c3RlbSIVChNDbWRHZXRTeXN0ZW1PcHRpb25z",
            "In0KFFJlc3BHZXRTeXN0ZW1PcHRpb25zEhUKDUhpZGVXZWJTZXJ2ZXIYASAB",
            "KAgSGwoTU2VjdXJpdHlNb2RlRW5hYmxlZBgCIAEoCBIcChRTZWN1cml0eVRo",
            "cmVzaG9sZERibRgDIAEoERITCgtBdXRvVXBncmFkZRgEIAEoCCJ8ChNDbWRT",
            "ZXRTeXN0ZW1PcHRpb25zEhUKDUhpZGVXZWJTZXJ2ZXIYASABKAgSGwoTU2Vj",
            "dXJpdHlNb2RlRW5hYmxlZBgCIAEoCBIcChRTZWN1cml0eVRocmVzaG9sZERi",
            "bRgDIAEoERITCgtBdXRvVXBncmFkZRgEIAEoCCIWChRSZXNwU2V0U3lzdGVt",
            "T3B0aW9ucyIQCg5DbWRTeXN0ZW1SZXNldCIRCg9SZXNwU3lzdGVtUmVzZXQi",
            "GgoYQ21kR2V0U3lzdGVtTWFjQWRkcmVzc2VzIkEKGVJlc3BHZXRTeXN0ZW1N",
            "YWNBZGRyZXNzZXMSEwoLRXRoZXJuZXRNYWMYASABKAwSDwoHV2lGaU1hYxgC",
            "IAEoDCLCBAoTU3lzdGVtQ29uZmlnUGF5bG9hZBIoCgNtc2cYASABKA4yGy5z",
            "eXN0ZW0uU3lzdGVtQ29uZmlnTXNnVHlwZRI9ChZjbWRfZ2V0X3N5c3RlbV9v",
            "cHRpb25zGAogASgLMhsuc3lzdGVtLkNtZEdldFN5c3RlbU9wdGlvbnNIABI/",
            "ChdyZXNwX2dldF9zeXN0ZW1fb3B0aW9ucxgLIAEoCzIcLnN5c3RlbS5SZXNw",
            "R2V0U3lzdGVtT3B0aW9uc0gAEj0KFmNtZF9zZXRfc3lzdGVtX29wdGlvbnMY",
            "DCABKAsyGy5zeXN0ZW0uQ21kU2V0U3lzdGVtT3B0aW9uc0gAEj8KF3Jlc3Bf",
            "c2V0X3N5c3RlbV9vcHRpb25zGA0gASgLMhwuc3lzdGVtLlJlc3BTZXRTeXN0",
            "ZW1PcHRpb25zSAASMgoQY21kX3N5c3RlbV9yZXNldBgOIAEoCzIWLnN5c3Rl",
            "bS5DbWRTeXN0ZW1SZXNldEgAEjQKEXJlc3Bfc3lzdGVtX3Jlc2V0GA8gASgL",
            "Mhcuc3lzdGVtLlJlc3BTeXN0ZW1SZXNldEgAEkQKGGNtZF9zeXN0ZW1fbWFj",
            "X2FkZHJlc3NlcxgQIAEoCzIgLnN5c3RlbS5DbWRHZXRTeXN0ZW1NYWNBZGRy",
            "ZXNzZXNIABJGChlyZXNwX3N5c3RlbV9tYWNfYWRkcmVzc2VzGBEgASgLMiEu",
            "c3lzdGVtLlJlc3BHZXRTeXN0ZW1NYWNBZGRyZXNzZXNIAEIJCgdwYXlsb2Fk",
            "KoECChNTeXN0ZW1Db25maWdNc2dUeXBlEhsKF1R5cGVDbWRHZXRTeXN0ZW1P",
            "cHRpb25zEAASHAoYVHlwZVJlc3BHZXRTeXN0ZW1PcHRpb25zEAESGwoXVHlw",
            "ZUNtZFNldFN5c3RlbU9wdGlvbnMQAhIcChhUeXBlUmVzcFNldFN5c3RlbU9w",
            "dGlvbnMQAxIWChJUeXBlQ21kU3lzdGVtUmVzZXQQBBIXChNUeXBlUmVzcFN5",
            "c3RlbVJlc2V0EAUSIAocVHlwZUNtZEdldFN5c3RlbU1hY0FkZHJlc3NlcxAG",
            "EiEKHVR5cGVSZXNwR2V0U3lzdGVtTWFjQWRkcmVzc2VzEAdiBnByb3RvMw=="));
      // The empty array means this descriptor depends on no other proto files. The library matches
      // the GeneratedClrTypeInfo entries to the descriptor's messages by position, so their order
      // must follow the order of the messages in the decoded data. Each entry supplies the CLR
      // type, its parser and its property names. The last entry also names one oneof, "Payload".
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::System.SystemConfigMsgType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::System.CmdGetSystemOptions), global::System.CmdGetSystemOptions.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.RespGetSystemOptions), global::System.RespGetSystemOptions.Parser, new[]{ "HideWebServer", "SecurityModeEnabled", "SecurityThresholdDbm", "AutoUpgrade" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.CmdSetSystemOptions), global::System.CmdSetSystemOptions.Parser, new[]{ "HideWebServer", "SecurityModeEnabled", "SecurityThresholdDbm", "AutoUpgrade" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.RespSetSystemOptions), global::System.RespSetSystemOptions.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.CmdSystemReset), global::System.CmdSystemReset.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.RespSystemReset), global::System.RespSystemReset.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.CmdGetSystemMacAddresses), global::System.CmdGetSystemMacAddresses.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.RespGetSystemMacAddresses), global::System.RespGetSystemMacAddresses.Parser, new[]{ "EthernetMac", "WiFiMac" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::System.SystemConfigPayload), global::System.SystemConfigPayload.Parser, new[]{ "Msg", "CmdGetSystemOptions", "RespGetSystemOptions", "CmdSetSystemOptions", "RespSetSystemOptions", "CmdSystemReset", "RespSystemReset", "CmdSystemMacAddresses", "RespSystemMacAddresses" }, new[]{ "Payload" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// An empty request message with no declared fields. Its whole state is whatever unknown fields
  /// it has read or merged.
  /// </summary>
  public sealed class CmdGetSystemOptions : pb::IMessage<CmdGetSystemOptions>, pb::IBufferMessage {
    /// <summary>
    /// One parser instance is shared by all callers, and it creates a fresh message through the
    /// lambda each time it parses.
    /// </summary>
    private static readonly pb::MessageParser<CmdGetSystemOptions> _parser = new pb::MessageParser<CmdGetSystemOptions>(() => new CmdGetSystemOptions());
    /// <summary>
    /// Stays null until an unrecognised field is read or merged in. The methods below check for
    /// null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<CmdGetSystemOptions> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 works only because this type is the first entry in the reflection class's type
      // list. Reordering that list would change which descriptor is returned.
      get { return global::System.SystemReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CmdGetSystemOptions() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CmdGetSystemOptions(CmdGetSystemOptions other) : this() {
      // Clones the unknown-field set so that the copy and the original do not share one mutable
      // set.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CmdGetSystemOptions Clone() {
      return new CmdGetSystemOptions(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as CmdGetSystemOptions);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(CmdGetSystemOptions other) {
      // A null argument, including a failed cast from the object overload, compares as not equal.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Having no declared fields, two instances are equal exactly when their unknown-field sets
      // are equal, and two null sets also count as equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and changes only when unknown fields are present, so every empty
      // instance hashes to 1, which keeps it consistent with Equals.
      int hash = 1;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces JSON text meant for diagnostics, not a stable serialization format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes the call to the explicit InternalWriteTo below, which writes only
      // the unknown fields.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // The size must match the bytes InternalWriteTo writes, and here that is just the unknown
      // fields, or 0 when there are none.
      int size = 0;
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CmdGetSystemOptions other) {
      // Merging a null message does nothing and does not throw.
      if (other == null) {
        return;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives the loop in InternalMergeFrom below.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. Every tag read falls
      // through to the unknown-field set, because this message declares no fields.
      while ((tag = input.ReadTag()) != 0) {
      _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
  
  }

  /// <summary>
  /// A reply that carries three boolean options and one signed integer. It follows the same write,
  /// size, merge and parse pattern as the request class, and each of its fields is guarded by a
  /// check for the default value.
  /// </summary>
  public sealed class RespGetSystemOptions : pb::IMessage<RespGetSystemOptions>, pb::IBufferMessage {
    private static readonly pb::MessageParser<RespGetSystemOptions> _parser = new pb::MessageParser<RespGetSystemOptions>(() => new RespGetSystemOptions());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<RespGetSystemOptions> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 matches this type's position, second in the reflection class's type list.
      get { return global::System.SystemReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespGetSystemOptions() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespGetSystemOptions(RespGetSystemOptions other) : this() {
      // All four fields are value types, so plain assignment gives an independent copy. Only the
      // unknown-field set needs cloning.
      hideWebServer_ = other.hideWebServer_;
      securityModeEnabled_ = other.securityModeEnabled_;
      securityThresholdDbm_ = other.securityThresholdDbm_;
      autoUpgrade_ = other.autoUpgrade_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespGetSystemOptions Clone() {
      return new RespGetSystemOptions(this);
    }

    /// <summary>Field number for the "HideWebServer" field.</summary>
    public const int HideWebServerFieldNumber = 1;
    private bool hideWebServer_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HideWebServer {
      get { return hideWebServer_; }
      set {
        hideWebServer_ = value;
      }
    }

    /// <summary>Field number for the "SecurityModeEnabled" field.</summary>
    public const int SecurityModeEnabledFieldNumber = 2;
    private bool securityModeEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool SecurityModeEnabled {
      get { return securityModeEnabled_; }
      set {
        securityModeEnabled_ = value;
      }
    }

    /// <summary>Field number for the "SecurityThresholdDbm" field.</summary>
    public const int SecurityThresholdDbmFieldNumber = 3;
    /// <summary>
    /// A signed integer that is written with the zigzag encoding, so small negative values stay
    /// short on the wire.
    /// </summary>
    private int securityThresholdDbm_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SecurityThresholdDbm {
      get { return securityThresholdDbm_; }
      set {
        securityThresholdDbm_ = value;
      }
    }

    /// <summary>Field number for the "AutoUpgrade" field.</summary>
    public const int AutoUpgradeFieldNumber = 4;
    private bool autoUpgrade_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool AutoUpgrade {
      get { return autoUpgrade_; }
      set {
        autoUpgrade_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as RespGetSystemOptions);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(RespGetSystemOptions other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared one by one, and the first difference returns false before the unknown
      // fields are compared.
      if (HideWebServer != other.HideWebServer) return false;
      if (SecurityModeEnabled != other.SecurityModeEnabled) return false;
      if (SecurityThresholdDbm != other.SecurityThresholdDbm) return false;
      if (AutoUpgrade != other.AutoUpgrade) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Fields at their default value are skipped. An instance with all defaults and no unknown
      // fields therefore hashes to 1, the same as a fresh instance, which matches Equals.
      if (HideWebServer != false) hash ^= HideWebServer.GetHashCode();
      if (SecurityModeEnabled != false) hash ^= SecurityModeEnabled.GetHashCode();
      if (SecurityThresholdDbm != 0) hash ^= SecurityThresholdDbm.GetHashCode();
      if (AutoUpgrade != false) hash ^= AutoUpgrade.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 with the varint wire type, calculated as (1 << 3) | 0. A false value is
      // not written at all, so a reader sees it as the default.
      if (HideWebServer != false) {
        output.WriteRawTag(8);
        output.WriteBool(HideWebServer);
      }
      if (SecurityModeEnabled != false) {
        output.WriteRawTag(16);
        output.WriteBool(SecurityModeEnabled);
      }
      if (SecurityThresholdDbm != 0) {
        // Tag 24 is field 3 with the varint wire type, and WriteSInt32 applies the zigzag encoding
        // before writing the varint.
        output.WriteRawTag(24);
        output.WriteSInt32(SecurityThresholdDbm);
      }
      if (AutoUpgrade != false) {
        output.WriteRawTag(32);
        output.WriteBool(AutoUpgrade);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HideWebServer != false) {
        // One byte for tag 8 plus one byte for the encoded bool. This is only counted when the
        // value is true, which keeps it in step with InternalWriteTo.
        size += 1 + 1;
      }
      if (SecurityModeEnabled != false) {
        size += 1 + 1;
      }
      if (SecurityThresholdDbm != 0) {
        // Example: -70 zigzag-encodes to 139, which needs a two-byte varint, so this field adds 1
        // + 2 = 3 bytes. A value of 0 adds nothing because it is not written.
        size += 1 + pb::CodedOutputStream.ComputeSInt32Size(SecurityThresholdDbm);
      }
      if (AutoUpgrade != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(RespGetSystemOptions other) {
      if (other == null) {
        return;
      }
      // Only values that differ from the default are copied. Merging a message whose HideWebServer
      // is false therefore cannot clear a true already held here, and the same holds for each
      // field below.
      if (other.HideWebServer != false) {
        HideWebServer = other.HideWebServer;
      }
      if (other.SecurityModeEnabled != false) {
        SecurityModeEnabled = other.SecurityModeEnabled;
      }
      if (other.SecurityThresholdDbm != 0) {
        SecurityThresholdDbm = other.SecurityThresholdDbm;
      }
      if (other.AutoUpgrade != false) {
        AutoUpgrade = other.AutoUpgrade;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // Tags 8, 16, 24 and 32 map to fields 1 to 4. Any other tag, including a known field number
      // arriving with a different wire type, is kept as an unknown field instead of being dropped.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            HideWebServer = input.ReadBool();
            break;
          }
          case 16: {
            SecurityModeEnabled = input.ReadBool();
            break;
          }
          case 24: {
            // Reads back the zigzag varint written by WriteSInt32, so a negative value round-trips
            // intact.
            SecurityThresholdDbm = input.ReadSInt32();
            break;
          }
          case 32: {
            AutoUpgrade = input.ReadBool();
            break;
          }
        }
      }
    }

  }
  #endregion
}

#endregion Designer generated code
