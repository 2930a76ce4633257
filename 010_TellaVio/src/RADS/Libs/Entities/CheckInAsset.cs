using GalaSoft.MvvmLight;
using TellaVio.Entities;

namespace TellaVio.RADS.Libs.Entities
{
    /// <summary>
    /// A row of the check-in list: the asset, whether it was expected (checked out to the user) and
    /// whether it has been read.
    /// </summary>
    public class CheckInAsset : ObservableObject
    {
        private bool found;
        private bool expected;

        public CheckInAsset(Asset asset)
        {
            Asset = asset;
        }

        public Asset Asset { get; }

        public bool Found
        {
            get { return found; }
            set { Set(ref found, value); }
        }

        public bool Expected
        {
            get { return expected; }
            set { Set(ref expected, value); }
        }
    }
}
