/*
 * Declares one yes-or-no query for whether location services are enabled.
 */
namespace TellaVio.Handheld.Libs
{
    public interface ILocationServicesManager
    {
        bool LocationServicesEnabled();
    }
}
