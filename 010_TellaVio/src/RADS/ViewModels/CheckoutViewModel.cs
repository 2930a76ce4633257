/*
 * Marks every asset in Assets as checked out to a given user and sends each status change to the
 * asset repository. Working is true while the updates run, and NotWorking is raised with it for
 * bindings. The user comes from the Checkout argument, not from the User property.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TellaVio.RADS.Libs;
using TellaVio.RADS.Models;
using PubSub;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace TellaVio.RADS.ViewModels
{
    public class CheckoutViewModel : ViewModelBase
    {
        private readonly IAssetRepository assetRepo;
        private ObservableCollection<Asset> assets = new ObservableCollection<Asset>();
        private Sysuser? user;
        private bool working;

        public CheckoutViewModel(IAssetRepository assetRepo)
        {
            this.assetRepo = assetRepo;
        }

        public ObservableCollection<Asset> Assets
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
        /// Each change also raises NotWorking so both bindings refresh.
        /// </summary>
        public bool Working
        {
            get { return working; }
            set
            {
                SetProperty(ref working, value);
                OnPropertyChanged("NotWorking");
            }
        }

        public bool NotWorking => !Working;

        public async Task Loaded()
        {
        }

        /// <summary>
        /// The loop runs over a copy of the collection, so a change to Assets during the awaits
        /// cannot break the enumeration; an exception stops at that asset, and Working is still
        /// reset.
        /// </summary>
        public async Task<bool> Checkout(Sysuser user)
        {
            try
            {
                Working = true;

                var checkOutAssets = assets.ToList();

                foreach (var asset in checkOutAssets)
                {
                    asset.CheckinStatus = "Checked Out";
                    asset.CheckedOutTo = user.Username;
                    // CheckinStatus, CheckedOutTo and LastObservedTime are set on the local
                    // objects; only the status and the username are passed in the repository call
                    // below.
                    asset.LastObservedTime = DateTime.Now;

                    await this.assetRepo.UpdateCheckin(asset.ID!.Value, null, "Checked Out", user.Username);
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
