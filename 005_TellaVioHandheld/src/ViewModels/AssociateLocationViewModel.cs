/*
 * Moves an RFID tag onto a chosen location, first taking it off any location that already holds
 * it. Associate looks up which location currently has NewRfidTag, clears and saves that location,
 * then writes NewRfidTag onto Location and saves it. It returns true when all repository calls
 * finish, and false after passing any exception to HandleException. Location and NewRfidTag must
 * be set first; a null Location makes the assignment throw, which is caught and reported.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using Plugin.BluetoothLE;
using PubSub;
using System.Threading.Tasks;
using System;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// For Page: <see cref="AssociateLocationPage"/>
    /// </summary>
    public class AssociateLocationViewModel : ScannableViewModel
    {
        private readonly ILocationRepository locationRepository;
        private Location location;
        private string newRfidTag;
        private string rfidPrefix;

        public Location Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public string NewRfidTag
        {
            get => newRfidTag;
            set => SetProperty(ref newRfidTag, value);
        }

        public string RfidPrefix
        {
            get => rfidPrefix;
            set => SetProperty(ref rfidPrefix, value);
        }

        public ISystemSound SystemSound { get; }

        public AssociateLocationViewModel(ScanModesViewModel scanModesViewModel, ILocationRepository locationRepository, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.locationRepository = locationRepository;
            SystemSound = systemSound;
        }

        public async Task<Location> GetCurrentRfidAssociation()
        {
            // Lookup exceptions are not caught here; they surface in Associate's catch or in any
            // other caller.
            var location = await locationRepository.GetByRfidTag(NewRfidTag);
            return location;
        }

        public async Task<bool> Associate()
        {
            try
            {
                var currentLocation = await GetCurrentRfidAssociation();
                // Example: tag T sits on location L1 and Location is L2. L1 is saved with a null
                // tag before L2 receives T, so after success only L2 of the two carries T.
                if (currentLocation != null)
                {
                    currentLocation.RfidTag = null;
                    await locationRepository.Update(currentLocation, Settings.TokenUsername);
                }

                // Mutates Location in memory before the save. If the save fails, the object still
                // carries the new tag, the catch returns false, and any location cleared above is
                // not restored.
                Location.RfidTag = NewRfidTag;
                await locationRepository.Update(Location, Settings.TokenUsername);
                return true;
            }
            catch (Exception ex)
            {
                HandleException("Got error in associating", ex);
                return false;
            }
        }
    }
}
