/*
 * Edits or adds a maintenance history record: assigning the binding context triggers a view model
 * refresh, the title then shows edit or add, and a successful save pops the page.
 */
using TellaVio.Handheld.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaVio.Handheld.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class EditMaintenanceHistoryPage : ContentPage
	{
    private readonly EditMaintenanceHistoryViewModel viewModel;
    /// <summary>
    /// Set while a save is in flight, so repeated taps are ignored.
    /// </summary>
    private bool saving = false;

    public EditMaintenanceHistoryPage(EditMaintenanceHistoryViewModel viewModel, bool popToRoot)
    {
      InitializeComponent();

      this.viewModel = viewModel;
      
      Title = "Edit Maintenance History";
      BindingContext = this.viewModel = viewModel;
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    protected override async void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();

      await this.viewModel.Refresh();

      // A record with an ID already exists, so the page is titled as an edit, not an add.
      Title = viewModel.MaintenanceHistory.ID != null ? "Edit Maintenance" : "Add Maintenance";
    }
    
    async void Save_Clicked(object sender, EventArgs e)
    {
      if (saving)
        return;

      saving = true;

      try
      {
        if (await this.viewModel.Save())
        {
          await this.Navigation.PopAsync();
        }
      }
      finally
      {
        // Cleared in finally so a failed or throwing save still allows another attempt.
        saving = false;
      }
    }
	}
}
