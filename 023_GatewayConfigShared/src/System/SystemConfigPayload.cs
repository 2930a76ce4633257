/*
 * Defines a protobuf message that carries a message-type enum plus at most one of eight command or
 * response sub-messages, held as a oneof. The single object field payload_ and the payloadCase_
 * discriminator are shared by every oneof property. Setting any one of those properties replaces
 * whatever case was active before. Serialization goes through WriteTo and InternalWriteTo, with
 * CalculateSize computing the same bytes in advance. Parsing goes through
 * MergeFrom(CodedInputStream) into InternalMergeFrom, which reads tags until end of input.
 * Equality and hashing look only at the msg field, the active case and its value, and any
 * preserved unknown fields.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace System {

  public sealed class SystemConfigPayload : pb::IMessage<SystemConfigPayload>, pb::IBufferMessage {
    /// <summary>
    /// The factory yields a fresh empty instance for each parse, so parsed messages never share
    /// state.
    /// </summary>
    private static readonly pb::MessageParser<SystemConfigPayload> _parser = new pb::MessageParser<SystemConfigPayload>(() => new SystemConfigPayload());
    /// <summary>
    /// Stays null until an unrecognized tag is read or merged in; size, write and hash paths
    /// null-check it before use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<SystemConfigPayload> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Picks entry 8 of the message types in SystemReflection's file descriptor, so this index
      // depends on message order in that descriptor.
      get { return global::System.SystemReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SystemConfigPayload() {
    }

    /// <summary>
    /// Deep copy: other must be non-null, because its fields are dereferenced straight away.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SystemConfigPayload(SystemConfigPayload other) : this() {
      msg_ = other.msg_;
      // Only the active case is cloned, so the copy gets its own sub-message instance and later
      // edits to either object stay separate.
      switch (other.PayloadCase) {
        case PayloadOneofCase.CmdGetSystemOptions:
          CmdGetSystemOptions = other.CmdGetSystemOptions.Clone();
          break;
        case PayloadOneofCase.RespGetSystemOptions:
          RespGetSystemOptions = other.RespGetSystemOptions.Clone();
          break;
        case PayloadOneofCase.CmdSetSystemOptions:
          CmdSetSystemOptions = other.CmdSetSystemOptions.Clone();
          break;
        case PayloadOneofCase.RespSetSystemOptions:
          RespSetSystemOptions = other.RespSetSystemOptions.Clone();
          break;
        case PayloadOneofCase.CmdSystemReset:
          CmdSystemReset = other.CmdSystemReset.Clone();
          break;
        case PayloadOneofCase.RespSystemReset:
          RespSystemReset = other.RespSystemReset.Clone();
          break;
        case PayloadOneofCase.CmdSystemMacAddresses:
          CmdSystemMacAddresses = other.CmdSystemMacAddresses.Clone();
          break;
        case PayloadOneofCase.RespSystemMacAddresses:
          RespSystemMacAddresses = other.RespSystemMacAddresses.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SystemConfigPayload Clone() {
      return new SystemConfigPayload(this);
    }

    /// <summary>Field number for the "msg" field.</summary>
    public const int MsgFieldNumber = 1;
    /// <summary>
    /// Defaults to the enum's zero value, which is treated as unset and never written to the wire.
    /// </summary>
    private global::System.SystemConfigMsgType msg_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.SystemConfigMsgType Msg {
      get { return msg_; }
      set {
        // No range check is made; parsing casts the raw wire integer, so values outside the
        // declared enum members are kept as they are.
        msg_ = value;
      }
    }

    /// <summary>Field number for the "cmd_get_system_options" field.</summary>
    public const int CmdGetSystemOptionsFieldNumber = 10;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.CmdGetSystemOptions CmdGetSystemOptions {
      // Returns null whenever another case, or none, is active, even though payload_ may hold a
      // different object.
      get { return payloadCase_ == PayloadOneofCase.CmdGetSystemOptions ? (global::System.CmdGetSystemOptions) payload_ : null; }
      set {
        payload_ = value;
        // Assigning null clears the whole oneof to None, even when a different case was active.
        // Assigning a value discards any previously active case.
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdGetSystemOptions;
      }
    }

    /// <summary>Field number for the "resp_get_system_options" field.</summary>
    public const int RespGetSystemOptionsFieldNumber = 11;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.RespGetSystemOptions RespGetSystemOptions {
      get { return payloadCase_ == PayloadOneofCase.RespGetSystemOptions ? (global::System.RespGetSystemOptions) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespGetSystemOptions;
      }
    }

    /// <summary>Field number for the "cmd_set_system_options" field.</summary>
    public const int CmdSetSystemOptionsFieldNumber = 12;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.CmdSetSystemOptions CmdSetSystemOptions {
      get { return payloadCase_ == PayloadOneofCase.CmdSetSystemOptions ? (global::System.CmdSetSystemOptions) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdSetSystemOptions;
      }
    }

    /// <summary>Field number for the "resp_set_system_options" field.</summary>
    public const int RespSetSystemOptionsFieldNumber = 13;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.RespSetSystemOptions RespSetSystemOptions {
      get { return payloadCase_ == PayloadOneofCase.RespSetSystemOptions ? (global::System.RespSetSystemOptions) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespSetSystemOptions;
      }
    }

    /// <summary>Field number for the "cmd_system_reset" field.</summary>
    public const int CmdSystemResetFieldNumber = 14;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.CmdSystemReset CmdSystemReset {
      get { return payloadCase_ == PayloadOneofCase.CmdSystemReset ? (global::System.CmdSystemReset) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdSystemReset;
      }
    }

    /// <summary>Field number for the "resp_system_reset" field.</summary>
    public const int RespSystemResetFieldNumber = 15;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.RespSystemReset RespSystemReset {
      get { return payloadCase_ == PayloadOneofCase.RespSystemReset ? (global::System.RespSystemReset) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespSystemReset;
      }
    }

    /// <summary>Field number for the "cmd_system_mac_addresses" field.</summary>
    public const int CmdSystemMacAddressesFieldNumber = 16;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.CmdGetSystemMacAddresses CmdSystemMacAddresses {
      get { return payloadCase_ == PayloadOneofCase.CmdSystemMacAddresses ? (global::System.CmdGetSystemMacAddresses) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdSystemMacAddresses;
      }
    }

    /// <summary>Field number for the "resp_system_mac_addresses" field.</summary>
    public const int RespSystemMacAddressesFieldNumber = 17;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::System.RespGetSystemMacAddresses RespSystemMacAddresses {
      get { return payloadCase_ == PayloadOneofCase.RespSystemMacAddresses ? (global::System.RespGetSystemMacAddresses) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespSystemMacAddresses;
      }
    }

    /// <summary>
    /// Holds the single active sub-message; its runtime type is known only through payloadCase_,
    /// and the getters cast it accordingly.
    /// </summary>
    private object payload_;
    /// <summary>Enum of possible cases for the "payload" oneof.</summary>
    public enum PayloadOneofCase {
      None = 0,
      CmdGetSystemOptions = 10,
      RespGetSystemOptions = 11,
      CmdSetSystemOptions = 12,
      RespSetSystemOptions = 13,
      CmdSystemReset = 14,
      RespSystemReset = 15,
      CmdSystemMacAddresses = 16,
      RespSystemMacAddresses = 17,
    }
    private PayloadOneofCase payloadCase_ = PayloadOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PayloadOneofCase PayloadCase {
      get { return payloadCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayload() {
      // Clears both the discriminator and the object, so no stale sub-message stays referenced.
      payloadCase_ = PayloadOneofCase.None;
      payload_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A non-SystemConfigPayload argument becomes null through the as-cast and so compares
      // unequal.
      return Equals(other as SystemConfigPayload);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(SystemConfigPayload other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Inactive cases read as null on both sides and pass the comparisons below. Only the active
      // case's sub-message equality decides the result.
      if (Msg != other.Msg) return false;
      if (!object.Equals(CmdGetSystemOptions, other.CmdGetSystemOptions)) return false;
      if (!object.Equals(RespGetSystemOptions, other.RespGetSystemOptions)) return false;
      if (!object.Equals(CmdSetSystemOptions, other.CmdSetSystemOptions)) return false;
      if (!object.Equals(RespSetSystemOptions, other.RespSetSystemOptions)) return false;
      if (!object.Equals(CmdSystemReset, other.CmdSystemReset)) return false;
      if (!object.Equals(RespSystemReset, other.RespSystemReset)) return false;
      if (!object.Equals(CmdSystemMacAddresses, other.CmdSystemMacAddresses)) return false;
      if (!object.Equals(RespSystemMacAddresses, other.RespSystemMacAddresses)) return false;
      if (PayloadCase != other.PayloadCase) return false;
      // The static object.Equals treats two null unknown-field sets as equal and one null against
      // a non-null set as unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Example: with Msg at its default and no payload, hash is 1 ^ 0 = 1. Only the active case's
      // hash is mixed in, followed by the case number, so equal messages produce equal hashes.
      int hash = 1;
      if (Msg != default(global::System.SystemConfigMsgType)) hash ^= Msg.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.CmdGetSystemOptions) hash ^= CmdGetSystemOptions.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.RespGetSystemOptions) hash ^= RespGetSystemOptions.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.CmdSetSystemOptions) hash ^= CmdSetSystemOptions.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.RespSetSystemOptions) hash ^= RespSetSystemOptions.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.CmdSystemReset) hash ^= CmdSystemReset.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.RespSystemReset) hash ^= RespSystemReset.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.CmdSystemMacAddresses) hash ^= CmdSystemMacAddresses.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.RespSystemMacAddresses) hash ^= RespSystemMacAddresses.GetHashCode();
      hash ^= (int) payloadCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo through IBufferMessage.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is field 1 with wire type 0 (varint), since (1 << 3) | 0 = 8. A zero enum value is
      // skipped, so it reads back as the default.
      if (Msg != default(global::System.SystemConfigMsgType)) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Msg);
      }
      if (payloadCase_ == PayloadOneofCase.CmdGetSystemOptions) {
        // Tag 82 is (10 << 3) | 2: field 10 as a length-delimited message. Tags 90 to 122 follow
        // the same rule for fields 11 to 15.
        output.WriteRawTag(82);
        output.WriteMessage(CmdGetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.RespGetSystemOptions) {
        output.WriteRawTag(90);
        output.WriteMessage(RespGetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.CmdSetSystemOptions) {
        output.WriteRawTag(98);
        output.WriteMessage(CmdSetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.RespSetSystemOptions) {
        output.WriteRawTag(106);
        output.WriteMessage(RespSetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.CmdSystemReset) {
        output.WriteRawTag(114);
        output.WriteMessage(CmdSystemReset);
      }
      if (payloadCase_ == PayloadOneofCase.RespSystemReset) {
        output.WriteRawTag(122);
        output.WriteMessage(RespSystemReset);
      }
      if (payloadCase_ == PayloadOneofCase.CmdSystemMacAddresses) {
        // Field 16 gives tag (16 << 3) | 2 = 130. That does not fit in one varint byte, so it is
        // written as the two bytes 130, 1 (low seven bits 2 plus the continuation bit, then 130 >>
        // 7 = 1).
        output.WriteRawTag(130, 1);
        output.WriteMessage(CmdSystemMacAddresses);
      }
      if (payloadCase_ == PayloadOneofCase.RespSystemMacAddresses) {
        output.WriteRawTag(138, 1);
        output.WriteMessage(RespSystemMacAddresses);
      }
      if (_unknownFields != null) {
        // Unknown fields are re-emitted after the known ones, so data from unrecognized tags
        // survives a parse-and-write round trip.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must add up exactly the bytes that InternalWriteTo emits; any change to one side needs the
      // matching change on the other.
      int size = 0;
      if (Msg != default(global::System.SystemConfigMsgType)) {
        // The tag for field 1 costs one byte, plus the varint size of the enum value.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Msg);
      }
      if (payloadCase_ == PayloadOneofCase.CmdGetSystemOptions) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CmdGetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.RespGetSystemOptions) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(RespGetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.CmdSetSystemOptions) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CmdSetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.RespSetSystemOptions) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(RespSetSystemOptions);
      }
      if (payloadCase_ == PayloadOneofCase.CmdSystemReset) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CmdSystemReset);
      }
      if (payloadCase_ == PayloadOneofCase.RespSystemReset) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(RespSystemReset);
      }
      if (payloadCase_ == PayloadOneofCase.CmdSystemMacAddresses) {
        // Fields 16 and 17 have tags 130 and 138, which need two varint bytes each, unlike the
        // one-byte tags of fields 10 to 15.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(CmdSystemMacAddresses);
      }
      if (payloadCase_ == PayloadOneofCase.RespSystemMacAddresses) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(RespSystemMacAddresses);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(SystemConfigPayload other) {
      // A null source is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // A default Msg in the source never overwrites this one, so merging cannot reset Msg to
      // zero.
      if (other.Msg != default(global::System.SystemConfigMsgType)) {
        Msg = other.Msg;
      }
      // If the source's case differs from this message's case, the getter here returns null, a new
      // instance is created, and its setter replaces the old case. If the cases match, the
      // sub-messages are merged field by field.
      switch (other.PayloadCase) {
        case PayloadOneofCase.CmdGetSystemOptions:
          if (CmdGetSystemOptions == null) {
            CmdGetSystemOptions = new global::System.CmdGetSystemOptions();
          }
          CmdGetSystemOptions.MergeFrom(other.CmdGetSystemOptions);
          break;
        case PayloadOneofCase.RespGetSystemOptions:
          if (RespGetSystemOptions == null) {
            RespGetSystemOptions = new global::System.RespGetSystemOptions();
          }
          RespGetSystemOptions.MergeFrom(other.RespGetSystemOptions);
          break;
        case PayloadOneofCase.CmdSetSystemOptions:
          if (CmdSetSystemOptions == null) {
            CmdSetSystemOptions = new global::System.CmdSetSystemOptions();
          }
          CmdSetSystemOptions.MergeFrom(other.CmdSetSystemOptions);
          break;
        case PayloadOneofCase.RespSetSystemOptions:
          if (RespSetSystemOptions == null) {
            RespSetSystemOptions = new global::System.RespSetSystemOptions();
          }
          RespSetSystemOptions.MergeFrom(other.RespSetSystemOptions);
          break;
        case PayloadOneofCase.CmdSystemReset:
          if (CmdSystemReset == null) {
            CmdSystemReset = new global::System.CmdSystemReset();
          }
          CmdSystemReset.MergeFrom(other.CmdSystemReset);
          break;
        case PayloadOneofCase.RespSystemReset:
          if (RespSystemReset == null) {
            RespSystemReset = new global::System.RespSystemReset();
          }
          RespSystemReset.MergeFrom(other.RespSystemReset);
          break;
        case PayloadOneofCase.CmdSystemMacAddresses:
          if (CmdSystemMacAddresses == null) {
            CmdSystemMacAddresses = new global::System.CmdGetSystemMacAddresses();
          }
          CmdSystemMacAddresses.MergeFrom(other.CmdSystemMacAddresses);
          break;
        case PayloadOneofCase.RespSystemMacAddresses:
          if (RespSystemMacAddresses == null) {
            RespSystemMacAddresses = new global::System.RespGetSystemMacAddresses();
          }
          RespSystemMacAddresses.MergeFrom(other.RespSystemMacAddresses);
          break;
      }

      // Combines both unknown-field sets, keeping this one's existing entries as well as the
      // source's.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom, which merges into the current contents instead of
      // replacing them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not matched below, including a known field number arriving with an
            // unexpected wire type (for example 80, field 10 as a varint), is stored in unknown
            // fields rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Msg = (global::System.SystemConfigMsgType) input.ReadEnum();
            break;
          }
          case 82: {
            global::System.CmdGetSystemOptions subBuilder = new global::System.CmdGetSystemOptions();
            // When the same case appears more than once in the input, the earlier value is merged
            // into the new builder, so later occurrences add to it rather than replace it. A
            // different case read later replaces the current one.
            if (payloadCase_ == PayloadOneofCase.CmdGetSystemOptions) {
              subBuilder.MergeFrom(CmdGetSystemOptions);
            }
            input.ReadMessage(subBuilder);
            // Assigning through the setter also updates payloadCase_, so the last oneof field read
            // decides the active case.
            CmdGetSystemOptions = subBuilder;
            break;
          }
          case 90: {
            global::System.RespGetSystemOptions subBuilder = new global::System.RespGetSystemOptions();
            if (payloadCase_ == PayloadOneofCase.RespGetSystemOptions) {
              subBuilder.MergeFrom(RespGetSystemOptions);
            }
            input.ReadMessage(subBuilder);
            RespGetSystemOptions = subBuilder;
            break;
          }
          case 98: {
            global::System.CmdSetSystemOptions subBuilder = new global::System.CmdSetSystemOptions();
            if (payloadCase_ == PayloadOneofCase.CmdSetSystemOptions) {
              subBuilder.MergeFrom(CmdSetSystemOptions);
            }
            input.ReadMessage(subBuilder);
            CmdSetSystemOptions = subBuilder;
            break;
          }
          case 106: {
            global::System.RespSetSystemOptions subBuilder = new global::System.RespSetSystemOptions();
            if (payloadCase_ == PayloadOneofCase.RespSetSystemOptions) {
              subBuilder.MergeFrom(RespSetSystemOptions);
            }
            input.ReadMessage(subBuilder);
            RespSetSystemOptions = subBuilder;
            break;
          }
          case 114: {
            global::System.CmdSystemReset subBuilder = new global::System.CmdSystemReset();
            if (payloadCase_ == PayloadOneofCase.CmdSystemReset) {
              subBuilder.MergeFrom(CmdSystemReset);
            }
            input.ReadMessage(subBuilder);
            CmdSystemReset = subBuilder;
            break;
          }
          case 122: {
            global::System.RespSystemReset subBuilder = new global::System.RespSystemReset();
            if (payloadCase_ == PayloadOneofCase.RespSystemReset) {
              subBuilder.MergeFrom(RespSystemReset);
            }
            input.ReadMessage(subBuilder);
            RespSystemReset = subBuilder;
            break;
          }
          // ReadTag returns the decoded varint, so the two wire bytes 130, 1 arrive here as the
          // single value 130.
          case 130: {
            global::System.CmdGetSystemMacAddresses subBuilder = new global::System.CmdGetSystemMacAddresses();
            if (payloadCase_ == PayloadOneofCase.CmdSystemMacAddresses) {
              subBuilder.MergeFrom(CmdSystemMacAddresses);
            }
            input.ReadMessage(subBuilder);
            CmdSystemMacAddresses = subBuilder;
            break;
          }
          // Tag 138 is (17 << 3) | 2. Like case 130, it was written as two bytes but is matched as
          // one decoded value.
          case 138: {
            global::System.RespGetSystemMacAddresses subBuilder = new global::System.RespGetSystemMacAddresses();
            if (payloadCase_ == PayloadOneofCase.RespSystemMacAddresses) {
              subBuilder.MergeFrom(RespSystemMacAddresses);
            }
            input.ReadMessage(subBuilder);
            RespSystemMacAddresses = subBuilder;
            break;
          }
        }
      }
    }

  }
}
