/*
 * Backs the create-or-edit form for a fixed ValleVik. Load, which needs FixedValleVik already set,
 * fills the location list, selects the entry matching the tag's location ID and gives an empty
 * type a default. Save validates the name, ID format and type, then asks the repository whether
 * another fixed tag already uses the ValleVik ID. It inserts when the tag has no ID and updates
 * otherwise, stamped with the stored token username. Each failed check publishes a notification
 * and returns false; exceptions go to HandleException and return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Extensions;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// Creates or edits a fixed ValleVik; its ValleVik ID must be 6 hex characters and unique among fixed
    /// VTags.
    /// </summary>
    public class EditFixedValleVikViewModel : ScannableViewModel
    {
        readonly IFixedValleVikRepository repository;
        readonly ILocationRepository locationRepository;

        List<Location> locations;
        Location selectedLocation;
        FixedValleVik fixedValleVik;

        public EditFixedValleVikViewModel(ScanModesViewModel scanModesViewModel, IFixedValleVikRepository repository, ILocationRepository locationRepository, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.repository = repository;
            this.locationRepository = locationRepository;
            SystemSound = systemSound;
        }

        /// <summary>
        /// A new list on every read. The type default set in Load must stay equal to one of these
        /// entries.
        /// </summary>
        public List<string> ValleVikTypes
        {
            get
            {
                return new List<string> { "ValleVik", "ValleVik GPS" };
            }
        }

        public List<Location> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }

        public Location SelectedLocation
        {
            get => selectedLocation;
            set => SetProperty(ref selectedLocation, value);
        }

        public FixedValleVik FixedValleVik
        {
            get => fixedValleVik;
            // Raising IsEdit and IsNew here keeps bindings current, as both derive from the tag's
            // ID.
            set
            {
                SetProperty(ref fixedValleVik, value);
                RaisePropertyChanged(() => IsEdit);
                RaisePropertyChanged(() => IsNew);
            }
        }

        /// <summary>
        /// True for a fixed ValleVik with no ID, meaning a new one, and also when none is set; IsNew is
        /// its inverse.
        /// </summary>
        public bool IsEdit
        {
            get
            {
                if (FixedValleVik != null)
                {
                    return !FixedValleVik.ID.HasValue;
                }
                return true;
            }
        }

        public bool IsNew
        {
            get { return !IsEdit; }
        }


        public ISystemSound SystemSound { get; }



        public override async Task Load()
        {
            try
            {
                // A blank entry is placed first so the picker can show no location.
                List<Location> locations = new List<Location>() { new Location() { Name = "" } };
                var serverLocations = await locationRepository.GetAll();
                locations.AddRange(serverLocations);
                Locations = locations;

                // FirstOrDefault gives null when no loaded location has the tag's location ID,
                // which leaves SelectedLocation null.
                var selectedLocation = Locations.FirstOrDefault(p => p.ID == FixedValleVik.LocationID);
                SelectedLocation = selectedLocation;


                // Defaults the type to the first entry of ValleVikTypes so a new tag is not saved
                // without a type.
                if (string.IsNullOrWhiteSpace(FixedValleVik.ValleVikType))
                {
                    FixedValleVik.ValleVikType = "ValleVik";
                }
            }
            catch (Exception e)
            {
                HandleException("Got load error", e);
            }
        }

        public async Task<bool> Save()
        {
            try
            {
                // Checks run in a fixed order and stop at the first failure, so only one message
                // is shown per save attempt.
                if (string.IsNullOrWhiteSpace(FixedValleVik.Name))
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("Name is required.", false, null, 7000));
                    return false;
                }
                if (string.IsNullOrWhiteSpace(FixedValleVik.ValleVikID))
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("V-Tag ID is required.", false, null, 7000));
                    return false;
                }
                // Both length and content are enforced: "A1B2C3" passes, while a 5-character
                // value, or one that IsHex rejects, fails.
                if (FixedValleVik.ValleVikID.Length != 6 || !FixedValleVik.ValleVikID.IsHex())
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("V-Tag ID must be a 6 digit hexadecimal value.", false, null, 7000));
                    return false;
                }
                if (string.IsNullOrWhiteSpace(FixedValleVik.ValleVikType))
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("V-Tag Type is required.", false, null, 7000));
                    return false;
                }


                // A match on a different ID blocks the save. For a new tag with no ID any existing
                // match blocks it, while an edited tag finding itself passes.
                var fixedValleVik = await repository.GetByValleVikID(FixedValleVik.ValleVikID);
                if (fixedValleVik != null) {
                    if (fixedValleVik.ID != FixedValleVik.ID)
                    {
                        PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This ValleVikID is already being used by Fixed V-Tag {0}.", fixedValleVik.Name), false, null, 7000));
                        return false;
                    }
                }


                // The ID decides the operation, matching what IsEdit and IsNew report.
                if (FixedValleVik.ID == null)
                {
                    await repository.Insert(this.FixedValleVik, Settings.TokenUsername);
                    return true;
                }
                else
                {
                    await repository.Update(this.FixedValleVik, Settings.TokenUsername);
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
