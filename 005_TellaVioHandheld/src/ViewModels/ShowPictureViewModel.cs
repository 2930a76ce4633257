/*
 * Declares an empty view model with only a parameterless constructor and no state.
 */
namespace TellaVio.Handheld.ViewModels
{
    public class ShowPictureViewModel
    {
        #region Constructors

        public ShowPictureViewModel()
        {
        }

        #endregion Constructors
    }
}
