/*
 * Declares three protobuf enums in namespace Melsarel for Wi-Fi outcomes: why a connection failed,
 * a station's connection state, and an overall success or failure status.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Melsarel {

#region Enums
public enum WifiConnectFailedReason {
  /// <summary>
  /// Zero is the proto3 default, so an unset reason field reads as AuthError.
  /// </summary>
  [pbr::OriginalName("AuthError")] AuthError = 0,
  [pbr::OriginalName("NetworkNotFound")] NetworkNotFound = 1,
}

public enum WifiStationState {
  [pbr::OriginalName("Connected")] Connected = 0,
  [pbr::OriginalName("Connecting")] Connecting = 1,
  [pbr::OriginalName("Disconnected")] Disconnected = 2,
  [pbr::OriginalName("ConnectionFailed")] ConnectionFailed = 3,
}

public enum WifiStatus {
  [pbr::OriginalName("WifiSuccess")] WifiSuccess = 0,
  [pbr::OriginalName("WifiFailure")] WifiFailure = 1,
}

#endregion
}
#endregion Designer generated code
