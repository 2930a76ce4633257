/*
 * Holds no state or behavior; its constructor does nothing.
 */
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TellaVio.Handheld.ViewModels
{
    public class ConfigureAppStartViewModel
    {
        public ConfigureAppStartViewModel()
        {
        }
    }
}
