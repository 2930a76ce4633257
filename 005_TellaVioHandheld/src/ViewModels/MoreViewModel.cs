/*
 * Exposes whether the app is in batch connection mode.
 */
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    public class MoreViewModel : BaseViewModel
    {
        /// <summary>
        /// Read once from Settings.ConnectionMode when the view model is built; later setting
        /// changes show only if UsingBatchMode is set.
        /// </summary>
        private bool usingBatchMode = Settings.ConnectionMode == "Batch Mode";
        public bool UsingBatchMode
        {
            get { return usingBatchMode; }
            set { SetProperty(ref usingBatchMode, value); }
        }

        public MoreViewModel()
        {
        }
    }
}
