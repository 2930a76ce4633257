/*
 * Shared base for view models: it tracks a busy flag and a title with change notification and
 * exposes a refresh command that runs the overridable Refresh. It reports exceptions by publishing
 * a NotifyMessage on the default PubSub hub.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using PubSub;

using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;

namespace TellaVio.Handheld.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        public ICommand RefreshCommand { get; private set; }

        public BaseViewModel()
        {
            RefreshCommand = new Command(async () => await Refresh());
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return this.isBusy; }
            // IsNotBusy has no backing field, so its change is raised here each time IsBusy is
            // set; without this, bindings to IsNotBusy would stay stale.
            set { this.SetProperty(ref this.isBusy, value); RaisePropertyChanged(() => IsNotBusy);  }
        }

        public bool IsNotBusy
        {
            get { return !IsBusy; }
        }

        public bool ManualScanner
        {
            // Computed on every read and never raised as changed.
            get { return !App.Scanner.HasPhysicalTrigger; }
        }


        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        protected virtual async System.Threading.Tasks.Task ExecuteLoadItemsCommand()
        {
            await System.Threading.Tasks.Task.FromResult<object>(null);
        }
        
        public virtual async Task Refresh()
        {
            // The base implementation only clears IsBusy.
            IsBusy = false;
        }

        public virtual async Task Load()
        {
        }

        protected void HandleException(string customMessage,Exception exc)
        {
            // License exceptions replace customMessage with a fixed "License Error" prefix and
            // pass true as the second NotifyMessage argument. All other exceptions pass false, and
            // both cases use 7000.
            if(exc is Entities.Exceptions.TellaVioLicenseException)
            {
                Hub.Default.Publish(new NotifyMessage($"License Error:{exc.Message}", true,null, 7000));
                return;
            }


            Hub.Default.Publish(new NotifyMessage($"{customMessage}:{exc.Message}", false, null, 7000));
        }




    }
}
