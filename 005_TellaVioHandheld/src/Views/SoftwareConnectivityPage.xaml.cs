/*
 * Lets the user enter a server address and a connectivity mode, checks the address against the
 * server, then stores it and switches the app's connection. On construction the view model is
 * bound and at once filled from saved Settings, so the form opens with the stored values.
 * Save_Clicked validates in three steps and stops with a hub notification at the first failure.
 * Only then does it write the address to Settings and App.ServiceOptions and call
 * App.Instance.UpdateConnectionMode. Web services mode and the other modes differ in when they
 * return to the root page and in whether BatchModeSync is saved.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using Ninject;
using PubSub;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoftwareConnectivityPage : ContentPage
    {
        readonly SoftwareConnectivityViewModel viewModel;
        readonly LoginHelper loginHelper;
        public SoftwareConnectivityPage(SoftwareConnectivityViewModel softwareConnectivityViewModel, LoginHelper loginHelper)
        {
            Title = "Software Connectivity";
            InitializeComponent();
            BindingContext = viewModel = softwareConnectivityViewModel;
            this.loginHelper = loginHelper;
        }

        /// <summary>
        /// Fires from the constructor's BindingContext assignment; the chained assignment sets the
        /// viewModel field first, so it is not null here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel.CloudAddress = Settings.CloudAddress;
            viewModel.ConnectivityMode = Settings.ConnectionMode;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        
        async void Save_Clicked(object sender, EventArgs e)
        {
            // validate the server address
            string CloudAddress = viewModel.CloudAddress?.Trim();
            // A missing address stays null and a whitespace-only one trims to empty, so both stop
            // here.
            if (string.IsNullOrWhiteSpace(CloudAddress))
            {
                Hub.Default.Publish(new NotifyMessage("Server Address is required"));
                return;
            }
         
            try
            {
                // Disposing the loading dialog at block exit removes it whether the lookup
                // succeeds or throws.
                using (var loading = Acr.UserDialogs.UserDialogs.Instance.Loading("Checking TellaVio Server.."))
                {
                    var server = await loginHelper.GetAuthenticationServer(CloudAddress);
                    var authServerUrl = server.AuthenticationServer;
                }
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error in checking Server Address:{ex.Message}"));
                return;
            }
            var checkServerUrl = await loginHelper.CheckServerUrl(CloudAddress);
            if (!checkServerUrl)
            {
                Hub.Default.Publish(new NotifyMessage("Server Address is not a valid Open ID Connect Server"));
                return;
            }

            // The address is stored only after both checks pass; the mode is saved later, on
            // whichever path runs.
            Settings.CloudAddress = CloudAddress;
            if (viewModel.ConnectivityMode == "Web Services")
            {
                try
                {
                    viewModel.IsBusy = true;
                    Hub.Default.Publish(new NotifyMessage("Cloud Account Saved."));
                    // In this mode the page returns to the root before the connection is switched,
                    // the reverse of the order on the path below.
                    await Navigation.PopToRootAsync();
                    // update the base url & connection mode - which will change the connection
                    App.ServiceOptions.BaseUrl = CloudAddress;

                    Settings.ConnectionMode = viewModel.ConnectivityMode;
                    await App.Instance.UpdateConnectionMode();
                    return;
                }
                catch (Exception ex)
                {
                    Hub.Default.Publish(new NotifyMessage($"Got error in validating cloud credentials:{ex.Message}", true));
                    return;
                }
                finally
                {
                    viewModel.IsBusy = false;
                }
            }

            // update the base url & connection mode - which will change the connection
            App.ServiceOptions.BaseUrl = CloudAddress;
            // BatchModeSync is saved only on this path, never in web services mode.
            Settings.ConnectionMode = viewModel.ConnectivityMode;
            Settings.BatchModeSync = viewModel.BatchModeSync;

            await App.Instance.UpdateConnectionMode();
            await Navigation.PopToRootAsync();
        } 
    }
}
