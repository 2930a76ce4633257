/*
 * Five string codes for ValleVik message kinds, all sharing one prefix and differing by one final
 * character.
 */
namespace TellaVio.Entities.Libs
{
    public class ValleVikMessageType
    {
        public const string TAGMOVEMENT = "VTMSG.U";
        public const string SENSORREPORT = "VTMSG.S";
        public const string SECURITYINDICATION = "VTMSG.*";
        public const string SENSORSTATISTIC = "VTMSG.M";
        public const string ALARM = "VTMSG.A";
    }
}
