/*
 * Declares the protobuf enum of Wi-Fi authentication modes in namespace Melsarel, from open
 * through WPA3.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Melsarel {

#region Enums
public enum WifiAuthMode {
  [pbr::OriginalName("Open")] Open = 0,
  /// <summary>
  /// OriginalName keeps the proto spelling, such as WPA_PSK, while the C# member uses the
  /// PascalCase form WpaPsk.
  /// </summary>
  [pbr::OriginalName("WEP")] Wep = 1,
  [pbr::OriginalName("WPA_PSK")] WpaPsk = 2,
  [pbr::OriginalName("WPA2_PSK")] Wpa2Psk = 3,
  [pbr::OriginalName("WPA_WPA2_PSK")] WpaWpa2Psk = 4,
  [pbr::OriginalName("WPA2_ENTERPRISE")] Wpa2Enterprise = 5,
  [pbr::OriginalName("WIFI_AUTH_WPA3_PSK")] WifiAuthWpa3Psk = 6,
  [pbr::OriginalName("WIFI_AUTH_WPA2_WPA3_PSK")] WifiAuthWpa2Wpa3Psk = 7,
}

#endregion
}
#endregion Designer generated code
