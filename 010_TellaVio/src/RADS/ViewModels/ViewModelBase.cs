using System.Runtime.CompilerServices;

namespace TellaVio.RADS.ViewModels
{
    /// <summary>
    /// The view models' base: MvvmLight's ViewModelBase with the SetProperty and OnPropertyChanged
    /// names they call.
    /// </summary>
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return Set(propertyName, ref field, value);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
