using System;
using TellaVio.Entities;
using Xamarin.Forms;

namespace TellaVio.Handheld.Libs
{
    /// <summary>
    /// A row of the room scan: the asset and where it stands against the room being scanned.
    /// SortOrder 1: belongs here, not yet inventoried; 2: found here but belongs elsewhere;
    /// 3: belongs here and inventoried within Settings.InventoryDurationDays; 4: a tag or barcode
    /// that is no stored asset.
    /// </summary>
    public class HandheldAsset : ObservableObject
    {
        private readonly Location currentLocation;

        public HandheldAsset(Location currentLocation, Asset asset)
        {
            this.currentLocation = currentLocation;
            Asset = asset;
            Refresh();
        }

        public Asset Asset { get; set; }

        int sortOrder;
        public int SortOrder { get => sortOrder; private set => SetProperty(ref sortOrder, value); }

        public Color DisplayColor
        {
            get
            {
                switch (SortOrder)
                {
                    case 1: return Color.White;
                    case 2: return Color.Orange;
                    case 3: return Color.LightGreen;
                    default: return Color.LightGray;
                }
            }
        }

        /// <summary>Works SortOrder out again from the asset as it now is.</summary>
        public void Refresh()
        {
            if (!Asset.ID.HasValue)
                SortOrder = 4;
            else if (Asset.LocationID != currentLocation?.ID)
                SortOrder = 2;
            else if (Asset.LastInventoried.HasValue && Asset.LastInventoried.Value > DateTimeOffset.Now.AddDays(-Settings.InventoryDurationDays))
                SortOrder = 3;
            else
                SortOrder = 1;
            OnPropertyChanged(nameof(Asset));
            OnPropertyChanged(nameof(DisplayColor));
        }
    }
}
