// Stand-in for the LLRP toolkit (Org.LLRP.LTK.LLRPV1), which is not served: the message, parameter
// and enumeration types LLRP.cs uses, with the field codes of LLRP 1.0.1 (the EPCglobal standard).
using System;
using System.Collections.Generic;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1.DataType
{
    public class UInt16Array : List<ushort> { }

    /// <summary>A bit string such as an EPC, kept as whole bytes.</summary>
    public class LLRPBitArray
    {
        /// <summary>
        /// With an empty Bytes array, as here by default, ToHexString and ToString both give an
        /// empty string.
        /// </summary>
        public byte[] Bytes = new byte[0];

        public string ToHexString()
        {
            // Holding whole bytes, this class cannot carry a bit count that is not a multiple of
            // eight, which the toolkit's bit array can. The digits come out in upper case: bytes
            // 0x30 0x0A give "30-0A" from BitConverter, then "300A".
            return BitConverter.ToString(Bytes).Replace("-", string.Empty);
        }

        public override string ToString() { return ToHexString(); }
    }
}

namespace Org.LLRP.LTK.LLRPV1
{
    public enum ENUM_ConnectionAttemptStatusType
    {
        Success = 0,
        Failed_A_Reader_Initiated_Connection_Already_Exists = 1,
        Failed_A_Client_Initiated_Connection_Already_Exists = 2,
        Failed_Reason_Other_Than_A_Connection_Already_Exists = 3,
        Another_Connection_Attempted = 4,
    }
    public enum ENUM_ROSpecEventType { Start_Of_ROSpec = 0, End_Of_ROSpec = 1, Preemption_Of_ROSpec = 2 }
    public enum ENUM_GetReaderCapabilitiesRequestedData { All = 0 }
    public enum ENUM_GetReaderConfigRequestedData { All = 0 }
    public enum ENUM_ROSpecState { Disabled = 0, Inactive = 1, Active = 2 }
    public enum ENUM_ROSpecStartTriggerType { Null = 0, Immediate = 1, Periodic = 2, GPI = 3 }
    public enum ENUM_ROSpecStopTriggerType { Null = 0, Duration = 1, GPI_With_Timeout = 2 }
    public enum ENUM_ROReportTriggerType { None = 0, Upon_N_Tags_Or_End_Of_AISpec = 1, Upon_N_Tags_Or_End_Of_ROSpec = 2 }
    public enum ENUM_AISpecStopTriggerType { Null = 0, Duration = 1, GPI_With_Timeout = 2, Tag_Observation = 3 }
    public enum ENUM_AirProtocols { Unspecified = 0, EPCGlobalClass1Gen2 = 1 }
    public enum ENUM_NotificationEventType { Upon_Hopping_To_Next_Channel = 0, GPI_Event = 1, ROSpec_Event = 2 }

    public delegate void delegateReaderEventNotification(MSG_READER_EVENT_NOTIFICATION msg);
    public delegate void delegateRoAccessReport(MSG_RO_ACCESS_REPORT msg);
    public delegate void delegateKeepAlive(MSG_KEEPALIVE msg);

    // ---- messages ----
    public class MSG_KEEPALIVE { }
    public class MSG_KEEPALIVE_ACK { }
    public class MSG_ENABLE_EVENTS_AND_REPORTS { }
    public class MSG_RO_ACCESS_REPORT { public PARAM_TagReportData[] TagReportData; }
    public class MSG_READER_EVENT_NOTIFICATION { public PARAM_ReaderEventNotificationData ReaderEventNotificationData; }
    public class MSG_GET_READER_CAPABILITIES { public ENUM_GetReaderCapabilitiesRequestedData RequestedData; }
    public class MSG_GET_READER_CAPABILITIES_RESPONSE
    {
        public PARAM_LLRPStatus LLRPStatus;
        public PARAM_GeneralDeviceCapabilities GeneralDeviceCapabilities;
        public PARAM_RegulatoryCapabilities RegulatoryCapabilities;
    }
    public class MSG_GET_READER_CONFIG { public ushort AntennaID; public ENUM_GetReaderConfigRequestedData RequestedData; public ushort GPIPortNum; public ushort GPOPortNum; }
    public class MSG_GET_READER_CONFIG_RESPONSE { public PARAM_LLRPStatus LLRPStatus; public PARAM_AntennaConfiguration[] AntennaConfiguration = new PARAM_AntennaConfiguration[0]; }
    public class MSG_SET_READER_CONFIG
    {
        public bool ResetToFactoryDefault;
        public PARAM_ReaderEventNotificationSpec ReaderEventNotificationSpec;
        public PARAM_AntennaConfiguration[] AntennaConfiguration;
        public PARAM_GPOWriteData[] GPOWriteData;
        public PARAM_GPIPortCurrentState[] GPIPortCurrentState;
    }
    public class MSG_SET_READER_CONFIG_RESPONSE { public PARAM_LLRPStatus LLRPStatus; public override string ToString() { return "SET_READER_CONFIG_RESPONSE " + LLRPStatus; } }
    public class MSG_ADD_ROSPEC { public PARAM_ROSpec ROSpec; }
    public class MSG_ADD_ROSPEC_RESPONSE { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_DELETE_ROSPEC { public uint ROSpecID; }
    public class MSG_DELETE_ROSPEC_RESPONSE { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_ENABLE_ROSPEC { public uint ROSpecID; }
    public class MSG_ENABLE_ROSPEC_RESPONSE { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_START_ROSPEC { public uint ROSpecID; }
    public class MSG_START_ROSPEC_RESPONSE { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_STOP_ROSPEC { public uint ROSpecID; }
    public class MSG_STOP_ROSPEC_RESPONSE { public PARAM_LLRPStatus LLRPStatus; }
    public class MSG_ERROR_MESSAGE
    {
        public PARAM_LLRPStatus LLRPStatus;
        public override string ToString() { return "ERROR_MESSAGE " + LLRPStatus; }
    }

    // ---- parameters ----
    public class PARAM_LLRPStatus
    {
        /// <summary>
        /// StatusCode is a bare number here, while the toolkit types it as the ENUM_StatusCode
        /// enumeration. Zero means success in both, so a test against zero reads the same.
        /// </summary>
        public ushort StatusCode;
        public string ErrorDescription;
        public override string ToString() { return "Status " + StatusCode + (string.IsNullOrEmpty(ErrorDescription) ? string.Empty : ": " + ErrorDescription); }
    }
    public class PARAM_GeneralDeviceCapabilities
    {
        public ushort MaxNumberOfAntennaSupported;
        public uint DeviceManufacturerName;
        public uint ModelName;
        public string ReaderFirmwareVersion;
        public PARAM_GPIOCapabilities GPIOCapabilities;
    }
    public class PARAM_GPIOCapabilities { public ushort NumGPIs; public ushort NumGPOs; }
    public class PARAM_RegulatoryCapabilities { public ushort CountryCode; public ushort CommunicationsStandard; public PARAM_UHFBandCapabilities UHFBandCapabilities; }
    public class PARAM_UHFBandCapabilities { public PARAM_TransmitPowerLevelTableEntry[] TransmitPowerLevelTableEntry = new PARAM_TransmitPowerLevelTableEntry[0]; }
    public class PARAM_TransmitPowerLevelTableEntry { public ushort Index; public short TransmitPowerValue; }
    public class PARAM_AntennaConfiguration
    {
        public ushort AntennaID;
        public PARAM_RFReceiver RFReceiver;
        public PARAM_RFTransmitter RFTransmitter;
        public UNION_AirProtocolInventoryCommandSettings AirProtocolInventoryCommandSettings;
    }
    public class PARAM_RFReceiver { public ushort ReceiverSensitivity; }
    public class PARAM_RFTransmitter { public ushort HopTableID; public ushort ChannelIndex; public ushort TransmitPower; }
    public class UNION_AirProtocolInventoryCommandSettings : List<object> { }
    public class PARAM_ReaderEventNotificationSpec { public PARAM_EventNotificationState[] EventNotificationState; }
    public class PARAM_EventNotificationState { public ENUM_NotificationEventType EventType; public bool NotificationState; }
    public class PARAM_GPOWriteData { public ushort GPOPortNumber; public bool GPOData; }
    /// <summary>
    /// State is a plain byte here, while the toolkit types it as the ENUM_GPIPortState enumeration.
    /// </summary>
    public class PARAM_GPIPortCurrentState { public ushort GPIPortNum; public bool Config; public byte State; }
    public class PARAM_ROSpec
    {
        public uint ROSpecID;
        public byte Priority;
        public ENUM_ROSpecState CurrentState;
        public PARAM_ROBoundarySpec ROBoundarySpec;
        public UNION_SpecParameter SpecParameter;
        public PARAM_ROReportSpec ROReportSpec;
    }
    public class PARAM_ROBoundarySpec { public PARAM_ROSpecStartTrigger ROSpecStartTrigger; public PARAM_ROSpecStopTrigger ROSpecStopTrigger; }
    public class PARAM_ROSpecStartTrigger { public ENUM_ROSpecStartTriggerType ROSpecStartTriggerType; }
    public class PARAM_ROSpecStopTrigger { public ENUM_ROSpecStopTriggerType ROSpecStopTriggerType; public uint DurationTriggerValue; }
    public class UNION_SpecParameter : List<object> { }
    public class PARAM_AISpec
    {
        public UInt16Array AntennaIDs;
        public PARAM_AISpecStopTrigger AISpecStopTrigger;
        public PARAM_InventoryParameterSpec[] InventoryParameterSpec;
    }
    public class PARAM_AISpecStopTrigger { public ENUM_AISpecStopTriggerType AISpecStopTriggerType; public uint DurationTrigger; }
    public class PARAM_InventoryParameterSpec { public ushort InventoryParameterSpecID; public ENUM_AirProtocols ProtocolID; }
    public class PARAM_ROReportSpec { public ENUM_ROReportTriggerType ROReportTrigger; public ushort N; public PARAM_TagReportContentSelector TagReportContentSelector; }
    public class PARAM_TagReportContentSelector
    {
        public bool EnableROSpecID, EnableSpecIndex, EnableInventoryParameterSpecID, EnableAntennaID, EnableChannelIndex,
            EnablePeakRSSI, EnableFirstSeenTimestamp, EnableLastSeenTimestamp, EnableTagSeenCount, EnableAccessSpecID;
    }
    public class PARAM_ReaderEventNotificationData
    {
        public PARAM_GPIEvent GPIEvent;
        public PARAM_ROSpecEvent ROSpecEvent;
        public PARAM_ConnectionAttemptEvent ConnectionAttemptEvent;
    }
    public class PARAM_GPIEvent { public ushort GPIPortNumber; public bool GPIEvent; }
    public class PARAM_ROSpecEvent { public ENUM_ROSpecEventType EventType; public uint ROSpecID; }
    public class PARAM_ConnectionAttemptEvent { public ENUM_ConnectionAttemptStatusType Status; }
    public class PARAM_TagReportData
    {
        public List<object> EPCParameter = new List<object>();
        public PARAM_AntennaID AntennaID;
        public PARAM_PeakRSSI PeakRSSI;
    }
    public class PARAM_EPCData { public LLRPBitArray EPC = new LLRPBitArray(); }
    public class PARAM_EPC_96 { public LLRPBitArray EPC = new LLRPBitArray(); }
    public class PARAM_AntennaID { public ushort AntennaID; }
    public class PARAM_PeakRSSI { public sbyte PeakRSSI; }
}
