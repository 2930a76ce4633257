namespace TellaVio.Entities
{
    /// <summary>
    /// Suppresses alarms of EventType/ThresholdType for the tag Tag.
    /// </summary>
    public class AlarmAck : TenantBusEntity
    {
        public string Name { get; set; }
        public string Tag { get; set; }
        public string EventType { get; set; }
        public string ThresholdType { get; set; }
        public string AssetName { get; set; }
        public string AssetDescription { get; set; }
    }
}
