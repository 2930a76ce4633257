using System.Collections.ObjectModel;

namespace TellaVio.Handheld.Libs
{
    /// <summary>The observable list the view models bind lists to.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
    }
}
