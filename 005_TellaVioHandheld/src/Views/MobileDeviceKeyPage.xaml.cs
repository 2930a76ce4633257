/*
 * Shows the scanner's device ID and accepts a license key for it. On save, the key is verified
 * against that ID; a valid key is stored in settings before application initialization is awaited,
 * otherwise an invalid-key notice is published.
 */
using TellaVio.Entities.Libs;
using PubSub;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileDeviceKeyPage : ContentPage
    {
        public MobileDeviceKeyPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            txtDeviceID.Text = App.Scanner.DeviceID;
        }

        async void btnSave_Clicked(object sender, EventArgs e)
        {
            if (MobileLicense.VerifyLicense(txtLicenseKey.Text, App.Scanner.DeviceID))
            {
                // Reached only when verification succeeds, so a rejected key is never persisted.
                Libs.Settings.MobileDeviceKey = txtLicenseKey.Text;
                await App.Instance.ApplicationInitialized();
            }
            else
            {
                Hub.Default.Publish(new Libs.Messages.NotifyMessage("License Key is invalid", true, null, 7000));
            }
        }
    }
}
