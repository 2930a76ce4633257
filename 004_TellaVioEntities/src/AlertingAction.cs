/*
 * Defines an alerting action as a set of switches, each of them nullable, plus plugin names and
 * two GPO outputs.
 */
namespace TellaVio.Entities
{
    /// <summary>
    /// What happens when an event fires; PluginActions lists plugin names, comma separated.
    /// </summary>
    public class AlertingAction : TenantBusEntity
    {
        public string Name { get; set; }
        public bool? AdminPopupAlert { get; set; }
        public bool? Checkin { get; set; }
        public bool? Checkout { get; set; }
        public bool? LogAlarm { get; set; }
        public bool? OnlyIfCheckedIn { get; set; }
        public bool? AutoAck { get; set; }
        public string PluginActions { get; set; }
        public bool? ChangeLocation { get; set; }
        public bool? SmtpEmail { get; set; }
        /// <summary>
        /// Each GPO output takes three fields: whether to use it, the state to set and a number of
        /// seconds. Because all three are nullable, an unset value stays distinct from false or 0.
        /// </summary>
        public bool? Gpo1 { get; set; }
        public bool? Gpo1State { get; set; }
        public int? Gpo1Seconds { get; set; }
        public bool? Gpo2 { get; set; }
        public bool? Gpo2State { get; set; }
        public int? Gpo2Seconds { get; set; }
    }
}
