/*
 * Defines three protocol buffer messages: RespSetConfig and RespSetEnterpriseOptions each carry a
 * Status and a PleaseRetry flag, and CmdSetEnterpriseOptions carries four boolean flags and three
 * byte-string fields. Each class serialises through Google.Protobuf. WriteTo hands the message to
 * the output stream, which calls back into InternalWriteTo, and MergeFrom(CodedInputStream) calls
 * back into InternalMergeFrom, which dispatches on wire tags. A field holding its default value is
 * skipped when writing, sizing, hashing and merging, so a default field and an absent field look
 * the same. Fields whose tags a class does not recognise are kept in _unknownFields and written
 * back out, and each descriptor is looked up in WifiConfigReflection by index.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Melsarel {

  /// <summary>
  /// Response to set configuration
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public sealed partial class RespSetConfig : pb::IMessage<RespSetConfig>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory builds each parsed message with the parameterless constructor,
    /// so OnConstruction runs for parsed instances too.
    /// </summary>
    private static readonly pb::MessageParser<RespSetConfig> _parser = new pb::MessageParser<RespSetConfig>(() => new RespSetConfig());
    /// <summary>
    /// Holds fields read from input whose tags this class does not handle. It stays null until one
    /// arrives, and every method below treats null as having none.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<RespSetConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 picks this type from the file descriptor's message list, which follows declaration
      // order in the schema. Reordering the schema without changing the index would bind the wrong
      // descriptor.
      get { return global::Melsarel.WifiConfigReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface member so that callers holding a plain IMessage reach the same static
      // descriptor.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespSetConfig() {
      // Partial hook; with no implementing part it compiles to nothing, so construction only runs
      // the field initialisers.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespSetConfig(RespSetConfig other) : this() {
      // Copies value fields directly and clones the unknown-field set, so later edits to the
      // copy's unknown fields do not reach the original.
      status_ = other.status_;
      pleaseRetry_ = other.pleaseRetry_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespSetConfig Clone() {
      // Deep copy through the copy constructor above.
      return new RespSetConfig(this);
    }

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 1;
    /// <summary>
    /// Starts at Success, the default. A Success status is never written to the wire and reads back
    /// the same as a message without field 1.
    /// </summary>
    private global::Melsarel.Status status_ = global::Melsarel.Status.Success;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Melsarel.Status Status {
      get { return status_; }
      set {
        status_ = value;
      }
    }

    /// <summary>Field number for the "pleaseRetry" field.</summary>
    public const int PleaseRetryFieldNumber = 2;
    /// <summary>
    /// Defaults to false, and false is likewise left out of the output.
    /// </summary>
    private bool pleaseRetry_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool PleaseRetry {
      get { return pleaseRetry_; }
      set {
        pleaseRetry_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast gives null for any other type, and the typed overload returns false for null.
      return Equals(other as RespSetConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(RespSetConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares the known fields, then the unknown fields, so two messages that differ only in an
      // unrecognised field are unequal.
      if (Status != other.Status) return false;
      if (PleaseRetry != other.PleaseRetry) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only non-default fields, which matches Equals treating default and
      // absent as the same. Example: Status Success and PleaseRetry true give 1 ^ 1 = 0, because
      // true hashes to 1.
      int hash = 1;
      if (Status != global::Melsarel.Status.Success) hash ^= Status.GetHashCode();
      if (PleaseRetry != false) hash ^= PleaseRetry.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON for logs and debugging; it is not a wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // The stream calls back into InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 with varint wire type (1 << 3 | 0), and the enum goes out as its integer
      // value.
      if (Status != global::Melsarel.Status.Success) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Status);
      }
      if (PleaseRetry != false) {
        // Tag 16 is field 2 with varint wire type (2 << 3 | 0), and true encodes as one byte.
        output.WriteRawTag(16);
        output.WriteBool(PleaseRetry);
      }
      if (_unknownFields != null) {
        // Unknown fields go after the known ones, so a message parsed with fields this class lacks
        // writes them back out.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must agree byte for byte with InternalWriteTo, because callers use it for length prefixes
      // and buffer sizes. Each known field costs one tag byte, since field numbers below 16 fit in
      // a one-byte tag.
      int size = 0;
      if (Status != global::Melsarel.Status.Success) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Status);
      }
      if (PleaseRetry != false) {
        // One tag byte plus one byte for the boolean.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(RespSetConfig other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so merging can never reset Status to Success or
      // PleaseRetry to false. To clear a field, set the property directly.
      if (other.Status != global::Melsarel.Status.Success) {
        Status = other.Status;
      }
      if (other.PleaseRetry != false) {
        PleaseRetry = other.PleaseRetry;
      }
      // Combines the unknown fields of both messages.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads to the end of input through InternalMergeFrom. Fields already set are kept unless
      // the input carries a new value for them.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at end of input, which ends the loop. If a field occurs more than once,
      // the setter runs each time and the last value wins.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed here is stored as unknown rather than rejected, including a known
            // field number sent with another wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // Plain cast without a range check, so a number that Status does not define is kept as
            // that raw value.
            Status = (global::Melsarel.Status) input.ReadEnum();
            break;
          }
          case 16: {
            PleaseRetry = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Command to set enterprise options
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public sealed partial class CmdSetEnterpriseOptions : pb::IMessage<CmdSetEnterpriseOptions>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Parser, descriptor and construction follow the same pattern as RespSetConfig.
    /// </summary>
    private static readonly pb::MessageParser<CmdSetEnterpriseOptions> _parser = new pb::MessageParser<CmdSetEnterpriseOptions>(() => new CmdSetEnterpriseOptions());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<CmdSetEnterpriseOptions> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 in the schema's message order; it must move if the schema is reordered.
      get { return global::Melsarel.WifiConfigReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CmdSetEnterpriseOptions() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CmdSetEnterpriseOptions(CmdSetEnterpriseOptions other) : this() {
      // Booleans copy by value. The ByteString fields share instances with the source, which is
      // harmless because ByteString is immutable.
      bEnabled_ = other.bEnabled_;
      bCaCert_ = other.bCaCert_;
      bClientCert_ = other.bClientCert_;
      bUsername_ = other.bUsername_;
      username_ = other.username_;
      anonymousIdentity_ = other.anonymousIdentity_;
      privateKeyPassword_ = other.privateKeyPassword_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CmdSetEnterpriseOptions Clone() {
      return new CmdSetEnterpriseOptions(this);
    }

    /// <summary>Field number for the "bEnabled" field.</summary>
    public const int BEnabledFieldNumber = 1;
    /// <summary>
    /// Fields 1 to 4 are flags that default to false and are written only when true.
    /// </summary>
    private bool bEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool BEnabled {
      get { return bEnabled_; }
      set {
        bEnabled_ = value;
      }
    }

    /// <summary>Field number for the "bCaCert" field.</summary>
    public const int BCaCertFieldNumber = 2;
    private bool bCaCert_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool BCaCert {
      get { return bCaCert_; }
      set {
        bCaCert_ = value;
      }
    }

    /// <summary>Field number for the "bClientCert" field.</summary>
    public const int BClientCertFieldNumber = 3;
    private bool bClientCert_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool BClientCert {
      get { return bClientCert_; }
      set {
        bClientCert_ = value;
      }
    }

    /// <summary>Field number for the "bUsername" field.</summary>
    public const int BUsernameFieldNumber = 4;
    private bool bUsername_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool BUsername {
      get { return bUsername_; }
      set {
        bUsername_ = value;
      }
    }

    /// <summary>Field number for the "username" field.</summary>
    public const int UsernameFieldNumber = 5;
    /// <summary>
    /// The byte fields start as ByteString.Empty and the setter rejects null with CheckNotNull, so
    /// code below reads Length without a null check.
    /// </summary>
    private pb::ByteString username_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString Username {
      get { return username_; }
      set {
        username_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "anonymousIdentity" field.</summary>
    public const int AnonymousIdentityFieldNumber = 6;
    private pb::ByteString anonymousIdentity_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString AnonymousIdentity {
      get { return anonymousIdentity_; }
      set {
        anonymousIdentity_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "privateKeyPassword" field.</summary>
    public const int PrivateKeyPasswordFieldNumber = 7;
    private pb::ByteString privateKeyPassword_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString PrivateKeyPassword {
      get { return privateKeyPassword_; }
      set {
        privateKeyPassword_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as CmdSetEnterpriseOptions);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(CmdSetEnterpriseOptions other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (BEnabled != other.BEnabled) return false;
      if (BCaCert != other.BCaCert) return false;
      if (BClientCert != other.BClientCert) return false;
      if (BUsername != other.BUsername) return false;
      // ByteString equality compares contents, not references.
      if (Username != other.Username) return false;
      if (AnonymousIdentity != other.AnonymousIdentity) return false;
      if (PrivateKeyPassword != other.PrivateKeyPassword) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Each true flag XORs in 1, so pairs cancel. Example: with only BEnabled and BCaCert true,
      // the hash is 1 ^ 1 ^ 1 = 1, the same as an empty message. Equals still tells them apart.
      if (BEnabled != false) hash ^= BEnabled.GetHashCode();
      if (BCaCert != false) hash ^= BCaCert.GetHashCode();
      if (BClientCert != false) hash ^= BClientCert.GetHashCode();
      if (BUsername != false) hash ^= BUsername.GetHashCode();
      // Empty byte strings count as default and stay out of the hash.
      if (Username.Length != 0) hash ^= Username.GetHashCode();
      if (AnonymousIdentity.Length != 0) hash ^= AnonymousIdentity.GetHashCode();
      if (PrivateKeyPassword.Length != 0) hash ^= PrivateKeyPassword.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (BEnabled != false) {
        output.WriteRawTag(8);
        output.WriteBool(BEnabled);
      }
      if (BCaCert != false) {
        output.WriteRawTag(16);
        output.WriteBool(BCaCert);
      }
      if (BClientCert != false) {
        // Tags 24 and 32 are fields 3 and 4, both with varint wire type.
        output.WriteRawTag(24);
        output.WriteBool(BClientCert);
      }
      if (BUsername != false) {
        output.WriteRawTag(32);
        output.WriteBool(BUsername);
      }
      if (Username.Length != 0) {
        // Tag 42 is field 5 with length-delimited wire type (5 << 3 | 2). WriteBytes writes a
        // varint length and then the raw bytes.
        output.WriteRawTag(42);
        output.WriteBytes(Username);
      }
      if (AnonymousIdentity.Length != 0) {
        // Tag 50 is field 6, length-delimited (6 << 3 | 2).
        output.WriteRawTag(50);
        output.WriteBytes(AnonymousIdentity);
      }
      if (PrivateKeyPassword.Length != 0) {
        // Tag 58 is field 7, length-delimited (7 << 3 | 2).
        output.WriteRawTag(58);
        output.WriteBytes(PrivateKeyPassword);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (BEnabled != false) {
        size += 1 + 1;
      }
      if (BCaCert != false) {
        size += 1 + 1;
      }
      if (BClientCert != false) {
        size += 1 + 1;
      }
      if (BUsername != false) {
        size += 1 + 1;
      }
      if (Username.Length != 0) {
        // ComputeBytesSize counts the varint length prefix plus the content. Example: a 5-byte
        // username costs 1 + 1 + 5 = 7, and a 200-byte one needs a two-byte prefix, giving 1 + 2 +
        // 200 = 203.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Username);
      }
      if (AnonymousIdentity.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(AnonymousIdentity);
      }
      if (PrivateKeyPassword.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(PrivateKeyPassword);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CmdSetEnterpriseOptions other) {
      if (other == null) {
        return;
      }
      // Only true flags and non-empty byte strings are copied, so a merge can set these fields but
      // never clear them.
      if (other.BEnabled != false) {
        BEnabled = other.BEnabled;
      }
      if (other.BCaCert != false) {
        BCaCert = other.BCaCert;
      }
      if (other.BClientCert != false) {
        BClientCert = other.BClientCert;
      }
      if (other.BUsername != false) {
        BUsername = other.BUsername;
      }
      if (other.Username.Length != 0) {
        Username = other.Username;
      }
      if (other.AnonymousIdentity.Length != 0) {
        AnonymousIdentity = other.AnonymousIdentity;
      }
      if (other.PrivateKeyPassword.Length != 0) {
        PrivateKeyPassword = other.PrivateKeyPassword;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Loops until ReadTag returns 0 at end of input. A repeated field number overwrites the
      // earlier value.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            BEnabled = input.ReadBool();
            break;
          }
          case 16: {
            BCaCert = input.ReadBool();
            break;
          }
          case 24: {
            BClientCert = input.ReadBool();
            break;
          }
          case 32: {
            BUsername = input.ReadBool();
            break;
          }
          case 42: {
            // ReadBytes reads the length prefix and then that many bytes into a new ByteString,
            // which replaces any earlier value.
            Username = input.ReadBytes();
            break;
          }
          case 50: {
            AnonymousIdentity = input.ReadBytes();
            break;
          }
          case 58: {
            PrivateKeyPassword = input.ReadBytes();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Response to set enterprise options
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public sealed partial class RespSetEnterpriseOptions : pb::IMessage<RespSetEnterpriseOptions>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Same fields and wire layout as RespSetConfig; only the descriptor index differs.
    /// </summary>
    private static readonly pb::MessageParser<RespSetEnterpriseOptions> _parser = new pb::MessageParser<RespSetEnterpriseOptions>(() => new RespSetEnterpriseOptions());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<RespSetEnterpriseOptions> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 in the schema's message order.
      get { return global::Melsarel.WifiConfigReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespSetEnterpriseOptions() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespSetEnterpriseOptions(RespSetEnterpriseOptions other) : this() {
      // Copies both fields and clones the unknown-field set, as in RespSetConfig.
      status_ = other.status_;
      pleaseRetry_ = other.pleaseRetry_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RespSetEnterpriseOptions Clone() {
      return new RespSetEnterpriseOptions(this);
    }

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 1;
    /// <summary>
    /// Default Success, which is omitted when writing and treated as unset when merging.
    /// </summary>
    private global::Melsarel.Status status_ = global::Melsarel.Status.Success;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Melsarel.Status Status {
      get { return status_; }
      set {
        status_ = value;
      }
    }

    /// <summary>Field number for the "pleaseRetry" field.</summary>
    public const int PleaseRetryFieldNumber = 2;
    private bool pleaseRetry_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool PleaseRetry {
      get { return pleaseRetry_; }
      set {
        pleaseRetry_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as RespSetEnterpriseOptions);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(RespSetEnterpriseOptions other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Known fields first, then unknown ones. A single differing unrecognised field makes the
      // messages unequal.
      if (Status != other.Status) return false;
      if (PleaseRetry != other.PleaseRetry) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Only non-default fields feed the XOR, matching how Equals and the writer treat defaults.
      if (Status != global::Melsarel.Status.Success) hash ^= Status.GetHashCode();
      if (PleaseRetry != false) hash ^= PleaseRetry.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 as a varint enum, and tag 16 is field 2 as a varint bool.
      if (Status != global::Melsarel.Status.Success) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Status);
      }
      if (PleaseRetry != false) {
        output.WriteRawTag(16);
        output.WriteBool(PleaseRetry);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Status != global::Melsarel.Status.Success) {
        // Mirrors InternalWriteTo: one tag byte plus the varint size of the enum's integer value.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Status);
      }
      if (PleaseRetry != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(RespSetEnterpriseOptions other) {
      if (other == null) {
        return;
      }
      // Copies only a non-Success status and a true PleaseRetry, so the merge can never turn a
      // flag back to false.
      if (other.Status != global::Melsarel.Status.Success) {
        Status = other.Status;
      }
      if (other.PleaseRetry != false) {
        PleaseRetry = other.PleaseRetry;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads tags until end of input; unlisted tags fall through to the unknown-field set.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // Unchecked cast, so an undefined numeric status survives parsing unchanged.
            Status = (global::Melsarel.Status) input.ReadEnum();
            break;
          }
          case 16: {
            PleaseRetry = input.ReadBool();
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
