/*
 * Holds only an error flag, HasError, that a startup page can bind to.
 */
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    public class InitializationViewModel : BaseViewModel
    {
        private bool hasError;

        public bool HasError
        {
            get { return hasError; }
            set { SetProperty(ref hasError, value); }
        }

        public InitializationViewModel()
        {
        }
    }
}
