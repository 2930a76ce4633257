/*
 * Boots the handheld app and routes its app-wide events. The constructor builds a Ninject kernel
 * from the given module, resolves the scanner, repository, sync and client services from it, and
 * subscribes handlers to PubSub hub messages for configuration, sync, BLE connection, scanner
 * replacement and token renewal. Startup shows either a setup page or an initialization page.
 * ApplicationConfigured or ApplicationInitialized then builds the tabbed main view, opens the
 * local database, may run a batch sync and checks the scanner's device key. Most state is held in
 * static fields, and the main-page swaps all go through Application.Current.MainPage.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ninject;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PubSub;
using TellaVio.Entities.Libs;
using TellaVio.Entities.Exceptions;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.ViewModels;
using TellaVio.Handheld.Views;
using TellaVio.Client;
using TellaVio.Client.Libs;
using TellaVio.HandheldRepository.Libs;
using TellaVio.HandheldRepository.Services;
using Acr.UserDialogs;
using Plugin.Battery;
using Plugin.Battery.Abstractions;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace TellaVio.Handheld
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        protected static readonly AsyncLock SyncMutex = new AsyncLock();
        /// <summary>
        /// Set by ApplicationInitialized and ApplicationConfigured; until then a reader connection
        /// does not trigger the device key check, so setup screens are not replaced by the key
        /// page.
        /// </summary>
        private bool applicationInitialized;

        /// <summary>
        /// Passed to AssetsPage when the main view is built; UpdateConnectionMode replaces it with
        /// an instance from the rebuilt kernel.
        /// </summary>
        private static DataCache dataCache;

        /// <summary>
        /// Rebuilt on each InitializeMainView call and shown again by BleDeviceConnected after a
        /// BLE connection.
        /// </summary>
        private static TabbedPage mainTabPage;
        private static NavigationPage mainNavPage;
        private static NavigationPage setupPage;
        private static NavigationPage initializationPage;
        private NavigationPage scanRoomLocationNavPage;
        private NavigationPage defaultNavPage;
        /// <summary>
        /// The page whose tab was last activated; MainTabPage_CurrentPageChanged deactivates it
        /// before activating the newly selected page.
        /// </summary>
        private static Page currentPage;

        /// <summary>
        /// These pages are built once in SetupPages and reused each time the app switches to the
        /// BLE connect or device key screen.
        /// </summary>
        private static NavigationPage bleConnectNavigationPage;
        private static NavigationPage mobileDeviceKeyNavigationPage;
        private static MobileDeviceKeyPage mobileDeviceKeyPage;

        private SyncService syncService;
        private AssetRepository assetRepository;
        private AssetClient assetClient;
        private SyncClient syncClient;
        private static ConnectBlePage connectBlePage;

        /// <summary>
        /// Last battery state seen, so only the change into Charging publishes a sync, not every
        /// Charging event.
        /// </summary>
        private bool charging;
        public static App Instance { get; private set; }
        public static StandardKernel Container { get; set; }
        public static IScanner Scanner { get; set; }
        /// <summary>
        /// Both properties read CrossBluetoothLE.Current on each access rather than caching it.
        /// </summary>
        public static IAdapter Adapter => CrossBluetoothLE.Current.Adapter;
        public static IBluetoothLE BluetoothLE => CrossBluetoothLE.Current;

        /// <summary>
        /// True while PerformSync is running past its database open; a second sync request during
        /// that time only gets a notice.
        /// </summary>
        private bool syncing;
        /// <summary>
        /// OpenDatabase opens the repository only while this is false; UpdateConnectionMode clears
        /// it so the new repository gets opened.
        /// </summary>
        private bool databaseOpened;
        private ISQLite sqlClient;
        /// <summary>
        /// Single-slot semaphore held by PerformSync around the upload and download steps and
        /// released in its finally block.
        /// </summary>
        public SemaphoreSlim SyncSemaphore = new SemaphoreSlim(1, 1);

        public static ServiceOptions ServiceOptions { get; set; }

        public static AuthToken AuthToken { get; set; }

        public static Ninject.Modules.NinjectModule Module { get; set; }

        /// <summary>
        /// The order matters: the kernel must exist before any service is resolved, and SetupPages
        /// resolves view models from it. The module is kept so UpdateConnectionMode can build a
        /// fresh kernel from the same bindings.
        /// </summary>
        public App(Ninject.Modules.NinjectModule module)
        {
            InitializeComponent();

            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // Refresh-token grant settings pointed at the configured cloud address, held
            // statically alongside the access token.
            ServiceOptions = new ServiceOptions
            {
                GrantType = "Refresh Token",
                BaseUrl = Settings.CloudAddress,
                RefreshToken = Settings.CloudRefreshToken,
                ClientID = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET",
                IsUser = true
            };

            // Restored from Settings; NewAccessTokenMessage writes renewed values back to
            // Settings, from which this is built on each launch.
            AuthToken = new AuthToken
            {
                token = Settings.AccessToken,
                tokenExpires = Settings.AccessTokenExpires
            };

            // With LoadExtensions off, Ninject does not scan for extension assemblies, so only the
            // bindings in the supplied module are used.
            Container = new StandardKernel(new Ninject.NinjectSettings() { LoadExtensions = false }, module);

            assetRepository = Container.Get<AssetRepository>();

            string readerType = Settings.ScannerDevice;
            Instance = this;

            // Each hub message type is mapped to one handler here; the handlers run from async
            // lambdas.
            Hub.Default.Subscribe<ApplicationConfiguredMessage>(this, async msg => await ApplicationConfigured(msg));
            Hub.Default.Subscribe<ConnectBleDeviceMessage>(async msg => await ConnectBleDevice(msg));
            Hub.Default.Subscribe<PerformSyncMessage>(async msg => await PerformSync(msg)); 
            Hub.Default.Subscribe<BleDeviceConnectedMessage>(async msg => await BleDeviceConnected(msg));
            Hub.Default.Subscribe<UpdateScannerMessage>(async msg => await UpdateScanner(msg));
            Hub.Default.Subscribe<NewAccessTokenMessage>(async msg => await NewAccessTokenMessage(msg));
            Hub.Default.Subscribe<LicenseExceededMessage>(async msg => await NewLicenseExceededMessage(msg));
            Hub.Default.Subscribe<TokenRenewErrorMessage>(msg => ReLogin());

            // Battery changes drive the batch-mode sync that runs when the device is plugged in.
            CrossBattery.Current.BatteryChanged += Current_BatteryChanged;

            dataCache = Container.Get<DataCache>();
            // The scanner is a named binding chosen by Settings.ScannerDevice; UpdateScanner
            // resolves it by the same name when the setting changes.
            Scanner = Container.Get<IScanner>(Settings.ScannerDevice);
            Scanner.PowerLevel = Settings.InventoryPowerLevel;
            Scanner.ReaderConnected += Scanner_ReaderConnected;
            syncService = Container.Get<SyncService>();
            assetClient = Container.Get<AssetClient>();
            syncClient = Container.Get<SyncClient>();
            sqlClient = Container.Get<ISQLite>();
            loginHelper = Container.Get<LoginHelper>();

            // SetupPages decides whether the first screen is setup or initialization, so it has to
            // run after the pages' view models can be resolved.
            SetupPages();

            Module = module;

            var CurrentStatus = Plugin.BluetoothLE.CrossBleAdapter.Current.Status;
        }

        /// <summary>
        /// Async void because it is an event handler; before initialization a connected reader is
        /// ignored here.
        /// </summary>
        private async void Scanner_ReaderConnected(string deviceId)
        {
            if(this.applicationInitialized)
            {
                await CheckDeviceKey();
            }
        }

        /// <summary>
        /// The device key must be non-blank and verify against the current scanner's DeviceID. If
        /// it is blank or fails to verify, the device key page replaces whatever page is shown; if
        /// it verifies, the current page stays.
        /// </summary>
        private async Task CheckDeviceKey()
        {
            if(!string.IsNullOrWhiteSpace(Settings.MobileDeviceKey))
            {
                string deviceId = Scanner.DeviceID;
                if(MobileLicense.VerifyLicense(Settings.MobileDeviceKey, deviceId))
                {
                    return;
                }
            }

            Application.Current.MainPage = mobileDeviceKeyNavigationPage;
        }

        /// <summary>
        /// Waits for a known Bluetooth state and only reacts when it is Off; every other state
        /// returns without any message.
        /// </summary>
        public static async Task CheckBluetooth()
        {
            var state = await GetBluetoothState(CrossBluetoothLE.Current);

            if (state == BluetoothState.Off)
            {
                ShowDisabledBluetoothAlert();
                return;
            }
        }

        /// <summary>
        /// When the state is already known the task completes at once. When it is Unknown, the task
        /// completes only on the next StateChanged event, and never completes if no event arrives.
        /// </summary>
        private static Task<BluetoothState> GetBluetoothState(IBluetoothLE ble)
        {
            var tcs = new TaskCompletionSource<BluetoothState>();
            if (ble.State != BluetoothState.Unknown)
            {
                // easy path
                tcs.SetResult(ble.State);
            }
            else
            {
                // subscribe and wait for it to change, but only once
                EventHandler<Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs> handler = null;
                // The handler is declared first as null so the lambda can refer to itself and
                // unsubscribe, which keeps SetResult from being called a second time on a later
                // state change.
                handler = (o, e) =>
                {
                    // cleanup
                    CrossBluetoothLE.Current.StateChanged -= handler;
                    tcs.SetResult(e.NewState);
                };

                // make sure to also listen for when it changes
                CrossBluetoothLE.Current.StateChanged += handler;
            }
            return tcs.Task;
        }

        private static void ShowDisabledBluetoothAlert()
        {
            Hub.Default.Publish(new NotifyMessage("Bluetooth Disabled. Bluetooth required to work with BLE devices.", true, null, 7000));
        }

        private async Task NewLicenseExceededMessage(LicenseExceededMessage msg)
        {
            Hub.Default.Publish(new NotifyMessage("Maximum Simultaneous Users Exceeded. Please try logging in later.", true, null, 7000));
        }

        /// <summary>
        /// Only Settings is written here; the static AuthToken is built from these settings in the
        /// constructor.
        /// </summary>
        private async Task NewAccessTokenMessage(NewAccessTokenMessage msg)
        {
             Settings.AccessToken = msg.AccessToken;
             Settings.AccessTokenExpires = msg.Expires;
        }

        /// <summary>
        /// Rebuilds the kernel from the stored module so the data services come from fresh bindings
        /// for the new connection mode. The old repository's database is closed before the file is
        /// reset. Scanner, syncClient and loginHelper are not re-resolved and keep their current
        /// instances.
        /// </summary>
        public async Task UpdateConnectionMode()
        {
            Container = new StandardKernel(new Ninject.NinjectSettings() { LoadExtensions = false }, Module);

            await assetRepository.CloseDatabase();

            // Passes no data, unlike the server-download path in PerformSync, which passes the
            // unzipped synced file.
            sqlClient.ResetDatabase(null);

            dataCache = Container.Get<DataCache>();
            syncService = Container.Get<SyncService>();
            assetClient = Container.Get<AssetClient>();
            assetRepository = Container.Get<AssetRepository>();
            sqlClient = Container.Get<ISQLite>();
            databaseOpened = false;

            // Lets other subscribers react once the new services are in place.
            Hub.Default.Publish(new ConnectionModeChangeMessage());
        }

        private void ReLogin()
        {
        }

        /// <summary>
        /// Only in batch mode with the battery-plugin sync option is anything done. For example,
        /// Discharging then Charging publishes one sync request, and a later Charging event while
        /// charging is still true publishes nothing. Statuses other than Charging and Discharging
        /// leave the flag as it is.
        /// </summary>
        private void Current_BatteryChanged(object sender, BatteryChangedEventArgs e)
        {
            if(Settings.ConnectionMode == "Batch Mode" && Settings.BatchModeSync == "On Battery Plugin")
            {
                if(e.Status == BatteryStatus.Charging)
                {
                    if(!charging)
                    {
                        Hub.Default.Publish(new PerformSyncMessage(false));
                    }

                    charging = true;
                } 
                else if(e.Status == BatteryStatus.Discharging)
                {
                    charging = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the database is already open or opens now, and false for any other
        /// open failure. The caller-name parameter is not read in the body.
        /// </summary>
        private async Task<bool> OpenDatabase([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (!databaseOpened)
            {
                try
                {
                    await assetRepository.OpenDatabase();
                    databaseOpened = true;
                    return true;
                }
                catch (Exception ex)
                {
                    // The match is on the exact SQLite error text for a corrupt file.
                    if (ex.Message == "database disk image is malformed")
                    {
                        // After the reset, the user is asked to re-sync, and PerformSync calls
                        // OpenDatabase again before syncing. databaseOpened stays false on this
                        // path, so a later call attempts the open again.
                        await assetRepository.ResetDatabase();
                        await PerformSync(new PerformSyncMessage("Local database is corrupted. Re-Sync?", true));
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Flow: open the database, confirm if asked, log in, wait for the server, upload pending
        /// changes, then replace local data from the server. Every early return still passes
        /// through the outer finally, which clears the syncing flag.
        /// </summary>
        private async Task PerformSync(PerformSyncMessage msg)
        {
            if (this.syncing)
            {
                Hub.Default.Publish(new NotifyMessage("Sync already in progress", false, null, 7000));
                return;
            }


            try
            {
                await OpenDatabase();

                this.syncing = true;

                bool showConfirm = true;

                // A blank message falls back to the default question; the corrupt-database path
                // passes its own text.
                string message = string.IsNullOrWhiteSpace(msg.Message) ? "Do you want to Sync with the master database?" : msg.Message;

                // Without Confirm, the sync proceeds without asking.
                if (msg.Confirm)
                {
                    showConfirm = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Sync", message, "Yes", "No");
                }

                if (showConfirm)
                {
                    // Login returns null on success and an object with a Message on failure, which
                    // ends the sync.
                    var loginResult = await loginHelper.Login();

                    if (loginResult != null)
                    {
                        Hub.Default.Publish(new NotifyMessage($"Got login error:{loginResult.Message}", false, null, 7000));
                        return;
                    }

                    bool success = false;
                    DateTime startCheck = DateTime.Now;

                    using (UserDialogs.Instance.Loading("Waiting for network to Sync..", null, null, true, MaskType.Black))
                    {
                        int attempts = 0;
    
                        // Up to ten TestDB attempts with a 5-second pause after each failure, and
                        // no new attempt once 60 seconds have passed since startCheck. For
                        // example, if each failed call takes 30 s, a round lasts 35 s and the
                        // check before the third attempt sees about 70 s, so the loop stops after
                        // two tries.
                        while(attempts < 10)
                        {
                            try
                            {
                                if((DateTime.Now - startCheck).TotalSeconds > 60)
                                {
                                    break;
                                }
                                await assetClient.TestDB();
                                success = true;
                                break;
                            }
                            catch(TellaVioLicenseException lex)
                            {
                                // A license error ends the sync at once without further retries.
                                await UserDialogs.Instance.AlertAsync($"Sync error: Licenses exceeded.");
                                return;
                            }
                            catch(Exception ex1)
                            {
                                await Task.Delay(5000);
                            }
    
                            attempts++;
                        }
                    }
    
                    // Reached with success false when all attempts failed or the 60-second limit
                    // stopped the loop.
                    if(!success)
                    {
                        await UserDialogs.Instance.AlertAsync($"Sync error: Network connection failed.");
                        return;
                    }

                    using (var progress = Container.Get<HandheldRepository.Libs.IProgress>())
                    {
                        
                        try
                        {
                            // Settings.SyncInProgress persists across runs and is cleared only
                            // after a successful download. If a previous sync failed or was cut
                            // off, the upload is skipped and only the download runs.
                            var performSyncUp = !Settings.SyncInProgress;

                            Settings.SyncInProgress = true;

                            SyncSemaphore.Wait();

                            if (performSyncUp)
                            {
                                
                                await syncService.SyncUp(progress);
                            }

                            // On "On Server", the server prepares the synced file. It is
                            // downloaded and unzipped, the database is closed, its contents are
                            // replaced through sqlClient, and it is reopened. Otherwise the local
                            // database is reset and refilled by SyncDown in batches of 1000.
                            if (Settings.BatchSyncDownload == "On Server")
                            {
                                progress.Title = "Waiting for synced file from server..";
                                progress.PercentComplete = 50;

                                var syncedData = await syncClient.GetSyncedData();
                                var unzippedData = SyncService.Unzip(syncedData);
                                await assetRepository.CloseDatabase();
                                sqlClient.ResetDatabase(unzippedData);

                                await assetRepository.OpenDatabase();
                            }
                            else
                            {
                                await assetRepository.ResetDatabase();
                                await assetRepository.OpenDatabase();

                                syncService.BatchDownloadSize = 1000;

                                await syncService.SyncDown(progress);
                            }

                            Settings.SyncInProgress = false;

                            Hub.Default.Publish(new NotifyMessage("Sync Completed", false, null, 10000));
                        }
                        catch (Exception ex)
                        {
                            // SyncInProgress stays true after an error, which affects the next
                            // sync as described above.
                            UserDialogs.Instance.Alert($"Sync error:{ex.Message}");
                        }
                        finally
                        {
                            SyncSemaphore.Release();
                        }
                    }
                }
            }
            finally
            {
                // Cleared on every exit path, including the early returns for login and network
                // failures.
                this.syncing = false;
            }
        }

        /// <summary>
        /// The prompt is queued on the main thread, so this method completes before the user
        /// answers. The connect page gets the device type and advertisement record only on Yes.
        /// </summary>
        private async Task ConnectBleDevice(ConnectBleDeviceMessage msg)
        {
            bool connect = true;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (msg.RequestReconnect)
                {
                    connect = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Reconnect", "Connection Lost to Scanner. Do you want to reconnect?", "Yes", "No");
                }
                else
                {
                    connect = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect", "Do you want to connect to the RFID Scanner?", "Yes", "No");
                }

                if (connect)
                {
                    connectBlePage.SetDeviceParameters(msg.DeviceType, msg.AdvRecordHex);
                    Application.Current.MainPage = bleConnectNavigationPage;
                }

            });
        }

        /// <summary>
        /// Setting CurrentPage to null first makes the default tab assignment a real change, so the
        /// tab-change handler runs and activates that tab's page even if it was already selected.
        /// </summary>
        private async Task BleDeviceConnected(BleDeviceConnectedMessage msg)
        {
            Application.Current.MainPage = mainTabPage;
            mainTabPage.CurrentPage = null;
            mainTabPage.CurrentPage = defaultNavPage;
        }

        public async void GotToken(GotTokenMessage msg)
        {
            string token = Settings.CloudRefreshToken;
        }

        /// <summary>
        /// Disposes the current scanner, moves the ReaderConnected subscription to the newly
        /// resolved one, connects it, and then announces the change.
        /// </summary>
        public async Task UpdateScanner(UpdateScannerMessage msg)
        {
            if(Scanner != null)
            {
                await Scanner.Dispose();
            }
            
            Scanner.ReaderConnected -= Scanner_ReaderConnected;
            Scanner = App.Container.Get<IScanner>(Settings.ScannerDevice);
            Scanner.ReaderConnected += Scanner_ReaderConnected;

            await Scanner.Connect();    
            Hub.Default.Publish(new ScannerUpdatedMessage());
        }

        /// <summary>
        /// Logout errors are swallowed so sleeping continues. Because the method is async void, the
        /// platform does not wait for the logout to finish.
        /// </summary>
        protected override async void OnSleep()
        {
            try
            {
                await assetClient.Logout();
            }
            catch (Exception)
            {
            }

            base.OnSleep();
        }

        protected override async void OnResume()
        {
            base.OnResume();
        }

        protected override async void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Startup path for an already configured device. Order: mark initialized, build the tabs,
        /// select the default tab, open the database, run the startup sync if batch mode asks for
        /// it, then connect the scanner and set its mode. Errors after the database open are caught
        /// and shown as a notice.
        /// </summary>
        public async Task ApplicationInitialized()
        {
            this.applicationInitialized = true;
            await InitializeMainView();

            mainTabPage.CurrentPage = null;
            mainTabPage.CurrentPage = defaultNavPage;

            await OpenDatabase();

            try
            {
                if (Settings.ConnectionMode == "Batch Mode" && Settings.BatchModeSync == "On App Startup")
                {
                    await PerformSync(new PerformSyncMessage(true));
                }
    
                await Scanner.Connect();
                Scanner.SetMode(Settings.ScanMode);


                if (Scanner.ScannerHasInitErrors)
                {
                    Hub.Default.Publish(new NotifyMessage(Scanner.ScannerInitErrors, true, null, 7000));
                }

                // The device key is checked only for a connected RFID-capable scanner; other
                // readers skip it.
                if (Scanner.IsConnected && Scanner.SupportsRfid)
                {
                    await CheckDeviceKey();
                }
            }
            catch(Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error after init:{ex.Message}", false, null, 7000));
            }
        }

        /// <summary>
        /// Resolved in the constructor and used by PerformSync and ApplicationConfigured.
        /// </summary>
        private LoginHelper loginHelper;

        /// <summary>
        /// Handles the end of setup. It marks setup complete, so the next launch starts at the
        /// initialization page. It can wait 15 seconds first when the message asks for it, then
        /// either runs the startup sync or just logs in. Unlike ApplicationInitialized, it does not
        /// connect the scanner.
        /// </summary>
        private async Task ApplicationConfigured(ApplicationConfiguredMessage message)
        {
            this.applicationInitialized = true;
                
            await InitializeMainView();

            mainTabPage.CurrentPage = null;
            mainTabPage.CurrentPage = defaultNavPage;
            
            Settings.InitialSetupComplete = true;

            await OpenDatabase();

            if(message.Wait)
            {
                await Task.Delay(15000);
            }

            if (Settings.ConnectionMode == "Batch Mode" && Settings.BatchModeSync == "On App Startup")
            {
                await PerformSync(new PerformSyncMessage(true));
            }
            else
            {
                var loginResult = await loginHelper.Login();

                if (loginResult != null)
                {
                    Hub.Default.Publish(new NotifyMessage($"Error logging in: {loginResult.Message}", false, null, 7000));
                }
            }

            if (Scanner.ScannerHasInitErrors)
            {
                Hub.Default.Publish(new NotifyMessage(Scanner.ScannerInitErrors, true, null, 7000));
            }

            if (Scanner.IsConnected && Scanner.SupportsRfid)
            {
                await CheckDeviceKey();
            }
        }



        /// <summary>
        /// Builds five tabs, each a NavigationPage around a page with a view model from the
        /// container. Settings.DefaultScreen "Assets" puts Assets first, and any other value puts
        /// Scan Room first. The first tab becomes both defaultNavPage and currentPage. Each call
        /// creates new pages and a new TabbedPage.
        /// </summary>
        private async Task InitializeMainView()
        {
            var checkinCheckoutNav = new NavigationPage(new CheckinCheckoutPage(App.Container.Get<CheckinCheckoutViewModel>())) { Title = "Checkout",
                Icon = Device.OnPlatform<string>("checkout", null, null)};

            // The inner page and its NavigationPage carry different titles; the outer one is the
            // tab label.
            scanRoomLocationNavPage = new NavigationPage(new ScanRoomLocationPage(App.Container.Get<ScanRoomLocationViewModel>()) { Title = "Scan Room Location",
                Icon = Device.OnPlatform<string>("assets.png", null, null)})
            {
                Title = "Scan Room",
                Icon = Device.OnPlatform<string>("assets.png", null, null)
            };

            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so tab
            // icons are set only on iOS.
            var assetListNav = new NavigationPage(new AssetsPage(dataCache, App.Container.Get<AssetsViewModel>())) { Title = "Assets",
                Icon = Device.OnPlatform<string>("assets", null, null)};

            var locationListPage = new NavigationPage(new LocationsPage(App.Container.Get<LocationsViewModel>())) { Title = "Locations",
                Icon = Device.OnPlatform<string>("locations", null, null)};

            var settingsNav = new NavigationPage(new MorePage(App.Container.Get<MoreViewModel>())) { Title = "More",
                Icon = Device.OnPlatform<string>("more", null, null)};

            if(Settings.DefaultScreen == "Assets")
            {
                mainTabPage = new TabbedPage();
                mainTabPage.Children.Add(assetListNav);
                mainTabPage.Children.Add(scanRoomLocationNavPage);
                mainTabPage.Children.Add(locationListPage);
                mainTabPage.Children.Add(checkinCheckoutNav);
                mainTabPage.Children.Add(settingsNav);

                defaultNavPage = assetListNav;
                currentPage = assetListNav;
            }
            else
            {
                mainTabPage = new TabbedPage();
                mainTabPage.Children.Add(scanRoomLocationNavPage);
                mainTabPage.Children.Add(assetListNav);
                mainTabPage.Children.Add(locationListPage);
                mainTabPage.Children.Add(checkinCheckoutNav);
                mainTabPage.Children.Add(settingsNav);
                

                defaultNavPage = scanRoomLocationNavPage;
                currentPage = scanRoomLocationNavPage;
            }
            
            // The handler is attached to this new TabbedPage only, since each call replaces
            // mainTabPage.
            mainTabPage.CurrentPageChanged += MainTabPage_CurrentPageChanged;

            // This wrapper has its navigation bar hidden, but the main page is set to the
            // TabbedPage itself.
            mainNavPage = new NavigationPage(mainTabPage);
            NavigationPage.SetHasNavigationBar(mainNavPage, false);
            
            Application.Current.MainPage = mainTabPage;
        }

        /// <summary>
        /// Builds the device key and BLE connect pages once, then shows the initialization page
        /// when setup is complete and the setup page otherwise.
        /// </summary>
        public async void SetupPages()
        {
            mobileDeviceKeyPage = new TellaVio.Handheld.Views.MobileDeviceKeyPage();
            mobileDeviceKeyNavigationPage = new NavigationPage(mobileDeviceKeyPage);

            //ConnectBlePage
            var vm = App.Container.Get<ConnectBleViewModel>();
            var locationManager = App.Container.Get<ILocationServicesManager>();
            connectBlePage = new ConnectBlePage(vm, locationManager);
            bleConnectNavigationPage = new NavigationPage(connectBlePage);


            if (Settings.InitialSetupComplete)
            {
                initializationPage = new NavigationPage(new InitializationPage()) { Title = "TellaVio Initialization" };
                Application.Current.MainPage = initializationPage;
            }
            else
            {
                setupPage = new NavigationPage(new SetupPage()) { Title = "TellaVio Setup" };
                Application.Current.MainPage = setupPage;
            }
        }

        private void CheckinCheckoutNav_Disappearing(object sender, EventArgs e)
        {
        }

        private void CheckinCheckoutNav_Appearing(object sender, EventArgs e)
        {
        }

        private void ScanRoomLocationNavPage_Disappearing(object sender, EventArgs e)
        {
        }

        private void ScanRoomLocationNavPage_Appearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Deactivates the previously active page, then activates the top page of the newly
        /// selected tab's navigation stack. Right after InitializeMainView, currentPage holds the
        /// tab's NavigationPage itself. If the new tab is not a NavigationPage or its stack is
        /// empty, currentPage is left unchanged.
        /// </summary>
        private async void MainTabPage_CurrentPageChanged(object sender, EventArgs e)
        {
            if(currentPage != null)
            {
                var oldTabbedPageChild = currentPage as ITabbedPageChild;
                if (oldTabbedPageChild != null)
                {
                    oldTabbedPageChild.IsTabActive = false;
                    await oldTabbedPageChild.Deactivate();
                }
            }

            var navigationPage = mainTabPage.CurrentPage as NavigationPage;

            if (navigationPage == null) return;

            var selectedPage = navigationPage.CurrentPage;

            if (selectedPage == null) return;

            // Remembered so that the next tab change deactivates it.
            currentPage = selectedPage;

            var tabbedPageChild = selectedPage as ITabbedPageChild;
            
            if (tabbedPageChild != null)
            {
                tabbedPageChild.IsTabActive = true;
                await tabbedPageChild.Activate();
            }
        }
    }
}
