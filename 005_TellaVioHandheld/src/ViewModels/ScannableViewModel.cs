/*
 * Base for scanning screens, giving each one the ScanModesViewModel passed to its constructor.
 */
namespace TellaVio.Handheld.ViewModels
{
    public class ScannableViewModel : BaseViewModel
    {
        public ScannableViewModel(ScanModesViewModel scanModesViewModel)
        {
            ScanModesViewModel = scanModesViewModel;
        }

        public ScanModesViewModel ScanModesViewModel { get; }
    }
}
