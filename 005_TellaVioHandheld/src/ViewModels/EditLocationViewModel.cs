/*
 * Backs the create-or-edit form for a location. Save checks that the name is free, that a name is
 * given, and that any RFID tag is not held by another location. It then inserts a location without
 * an ID or updates one that has an ID. Failed checks publish a notification and return false;
 * exceptions go to HandleException and return false.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.ViewModels
{
    public class EditLocationViewModel : ScannableViewModel
    {
        readonly ILocationRepository locationRepository;
        Location location;

        public EditLocationViewModel(ScanModesViewModel scanModesViewModel, ILocationRepository locationRepository, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.locationRepository = locationRepository;
            SystemSound = systemSound;
        }

        public Location Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public ISystemSound SystemSound { get; }



        public async Task<bool> Save()
        {
            try
            {
                // Location must be set before Save. The name lookup runs before the required-name
                // check, so a blank name is still sent to the repository.
                var location = await locationRepository.GetByName(Location.Name);
                if (location != null) {
                    // A location finding itself by name passes. For a new location with no ID, any
                    // match blocks the save.
                    if (location.ID != Location.ID)
                    {
                        PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This Name is already being used by another Location."), false, null, 7000));
                        return false;
                    }
                }

                if (string.IsNullOrWhiteSpace(Location.Name))
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("Name is required.", false, null, 7000));
                    return false;
                }
                
                
                // Only a filled RFID tag is checked, so several locations may leave it blank.
                if (!string.IsNullOrWhiteSpace(Location.RfidTag))
                {
                    location = await locationRepository.GetByRfidTag(Location.RfidTag);
                    if (location != null)
                    {
                        if (location.ID != Location.ID)
                        {
                            PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This RFID is already being used by location {0}.", location.Name), false, null, 7000));
                            return false;
                        }
                    }
                }
                


                if (Location.ID == null)
                {
                    await locationRepository.Insert(Location, Settings.TokenUsername);
                    return true;
                }
                else
                {
                    await locationRepository.Update(Location, Settings.TokenUsername);
                    return true;
                }
            }
            catch (Exception e)
            {
                HandleException("Got save error", e);
            }

            return false;
        }

    }
}
