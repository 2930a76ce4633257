/*
 * Describes one reader or V-Tag gateway as a TenantBusEntity: how to reach it, where it sits,
 * which alerting actions it links to, and its registration and connection state. IsPassiveReader
 * is worked out from the ReaderModel text each time it is read and is never stored.
 */
using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A passive RFID reader or a V-Tag gateway (ReaderModel). DeviceSettings holds "Name=Value|Name=Value" pairs.
    /// </summary>
    public class Reader : TenantBusEntity
    {
        public string Name { get; set; }
        public string ReaderModel { get; set; }
        public bool? RadsModeEnabled { get; set; }
        public string IpAddress { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DeviceSettings { get; set; }
        public string ConnectionStatus { get; set; }
        public string UseWithService { get; set; }
        public double? ValleVikX { get; set; }
        public double? ValleVikY { get; set; }
        public int? ValleVikZ { get; set; }
        public string ValleVikGpsGatewayID { get; set; }
        public long? LocationID { get; set; }
        public long? AssetMovedAlertingActionID { get; set; }
        public long? SecurityIndicationAlertingActionID { get; set; }
        public long? LowBatteryAlertingActionID { get; set; }
        public long? SensorThresholdAlertingActionID { get; set; }
        public long? InnerDirectionAlertingActionID { get; set; }
        public long? OuterDirectionAlertingActionID { get; set; }
        public long? ReaderDisconnectedAlertingActionID { get; set; }
        public long? MapSiteID { get; set; }
        public bool? DeviceRegistered { get; set; }
        public string PhysicalID { get; set; }
        public DateTimeOffset? LastSeen { get; set; }
        public string MqttControlTopic { get; set; }
        /// <summary>
        /// Unlike the optional flags above, BatchMode and UpdateLocation are plain bools, so an
        /// unset value reads as false rather than null.
        /// </summary>
        public bool BatchMode { get; set; }
        public bool UpdateLocation { get; set; }

        /// <summary>
        /// True for the passive RFID reader models, false for the JalreVex V-Tag gateways.
        /// </summary>
        public bool IsPassiveReader
        {
            get
            {
                // The switch compares ReaderModel with the Libs.ReaderModel constants by exact,
                // case-sensitive string equality. A null model falls to default, and so does any
                // unlisted or differently cased one.
                switch (ReaderModel)
                {
                    case Libs.ReaderModel.Alien_9640:
                    case Libs.ReaderModel.Alien_9780:
                    case Libs.ReaderModel.Alien_9650:
                    case Libs.ReaderModel.Alien:
                    case Libs.ReaderModel.Symbol_X400:
                    case Libs.ReaderModel.Impinj_Octane:
                    case Libs.ReaderModel.CSL:
                    case Libs.ReaderModel.Zebra:
                    case Libs.ReaderModel.Generic_LLRP:
                        // A new passive model has to be added to this list, or IsPassiveReader
                        // reports false for it.
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
