/*
 * Drives the app's user jobs end to end on the shared HandheldHost. Each test runs its steps
 * through host.Ui on the app's UI thread: it resolves view models from the app's container, opens
 * pages, and simulates the scanner's trigger, tag reads and barcodes. It then checks the results
 * and that the notices shown during the job mention no error. All tests share one started app and
 * server, so the records they create carry random suffixes, and the host deletes the extra assets
 * named Handheld afterwards. The connection mode and batch download setting are restored in
 * finally blocks.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CSLibrary.Notification;
using PubSub;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Example;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Views;
using Xamarin.Forms;
using Xunit;
using ServerAssets = TellaVio.Repository.Interfaces.IAssetRepository;

namespace TellaVio.Handheld.Tests
{
    /// <summary>The app's jobs, through its view models and pages as App wires them, on the app started by its host.</summary>
    [Collection("handheld")]
    public class JobTests
    {
        const string SeedTag = "E2000017221101441890ABCD";
        readonly HandheldHost host;

        public JobTests(HandheldHost host) => this.host = host;

        /// <summary>
        /// Matching "rror" catches notices that contain either Error or error.
        /// </summary>
        static void NoErrors(string[] notices) => Assert.DoesNotContain(notices, n => n.Contains("rror"));

        /// <summary>The user opens a page (as the app pushes it); the host shows it.</summary>
        static T Open<T>(T page) where T : Page { Application.Current.MainPage = new NavigationPage(page); return page; }

        /// <summary>The user pulls the CS108's trigger while these tags are in the field.</summary>
        static async Task Trigger(params string[] epcs)
        {
            // Gets the reader object for the device FirstStart connected, then raises its trigger
            // and tag events directly.
            var reader = CSLibrary.HighLevelInterface.ConnectedTo(FirstStart.Cs108);
            reader.notification.KeyEvent(Key.KeyTriggerDown, true);
            foreach (var epc in epcs) reader.rfid.TagRead(epc, 70); // dBµV, as the CS108 reports it
            // Holding the trigger for 1.2 seconds gives the open page time to handle the reads
            // before the trigger is released.
            await Task.Delay(1200);
            reader.notification.KeyEvent(Key.KeyTriggerDown, false);
        }

        /// <summary>The user asks for a sync (More, Sync) and it completes.</summary>
        static async Task Sync()
        {
            var synced = new TaskCompletionSource<string>();
            // Subscribing before publishing means the completion notice cannot be missed. The
            // first NotifyMessage sets the result, and TrySetResult ignores any later ones.
            Hub.Default.Subscribe<NotifyMessage>(synced, m => synced.TrySetResult(m.NotifyText));
            Hub.Default.Publish(new PerformSyncMessage(false));
            // If the first notice after the sync request is anything else, such as an error text,
            // the test fails here.
            Assert.Equal("Sync Completed", await synced.Task);
        }

        [Fact]
        public async Task SetUpSignsInAndTheFirstSyncBringsTheServersAssets()
        {
            // Started holds FirstStart's report of the sign-in and the first sync. It must name
            // the server URL, this run's user and batch mode.
            Assert.StartsWith($"Signed in to {HandheldHost.Url} as {host.Username} (Batch Mode). Sync Completed", host.Started);
            // The seeded asset reaches the local store only through that first sync. Finding it by
            // tag, with its seeded location, shows the download worked.
            var (asset, notices) = await host.Ui(() => host.App<IAssetRepository>().GetByRfidTag(SeedTag));
            Assert.Equal("Handheld test asset", asset.Name);
            Assert.Equal(host.Location.ID, asset.LocationID);
        }

        [Fact]
        public async Task AssetsAreListedSearchedEditedWithTheirHistories()
        {
            var (found, notices) = await host.Ui(async () =>
            {
                var list = host.App<AssetsViewModel>();
                list.SearchText = "Handheld test";
                await list.SearchAssets();
                var edit = host.App<EditAssetViewModel>();
                // The random suffix makes the name unique, so the later search by this name finds
                // only this asset.
                edit.Asset = new Asset { Name = "Handheld new asset " + Guid.NewGuid().ToString("N").Substring(0, 6), LocationID = host.Location.ID };
                Open(new EditAssetPage(edit, true));
                await edit.RefreshData();
                Assert.True(await edit.Save());
                var locationHistories = host.App<AssetLocationHistoriesViewModel>();
                // The first search result's id feeds both history view models. For these, the test
                // only checks that no error is reported and that the maintenance list is not null.
                locationHistories.AssetID = list.Assets[0].ID;
                await locationHistories.RefreshData();
                var maintenance = host.App<AssetMaintenanceHistoriesViewModel>();
                maintenance.AssetID = list.Assets[0].ID;
                await maintenance.Refresh();
                Assert.NotNull(maintenance.MaintenanceHistories);
                list.SearchText = edit.Asset.Name;
                await list.SearchAssets();
                var added = list.Assets.Count;
                // Deleting the single match and searching again must leave nothing, giving the
                // result (1, 0).
                await list.DeleteAsset(list.Assets.Single());
                await list.SearchAssets();
                return (added, list.Assets.Count);
            });
            NoErrors(notices);
            Assert.Equal((1, 0), found);
        }

        [Fact]
        public async Task LocationsAreListedAndAdded()
        {
            var name = "Handheld room " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var (found, notices) = await host.Ui(async () =>
            {
                var edit = host.App<EditLocationViewModel>();
                edit.Location = new Location { Name = name };
                // Save must report success. The new location is then found by its unique name,
                // exactly once.
                Assert.True(await edit.Save());
                var list = host.App<LocationsViewModel>();
                list.SearchText = name;
                await list.Search();
                return list.Locations;
            });
            NoErrors(notices);
            Assert.Equal(name, Assert.Single(found).Name);
        }

        [Fact]
        public async Task AnAssetIsCheckedOutToAUserAndCheckedIn()
        {
            var (asset, notices) = await host.Ui(async () =>
            {
                var users = host.App<CheckinCheckoutViewModel>();
                users.SearchText = host.Username;
                await users.Search();
                var checkout = host.App<CheckoutViewModel>();
                // The page is opened and its grid looked up first, because the wait below needs
                // the grid's columns present before Load runs.
                var grid = Open(new CheckoutPage(checkout)).FindByName<Syncfusion.SfDataGrid.XForms.SfDataGrid>("dataGrid");
                Assert.True(await FirstStart.Until(() => grid.Columns.Count > 0, 10));   // the settings' asset columns
                await checkout.Load();
                // The user is taken from the search results, matched by the host's unique
                // username.
                checkout.User = users.Users.First(u => u.Username == host.Username);
                // Scanning the seeded tag adds that asset to the checkout. Save then marks it
                // Checked Out, which the repository read confirms.
                await checkout.ProcessRfidScan(SeedTag);
                await checkout.Save();
                var repository = host.App<IAssetRepository>();
                Assert.Equal("Checked Out", (await repository.GetByRfidTag(SeedTag)).CheckinStatus);
                var checkin = host.App<CheckinViewModel>();
                // Check-in reuses the same user, and scanning the same tag must return the asset
                // to Checked In.
                checkin.User = checkout.User;
                await checkin.Load();
                await checkin.ProcessRfidScan(SeedTag);
                await checkin.Save();
                return await repository.GetByRfidTag(SeedTag);
            });
            NoErrors(notices);
            Assert.Equal("Checked In", asset.CheckinStatus);
        }

        [Fact]
        public async Task TagsAreReadAndOneIsFoundWithTheScanner()
        {
            var (result, notices) = await host.Ui(async () =>
            {
                var read = Open(new ReadTagsPage());
                // Three reads of two distinct tags are sent. The repeated seeded tag must be
                // merged into one row with a read count of 2.
                await Trigger("300833B2DDD9014000000001", SeedTag, SeedTag);
                var tags = ((ReadTagsViewModel)read.BindingContext).ScannedTags.ToList();
                var find = host.App<FindViewModel>();
                find.RfidTag = SeedTag;
                Open(new FindPage(find));
                // With the find page open, reads of the target tag among others must produce a
                // signal strength above zero.
                await Trigger("300833B2DDD9014000000001", SeedTag);
                return (tags, find.Strength);
            });
            NoErrors(notices);
            Assert.Equal(2, result.tags.Count);
            Assert.Equal(2, result.tags.Single(t => t.TagID == SeedTag).ReadCount);
            Assert.True(result.Strength > 0);
        }

        [Fact]
        public async Task ChangesSyncUpInBatchModeAndGoStraightToTheServerWithWebServices()
        {
            var name = "Handheld synced " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // In batch mode the save stays local until Sync pushes it to the server, which the
            // lookup after the job confirms.
            var (_, notices) = await host.Ui<int>(async () =>
            {
                var edit = host.App<EditAssetViewModel>();
                edit.Asset = new Asset { Name = name, LocationID = host.Location.ID };
                Assert.True(await edit.Save());
                await Sync();
                return 0;
            });
            NoErrors(notices);
            Assert.NotNull(await host.Server<ServerAssets>().GetByName(1, name));

            var (found, webNotices) = await host.Ui(async () =>
            {
                Settings.ConnectionMode = "Web Services";
                // UpdateConnectionMode is awaited after the setting changes, so that the
                // repositories resolved afterwards follow the new mode.
                await App.Instance.UpdateConnectionMode();
                try
                {
                    var edit = host.App<EditAssetViewModel>();
                    edit.Asset = new Asset { Name = name + " live", LocationID = host.Location.ID };
                    // In web services mode the save goes straight to the server, which the server
                    // lookup after the job confirms.
                    Assert.True(await edit.Save());
                    var list = host.App<AssetsViewModel>();
                    list.SearchText = name;
                    await list.SearchAssets();
                    // The search by the base name matches both the synced asset and its live copy,
                    // so two results are expected.
                    return list.Assets;
                }
                finally
                {
                    // Back to batch mode: the local database starts empty and is filled by a sync.
                    Settings.ConnectionMode = "Batch Mode";
                    // Restoring the mode in finally keeps later tests in batch mode even if an
                    // assertion above fails.
                    await App.Instance.UpdateConnectionMode();
                    await Sync();
                }
            });
            NoErrors(webNotices);
            Assert.NotNull(await host.Server<ServerAssets>().GetByName(1, name + " live"));
            Assert.Equal(2, found.Count);

            // The batch download made on the server: a zipped SQLite database written over the local one.
            var (local, serverNotices) = await host.Ui(async () =>
            {
                // The setting goes back to On Handheld in finally, whether or not the sync
                // succeeds.
                Settings.BatchSyncDownload = "On Server";
                try { await Sync(); } finally { Settings.BatchSyncDownload = "On Handheld"; }
                return await host.App<IAssetRepository>().GetByName(name + " live");
            });
            NoErrors(serverNotices);
            Assert.NotNull(local);
        }
    
        [Fact]
        public async Task MaintenanceIsRecordedAndScheduled()
        {
            // The named tuple gives the result readable field names for the assertions.
            var (result, notices) = await host.Ui<(System.Collections.Generic.List<MaintenanceHistory> MaintenanceHistories, System.Collections.Generic.List<Asset> Assets, string Name)>(async () =>
            {
                var editAsset = host.App<EditAssetViewModel>();
                // A periodic asset with a one month interval. Regular maintenance done now
                // schedules its next date about a month out, inside the 20 to 40 day window
                // queried below.
                editAsset.Asset = new Asset { Name = "Handheld serviced " + Guid.NewGuid().ToString("N").Substring(0, 6), MaintenanceMethod = "Periodic", MaintenanceIntervalMonths = 1 };
                Assert.True(await editAsset.Save());
                var asset = await host.App<IAssetRepository>().GetByName(editAsset.Asset.Name);
                var edit = host.App<EditMaintenanceHistoryViewModel>();
                edit.MaintenanceHistory = new MaintenanceHistory { AssetID = asset.ID.Value, ActionPerformed = "Replaced battery", WhenPerformed = DateTimeOffset.Now, RegularMaintenance = true };
                Assert.True(await edit.Save());
                var histories = host.App<AssetMaintenanceHistoriesViewModel>();
                histories.AssetID = asset.ID;
                await histories.Refresh();
                var scheduled = host.App<ScheduledMaintenanceHistoriesViewModel>();
                scheduled.StartDate = DateTimeOffset.Now.AddDays(20);
                scheduled.EndDate = DateTimeOffset.Now.AddDays(40);
                await scheduled.RefreshData();
                return (histories.MaintenanceHistories, scheduled.Assets, asset.Name);
            });
            NoErrors(notices);
            Assert.Contains(result.MaintenanceHistories, h => h.ActionPerformed == "Replaced battery");
            Assert.Contains(result.Assets, a => a.Name == result.Name);
        }

        [Fact]
        public async Task AMaintenanceRecordIsDeletedAndItsAssetKept()
        {
            var (result, notices) = await host.Ui(async () =>
            {
                var editAsset = host.App<EditAssetViewModel>();
                editAsset.Asset = new Asset { Name = "Handheld repaired " + Guid.NewGuid().ToString("N").Substring(0, 6) };
                Assert.True(await editAsset.Save());
                var asset = await host.App<IAssetRepository>().GetByName(editAsset.Asset.Name);
                var edit = host.App<EditMaintenanceHistoryViewModel>();
                edit.MaintenanceHistory = new MaintenanceHistory { AssetID = asset.ID.Value, ActionPerformed = "Cleaned", WhenPerformed = DateTimeOffset.Now };
                Assert.True(await edit.Save());
                var histories = host.App<AssetMaintenanceHistoriesViewModel>();
                histories.AssetID = asset.ID;
                await histories.Refresh();
                // Deletes the only history and refreshes. The count must drop to 0 while the asset
                // can still be fetched by id.
                await histories.DeleteMaintenanceHistory(histories.MaintenanceHistories.Single());
                await histories.Refresh();
                return (Left: histories.MaintenanceHistories.Count, Kept: await host.App<IAssetRepository>().Get(asset.ID.Value));
            });
            NoErrors(notices);
            Assert.Equal(0, result.Left);
            Assert.NotNull(result.Kept);
        }

        [Fact]
        public async Task AnAssetAndALocationAreAssociatedWithTheTagTheScannerReads()
        {
            // Four random hex characters on a fixed prefix give an asset tag unique to this run.
            // Replacing E200 with E280 derives a separate location tag from it.
            var assetTag = "E2000017221101441890" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpper();
            var (result, notices) = await host.Ui<(Asset, Location)>(async () =>
            {
                var edit = host.App<EditAssetViewModel>();
                edit.Asset = new Asset { Name = "Handheld tagged " + assetTag, LocationID = host.Location.ID };
                Assert.True(await edit.Save());
                var associate = host.App<AssociateAssetViewModel>();
                associate.Asset = await host.App<IAssetRepository>().GetByName(edit.Asset.Name);
                Open(new AssociateAssetPage(associate, true));
                // The trigger reads only the new tag, so Associate has exactly one tag to assign
                // to the asset.
                await Trigger(assetTag);
                Assert.True(await associate.Associate());
                var room = new Location { Name = "Handheld tagged room " + assetTag };
                var editLocation = host.App<EditLocationViewModel>();
                editLocation.Location = room;
                Assert.True(await editLocation.Save());
                var associateLocation = host.App<AssociateLocationViewModel>();
                associateLocation.Location = await host.App<ILocationRepository>().GetByName(room.Name);
                Open(new AssociateLocationPage(associateLocation));
                await Trigger(assetTag.Replace("E200", "E280"));
                Assert.True(await associateLocation.Associate());
                // Both records are then fetched by the tags that were read, proving each
                // association was saved.
                return (await host.App<IAssetRepository>().GetByRfidTag(assetTag), await host.App<ILocationRepository>().GetByRfidTag(assetTag.Replace("E200", "E280")));
            });
            NoErrors(notices);
            Assert.StartsWith("Handheld tagged", result.Item1.Name);
            Assert.StartsWith("Handheld tagged room", result.Item2.Name);
        }

        [Fact]
        public async Task ARoomIsScannedForItsAssets()
        {
            System.Collections.Generic.List<string> sites = null;
            var (room, notices) = await host.Ui(async () =>
            {
                var pick = host.App<ScanRoomLocationViewModel>();
                // Load runs twice, and the expected site list holds each entry once. A repeated
                // Load must therefore not add the sites again.
                await pick.Load();
                await pick.Load();
                sites = pick.Sites;
                // Scanning the seeded location's tag selects that location as the room.
                var location = await pick.ProcessRfidScan(HandheldHost.LocationTag);
                var scan = host.App<ScanRoomAssetsViewModel>();
                await scan.Load();
                await scan.StartRoomScan(location);
                // One known tag and one unknown tag are scanned. Both count toward a TotalTags of
                // 2, and the unknown one appears in the room's asset list under that tag.
                await scan.ProcessRfidScans(new[] { SeedTag, "300833B2DDD9014000000099" });
                // Marks the room inventoried, which the final read of the location's
                // LastInventoried confirms.
                await scan.SetLocationInventoried();
                return scan;
            });
            NoErrors(notices);
            Assert.Equal(new[] { "Choose Site", "Handheld site" }, sites);
            Assert.Equal(host.Location.ID, room.CurrentLocation.ID);
            Assert.Equal(2, room.TotalTags);
            Assert.Contains(room.Assets, a => a.Asset.RfidTag == "300833B2DDD9014000000099");
            // This read also runs through Ui, like every other use of the app's repositories.
            Assert.NotNull((await host.Ui(() => host.App<ILocationRepository>().Get(host.Location.ID.Value))).Result.LastInventoried);
        }

        [Fact]
        public async Task FixedTagsAreAddedAndListed()
        {
            var id = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            var (found, notices) = await host.Ui(async () =>
            {
                var edit = host.App<EditFixedValleVikViewModel>();
                edit.FixedValleVik = new FixedValleVik { Name = "Door " + id, ValleVikID = id, LocationID = host.Location.ID };
                // Load runs before Save, as it would with the editor open.
                await edit.Load();
                Assert.True(await edit.Save());
                var list = host.App<FixedVTagsViewModel>();
                list.SearchText = "Door " + id;
                await list.Search();
                return list.FixedVTags;
            });
            NoErrors(notices);
            Assert.Equal(id, Assert.Single(found).ValleVikID);
        }

        [Fact]
        public async Task AGatewayIsFoundOverBleAndSetUp()
        {
            // A gateway with this advertised name and firmware is put in range of the BLE adapter,
            // with one access point. The reader is later looked up by 0A1B2C, the part of the name
            // after the underscore.
            var gateway = new BleGatewayStandIn.GatewayStandIn("VALLEVIK_0A1B2C") { FirmwareVersion = "1.016" };
            gateway.AccessPoints.Add(new BleGatewayStandIn.AccessPoint { Ssid = "Office", Passphrase = "office-pass", Lease = "10.20.0.7" });
            ((global::Plugin.BluetoothLE.Adapter)global::Plugin.BluetoothLE.CrossBleAdapter.Current).PutInRange(gateway);
            var (reader, notices) = await host.Ui(async () =>
            {
                var discover = host.App<AddGatewaysDiscoverViewModel>();
                // Scans over BLE and expects exactly one gateway: the one just put in range.
                await discover.ScanGateways(GatewayConfigShared.Manager.instance());
                var system = Open(new AddGatewaySystemOptionsPage(discover.Gateways.Single()));
                var options = host.App<AddGatewayOptions>();
                // Each step waits, with 30 as the limit, for the options to reflect the gateway's
                // reply before the next button is pressed.
                await FirstStart.Until(() => options.WifiMac != "Unavailable", 30);
                Host.Click(system, "Next");
                await FirstStart.Until(() => system.Navigation.NavigationStack.Last() is AddGatewayCloudOptionsPage, 30);
                // Points the cloud options at a loopback MQTT broker before the cloud page's Next
                // is pressed.
                options.MqttHost = "mqtt://127.0.0.1:1884";
                Host.Click(system.Navigation.NavigationStack.Last(), "Next");
                await FirstStart.Until(() => options.SelectedWifiNetwork != null, 30);
                // The password matches the access point's passphrase, so the join succeeds and
                // that access point's lease comes back as the DHCP address.
                options.WifiPassword = "office-pass";
                Host.Click(system.Navigation.NavigationStack.Last(), "Done");
                await FirstStart.Until(() => options.WifiDhcpIpAddress != null, 30);
                return await host.App<IReaderRepository>().GetByPhysicalID("0A1B2C");
            });
            NoErrors(notices);
            Assert.NotNull(gateway.SystemOptions);
            Assert.NotNull(gateway.MqttCloud);
            Assert.Equal("10.20.0.7", host.App<AddGatewayOptions>().WifiDhcpIpAddress);
            // The MQTT password in the options must equal the password stored on the reader record
            // created for the gateway.
            Assert.Equal(reader.Password, host.App<AddGatewayOptions>().MqttPassword);
        }

        [Fact]
        public async Task SettingsAreCheckedAndKeptAndTheScanModeSwitchesTheTrigger()
        {
            var (read, notices) = await host.Ui(async () =>
            {
                var settings = host.App<SettingsViewModel>();
                // A power level of 0 fails Save, while 55 passes and is stored in Settings.
                settings.InventoryPowerLevel = 0;
                Assert.False(settings.Save());
                settings.InventoryPowerLevel = 55;
                Assert.True(settings.Save());
                Assert.Equal(55, Settings.InventoryPowerLevel);

                var modes = host.App<ScanModesViewModel>();
                // In Barcode mode the trigger reports barcodes, so the decoded barcode appears in
                // the read tags list as a tag id.
                modes.ScanMode = "Barcode";
                var page = Open(new ReadTagsPage());
                var reader = CSLibrary.HighLevelInterface.ConnectedTo(FirstStart.Cs108);
                reader.notification.KeyEvent(Key.KeyTriggerDown, true);
                reader.barcode.BarcodeDecoded("ASSET-0042");
                reader.notification.KeyEvent(Key.KeyTriggerDown, false);
                // RFID mode is set back, and a short wait passes, before the list is read.
                modes.ScanMode = "RFID";
                await Task.Delay(200);
                return ((ReadTagsViewModel)page.BindingContext).ScannedTags.Select(t => t.TagID).ToList();
            });
            Assert.Equal(new[] { "ASSET-0042" }, read);
        }

        [Fact]
        public async Task TheDeviceKeyPageRefusesAKeyThatDoesNotVerify()
        {
            // A fresh 2048-bit key pair that has nothing to do with the device key; it is used
            // only to sign.
            using var other = RSA.Create(2048);
            var (kept, notices) = await host.Ui(async () =>
            {
                string before = Settings.MobileDeviceKey;
                var page = Open(new MobileDeviceKeyPage());
                // A signature of this device's id, but by another RSA key; then an empty and a malformed key.
                byte[] deviceId = Encoding.UTF8.GetBytes(Handheld.App.Scanner.DeviceID);
                // Three candidates are tried: a well-formed signature of the device id made with
                // the wrong key, an empty key, and text that is not Base64. Each is typed into the
                // editor and submitted through the page's single toolbar item.
                foreach (var key in new[] { Convert.ToBase64String(other.SignData(deviceId, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)), "", "not a key" })
                {
                    page.FindByName<Editor>("txtLicenseKey").Text = key;
                    ((IMenuItemController)page.ToolbarItems.Single()).Activate();
                }
                // A short wait lets the three submissions finish before the stored key is
                // compared.
                await Task.Delay(200);
                return Settings.MobileDeviceKey == before;
            });
            Assert.True(kept);
            // Each of the three attempts must show the invalid key notice, and the stored key must
            // stay unchanged.
            Assert.Equal(3, notices.Count(n => n.Contains("License Key is invalid")));
        }
}
}
