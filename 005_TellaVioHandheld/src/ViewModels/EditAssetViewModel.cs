/*
 * Backs the create-or-edit asset form. RefreshData, called after Asset is set, loads the location
 * choices. For a new asset, when the application setting asks for it, RefreshData also fills the
 * name from the server's next serial and records that in AssetNameIsSerialized. Save checks the
 * name, ValleVik ID, ValleVik GPS device ID and RFID tag against existing assets, then checks the
 * ID lengths. It then inserts or updates through the asset repository under the stored token
 * username. Validation failures publish a notification and return false; exceptions go to
 * HandleException and also return false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.ViewModels
{
    public class EditAssetViewModel : ScannableViewModel
    {
        readonly ILocationRepository locationRepository;
        readonly IAssetRepository assetRepository;

        List<Location> locations;
        Location selectedLocation;
        Asset asset;

        public EditAssetViewModel(ScanModesViewModel scanModesViewModel, ILocationRepository locationRepository, IAssetRepository assetRepository, DataCache dataCache, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.locationRepository = locationRepository;
            this.assetRepository = assetRepository;
            DataCache = dataCache;
            SystemSound = systemSound;
        }

        /// <summary>
        /// Built anew on each read, so the three entries are fixed but no instance is shared.
        /// </summary>
        public List<string> MaintenanceSchedules
        {
            get
            {
                return new List<string> { "No Maintenance", "Periodic", "Single Event" };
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

        public Asset Asset
        {
            get => asset;
            // Setting the asset also raises IsEdit and IsNew, since both are computed from
            // Asset.ID and have no setters of their own.
            set
            {
                SetProperty(ref asset, value);
                RaisePropertyChanged(() => IsEdit);
                RaisePropertyChanged(() => IsNew);
            }
        }


        /// <summary>
        /// Has only a setter, so this view model never reads the value back.
        /// </summary>
        bool allowLocationChange = true;
        public bool AllowLocationChange
        {
            set => SetProperty(ref allowLocationChange, value);
        }


        /// <summary>
        /// Set by RefreshData and read by Save, where true lets the name match another asset
        /// without rejection.
        /// </summary>
        public bool AssetNameIsSerialized { get; set; }


        /// <summary>
        /// Returns true when Asset has no ID or when no asset is set, and false once the asset has
        /// an ID. IsNew is always the opposite.
        /// </summary>
        public bool IsEdit
        {
            get
            {
                if (Asset != null)
                {
                    return !Asset.ID.HasValue;
                }
                return true;
            }
        }

        public bool IsNew
        {
            get { return !IsEdit; }
        }


        public DataCache DataCache { get; }
        public ISystemSound SystemSound { get; }




        public async Task RefreshData()
        {
            try
            {
                // A blank entry goes first, ahead of the server locations. RefreshData does not
                // change SelectedLocation.
                List<Location> locations = new List<Location>() { new Location() { Name = "" } };
                var serverLocations = await locationRepository.GetAll();
                locations.AddRange(serverLocations);
                Locations = locations;

                ApplicationSetting appSetting = await DataCache.GetApplicationSetting();

                // Asset must already be set, since its ID is read here. Only an asset with no ID
                // gets a serialized name, so editing an existing asset keeps its name.
                if (appSetting.AutomaticallySerializeAssetName && Asset.ID == null)
                {
                    string name = await assetRepository.GetCurrentAssetNameSerial();
                    Asset.Name = name;
                    AssetNameIsSerialized = true;
                }
                else
                {
                    AssetNameIsSerialized = false;
                }
            }
            catch (Exception e)
            {
                HandleException("Got refresh error", e);
            }
        }




        public async Task<bool> Save()
        {
            try
            {
                // Runs before the required-name check, so a blank name is still looked up.
                var asset = await assetRepository.GetByName(Asset.Name);
                if (asset != null)
                {
                    // Example: a new asset has no ID, so any existing asset with that name differs
                    // and blocks saving unless the name was serialized. When editing, finding the
                    // asset itself passes.
                    if (asset.ID != Asset.ID && !AssetNameIsSerialized)
                    {
                        PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This Name is already being used by another Asset."), false, null, 7000));
                        return false;
                    }
                }

                // The remaining uniqueness checks run only for filled fields and have no exception
                // for serialized names. Each reuses the same local for the lookup result.
                if (!string.IsNullOrWhiteSpace(Asset.ValleVikID))
                {
                    asset = await assetRepository.GetByValleVikId(Asset.ValleVikID);
                    if (asset != null)
                    {
                        if (asset.ID != Asset.ID)
                        {
                            PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This ValleVikID is already being used by asset {0}.", asset.Name), false, null, 7000));
                            return false;
                        }
                    }
                }


                if (!string.IsNullOrWhiteSpace(Asset.ValleVikGpsDeviceID))
                {
                    asset = await assetRepository.GetByValleVikGPSDeviceID(Asset.ValleVikGpsDeviceID);
                    if (asset != null)
                    {
                        if (asset.ID != Asset.ID)
                        {
                            PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This ValleVik GPS Device ID is already being used by asset {0}.", asset.Name), false, null, 7000));
                            return false;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(Asset.RfidTag))
                {
                    asset = await assetRepository.GetByRfidTag(Asset.RfidTag);
                    if (asset != null)
                    {
                        if (asset.ID != Asset.ID)
                        {
                            PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage(string.Format("This RFID is already being used by asset {0}.", asset.Name), false, null, 7000));
                            return false;
                        }
                    }
                }

                // Length is checked only after the duplicate lookups; the value is not checked for
                // hex characters. For example, a 6 or 12 character ValleVik ID passes and an 8
                // character one is rejected.
                if ((!string.IsNullOrWhiteSpace(Asset.ValleVikID) && Asset.ValleVikID.Length != 6 && Asset.ValleVikID.Length != 12))
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("ValleVik ID must be 6 or 12 hex degits.", false, null, 7000));
                    return false;
                }
                // A filled GPS device ID must be exactly 16 characters; a 15-character value is
                // rejected here.
                if (!string.IsNullOrWhiteSpace(Asset.ValleVikGpsDeviceID) && Asset.ValleVikGpsDeviceID.Length != 16)
                {
                    PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("ValleVik ID must be 16 HEX degits.", false, null, 7000));
                    return false;
                }


                // The name is required only when inserting; an update with a blank name goes on to
                // the repository.
                if (Asset.ID == null)
                {
                    if (string.IsNullOrWhiteSpace(Asset.Name))
                    {
                        PubSub.Hub.Default.Publish(new Handheld.Libs.Messages.NotifyMessage("Name is required.", false, null, 7000));
                        return false;
                    }
                    await assetRepository.Insert(Asset, Settings.TokenUsername);
                    return true;
                }
                else
                {
                    await assetRepository.Update(Asset, Settings.TokenUsername);
                    return true;
                }
            }
            catch (Exception e)
            {
                HandleException("Got save error", e);
            }

            return false;
        }


        /// <summary>
        /// Writes straight to the current Asset, so Asset must be set first.
        /// </summary>
        public void SetNextMaintenance(DateTime newDate)
        {
            Asset.NextMaintenance = newDate;
        }

    }
}
