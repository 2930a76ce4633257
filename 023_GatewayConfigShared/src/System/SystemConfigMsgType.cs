#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace System {

#region Enums
/// <summary>
/// This is declared in namespace System, not Melsarel, so callers must name it through System. Each
/// command is even and its response is the next odd value.
/// </summary>
public enum SystemConfigMsgType {
  [pbr::OriginalName("TypeCmdGetSystemOptions")] TypeCmdGetSystemOptions = 0,
  [pbr::OriginalName("TypeRespGetSystemOptions")] TypeRespGetSystemOptions = 1,
  [pbr::OriginalName("TypeCmdSetSystemOptions")] TypeCmdSetSystemOptions = 2,
  [pbr::OriginalName("TypeRespSetSystemOptions")] TypeRespSetSystemOptions = 3,
  [pbr::OriginalName("TypeCmdSystemReset")] TypeCmdSystemReset = 4,
  [pbr::OriginalName("TypeRespSystemReset")] TypeRespSystemReset = 5,
  [pbr::OriginalName("TypeCmdGetSystemMacAddresses")] TypeCmdGetSystemMacAddresses = 6,
  [pbr::OriginalName("TypeRespGetSystemMacAddresses")] TypeRespGetSystemMacAddresses = 7,
}

#endregion
}
#endregion Designer generated code
