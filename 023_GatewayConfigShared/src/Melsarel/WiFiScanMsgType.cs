/*
 * Declares the protobuf enum naming each Wi-Fi scan message as a command or its response.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Melsarel {

#region Enums
public enum WiFiScanMsgType {
  /// <summary>
  /// Each command is even and its response is the next odd value, as with start (0, 1) and result
  /// (4, 5).
  /// </summary>
  [pbr::OriginalName("TypeCmdScanStart")] TypeCmdScanStart = 0,
  [pbr::OriginalName("TypeRespScanStart")] TypeRespScanStart = 1,
  [pbr::OriginalName("TypeCmdScanStatus")] TypeCmdScanStatus = 2,
  [pbr::OriginalName("TypeRespScanStatus")] TypeRespScanStatus = 3,
  [pbr::OriginalName("TypeCmdScanResult")] TypeCmdScanResult = 4,
  [pbr::OriginalName("TypeRespScanResult")] TypeRespScanResult = 5,
}

#endregion
}
#endregion Designer generated code
