namespace TellaVio.Entities
{
    /// <summary>
    /// An alarm a V-Tag raised (sensor threshold or box departure), as a gateway reports it. CompanyID is set from the reporting gateway.
    /// </summary>
    public class AlarmIndication
    {
        public string TagID { get; set; }
        public string GatewayID { get; set; }
        public long? ReaderID { get; set; }
        public string ThresholdType { get; set; }
        public string Message { get; set; }
        public string AlarmText { get; set; }
        public long CompanyID { get; set; }
    }
}
