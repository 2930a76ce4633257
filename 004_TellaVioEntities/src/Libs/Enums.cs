/*
 * Classes of named string constants used in place of enums, each value being display text rather
 * than the identifier. Five of them also return a List<string> that is built afresh on every call,
 * through either a List property or a GetList method, so a caller can change its copy without
 * affecting later callers. Those lists are written out by hand and several skip or reorder
 * constants. Adding a constant therefore does not put it in a list unless the list is edited too.
 */
using System.Collections.Generic;

namespace TellaVio.Entities.Libs
{
    public class DeviceAttachmentPort
    {
        public const string COM_Port = "COM Port";
        public const string Networx = "Networx";
        public const string Network = "Network";
        public const string USB = "USB";
        public const string Windows_Print_Spooler = "Windows Print Spooler";
        public const string Bartender_Print_Spooler = "Bartender Print Spooler";
        public const string Other = "Other";

        /// <summary>
        /// Six of the seven constants: the Networx constant is left out, and the second
        /// print-spooler constant is listed first although it is declared after the first.
        /// </summary>
        public static List<string> List
        {
            get
            {
                var list = new List<string>
                {
                    Bartender_Print_Spooler,
                    Windows_Print_Spooler,
                    COM_Port,
                    Network,
                    USB,
                    Other
                };
                return list;
            }
        }
    }

    public class Direction
    {
        public const string In = "In";
        public const string Out = "Out";
        public const string None = "None";
    }

    public class GPOState
    {
        /// <summary>
        /// Values are "High" and "Low", not the upper-case identifiers.
        /// </summary>
        public const string HIGH = "High";
        public const string LOW = "Low";
    }

    public class EventType
    {
        public const string AssetUnseenTimeout = "Asset Unseen Timeout";
        public const string AssetSecurityIndication = "Security Indication";
        public const string AssetMoved = "Asset Moved";
        public const string UserRead = "User Badge Read";
        public const string SensorThresholdExceeded = "Sensor Threshold Exceeded";
        public const string LowBattery = "Low Battery";
        public const string BoxDeparture = "Box Departure";
        /// <summary>
        /// Value and identifier differ here: ConfigurationIssue holds "V-Tag Configuration", as
        /// AssetSecurityIndication holds "Security Indication" and UserRead holds "User Badge
        /// Read".
        /// </summary>
        public const string ConfigurationIssue = "V-Tag Configuration";
        public const string ReaderDisconnection = "Reader Disconnection";

        /// <summary>
        /// Eight entries: ReaderDisconnection is not offered, and AssetMoved comes before
        /// AssetSecurityIndication, unlike the declarations.
        /// </summary>
        public static List<string> List
        {
            get
            {
                var list = new List<string>
                {
                    AssetUnseenTimeout,
                    AssetMoved,
                    AssetSecurityIndication,
                    SensorThresholdExceeded, 
                    LowBattery,
                    UserRead,
                    BoxDeparture,
                    ConfigurationIssue
                };
                return list;
            }
        }
    }

    public class MaintenanceSchedule
    {
        public const string NOMAINTENANCE = "No Maintenance";
        public const string PERIODIC = "Periodic";
        public const string SINGLEEVENT = "Single Event";
    }

    public class ReaderModel
    {
        public const string Alien_9640 = "Alien 9640";
        public const string Alien_9780 = "Alien 9780";
        public const string Alien_9650 = "Alien 9650";
        public const string Alien = "Alien";

        public const string Symbol_X400 = "Symbol X400";
        public const string Impinj_Octane = "Impinj Octane";

        public const string CSL = "Convergent Systems Limited";
        
        public const string Zebra = "Zebra";

        public const string JalreVex_VG100_1 = "JalreVex VG100-1";
        public const string JalreVex_VG200_1 = "JalreVex VG200-1";
        /// <summary>
        /// Its value starts with "Simulated", so a prefix test that matches the plain VG100-1 value
        /// would miss this one.
        /// </summary>
        public const string JalreVex_SIMULATEDVG100_1 = "Simulated JalreVex VG100-1";
        public const string JalreVex_VGGPS200_1 = "JalreVex VGGPS200-1";
        public const string JalreVex_BLE = "JalreVex BLE";

        public const string Generic_LLRP = "LLRP";

        /// <summary>
        /// Only some of the models are offered here. Alien, Impinj_Octane is in, but the generic
        /// Alien, the JalreVex models other than VG100-1 and the simulated reader are not.
        /// </summary>
        public static List<string> List
        {
            get
            {
                var list = new List<string>
                {
                    Alien_9640,
                    Alien_9780,
                    Alien_9650,
                    CSL,
                    Generic_LLRP,
                    Impinj_Octane,
                    JalreVex_VG100_1,
                    Symbol_X400,
                    Zebra
                };
                return list;
            }
        }
    }

    public class PositionReportingMode
    {
        /// <summary>
        /// Unlike most classes here, these values are upper case and identical to the identifiers.
        /// </summary>
        public const string EXACT = "EXACT";
        public const string OFFSET = "OFFSET";
    }

    public class SensorThresholdType
    {
        /// <summary>
        /// The "°C" values contain a non-ASCII degree sign, so they only match text that is stored
        /// and read in a Unicode-capable encoding.
        /// </summary>
        public const string Temperature_Upper_DegC = "Temperature Upper (°C)";
        public const string Temperature_Lower_DegC = "Temperature Lower (°C)";
        public const string Battery_Upper_Volts = "Battery Upper (V)";
        public const string Battery_Lower_Volts = "Battery Lower (V)";
        public const string Light_Level_Upper_Lux = "Light Level Upper (Lx)";
        public const string Acceleration_Upper_G = "Acceleration Upper (g)";

        /// <summary>
        /// Returns a new list on each call, one entry per threshold.
        /// </summary>
        public static List<string> GetList()
        {
            var list = new List<string>();
            // Covers all six constants, but moves Acceleration_Upper_G to third place, ahead of
            // the battery entries.
            list.AddRange(new string[] { Temperature_Upper_DegC, Temperature_Lower_DegC, Acceleration_Upper_G, 
                Battery_Upper_Volts, Battery_Lower_Volts, Light_Level_Upper_Lux });
            return list;
        }
    }

    public class ReportingInterval
    {
        public const string Any = "Any";
        public const string FifteenMinutes = "15 Minutes";
        public const string ThirtyMinutes = "30 Minutes";
        public const string OneHour = "1 Hour";
        public const string TwoHours = "2 Hours";
        public const string FourHours = "4 Hours";
        public const string SixHours = "6 Hours";
        public const string TwelveHours = "12 Hours";
        public const string TwentyFourHours = "24 Hours";

        public static List<string> GetList()
        {
            var list = new List<string>();
            // All nine values in declaration order: Any first, then durations from 15 minutes to
            // 24 hours. They are labels, not numbers, so sorting them as strings puts "12 Hours"
            // before "15 Minutes" and "2 Hours" and loses this order.
            list.AddRange(new string[] {Any, FifteenMinutes, ThirtyMinutes, OneHour, TwoHours, FourHours,
                                        SixHours, TwelveHours,     TwentyFourHours });
            return list;
        }
    }

    public class SysuserType
    {
        public const string VIEWONLY = "View Only";
        /// <summary>
        /// This value contains commas, so a comma-joined string of user types would not split back
        /// into the same values.
        /// </summary>
        public const string CREATEEDITDELETE = "Create, Edit, Delete";
        public const string CREATEEDIT = "Create, Edit";
    }

    public class PrintMethod
    {
        public const string File = "File";
        public const string Bartender = "Bartender";
    }
}
