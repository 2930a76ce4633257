/*
 * Two string constants naming the plain and GPS ValleVik types.
 */
namespace TellaVio.Entities.Libs
{
    public class ValleVikType
    {
        public const string ValleVik = "ValleVik";
        public const string ValleVikGPS = "ValleVik GPS";
    }
}
