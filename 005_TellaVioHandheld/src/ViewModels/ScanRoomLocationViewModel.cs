/*
 * Backs a room selection screen that resolves scanned codes to locations and searches locations by
 * site and text. Scans are looked up through the location repository by RFID tag and by name, in
 * an order chosen by scan type. Load fills the site picker with a placeholder first, and
 * SearchLocations treats that placeholder as no site filter. Setters notify the view through
 * SetProperty, and HasSites is re-announced whenever Sites changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;

namespace TellaVio.Handheld.ViewModels
{
    public class ScanRoomLocationViewModel : ScannableViewModel
    {
        readonly ILocationRepository locationRepository;

        /// <summary>
        /// Placeholder shown first in the site list; SearchLocations maps it to a null site so no
        /// site filter is applied.
        /// </summary>
        const string EMPTYSITE = "Choose Site";
    
        public ScanRoomLocationViewModel(ScanModesViewModel scanModesViewModel, ILocationRepository locationRepository) : base(scanModesViewModel)
        {
            Title = "Select Room";
            this.locationRepository = locationRepository;
        }

        List<Location> locations = new List<Location>();
        public List<Location> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }

        Location selectedLocation;
        public Location SelectedLocation
        {
            get => selectedLocation;
            set => SetProperty(ref selectedLocation, value);
        }

        string searchText = string.Empty;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        string selectedSite = EMPTYSITE;
        public string SelectedSite
        {
            get => selectedSite;
            set => SetProperty(ref selectedSite, value);
        }

        List<string> sites = new List<string> { EMPTYSITE };
        public List<string> Sites
        {
            get => sites;
            set
            {
                SetProperty(ref sites, value);
                // HasSites is computed from sites and has no setter, so it must be re-raised here
                // or bound views keep the old value.
                RaisePropertyChanged(() => HasSites);
            }
        }

        public bool HasSites
        {
            // After Load this is true even when the repository returns no sites, because the
            // placeholder is counted.
            get => sites.Count > 0;
        }

        int? selectedDaysSinceInventory;

        public int? SelectedDaysSinceInventory
        {
            get { return selectedDaysSinceInventory; }
            set { SetProperty(ref selectedDaysSinceInventory, value); }
        }

        /// <summary>
        /// Choice strings for a days-since-inventory picker; the first entry is the literal text
        /// "null", not a null reference.
        /// </summary>
        List<string> daysSinceInventory = new List<string> { "null", "1", "2", "3", "4", "5", "10", "15", "30", "45", "60", "90", "120", "190", "365" };

        public List<string> DaysSinceInventory
        {
            get { return daysSinceInventory; }
            set { SetProperty(ref daysSinceInventory, value); }
        }

        /// <summary>
        /// Tries the scan as an RFID tag first and falls back to a name lookup only when that
        /// returns null.
        /// </summary>
        public async Task<Location> ProcessScan(string scan)
        {
            Location location = await locationRepository.GetByRfidTag(scan);

            if (location == null)
            {
                location = await locationRepository.GetByName(scan);
            }

            return location;
        }

        public async Task<Location> ProcessRfidScan(string scan)
        {
            Location location = await locationRepository.GetByRfidTag(scan);
            return location;
        }

        /// <summary>
        /// Reverse order from ProcessScan: a barcode is tried as a location name first, then as an
        /// RFID tag.
        /// </summary>
        public async Task<Location> ProcessBarcodeScan(string scan)
        {
            Location location = await locationRepository.GetByName(scan);

            if (location == null)
            {
                location = await locationRepository.GetByRfidTag(scan);
            }

            return location;
        }

        public override async Task Load()
        {
            try
            {
                var s = new List<string> { EMPTYSITE };
                s.AddRange(await locationRepository.GetSites());
                Sites = s;
                SelectedSite = EMPTYSITE;
            }
            catch (System.Exception e)
            {
                // If GetSites throws, Sites and SelectedSite keep their previous values.
                HandleException("Got error in getting sites", e);
            }
        }

        public virtual async Task SearchLocations()
        {
            IsBusy = true;
            try
            {
                var site = string.IsNullOrWhiteSpace(SelectedSite) || SelectedSite == EMPTYSITE ? null : SelectedSite;
                var locations = await locationRepository.GetByInventory(null, site, SearchText);
                Locations = locations;
            }
            catch (System.Exception ex)
            {
                HandleException("Got error in getting locations", ex);
            }
            finally
            {
                // Cleared in finally so the busy indicator drops even when the search throws.
                IsBusy = false;
            }
        }
    }
}
