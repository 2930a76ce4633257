/*
 * Searches and deletes Location records through ILocationRepository. Search swaps in a new
 * Locations list, so bindings see one change.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class LocationsViewModel : BaseViewModel
    {
        private readonly ILocationRepository locationRepository;

        /// <summary>
        /// Backs the Locations property despite its singular name.
        /// </summary>
        private List<Location> location = new List<Location>();
        private string searchText = string.Empty;

        public LocationsViewModel(ILocationRepository locationRepository)
        {
            this.locationRepository = locationRepository;
        }

        public List<Location> Locations
        {
            get { return location; }
            set { SetProperty(ref location, value); }
        }

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        public async Task DeleteLocation(Location location)
        {
            try
            {
                // A location without an ID throws on ID.Value and ends in HandleException.
                // Locations is left as it was, so a following Search is what shows the deletion.
                await locationRepository.Delete(new[] { location.ID.Value }, Settings.TokenUsername);
            }
            catch (System.Exception e)
            {
                HandleException("Got delete error", e);
            }
        }

        public virtual async Task Search()
        {
            // IsBusy is reset in finally even on failure. Errors become a NotifyMessage rather
            // than going through HandleException, and Locations keeps its old contents.
            IsBusy = true;
            try
            {
                Locations = await locationRepository.GetAll(SearchText, null, null);
            }
            catch (System.Exception e)
            {
                PubSub.Hub.Default.Publish(new NotifyMessage($"Got search error:{e.Message}", false));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
