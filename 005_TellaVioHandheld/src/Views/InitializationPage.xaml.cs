/*
 * Runs the app's start-up step when the page appears, then hands control to
 * App.Instance.ApplicationInitialized. In "Web Services" mode it looks up the authentication
 * server and logs in first; any failure sets the view model's HasError and shows the message on
 * the intro label. Other modes wait two seconds, then initialize. Retry starts a new attempt, and
 * the switch button moves the app to manual batch mode.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.ViewModels;
using Ninject;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitializationPage : ContentPage
    {
        private readonly LoginHelper loginHelper;
        private readonly InitializationViewModel initializationViewModel;

        /// <summary>
        /// Set on the first attempt so later OnAppearing calls do nothing; only btnRetry_Clicked
        /// clears it.
        /// </summary>
        private bool autoRan = false;

        public InitializationPage()
        {
            InitializeComponent();
            this.loginHelper = App.Container.Get<LoginHelper>();
            this.BindingContext = initializationViewModel = App.Container.Get<InitializationViewModel>();
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await TryInitializing();
        }

        private async Task TryInitializing(bool showWorking = true)
        {
            if (autoRan) return;
            autoRan = true;

            if (Settings.ConnectionMode == "Web Services")
            {
                try
                {
                    // The using covers only the server lookup, so the loading dialog closes before
                    // Login starts.
                    using (var loading = UserDialogs.Instance.Loading("Initializing..", null, null, true, MaskType.Black))
                        await loginHelper.GetAuthenticationServer(null);

                    // Login returns a failure rather than throwing it; rethrowing sends it to the
                    // same catch as other errors.
                    var possibleException = await loginHelper.Login(null);
                    if (possibleException != null) throw possibleException;

                    await App.Instance.ApplicationInitialized();
                }
                catch (Exception except)
                {
                    // autoRan stays true after a failure, so only the retry button starts another
                    // attempt.
                    initializationViewModel.HasError = true;
                    lblIntroText.Text = "Error in Initializing App: " + except.Message;
                }
            }
            else
            {
                await Task.Delay(2000);
                await App.Instance.ApplicationInitialized();
            }
        }

        private async void btnRetry_Clicked(object sender, EventArgs e)
        {
            autoRan = false;
            await TryInitializing();
        }

        private async void btnSwitchBatch_Clicked(object sender, EventArgs e)
        {
            // This path does no login; the new settings are applied through UpdateConnectionMode
            // before initialization continues.
            Settings.ConnectionMode = "Batch Mode";
            Settings.BatchModeSync = "Manually";
            await App.Instance.UpdateConnectionMode();
            await App.Instance.ApplicationInitialized();
        }
    }
}
