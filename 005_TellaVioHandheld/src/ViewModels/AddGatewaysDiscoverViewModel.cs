/*
 * Runs a timed scan for advertising gateways and collects them in an observable list that a view
 * can bind to. ScanGateways checks location services first, clears the list, then subscribes to
 * the manager's NewGateway event for six seconds or until StopScanning cancels the wait.
 * Manager_NewGateway adds each gateway whose Name is not already listed. The scanning flag and the
 * current cancellation source are shared between these methods.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using GatewayConfigShared;
using GatewayConfigShared.Entities;
using PubSub;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class AddGatewaysDiscoverViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Set while a scan runs, so a second ScanGateways call returns at once. It is cleared in
        /// finally on every exit path.
        /// </summary>
        bool scanning;
        public System.Collections.ObjectModel.ObservableCollection<AdvertizedGateway> gateways = new System.Collections.ObjectModel.ObservableCollection<AdvertizedGateway>();
        private CancellationTokenSource cancellationTokenSource;
        private readonly ILocationServicesManager locationServicesManager;

        #endregion

        #region Constructors

        public AddGatewaysDiscoverViewModel(ILocationServicesManager locationServicesManager)
        {
            this.locationServicesManager = locationServicesManager;
        }

        #endregion

        #region Properties
        public System.Collections.ObjectModel.ObservableCollection<AdvertizedGateway> Gateways
        {
            get { return gateways; }
            set
            {
                SetProperty(ref gateways, value);
            }
        }
        #endregion

        #region Functions
        public async Task ScanGateways(Manager manager)
        {
            if (scanning) return;
            scanning = true;

            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                var locationIsEnabled = locationServicesManager.LocationServicesEnabled();

                // When location services are off, the method publishes a notice and returns. The
                // finally block still calls StopScanForGateways and clears the flag.
                if (!locationIsEnabled)
                {
                    Hub.Default.Publish(new NotifyMessage("Please enable Location Services on your device to use Bluetooth.", true, null, 15000));
                    return;
                }

                this.Gateways.Clear();
                manager.NewGateway += Manager_NewGateway;
                manager.StartScanForGateways();
                try
                {
                    // StopScanning cancels this token to end the wait early. Swallowing
                    // TaskCanceledException makes that a normal finish.
                    await Task.Delay(TimeSpan.FromSeconds(6), cancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                }
                // Unsubscribes before stopping the scan, so gateways advertised after the wait are
                // not added.
                manager.NewGateway -= Manager_NewGateway;

                return;
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error in scanning gateway:{ex.Message}", false, null, 7000));
            }
            finally
            {
                manager.StopScanForGateways();
                scanning = false;
            }
        }
        /// <summary>
        /// Cancels the token of the most recent scan. Before the first scan the source is null and
        /// nothing happens.
        /// </summary>
        public void StopScanning()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        private void Manager_NewGateway(AdvertizedGateway gateway)
        {
            // Gateways are matched by Name only, so a repeat advertisement from the same gateway
            // is ignored even if its other data differ.
            var found = gateways.Count(p => p.Name == gateway.Name);
            if (found == 0)
            {
                this.gateways.Add(gateway);
            }
        }
        #endregion
    }
}
