/*
 * Declares an empty class in this namespace; it has no members.
 */
using TellaVio.Entities.Libs;

namespace TellaVio.Devices.Libs
{
    class Delegates
    {
    }
}
