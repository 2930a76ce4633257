/*
 * Searches system users by SearchText for a check-in/checkout page. It replaces Users with the
 * repository's matches while IsBusy is set, and publishes a NotifyMessage on Hub.Default if the
 * lookup fails.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using Plugin.BluetoothLE;
using PubSub;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace TellaVio.Handheld.ViewModels
{
    public class CheckinCheckoutViewModel : ScannableViewModel
    {
        private readonly ISysuserRepository userRepository;
        
        private List<Sysuser> users = new List<Sysuser> ();
        public List<Sysuser> Users
        {
            get => users;
            set => SetProperty(ref users, value);
        }

        private string searchText = string.Empty;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        public ISystemSound SystemSound { get; }

        public CheckinCheckoutViewModel(ScanModesViewModel scanModesViewModel, ISysuserRepository userRepository, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.userRepository = userRepository;
            SystemSound = systemSound;
        }

        public virtual async Task Search()
        {
            IsBusy = true;
            try
            {
                // The whole list is replaced through the setter; a failed search leaves the
                // previous Users in place.
                Users = await userRepository.GetAll(SearchText);
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got search error:{ex.Message}", false));
            }
            finally
            {
                // Cleared in finally, so the busy state ends after both success and failure.
                IsBusy = false;
            }
        }
    }
}
