/*
 * Page in the add-gateway flow that shows and sends system options for an advertised gateway. The
 * constructor resolves the view model, attaches the gateway and binds it. Binding resets the view
 * model and reads the firmware version, and on newer firmware the MAC addresses. Next sends the
 * HTTP server, security, threshold and update settings through the shared manager and, on success,
 * opens the cloud options page. Errors are published as notify messages, not thrown.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GatewayConfigShared;
using GatewayConfigShared.Entities;
using TellaVio.Handheld.ViewModels;
using Acr.UserDialogs;
using TellaVio.Handheld.Libs.Messages;
using PubSub;
using Ninject;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGatewaySystemOptionsPage : ContentPage
    {
        AddGatewayOptions viewModel;

        /// <summary>
        /// Set while a Next request is running, so repeated taps return early instead of sending
        /// the options twice.
        /// </summary>
        bool busy = false;

        public AddGatewaySystemOptionsPage(AdvertizedGateway advertizedGateway)
        {
            InitializeComponent();

            // The gateway is set before the binding context, whose change reads the gateway's hardware info.
            viewModel = App.Container.Get<AddGatewayOptions>();
            viewModel.AdvertizedGateway = advertizedGateway;
            BindingContext = viewModel;
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            viewModel.Reset();

            try
            {
                using (UserDialogs.Instance.Loading("Getting hardware info..", maskType: MaskType.Black))
                {
                    await viewModel.GetFirmwareVersion();

                    // The version is parsed with invariant culture, so the dot is read as a
                    // decimal point in any locale: "1.007" fetches MAC addresses and "1.006" does
                    // not. A version that can't be parsed throws into the catch below.
                    if (Convert.ToDouble(viewModel.FirmwareVersion, CultureInfo.InvariantCulture) > 1.006)
                    {
                        await viewModel.GetMacAddresses();
                    }
                }
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage(($"Got error in getting Mac Addresses {ex.Message}")));
            }
        }

        async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void btnNext_Clicked(object sender, EventArgs e)
        {
            if (busy)
                return;

            busy = true;

            bool ok = false;

            try
            {
                using (UserDialogs.Instance.Loading("Setting System Options..", maskType: MaskType.Black))
                {
                    var httpServerEnabled = viewModel.HttpServerMode == "Disabled" ? true : false;
                    var securityEnabled = viewModel.SecurityMode == "On" ? true : false;
                    var automaticUpdates = viewModel.AutomaticUpdatesEnabled;

                    ok = await GatewayConfigShared.Manager.instance().SetSystemOptions(viewModel.AdvertizedGateway, httpServerEnabled, securityEnabled, viewModel.SecurityThreshold, automaticUpdates);
                }            
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage(($"Got error:{ex.Message}")));
            }
            finally
            {
                // Cleared in finally, so a failed request doesn't leave the button locked.
                busy = false;
            }

            // Runs after the loading dialog is disposed. An exception also reaches this point with
            // ok still false and shows the failure notice.
            if (ok)
                await Navigation.PushAsync(new AddGatewayCloudOptionsPage());
            else
                Hub.Default.Publish(new NotifyMessage(($"Couldn't set System Options.")));
        }
    }
}
