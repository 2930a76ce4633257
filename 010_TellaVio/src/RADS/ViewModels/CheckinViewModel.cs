/*
 * Lists the assets checked out to one user and records check-in for those marked as found. User
 * must be set before Loaded, which fetches that user's checked-out assets and starts each one with
 * Expected true and Found false. Checkin then posts updates only for the entries whose Found flag
 * has since been set to true, and Working is raised for its duration.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using GalaSoft.MvvmLight;
using TellaVio.RADS.Libs.Entities;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TellaVio.RADS.ViewModels
{
    public class CheckinViewModel : ViewModelBase
    {
        private readonly IAssetRepository assetRepo;
        private ObservableCollection<CheckInAsset> assets = new ObservableCollection<CheckInAsset>();
        private Sysuser? user;
        private bool working;

        public CheckinViewModel(IAssetRepository assetRepo)
        {
            this.assetRepo = assetRepo;
        }

        public ObservableCollection<CheckInAsset> Assets
        {
            get { return assets; }
            set { SetProperty(ref assets, value); }
        }

        public Sysuser? User
        {
            get { return user; }
            set { SetProperty(ref user, value); }
        }

        /// <summary>
        /// Each change also raises NotWorking, so bindings to either property refresh together.
        /// </summary>
        public bool Working
        {
            get { return working; }
            set { 
                SetProperty(ref working, value);
                OnPropertyChanged("NotWorking");
            }
        }

        public bool NotWorking => !Working;

        public async Task Loaded()
        {
            // Clearing first keeps a repeat call from adding the same assets twice.
            Assets.Clear();

            var assets = await this.assetRepo.GetCheckedOutByUsername(this.User!.Username);

            foreach (var asset in assets)
            {
                this.Assets.Add(new CheckInAsset(asset) { Expected = true, Found = false });
            }
        }

        /// <summary>
        /// Each found asset gets two calls, a status change to "Checked In" with an empty user
        /// followed by a last-observed update; an exception stops the loop but still resets Working
        /// in finally, and any other outcome returns true.
        /// </summary>
        public async Task<bool> Checkin()
        {
            try
            {
                Working = true;

                foreach (var checkinAsset in this.Assets)
                {
                    if (checkinAsset.Found == true)
                    {
                        await this.assetRepo.UpdateCheckin(checkinAsset.Asset!.ID!.Value, null, "Checked In", string.Empty);
                        await this.assetRepo.UpdateLastObservedTime(checkinAsset.Asset.ID!.Value);
                    }
                }
            }
            finally
            {
                Working = false;
            }
            
            return true;
        }
    }
}
