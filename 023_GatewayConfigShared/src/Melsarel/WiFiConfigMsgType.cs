/*
 * Declares the protobuf message-type enum for Wi-Fi configuration exchanges, in which each command
 * has an even value and its response takes the next odd value.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Melsarel {

  #region Enums
  /// <summary>
  /// enum for wifi config command
  /// </summary>
  public enum WiFiConfigMsgType {
    /// <summary>
    /// Zero is the protobuf default, so a message whose type field is unset reads as a get-status
    /// command.
    /// </summary>
    [pbr::OriginalName("TypeCmdGetStatus")] TypeCmdGetStatus = 0,
    [pbr::OriginalName("TypeRespGetStatus")] TypeRespGetStatus = 1,
    [pbr::OriginalName("TypeCmdSetConfig")] TypeCmdSetConfig = 2,
    [pbr::OriginalName("TypeRespSetConfig")] TypeRespSetConfig = 3,
    [pbr::OriginalName("TypeCmdApplyConfig")] TypeCmdApplyConfig = 4,
    [pbr::OriginalName("TypeRespApplyConfig")] TypeRespApplyConfig = 5,
    /// <summary>
    /// Set Enterprise options
    /// </summary>
    [pbr::OriginalName("TypeCmdSetEnterpriseOptions")] TypeCmdSetEnterpriseOptions = 6,
    /// <summary>
    /// Response to the enterprise-options command: 6 + 1 = 7 keeps the command/response pairing.
    /// </summary>
    [pbr::OriginalName("TypeRespSetEnterpriseOptions")] TypeRespSetEnterpriseOptions = 7,
  }

  #endregion
}

#endregion Designer generated code
