/*
 * Shows the strength of one RFID tag's signal while the page is visible. OnAppearing subscribes to
 * the shared scanner and a five-second timer, and OnDisappearing removes both handlers, so the
 * pair must run in step or handlers stack up. Reads of the view model's tag go to the view model
 * on the main thread, and the timer drops the strength to zero once reads go stale.
 */
using System;
using System.Linq;
using System.Timers;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindPage : ContentPage
    {
        private readonly FindViewModel viewModel;
        private Timer timer;
        private DateTime? lastReport;

        public FindPage(FindViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
            Title = "Locate Asset";

            timer = new Timer(5000);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            timer.Elapsed += Timer_Elapsed;
            timer.Start();

            App.Scanner.PowerLevel = 100;
            App.Scanner.RfidScanned += Scanner_RfidScanned;
            App.Scanner.TagFilter = viewModel.RfidTag;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Before any read, lastReport is null, the value is 0, and strength stays as it is.
            if ((lastReport.HasValue ? (DateTime.Now - lastReport.Value).Seconds : 0) > 10)
            {
                // Elapsed runs off the UI thread, so the view model is updated on the main thread.
                Device.BeginInvokeOnMainThread(() => viewModel.SetStrength(0, true));
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            timer.Elapsed -= Timer_Elapsed;
            timer.Stop();

            App.Scanner.RfidScanned -= Scanner_RfidScanned;
            // Clearing the filter undoes the narrowing set in OnAppearing.
            App.Scanner.TagFilter = null;
        }

        private void Scanner_RfidScanned(ScannerTagRead[] tagReads)
        {
            // Any batch, even one holding only other tags, counts as a report and holds off the
            // timer reset.
            lastReport = DateTime.Now;


            tagReads = tagReads.Where(p => p.TagID == viewModel.RfidTag).ToArray();

            foreach (var tagRead in tagReads)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (tagRead.TagID == viewModel.RfidTag)
                    {
                        viewModel.SetStrength(tagRead.RSSI, tagRead.IsStrength);
                    }
                });
            }
        }
    }
}
