using Android.Content;
using TellaVio.Client;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Handheld.Droid.Libs;
#if __ANDROID__
using TellaVio.Handheld.Droid.Libs.Scanners;
#endif
using TellaVio.Handheld.Droid.Libs.Services;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Scanners;
using TellaVio.Handheld.Services;
using TellaVio.Handheld.ViewModels;
using TellaVio.HandheldRepository.Libs;
using TellaVio.HandheldRepository.Services;
using TellaVio.Entities.Libs;
using Ninject.Modules;
using IdentityModel.OidcClient.Browser;
using Xamarin.Forms;

namespace TellaVio.Handheld.Droid.Libs
{
    /// <summary>
    /// Ninject module for the Android app: view models, the data layer chosen by connection mode,
    /// scanners and platform services.
    /// </summary>
    public class AppModule : NinjectModule
    {
        /// <summary>
        /// The Android context passed in at startup, handed out whenever a Context is injected.
        /// </summary>
        private readonly Context context;

        public AppModule(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Load all the references
        /// Ninject will resolved classes as needed
        /// If another class has a constructor with one of this types, it will be injected to it
        /// </summary>
        public override void Load()
        {
            // Shared
            Bind<AboutViewModel>().ToSelf().InTransientScope();
            Bind<AssetsViewModel>().ToSelf().InTransientScope();
            Bind<AssetViewModel>().ToSelf().InTransientScope();
            Bind<AssetLocationHistoriesViewModel>().ToSelf().InTransientScope();
            Bind<AssetMaintenanceHistoriesViewModel>().ToSelf().InTransientScope();
            Bind<AssociateAssetViewModel>().ToSelf().InTransientScope();
            Bind<AssociateLocationViewModel>().ToSelf().InTransientScope();
            Bind<CheckinCheckoutViewModel>().ToSelf().InTransientScope();
            Bind<CheckinViewModel>().ToSelf().InTransientScope();
            Bind<CheckoutViewModel>().ToSelf().InTransientScope();
            Bind<EditAssetViewModel>().ToSelf().InTransientScope();
            Bind<EditFixedValleVikViewModel>().ToSelf().InTransientScope();
            Bind<EditLocationViewModel>().ToSelf().InTransientScope();
            Bind<EditMaintenanceHistoryViewModel>().ToSelf().InTransientScope();
            Bind<FindViewModel>().ToSelf().InTransientScope();
            Bind<FixedVTagsViewModel>().ToSelf().InTransientScope();
            Bind<LocationsViewModel>().ToSelf().InTransientScope();
            Bind<LocationViewModel>().ToSelf().InTransientScope();
            Bind<MoreViewModel>().ToSelf().InTransientScope();
            Bind<ReadTagsViewModel>().ToSelf().InTransientScope();
            // Singleton, unlike the other view models, so the selected scan mode is shared by
            // every screen that asks for it.
            Bind<ScanModesViewModel>().ToSelf().InSingletonScope();
            Bind<ScanRoomAssetsViewModel>().ToSelf().InTransientScope();
            Bind<ScanRoomLocationViewModel>().ToSelf().InTransientScope();
            Bind<InitializationViewModel>().ToSelf().InTransientScope();
            Bind<SoftwareConnectivityViewModel>().ToSelf().InTransientScope();
            Bind<ShowPictureViewModel>().ToSelf().InTransientScope();
            Bind<AddGatewaysDiscoverViewModel>().ToSelf().InTransientScope();
            // Singleton so gateway options set on one screen are the same instance seen by the
            // next.
            Bind<AddGatewayOptions>().ToSelf().InSingletonScope();

            // RESTful Calls
            if (TellaVio.Handheld.Libs.Settings.ConnectionMode == "Web Services")
            {
                // The connection mode is read once, when the module loads; changing the setting
                // later does not rebind these until the module is loaded again.
                Bind<IApplicationSettingRepository>().To<ApplicationSettingClient>().InSingletonScope();
                Bind<IAssetRepository>().To<AssetClient>().InSingletonScope();
                Bind<IMaintenanceHistoryRepository>().To<MaintenanceHistoryClient>().InSingletonScope();
                // Both branches bind the local CheckoutHistoryRepository; this mode has no client
                // binding for checkout history.
                Bind<ICheckoutHistoryRepository>().To<CheckoutHistoryRepository>().InSingletonScope();
                // Only this branch binds IEventRepository and IFileDataRepository; in the other
                // mode nothing binds them.
                Bind<IEventRepository>().To<EventClient>().InSingletonScope();
                Bind<IFixedValleVikRepository>().To<FixedValleVikClient>().InSingletonScope();
                Bind<ICustomFieldRepository>().To<CustomFieldClient>().InSingletonScope();
                Bind<ISysuserRepository>().To<UserClient>().InSingletonScope();
                Bind<IFileDataRepository>().To<FileDataClient>().InSingletonScope();
                Bind<ILocationRepository>().To<LocationClient>().InSingletonScope();
                Bind<ILocationHistoryRepository>().To<LocationHistoryClient>().InSingletonScope();
                Bind<IReaderRepository>().To<ReaderClient>().InSingletonScope();
            }
            else
            {
                Bind<IApplicationSettingRepository>().To<ApplicationSettingRepository>().InSingletonScope();
                Bind<IAssetRepository>().To<AssetRepository>().InSingletonScope();
                Bind<IMaintenanceHistoryRepository>().To<MaintenanceHistoryRepository>().InSingletonScope();
                Bind<ICheckoutHistoryRepository>().To<CheckoutHistoryRepository>().InSingletonScope();
                Bind<IFixedValleVikRepository>().To<FixedValleVikRepository>().InSingletonScope();
                // Only this branch binds IConfigurationChangeRepository.
                Bind<IConfigurationChangeRepository>().To<ConfigurationChangeRepository>().InSingletonScope();
                Bind<ICustomFieldRepository>().To<CustomFieldRepository>().InSingletonScope();
                Bind<ISysuserRepository>().To<SysuserRepository>().InSingletonScope();
                Bind<ILocationRepository>().To<LocationRepository>().InSingletonScope();
                Bind<ILocationHistoryRepository>().To<LocationHistoryRepository>().InSingletonScope();
                Bind<IReaderRepository>().To<ReaderRepository>().InSingletonScope();
            }

            Bind<ISyncDownModel>().To<SyncDownModel>().InSingletonScope();
            Bind<ISyncUpModel>().To<SyncUpModel>().InSingletonScope();

            // Clients and repositories are also bound to themselves, so they resolve as concrete
            // types whatever the connection mode.
            Bind<ApplicationSettingClient>().ToSelf().InSingletonScope();
            Bind<AssetClient>().ToSelf().InSingletonScope();
            Bind<CheckoutHistoryClient>().ToSelf().InSingletonScope();
            Bind<FixedValleVikClient>().ToSelf().InSingletonScope();
            Bind<CustomFieldClient>().ToSelf().InSingletonScope();
            Bind<UserClient>().ToSelf().InSingletonScope();
            Bind<LocationClient>().ToSelf().InSingletonScope();
            Bind<LocationHistoryClient>().ToSelf().InSingletonScope();
            Bind<MaintenanceHistoryClient>().ToSelf().InSingletonScope();
            Bind<ReaderClient>().ToSelf().InSingletonScope();
            Bind<IGatewayService>().To<GatewayService>().InSingletonScope();

            // Repositories
            Bind<SyncClient>().ToSelf().InSingletonScope();
            Bind<ApplicationSettingRepository>().ToSelf().InSingletonScope();
            Bind<AssetRepository>().ToSelf().InSingletonScope();
            Bind<CheckoutHistoryRepository>().ToSelf().InSingletonScope();
            Bind<CustomFieldRepository>().ToSelf().InSingletonScope();
            Bind<FixedValleVikRepository>().ToSelf().InSingletonScope();
            Bind<MaintenanceHistoryRepository>().ToSelf().InSingletonScope();
            Bind<LocationRepository>().ToSelf().InSingletonScope();
            Bind<LocationHistoryRepository>().ToSelf().InSingletonScope();
            Bind<SysuserRepository>().ToSelf().InSingletonScope();
            Bind<ReaderRepository>().ToSelf().InSingletonScope();

            // Evaluated on every resolve with no scope, so consumers get whatever
            // App.ServiceOptions holds at that moment.
            Bind<ServiceOptions>().ToMethod(ctx =>
            {
                return App.ServiceOptions;
            });
            // Read from App at each resolve; a singleton that takes the token holds the one
            // present when it was first created.
            Bind<AuthToken>().ToMethod(ctx =>
            {
                return App.AuthToken;
            });

            // Scanners are resolved by name; the name must match these strings exactly.
            Bind<IScanner>().To<CS108>().InSingletonScope().Named("CS108");
#if __ANDROID__
            // These scanners and platform services need Mono.Android; a host without it binds its own.
            Bind<IScanner>().To<NativeScanner>().InSingletonScope().Named("Native Barcode");
            Bind<IScanner>().To<MC330R>().InSingletonScope().Named("MC330R");
            Bind<IScanner>().To<NordicScanner>().InSingletonScope().Named("Nordic");
#endif

            Bind<Context>().ToMethod(ctx =>
            {
                return context;
            });

            Bind<GatewayMonitor>().ToSelf().InSingletonScope();
            Bind<AssetScanHelper>().ToSelf().InSingletonScope();
#if __ANDROID__
            Bind<IAppVersionAndBuild>().To<AppVersionAndBuild_Android>().InSingletonScope();
            Bind<ILocationServicesManager>().To<LocationServicesManager_Android>().InSingletonScope();
            Bind<ISystemSound>().To<SystemSound_Android>().InSingletonScope();
#endif
            Bind<DataCache>().ToSelf().InSingletonScope();
            Bind<ISQLite>().To<SQLiteClient>().InSingletonScope();
            Bind<ISqlFormatter>().To<SqlLiteFormatter>().InSingletonScope();
            Bind<SyncService>().ToSelf().InSingletonScope();
            // Transient, so each consumer gets its own progress instance.
            Bind<IProgress>().To<IProgress_Xamarin>().InTransientScope();
            Bind<LoginHelper>().ToSelf().InSingletonScope();
#if __ANDROID__
            Bind<IBrowser>().To<ChromeCustomTabsBrowser>().InSingletonScope();
            Bind<IMyHttpClientHandler>().To<MyHttpClientHandler_Android>().InSingletonScope();
#endif
        }
    }
}
