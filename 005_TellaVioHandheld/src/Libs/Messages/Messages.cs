using Plugin.BLE.Abstractions.Contracts;
using TellaVio.Entities;

namespace TellaVio.Handheld.Libs.Messages
{
    /// <summary>A note for the user: errors as an alert, the rest shown for Duration milliseconds.</summary>
    public class NotifyMessage
    {
        public NotifyMessage(string notifyText, bool error = false, string title = null, int delayMs = 7000)
        {
            NotifyText = notifyText;
            IsError = error;
            Title = title;
            Duration = delayMs;
        }

        public string NotifyText { get; }
        public bool IsError { get; }
        public string Title { get; }
        public int Duration { get; }
    }

    /// <summary>Asks App to sync, asking the user first (with Message, or the usual question) when Confirm is set.</summary>
    public class PerformSyncMessage
    {
        public PerformSyncMessage(bool confirm) : this(null, confirm) { }

        public PerformSyncMessage(string message, bool confirm)
        {
            Message = message;
            Confirm = confirm;
        }

        public string Message { get; }
        public bool Confirm { get; }
    }

    /// <summary>Setup is done; Wait delays the first sign-in or sync.</summary>
    public class ApplicationConfiguredMessage
    {
        public ApplicationConfiguredMessage(bool wait) { Wait = wait; }
        public bool Wait { get; }
    }

    /// <summary>A scanner asks to be connected over BLE: the device whose advertisement record is AdvRecordHex.</summary>
    public class ConnectBleDeviceMessage
    {
        public ConnectBleDeviceMessage(string deviceType, string advRecordHex, bool requestReconnect)
        {
            DeviceType = deviceType;
            AdvRecordHex = advRecordHex;
            RequestReconnect = requestReconnect;
        }

        public string DeviceType { get; }
        public string AdvRecordHex { get; }
        public bool RequestReconnect { get; }
    }

    public class BleDeviceConnectedMessage
    {
        public BleDeviceConnectedMessage(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class BleDeviceDisconnectedMessage
    {
    }

    public class ScannerConnectedMessage
    {
    }

    public class ScannerDisconnectedMessage
    {
    }

    /// <summary>Settings.ScannerDevice changed: App swaps the scanner.</summary>
    public class UpdateScannerMessage
    {
    }

    public class ScannerUpdatedMessage
    {
    }

    public class ConnectionModeChangeMessage
    {
    }

    public class CancelProgressMessage
    {
    }

    /// <summary>Asks the host for a permission group (Code 199: location, which BLE scanning needs).</summary>
    public class RequestPermissionMessage
    {
        public RequestPermissionMessage(string reason, int code)
        {
            Reason = reason;
            Code = code;
        }

        public string Reason { get; }
        public int Code { get; }
    }

    public class RequestPermissionResponseMessage
    {
        public RequestPermissionResponseMessage(bool granted, int code)
        {
            Granted = granted;
            Code = code;
        }

        public bool Granted { get; }
        public int Code { get; }
    }

    /// <summary>Shows a tag's position on the host's map.</summary>
    public class MapItemMessage
    {
        public MapItemMessage(string tagId, double latitude, double longitude)
        {
            TagID = tagId;
            Latitude = latitude;
            this.longitude = longitude;
        }

        public string TagID { get; }
        public double Latitude { get; }
        public double longitude { get; }
    }

    public class FindTagMessage
    {
    }

    public class AssetUpdatedMessage
    {
        public AssetUpdatedMessage(Asset asset) { Asset = asset; }
        public Asset Asset { get; }
    }

    public class LocationUpdatedMessage
    {
        public LocationUpdatedMessage(Location location) { Location = location; }
        public Location Location { get; }
    }

    public class FixedValleVikUpdatedMessage
    {
        public FixedValleVikUpdatedMessage(FixedValleVik fixedValleVik) { FixedValleVik = fixedValleVik; }
        public FixedValleVik FixedValleVik { get; }
    }
}
