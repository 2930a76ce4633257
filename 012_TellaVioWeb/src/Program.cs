/*
 * Builds and runs the web server. Main calls Build, which registers settings, repositories, cache,
 * handlers, workers, authentication and authorization, and returns the configured WebApplication.
 * Main then calls Start, which starts the host, the MQTT manager and the background workers, and
 * then waits for shutdown. Build keeps the bound settings in the static _configSettings, which the
 * formatter choice and the handler factories read afterwards. Registering a service does not run
 * it; Start resolves and starts each one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AspNet.Security.OpenIdConnect.Server;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.SqlFormatters;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Filters;
using TellaVio.Web.Libs.Handlers;
using TellaVio.Web.Libs.Helpers.Zebra;
using TellaVio.Web.Libs.Mqtt;
using TellaVio.Web.Libs.Workers;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace TellaVio.Web
{
    public class Program
    {
        /// <summary>
        /// Set once in Build. The handler factories read it when the handlers are first resolved,
        /// so it must be set before any resolution.
        /// </summary>
        private static ConfigSettings _configSettings;

        /// <summary>
        /// Build, Start and WaitForShutdownAsync must run in this order. Main returns only once the
        /// host has shut down.
        /// </summary>
        public static async Task Main(string[] args)
        {
            var app = Build(args);
            await Start(app);
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// The web host: settings from appsettings.json beside the program (and TELLAVIO_ environment
        /// variables, and the command line), the repositories, cache, handlers and workers, the
        /// "Token", "ServerCookie" and Basic schemes with the permission policies, and MVC.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            // Because the content root is AppContext.BaseDirectory rather than the working
            // directory, appsettings.json is found beside the program wherever it is started from.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(Program).Assembly.GetName().Name });
            // Sources added later win, so a TELLAVIO_ variable overrides appsettings.json and a
            // command-line argument overrides both. The prefix is stripped and a double underscore
            // becomes a colon, so TELLAVIO_ConfigSettings__DbOptions__DbType=postgres sets
            // ConfigSettings:DbOptions:DbType.
            builder.Configuration.AddEnvironmentVariables("TELLAVIO_").AddCommandLine(args);
            var configuration = builder.Configuration;

            // The global Serilog logger is built from the merged configuration before UseSerilog
            // hooks it into the host, so its settings follow the same overrides.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .Enrich.FromLogContext()
                .CreateLogger();
            builder.Host.UseSerilog();

            var services = builder.Services;
            services.ConfigurePOCO<DbOptions>(configuration.GetSection("ConfigSettings:DbOptions"));
            // ConfigurePOCO hands back the bound settings object. It is kept in _configSettings
            // for the rest of Build and for the handler factories below.
            _configSettings = services.ConfigurePOCO<ConfigSettings>(configuration.GetSection("ConfigSettings"));
            EmailUserHelper.PickupFolder = _configSettings.CloudEmailPickupFolder;

            // Repositories
            services.AddSingleton<IAlarmAckRepository, AlarmAckRepository>();
            services.AddSingleton<IAlarmRepository, AlarmRepository>();
            services.AddSingleton<IAlertingActionRepository, AlertingActionRepository>();
            services.AddSingleton<IAntennaRepository, AntennaRepository>();
            services.AddSingleton<IApplicationSettingRepository, ApplicationSettingRepository>();
            services.AddSingleton<IAssetRepository, AssetRepository>();
            services.AddSingleton<IAuditRepository, AuditRepository>();
            services.AddSingleton<ICheckoutHistoryRepository, CheckoutHistoryRepository>();
            services.AddSingleton<IClientAppRepository, ClientAppRepository>();
            services.AddSingleton<ICustomFieldRepository, CustomFieldRepository>();
            services.AddSingleton<IEmployeeLocationHistoryRepository, EmployeeLocationHistoryRepository>();
            services.AddSingleton<IEmployeeRepository, EmployeeRepository>();
            services.AddSingleton<IEventRepository, EventRepository>();
            services.AddSingleton<IFileDataRepository, FileDataRepository>();
            services.AddSingleton<IFixedValleVikRepository, FixedValleVikRepository>();
            services.AddSingleton<IGpsLocationHistoryRepository, GpsLocationHistoryRepository>();
            services.AddSingleton<ILocationHistoryRepository, LocationHistoryRepository>();
            services.AddSingleton<ILocationRepository, LocationRepository>();
            services.AddSingleton<IMaintenanceHistoryRepository, MaintenanceHistoryRepository>();
            services.AddSingleton<IMapAreaRepository, MapAreaRepository>();
            services.AddSingleton<IMqttClientRepository, MqttClientRepository>();
            services.AddSingleton<IPluginRepository, PluginRepository>();
            services.AddSingleton<IPrintClientRepository, PrintClientRepository>();
            services.AddSingleton<IPrintJobRepository, PrintJobRepository>();
            services.AddSingleton<IQueuedCommandRepository, QueuedCommandRepository>();
            services.AddSingleton<IReaderRepository, ReaderRepository>();
            services.AddSingleton<ISensorReadingRepository, SensorReadingRepository>();
            services.AddSingleton<ISensorStatRepository, SensorStatRepository>();
            services.AddSingleton<IServerStatusRepository, ServerStatusRepository>();
            services.AddSingleton<ISessionRepository, SessionRepository>();
            services.AddSingleton<ISysuserRepository, SysuserRepository>();
            services.AddSingleton<ITemplateRepository, TemplateRepository>();
            // These concrete classes are registered a second time under their own type, so they
            // can be resolved by class. Each such registration yields its own singleton, separate
            // from the one served for the interface.
            services.AddSingleton<SysuserRepository, SysuserRepository>();
            services.AddSingleton<ApplicationSettingRepository, ApplicationSettingRepository>();
            services.AddSingleton<AssetRepository, AssetRepository>();
            services.AddSingleton<EventRepository, EventRepository>();
            services.AddSingleton<LocationHistoryRepository, LocationHistoryRepository>();
            services.AddSingleton<ICompanyRepository, CompanyRepository>();
            services.AddSingleton<IMapSiteRepository, MapSiteRepository>();
            services.AddSingleton<IScannerRepository, ScannerRepository>();
            // SqlServerFormatter is chosen when DbOptions is missing or DbType is exactly
            // "sqlserver". Any other value selects PostgresFormatter, for example "postgres", or
            // "SqlServer", because the comparison is case-sensitive.
            if (!(_configSettings.DbOptions != null && _configSettings.DbOptions.DbType != "sqlserver"))
            {
                services.AddSingleton<ISqlFormatter, SqlServerFormatter>();
            }
            else
            {
                services.AddSingleton<ISqlFormatter, PostgresFormatter>();
            }

            // Cache and handlers
            services.AddSingleton(provider => new TagObservationHandler<TagObservation>(
                provider.GetService<ILogger<TagObservationHandler<TagObservation>>>(), _configSettings.BeaconPushModeThreshold, 40, 60));
            // Both handlers are built by factories because their constructors take plain values.
            // Each gets the beacon push threshold from settings plus two fixed numbers: 40 and 60
            // for tag observations, 10 and 30 for security indications.
            services.AddSingleton(provider => new TagObservationHandler<SecurityIndication>(
                provider.GetService<ILogger<TagObservationHandler<SecurityIndication>>>(), _configSettings.BeaconPushModeThreshold, 10, 30));
            services.AddSingleton<IDataCache, DataCache>();
            services.AddSingleton<SmtpEmailHandler>();
            services.AddSingleton<CloudEmailHandler>();
            services.AddSingleton<VerificationCodeHandler>();
            services.AddSingleton<AlertingActionHandler>();
            services.AddSingleton<ZebraMessageHelper>();
            services.AddSingleton<PrintJobHelper>();
            services.AddSingleton<SeatCounter>();
            services.AddSingleton<ChirpstackClient>();
            services.AddSingleton<ChirpstackStatus>();
            services.AddSingleton<MqttGatewayHandler>();
            services.AddSingleton<MqttManager>();
            // Scoped, unlike everything else here, so each request scope gets its own filter
            // instance.
            services.AddScoped<ApiExceptionFilter>();

            // Workers
            services.AddSingleton<TagObservationWorker>();
            // Registered as the closed type BatchBeaconWorker<TagObservation>, so it must be
            // resolved by exactly that type, as Start does.
            services.AddSingleton<BatchBeaconWorker<TagObservation>>();
            services.AddSingleton<TagMovementWorker>();
            services.AddSingleton<SensorReadingWorker>();
            services.AddSingleton<SensorStatWorker>();
            services.AddSingleton<SecurityIndicationWorker>();
            services.AddSingleton<AlarmIndicationWorker>();
            services.AddSingleton<AssetTimeoutWorker>();
            services.AddSingleton<CleanUpWorker>();
            services.AddSingleton<ApplicationSettingWorker>();
            services.AddSingleton<ChirpstackRegisterWorker>();
            // Registering a worker only makes it resolvable. Start resolves each one and calls its
            // Start, so a new worker needs a line there too.
            services.AddSingleton<CommandWorker>();

            // Authentication: the token server issues "Token" bearer tokens; the sign-in pages use
            // the "ServerCookie" cookie; readers and scripts may use Basic.
            services.AddAuthentication("Token")
                .AddBearerToken("Token")
                .AddCookie("ServerCookie", options =>
                {
                    // "Token" is the default scheme, so this redirect to the login page happens
                    // only when the cookie scheme itself is challenged, not on an unauthenticated
                    // call to a default-scheme endpoint.
                    options.LoginPath = "/account/login";
                    options.LogoutPath = "/account/logout";
                })
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, BasicAuthenticationHandler>("Basic", null)
                .AddOpenIdConnectServer(options =>
                {
                    options.ProviderType = typeof(AuthorizationProvider);
                    options.TokenEndpointPath = "/connect/token";
                    // Names the "Token" scheme registered above as the scheme of the access tokens
                    // this server issues.
                    options.AccessTokenScheme = "Token";
                    // Lets the token endpoint answer over plain HTTP as well as HTTPS.
                    options.AllowInsecureHttp = true;
                });
            // PermissionHandler is the authorization handler registered for the requirements the
            // policies below add. A policy whose requirement no handler marks as met never
            // succeeds.
            services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
            services.AddAuthorization(options =>
            {
                // Each policy holds a single requirement, so an action marked with the "Edit"
                // policy passes only when a handler marks its EditPermission as met.
                options.AddPolicy("Add", policy => policy.Requirements.Add(new AddPerimission()));
                options.AddPolicy("Edit", policy => policy.Requirements.Add(new EditPermission()));
                options.AddPolicy("Delete", policy => policy.Requirements.Add(new DeletePermission()));
                options.AddPolicy("AdminOrSuperAdmin", policy => policy.Requirements.Add(new AdminOrSuperAdminPermission()));
                options.AddPolicy("SuperAdmin", policy => policy.Requirements.Add(new SuperAdminPermission()));
            });
            // MVC reads and writes JSON with Newtonsoft.Json instead of the default
            // System.Text.Json.
            services.AddControllersWithViews().AddNewtonsoftJson();

            var app = builder.Build();
            app.UseSerilogRequestLogging();
            // Order matters here. Routing picks the endpoint first, authentication then sets the
            // user from the default "Token" scheme, and authorization checks that user against the
            // endpoint's policies. Swapping the last two would check policies against an anonymous
            // user.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();
            return app;
        }

        /// <summary>
        /// Starts the web host, the MQTT broker and every worker.
        /// </summary>
        public static async Task Start(WebApplication app)
        {
            var services = app.Services;
            var logger = services.GetService<ILogger<Program>>();
            // Subscribed before the host starts, so later unhandled failures on any thread are
            // logged. A thrown object that is not an Exception is logged with a null value.
            AppDomain.CurrentDomain.UnhandledException += (sender, exc) =>
            {
                logger.LogError("ERROR: Got unhandled application exception {0}", (exc.ExceptionObject as Exception)?.ToString());
            };

            // app.Urls is read only after StartAsync, because the server addresses are bound once
            // the host has started.
            await app.StartAsync();
            logger.LogInformation("Starting TellaVio web server on {0}", string.Join(", ", app.Urls));

            // These two singletons are resolved and the results discarded, only to construct them
            // now at startup instead of at first use.
            services.GetService<VerificationCodeHandler>();
            services.GetService<SeatCounter>();
            // The MQTT manager's start is awaited before any worker is started.
            await services.GetService<MqttManager>().Start();

            // Workers start one after another in this order. A worker left out of the
            // registrations in Build makes GetService return null, and this call then throws.
            services.GetService<TagObservationWorker>().Start();
            services.GetService<BatchBeaconWorker<TagObservation>>().Start();
            services.GetService<TagMovementWorker>().Start();
            services.GetService<SensorReadingWorker>().Start();
            services.GetService<SensorStatWorker>().Start();
            services.GetService<SecurityIndicationWorker>().Start();
            services.GetService<AlarmIndicationWorker>().Start();
            services.GetService<AssetTimeoutWorker>().Start();
            services.GetService<CleanUpWorker>().Start();
            services.GetService<ApplicationSettingWorker>().Start();
            services.GetService<ChirpstackRegisterWorker>().Start();
            services.GetService<CommandWorker>().Start();
        }
    }
}
