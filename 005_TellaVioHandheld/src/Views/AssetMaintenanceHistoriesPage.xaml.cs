/*
 * Lists the maintenance history records of one asset in a data grid and routes the user's add,
 * edit and delete actions. The view model passed to the constructor is both the binding context
 * and the data source. The list is refreshed when the binding context changes, when the page
 * appears and when search is pressed. Add and edit each get an edit view model from the container,
 * give it the record, clear the grid selection and push the edit page. When that page is popped,
 * OnAppearing reloads the list. Delete asks for confirmation, deletes through the view model, then
 * refreshes.
 */
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.ViewModels;
using Ninject;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetMaintenanceHistoriesPage : ContentPage
    {
        private AssetMaintenanceHistoriesViewModel viewModel;
        private DataCache dataCache;
        public bool IsTabActive { get; set; }
        public bool IsActivated { get; set; }
        private ToolbarItem scanToolbar;
        private const string ACTIONDELETE = "Delete";
        private const string ACTIONEDIT = "Edit";
        public AssetMaintenanceHistoriesPage(AssetMaintenanceHistoriesViewModel viewModel)
        {
            InitializeComponent();
            this.Title = "Maintenance Histories";
            // The chained assignment sets the field before BindingContext, so the
            // OnBindingContextChanged override it triggers already has a view model to refresh.
            this.BindingContext = this.viewModel = viewModel;
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            await viewModel.Refresh();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.Refresh();
        }

        async void AddMaintenance_Clicked(object sender, EventArgs e)
        {
            var m = new MaintenanceHistory();
            // The new record is linked to this page's asset through AssetID.Value before the edit
            // page opens.
            m.AssetID = viewModel.AssetID.Value;
            await AddEditMaintenanceHistory(m);
        }

        async void btnSearch_Clicked(object sender, EventArgs e)
        {
            await viewModel.Refresh();
        }

        private async Task AddEditMaintenanceHistory(MaintenanceHistory entity)
        {
            var vm = App.Container.Get<EditMaintenanceHistoryViewModel>();
            vm.MaintenanceHistory = entity;
            // Clearing the selection before navigating means the grid shows no highlighted row
            // when the user comes back.
            dataGrid.SelectionController.ClearSelection();
            await Navigation.PushAsync(new EditMaintenanceHistoryPage(vm,true));
        }

        void Scan_Clicked(object sender, EventArgs e)
        {
        }

        async void DataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            var row = e.RowData as MaintenanceHistory;
            if (row == null)
            {
                return;
            }
            var options = new List<string>() { ACTIONEDIT,ACTIONDELETE };
            // The sheet returns the text of the chosen button. Cancel or dismissing the sheet
            // matches neither constant, so nothing happens.
            var action = await DisplayActionSheet("Action", "Cancel", null, options.ToArray());

            if(action == ACTIONEDIT)
            {
                var vm = App.Container.Get<EditMaintenanceHistoryViewModel>();
                vm.MaintenanceHistory = row;
                dataGrid.SelectionController.ClearSelection();
                await Navigation.PushAsync(new EditMaintenanceHistoryPage(vm, true));
            }else if(action == ACTIONDELETE)
            {
                if (await DisplayAlert("Confirm Delete", $"Are you sure you want to delete this maintenance history?", "Yes", "No"))
                {
                    await viewModel.DeleteMaintenanceHistory(row);
                    // Reloading after the delete removes the deleted row from the grid.
                    await viewModel.Refresh();
                }
            }
            
        }
    }
}
