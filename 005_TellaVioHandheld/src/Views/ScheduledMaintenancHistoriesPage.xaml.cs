/*
 * Shows assets in a data grid, reloading the view model's data whenever the page is bound or
 * appears, the search button is clicked, or either date picker changes. Before each date-triggered
 * refresh, the picked date is stored on the view model. Tapping an asset row starts a new
 * maintenance record for that asset on an edit page.
 */
using System;
using System.CodeDom.Compiler;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.ViewModels;
using Ninject;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ColumnSizer = Syncfusion.SfDataGrid.XForms.ColumnSizer;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduledMaintenancHistoriesPage : ContentPage
    {
        private ScheduledMaintenanceHistoriesViewModel viewModel;
        private readonly DataCache dataCache;
        
        public ScheduledMaintenancHistoriesPage(DataCache dataCache, ScheduledMaintenanceHistoriesViewModel viewModel)
        {
            InitializeComponent();
            
            Title = "Scheduled Maintenance";
            // The field is assigned before BindingContext, so the OnBindingContextChanged handler
            // this raises already has a view model to refresh.
            BindingContext = this.viewModel = viewModel;
            this.dataCache = dataCache;
        }
    
        public bool IsTabActive { get; set; }
        public bool IsActivated { get; set; }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            await viewModel.RefreshData();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // The grid's columns are configured from the cache before the data reload, so rows
            // arrive into the final column layout.
            await dataCache.SetAssetColumns(dataGrid);
            await viewModel.RefreshData();
        }

        private async void btnSearch_Clicked(object sender, EventArgs e)
        {
            await viewModel.RefreshData();
        }

        private async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            // Taps whose row data is not an asset, such as header taps, do nothing.
            var asset = e.RowData as Entities.Asset;
            if (asset == null)
                return;

            // The edit view model comes from the app container and receives a record holding only
            // the asset's ID, name and description.
            var vm = App.Container.Get<EditMaintenanceHistoryViewModel>();
            var mh = new Entities.MaintenanceHistory
            {
                AssetID = asset.ID.Value,
                AssetName = asset.Name,
                AssetDescription = asset.Description
            };

            vm.MaintenanceHistory = mh;
            dataGrid.SelectionController.ClearSelection();
            await Navigation.PushAsync(new EditMaintenanceHistoryPage(vm, true));
        }

        private async void datePickMaintenanceEndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The new end date is stored before the refresh so the reload reads it.
            viewModel.EndDate = e.NewDate;
            await viewModel.RefreshData();
        }

        private async void datePickMaintenanceStartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            viewModel.StartDate = e.NewDate;
            await viewModel.RefreshData();
        }
    }
}
