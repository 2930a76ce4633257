/*
 * Shows a searchable grid of fixed V-tag records and routes adding, editing, deleting and barcode
 * search through the view model. Setting the binding context triggers the first Load. A scan, from
 * a hardware trigger or from a toolbar button on devices without one, becomes the search text and
 * reruns Search. Tapping a row offers edit, which pushes an edit page, or delete after
 * confirmation, followed by a fresh search.
 */
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.ViewModels;
using Ninject;
using PubSub;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FixedVTagsPage : ContentPage
    {
        readonly FixedVTagsViewModel viewModel;

        ToolbarItem scanToolbar;

        private const string ACTIONDELETE = "Delete";
        private const string ACTIONEDIT = "Edit";

        public FixedVTagsPage(FixedVTagsViewModel viewModel)
        {
            InitializeComponent();
            Title = "Fixed V-Tags";

            // The handler is attached before the assignment below so that the assignment itself
            // raises BindingContextChanged and starts the initial Load.
            BindingContextChanged += FixedVTagsPage_BindingContextChanged;
            BindingContext = this.viewModel = viewModel;
            // Subscribed for the page's whole lifetime, not per appearance, so an update published
            // while the edit page is on top still refreshes this list. It is removed in
            // OnBackButtonPressed and when the page is taken off the navigation stack.
            Hub.Default.Subscribe<FixedValleVikUpdatedMessage>(async (t) => await viewModel.Search());
        }

        async void FixedVTagsPage_BindingContextChanged(object sender, System.EventArgs e)
        {
            await viewModel.Load();
        }

        async void Add_Clicked(object sender, System.EventArgs e)
        {
            await AddEdit(new FixedValleVik());
        }

        protected override bool OnBackButtonPressed()
        {
            Hub.Default.Unsubscribe<FixedValleVikUpdatedMessage>();
            return base.OnBackButtonPressed();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                Hub.Default.Unsubscribe<FixedValleVikUpdatedMessage>();
            }
        }

        async void btnSearch_Clicked(object sender, System.EventArgs e)
        {
            await viewModel.Search();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AddScanToolbar();
            // Attached on appearing and detached on disappearing, so scans reach this page only
            // while it is on top. Pushing the edit page detaches it.
            App.Scanner.BarcodeScanned += Scanner_BarcodeScanned;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            RemoveToolScanToolbar();
            App.Scanner.BarcodeScanned -= Scanner_BarcodeScanned;
        }

        void AddScanToolbar()
        {
            // The button is added only when the device has no physical trigger. The null check
            // keeps repeated appearances from adding a second button.
            if (!App.Scanner.HasPhysicalTrigger && scanToolbar == null)
            {
                scanToolbar = new ToolbarItem("Scan", "ic_barcode_scan_black_24dp", async () =>
                {
                    var barcode = await App.Scanner.Scan();
                    if (!string.IsNullOrWhiteSpace(barcode))
                    {
                        // Manual scans reuse the trigger handler so both paths behave the same. An
                        // empty or whitespace result is ignored.
                        Scanner_BarcodeScanned(barcode);
                    }
                }, ToolbarItemOrder.Default, 0);
                ToolbarItems.Add(scanToolbar);
            }
        }
        void RemoveToolScanToolbar()
        {
            if (scanToolbar != null)
            {
                ToolbarItems.Remove(scanToolbar);
                // Resetting to null lets the next OnAppearing add the button again.
                scanToolbar = null;
            }
        }

        private void Scanner_BarcodeScanned(string barcode)
        {
            viewModel.SystemSound.SystemSound(3);
            // The search text and search are run on the main thread, because they change bound
            // properties and the grid.
            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.SearchText = barcode;
                await viewModel.Search();
            });
        }

        async System.Threading.Tasks.Task AddEdit(FixedValleVik location)
        {
            // Each add or edit resolves its own edit view model from the container. Add passes a
            // new, empty FixedValleVik.
            var editModel = App.Container.Get<EditFixedValleVikViewModel>();
            editModel.FixedValleVik = (location);
            // Clears the tapped row's selection so it is not still highlighted on return.
            dataGrid.SelectionController.ClearSelection();
            await Navigation.PushAsync(new EditFixedValleVikPage(editModel));
        }

        async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            var location = e.RowData as FixedValleVik;
            // Any tap whose row data is not a FixedValleVik is ignored.
            if (location == null) return;

            // There is no destruction button. Cancel or dismissing the sheet returns neither
            // constant, so nothing happens.
            var action = await DisplayActionSheet(
                            "Action",
                                "Cancel",
                                    null,
                                        ACTIONEDIT,
                                        ACTIONDELETE
                            );
            if (action == ACTIONEDIT)
            {
                await AddEdit(location);
            }
            else if (action == ACTIONDELETE)
            {
                if (await DisplayAlert("Confirm Delete", $"Are you sure you want to delete Fixed ValleVik {location.Name}?", "Yes", "No"))
                {
                    await viewModel.Delete(location);
                    // Reruns the current search so the deleted row leaves the grid.
                    await viewModel.Search();
                }
            }
        }
    }
}
