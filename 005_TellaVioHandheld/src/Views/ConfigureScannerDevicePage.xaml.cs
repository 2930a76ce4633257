/*
 * Stores the scanner picked in the bound view model as a setting and publishes an update message,
 * then either pops this page or publishes an application-configured message.
 */
using System;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using PubSub;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigureScannerDevicePage
    {
        private readonly ConfigureScannerDeviceViewModel viewModel;

        public ConfigureScannerDevicePage(ConfigureScannerDeviceViewModel viewModel)
        {
            InitializeComponent();
            // Binding and field share one view model, so the Save handler reads the selection the
            // bindings set.
            BindingContext = this.viewModel = viewModel;
            Title = "Scanner Device";
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // The setting is written before the message is published, and the message carries no
            // scanner value itself.
            Settings.ScannerDevice = viewModel.SelectedScanner; Hub.Default.Publish(new UpdateScannerMessage());

            // Navigation is popped only after initial setup; otherwise the page stays and the
            // message is sent instead.
            if (Settings.InitialSetupComplete)
                await Navigation.PopAsync();
            else
                Hub.Default.Publish(new ApplicationConfiguredMessage(false));
        }
    }
}
