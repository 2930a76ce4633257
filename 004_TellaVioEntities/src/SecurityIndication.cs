/*
 * Tag observation extended with a gateway ID; ToString flattens the gateway and the inherited
 * fields into one comma-separated Key:Value line.
 */
using TellaVio.Entities.Libs;

namespace TellaVio.Entities
{
    public class SecurityIndication : TagObservation
    {
        public string GatewayID { get; set; }

        public override string ToString()
        {
            // A null value renders as empty text after its colon, because interpolation writes
            // null as empty.
            return $"TagID:{TagID},GatewayID:{GatewayID},PositionReportingMode:{PositionReportingMode},X:{X},Y:{Y},Z:{Z},NearestFixed:{NearestFixed},ValleVikType:{ValleVikType},PositionType:{PositionType},ReaderID:{ReaderID}";
        }
    }
}
