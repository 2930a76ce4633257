/*
 * Holds one alarm as a flat row whose tag, reader, asset and alerting action are kept as text
 * rather than as keys.
 */
namespace TellaVio.Entities
{
    public class Alarm : TenantBusEntity
    {
        public string RfidTag { get; set; }
        public string ValleVikID { get; set; }
        public string ReaderName { get; set; }
        public string ReaderLocation { get; set; }
        public string AssetName { get; set; }
        public string AssetDescription { get; set; }
        public string AlertingActionName { get; set; }
        public string EventType { get; set; }
        public string ThresholdType { get; set; }
        public string EventDetails { get; set; }
        /// <summary>
        /// The last three fields are nullable, so a missing antenna, signal strength or popup flag
        /// stays null rather than 0 or false.
        /// </summary>
        public int? AntennaNumber { get; set; }
        public int? RSSI { get; set; }
        public bool? PopupRequested { get; set; }
    }
}
