/*
 * Lists locations in a data grid and runs searches through a LocationsViewModel. Adding a location
 * or tapping a row opens an action sheet or another page, each with a fresh view model resolved
 * from App.Container. While the tab is active, location update messages trigger a new search.
 * Deactivate removes that subscription.
 */
using PubSub;
using System;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using Ninject;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationsPage : ContentPage, ITabbedPageChild {
		LocationsViewModel viewModel;

		public LocationsPage(LocationsViewModel viewModel) {
			InitializeComponent();

			Title = "Locations";
			BindingContext = this.viewModel = viewModel;

			// When the connection mode changes, a new LocationsViewModel is resolved and rebound,
			// so later searches and deletes go through the replacement instance.
			Hub.Default.Subscribe<ConnectionModeChangeMessage>( ( msg ) => {
				this.viewModel = App.Container.Get<LocationsViewModel>();
				BindingContext = this.viewModel;
			} );
		}

		private async void AddLocation_Clicked( object sender, EventArgs e )
		{
			await AddEditLocation( new Location() );
		}

		async void btnSearch_Clicked( object sender, EventArgs e )
		{
			await viewModel.Search();
		}

		public bool IsTabActive { get; set; }
		public bool IsActivated { get; set; }

		protected override void OnAppearing() {
			base.OnAppearing();
		}

		protected override void OnDisappearing() {
			base.OnDisappearing();
		}

		public async Task Activate() {
			// Each LocationUpdatedMessage reruns the search, so the grid shows edits saved on
			// other pages.
			Hub.Default.Subscribe<LocationUpdatedMessage>( async ( msg ) => {
				await viewModel.Search();
			} );

			OnAppearing();
		}
		public async Task Deactivate()
		{
			Hub.Default.Unsubscribe<LocationUpdatedMessage>();

			IsActivated = false;
		}
		async Task AddEditLocation(Location location) {
			var viewModel = App.Container.Get<EditLocationViewModel>();
			viewModel.Location = location;
			// The selection is cleared before navigating, so the tapped row is not still selected
			// when the user returns.
			dataGrid.SelectionController.ClearSelection();
			await Navigation.PushAsync( new EditLocationPage( viewModel ) );
		}
		
		private async void DataGrid_GridTapped( object sender, GridTappedEventArgs e )
		{
			var location = e.RowData as Location;
			if (location == null) {
				return;
			}

			string[] buttons;
			// Locate is offered only when the location has a non-blank RfidTag, because the find
			// page is given that tag to search for.
			if (string.IsNullOrWhiteSpace( location.RfidTag ))
			{
				buttons = new[] { ACTIONEDIT, ACTIONDELETE, ACTIONASSOCIATE };
			} else
			{
				buttons = new[] { ACTIONEDIT, ACTIONDELETE, ACTIONLOCATE, ACTIONASSOCIATE };
			}

			string action = await DisplayActionSheet( "Action", "Cancel", null, buttons );
			if (action == ACTIONEDIT)
			{
				await AddEditLocation( location );
			} else if (action == ACTIONDELETE)
			{
				if (await DisplayAlert( "Confirm Delete", $"Are you sure you want to delete location {location.Name}?", "Yes", "No" )) {
					await viewModel.DeleteLocation( location );
					// The search reruns after the delete so that the removed location leaves the
					// grid.
					await viewModel.Search();
				}
			} else if (action == ACTIONLOCATE)
			{
				var viewModel = App.Container.Get<FindViewModel>();
				viewModel.RfidTag = location.RfidTag;
				viewModel.Name = location.Name;
				dataGrid.SelectionController.ClearSelection();
				await Navigation.PushAsync( new FindPage( viewModel ) );
			} else if (action == ACTIONASSOCIATE)
			{
				var viewModel = App.Container.Get<AssociateLocationViewModel>();
				viewModel.Location = location;
				dataGrid.SelectionController.ClearSelection();
				await Navigation.PushAsync( new AssociateLocationPage( viewModel ) );
			}
		}

		const string ACTIONDELETE = "Delete";
		const string ACTIONEDIT = "Edit";
		const string ACTIONLOCATE = "Locate";
		const string ACTIONASSOCIATE = "Associate RFID";
	}
}
