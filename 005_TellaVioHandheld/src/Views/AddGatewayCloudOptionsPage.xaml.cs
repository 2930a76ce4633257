/*
 * Handles the cloud-options step of adding a gateway, reading its choices from a view model taken
 * from the app container. When Next is tapped and cloud setup is on, it sends the HTTP push and
 * MQTT settings that are enabled to the gateway in turn, each behind a modal loading dialog. If
 * those succeed, it saves the gateway and opens the Wi-Fi options page. Failures are published as
 * notification messages and keep the user on this page. Previous just pops back.
 */
using Acr.UserDialogs;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using GatewayConfigShared;
using Ninject;
using PubSub;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGatewayCloudOptionsPage : ContentPage
    {
        /// <summary>
        /// Also set as the binding context, so the flags and fields read below reflect what the
        /// user entered on this page.
        /// </summary>
        AddGatewayOptions viewModel;
        /// <summary>
        /// Guards against a second Next tap while an await is pending; each path clears it in a
        /// finally.
        /// </summary>
        bool busy = false;

        public AddGatewayCloudOptionsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = App.Container.Get<AddGatewayOptions>();
        }
        private async void btnPrevious_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            if (busy)
            {
                return;
            }
            busy = true;
            // Becomes false when a cloud call reports failure; the early returns then skip saving
            // and navigation.
            bool ok = true;
            try
            {
                if (viewModel.ConfigureCloud)
                {
                    try
                    {
                        if (viewModel.HttpPushEnabled)
                        {
                            using (var progress = UserDialogs.Instance.Loading("Setting HTTP Push Config..", null, null, true, MaskType.Black))
                            {

                                // The &= keeps an earlier false, and the using block disposes the
                                // loading dialog whether the call completes or throws.
                                ok &= await Manager.instance().SetHttpCloud(viewModel.AdvertizedGateway, viewModel.HttpPushEnabled, true, false, viewModel.HttpPushAddress, string.Empty, viewModel.HttpPushPassword);
                            }
                            if (!ok)
                            {
                                PubSub.Hub.Default.Publish(new NotifyMessage("Couldn't set HTTP Config."));
                                return;
                            }
                        }
                        if (viewModel.MqttEnabled)
                        {
                            using (var progress = UserDialogs.Instance.Loading("Setting MQTT Config..", null, null, true, MaskType.Black))
                            {
                                string host = null;
                                if (viewModel.MqttHost.ToLower().IndexOf("mqtts://") != -1)
                                {
                                    host = viewModel.MqttHost;
                                }
                                else
                                {
                                    host = viewModel.MqttAddress;
                                }
                                ok &= await Manager.instance().SetMqttCloud(viewModel.AdvertizedGateway, viewModel.MqttEnabled, true, false, host, string.Empty, viewModel.MqttPassword);
                            }
                            if (!ok)
                            {
                                PubSub.Hub.Default.Publish(new NotifyMessage("Couldn't set MQTT Config."));
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from either cloud call ends the click with its message;
                        // the outer finally still clears busy.
                        PubSub.Hub.Default.Publish(new NotifyMessage("Got error:" + ex.Message));
                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                PubSub.Hub.Default.Publish(new NotifyMessage("Got error:" + ex.Message));
            }
            finally
            {
                busy = false;
            }

            // Reached only when no early return happened. The guard is raised again before any
            // await, so the save and navigation are covered by it.
            if (ok)
            {
                busy = true;
                try
                {
                    if (viewModel.ConfigureCloud)
                    {
                        // Saves only when at least one channel was configured; with cloud setup
                        // off, the page moves on without saving.
                        if (viewModel.HttpPushEnabled || viewModel.MqttEnabled)
                        {
                            await viewModel.SaveGateway();
                        }
                    }
                    await Navigation.PushAsync(new AddGatewayWifiOptionsPage());
                }
                catch (Exception ex)
                {
                    // A save or navigation error is only reported, so the user stays here and can
                    // tap Next again.
                    PubSub.Hub.Default.Publish(new NotifyMessage("Got error in saving:" + ex.Message));
                }
                finally
                {
                    busy = false;
                }
            }

        }
    }
}
