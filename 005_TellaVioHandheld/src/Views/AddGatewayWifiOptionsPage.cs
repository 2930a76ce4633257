/*
 * Builds the Wi-Fi step of the gateway wizard in code and binds every control to the
 * AddGatewayOptions instance taken from App.Container. OnAppearing fills WifiNetworks through
 * DiscoverSsids; the picker and the password entry write SelectedWifiNetwork and WifiPassword back
 * through two-way bindings. Done reads those values, asks the gateway config manager to apply them
 * and reports the outcome as a NotifyMessage on the PubSub hub. A failure keeps the user on this
 * page; success, or having nothing to send, returns to the root page.
 */
using System;
using Xamarin.Forms;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Libs.Messages;
using PubSub;
using Ninject;

namespace TellaVio.Handheld.Views
{
    /// <summary>
    /// The last step of adding a gateway: the Wi-Fi networks the gateway sees, and the network and
    /// password chosen for it, kept in AddGatewayOptions. Done sends them to the gateway (by DHCP,
    /// the only mode this page offers) and ends the wizard with the address the gateway got.
    /// </summary>
    public class AddGatewayWifiOptionsPage : ContentPage
    {
        /// <summary>
        /// The same object is the BindingContext, so what the handler reads here is what the
        /// bindings last wrote.
        /// </summary>
        readonly AddGatewayOptions viewModel;

        public AddGatewayWifiOptionsPage()
        {
            Title = "Add Gateway Wi-Fi Options";
            BindingContext = viewModel = App.Container.Get<AddGatewayOptions>();

            // The picker shows each Wifi's Name, while SelectedItem binds to the whole Wifi
            // object.
            var networks = new Picker { ItemDisplayBinding = new Binding("Name") };
            networks.SetBinding(Picker.ItemsSourceProperty, nameof(AddGatewayOptions.WifiNetworks));
            networks.SetBinding(Picker.SelectedItemProperty, nameof(AddGatewayOptions.SelectedWifiNetwork));
            var password = new Entry { IsPassword = true };
            password.SetBinding(Entry.TextProperty, nameof(AddGatewayOptions.WifiPassword));
            var done = new Button { Text = "Done", WidthRequest = 100 };
            done.Clicked += async (s, e) =>
            {
                // With ConfigureWifi off or no network picked, nothing is sent and the page goes
                // straight to the root.
                if (viewModel.ConfigureWifi && viewModel.SelectedWifiNetwork != null)
                {
                    try
                    {
                        var result = await GatewayConfigShared.Manager.instance().SetWifiConfig(viewModel.AdvertizedGateway, true, viewModel.SelectedWifiNetwork.Name, viewModel.WifiPassword, true, 0, 0, 0, 0, 0, null);
                        // Any result other than Success stops here, before navigation, so the user
                        // can change the choice and press Done again.
                        if (result.operationResult != GatewayConfigShared.Entities.OperationResult.Success)
                        {
                            Hub.Default.Publish(new NotifyMessage($"Couldn't set Wi-Fi Config: {result.operationResult}"));
                            return;
                        }
                        // The address the gateway reports is saved on the view model before the
                        // wizard closes.
                        viewModel.WifiDhcpIpAddress = result.ipAddress;
                        Hub.Default.Publish(new NotifyMessage($"Gateway joined {viewModel.SelectedWifiNetwork.Name} as {result.ipAddress}"));
                    }
                    catch (Exception ex)
                    {
                        Hub.Default.Publish(new NotifyMessage("Got error:" + ex.Message));
                        // Returning skips PopToRootAsync, so an exception also leaves the page
                        // open.
                        return;
                    }
                }
                await Navigation.PopToRootAsync();
            };

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = "Wi-Fi Network", FontAttributes = FontAttributes.Bold },
                        networks,
                        new Label { Text = "Wi-Fi Password", FontAttributes = FontAttributes.Bold },
                        password,
                        done,
                    }
                }
            };
        }

        /// <summary>
        /// Runs on every appearance, so coming back to the page rescans. As an async void override
        /// its exceptions cannot reach a caller, so they are caught and shown as a message instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await viewModel.DiscoverSsids();
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error in scanning Wi-Fi networks:{ex.Message}"));
            }
        }
    }
}
