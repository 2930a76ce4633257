/*
 * Pairs a ValleVikID with its battery level, held as a decimal.
 */
namespace TellaVio.Entities
{
    public class ValleVikBattery
    {
        public string ValleVikID { get; set; }
        public decimal BatteryLevel { get; set; }
    }
}
