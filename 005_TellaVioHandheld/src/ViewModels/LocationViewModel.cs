/*
 * An empty class with a parameterless constructor and no state.
 */
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    public class LocationViewModel
    {
        public LocationViewModel()
        {
        }
    }
}
