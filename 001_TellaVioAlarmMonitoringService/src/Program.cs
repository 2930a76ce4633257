/*
 * Boots the alarm monitoring process. It loads appsettings.json from the executable's folder,
 * configures Serilog from that file, and builds a dependency-injection container of REST clients,
 * command bridges, tag observation handlers, workers and the service itself. ConfigSettings is
 * read once through a short-lived first container and kept in a static field, because factory
 * lambdas registered later need its BeaconPushModeThreshold. The full container then resolves
 * AlarmMonitoringService, which goes to the Windows service runtime, or is started directly when
 * /console is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TellaVio.AlarmMonitoringService.Libs;
using TellaVio.AlarmMonitoringService.Libs.Extensions;
using TellaVio.AlarmMonitoringService.Libs.Handlers;
using TellaVio.AlarmMonitoringService.Libs.Workers;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Web.Libs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.ServiceProcess;

namespace TellaVio.AlarmMonitoringService
{
	public class Program
	{
		/// <summary>
		/// Folder of the entry executable, taken from its CodeBase URI rather than the working
		/// directory; unescaping turns sequences such as %20 back into spaces before the file name
		/// is stripped off.
		/// </summary>
		public static string AssemblyDirectory
		{
			get
			{
				var codeBase  = Assembly.GetEntryAssembly().CodeBase;
				var uriBuilder = new UriBuilder(codeBase);
				var path       = Uri.UnescapeDataString(uriBuilder.Path);
				return Path.GetDirectoryName(path);
			}
		}

		private static IConfigurationRoot Configuration { get; set; }
		private static ConfigSettings     _configSettings;

		private static void Main(params string[] parameters)
		{
            // Console mode is chosen when any argument equals /console exactly (case-sensitive);
            // with no arguments the process runs as a Windows service.
            bool isConsoleApp = parameters.Count(p => p == "/console") > 0;
            Console.WriteLine("Hello World!");
            

            Directory.GetCurrentDirectory();

            // Configuration is found next to the executable because a Windows service is not
            // started with its install folder as the working directory.
            var path = AssemblyDirectory;
            // The file is required (optional: false), so a missing appsettings.json throws here;
            // reloadOnChange picks up edits for consumers that read configuration again.
            Configuration = new ConfigurationBuilder()
				            .SetBasePath(path)
				            .AddJsonFile("appsettings.json", false, true)
				            .Build();
            if (Configuration == null)
            {
                throw new Exception("Configuration is null!!");
            }
			// Serilog sinks and levels come from the same file; this static logger is what
			// AddSerilog below writes through.
			Log.Logger = new LoggerConfiguration()
			             .ReadFrom.Configuration(Configuration)
			             .Enrich.FromLogContext()
			             .CreateLogger();

            // This first provider exists only to build ConfigSettings early. The same collection
            // keeps growing and is built again below, so registrations made before this point end
            // up in both providers.
            var services = new ServiceCollection();
            services.ConfigurePOCO<ServiceOptions>(Configuration.GetSection("ConfigSettings:ServiceOptions"));
            services.ConfigurePOCO<ConfigSettings>(Configuration.GetSection("ConfigSettings"));
            var serviceProvider = services.BuildServiceProvider();

            // Kept static because the TagObservationHandler factories read _configSettings when
            // they run; the startup log line and the IgnoreCertChains check read it as well.
            _configSettings = serviceProvider.GetService<ConfigSettings>();

            // DI
			services.AddSingleton<AuthToken>();
			services.AddSingleton<TellaVio.Client.Interface.IAlarmAckRepository, TellaVio.Client.AlarmAckClient>();
			services.AddSingleton<TellaVio.Client.Interface.IAlarmRepository, TellaVio.Client.AlarmClient>();
			services.AddSingleton<TellaVio.Client.Interface.IAlertingActionRepository, TellaVio.Client.AlertingActionsClient>();
			services.AddSingleton<TellaVio.Client.Interface.IAntennaRepository, TellaVio.Client.AntennaClient>();
			services.AddSingleton<TellaVio.Client.Interface.IApplicationSettingRepository, TellaVio.Client.ApplicationSettingClient>();
			services.AddSingleton<TellaVio.Client.Interface.IAssetRepository, TellaVio.Client.AssetClient>();
			services.AddSingleton<TellaVio.Client.Interface.ICheckoutHistoryRepository, TellaVio.Client.CheckoutHistoryClient>();
			services.AddSingleton<TellaVio.Client.Interface.ICustomFieldRepository, TellaVio.Client.CustomFieldClient>();
			services.AddSingleton<TellaVio.Client.Interface.IEventRepository, TellaVio.Client.EventClient>();
			services.AddSingleton<TellaVio.Client.Interface.IFileDataRepository, TellaVio.Client.FileDataClient>();
			services.AddSingleton<TellaVio.Client.Interface.IFixedValleVikRepository, TellaVio.Client.FixedValleVikClient>();
			services.AddSingleton<TellaVio.Client.Interface.ILocationHistoryRepository, TellaVio.Client.LocationHistoryClient>();
			services.AddSingleton<TellaVio.Client.Interface.IGpsLocationHistoryRepository, TellaVio.Client.GpsLocationHistoryClient>();
			services.AddSingleton<TellaVio.Client.Interface.ILocationRepository, TellaVio.Client.LocationClient>();
			services.AddSingleton<TellaVio.Client.Interface.IMaintenanceHistoryRepository, TellaVio.Client.MaintenanceHistoryClient>();
			services.AddSingleton<TellaVio.Client.Interface.IMapAreaRepository, TellaVio.Client.MapAreaClient>();
			services.AddSingleton<TellaVio.Client.Interface.IMapSiteRepository, TellaVio.Client.MapSiteClient>();
			services.AddSingleton<TellaVio.Client.Interface.IPluginRepository, TellaVio.Client.PluginClient>();
			services.AddSingleton<TellaVio.Client.Interface.IPrintJobRepository, TellaVio.Client.PrintJobClient>();
			services.AddSingleton<TellaVio.Client.Interface.IQueuedCommandRepository, TellaVio.Client.QueuedCommandClient>();
			services.AddSingleton<TellaVio.Client.Interface.IReaderRepository, TellaVio.Client.ReaderClient>();
			services.AddSingleton<TellaVio.Client.Interface.ISensorReadingRepository, TellaVio.Client.SensorReadingClient>();
			services.AddSingleton<TellaVio.Client.Interface.ISensorStatRepository, TellaVio.Client.SensorStatClient>();
			services.AddSingleton<TellaVio.Client.Interface.IServerStatusRepository, TellaVio.Client.ServerStatusClient>();
			services.AddSingleton<TellaVio.Client.Interface.ISysuserRepository, TellaVio.Client.UserClient>();
			services.AddSingleton<TellaVio.Client.Interface.ITemplateRepository, TellaVio.Client.TemplateClient>();

			// Also exposes the section through IOptions<ConfigSettings>, alongside the plain
			// object registered above.
			services.Configure<ConfigSettings>(Configuration.GetSection("ConfigSettings"));
			services.AddLogging();
            // Command Bridges
            services.AddSingleton<TellaVio.AlarmMonitoringService.Libs.CommandBridge.AccelSensorCommandBridge>();
            services.AddSingleton<ActivateCommandBridge>();
			services.AddSingleton<FixedNeighborReportCommandBridge>();
			services.AddSingleton<GetPositionCommandBridge>();
			services.AddSingleton<BuzzCommandBridge>();
			services.AddSingleton<GetThresholdCommandBridge>();
			services.AddSingleton<ResetNetworkCommandBridge>();
			services.AddSingleton<ResetTagCommandBridge>();
			services.AddSingleton<ResumeCommandBridge>();
			services.AddSingleton<RssiTestCommandBridge>();
			services.AddSingleton<SetAlgorithmCommandBridge>();
			services.AddSingleton<SetBoxCommandBridge>();
			services.AddSingleton<SetDwellTimeCommandBridge>();
			services.AddSingleton<SetPositionCommandBridge>();
			services.AddSingleton<SetReportingIntervalCommandBridge>();
			services.AddSingleton<SetSecurityCommandBridge>();
			services.AddSingleton<SetThresholdCommandBridge>();
			services.AddSingleton<ShutdownCommandBridge>();

            // Handlers
            services.AddSingleton<DataCache>();
            services.AddSingleton<LocationHistoryFilter>();
            // Factory registrations pass the configured BeaconPushModeThreshold plus fixed numeric
            // arguments that differ between the SecurityIndication and TagObservation instances.
            // Each lambda runs on first resolution, after _configSettings has been set.
            services.AddSingleton(provider =>
                                  new TagObservationHandler<SecurityIndication>(provider
                                   .GetService<ILogger<TagObservationHandler<SecurityIndication>>>(),
                                                                                _configSettings.BeaconPushModeThreshold,
                                                                                10, 30));

            services.AddSingleton(provider =>
                                  new TagObservationHandler<TagObservation>(provider
                                                                             .GetService<ILogger<TagObservationHandler<TagObservation>>>(),
                                                                            _configSettings.BeaconPushModeThreshold,
                                                                            40, 60));

            // Workers
            services.AddSingleton<MainTasksWorker>();
			services.AddSingleton<PrintWorker>();
			services.AddSingleton<ReaderReportingWorker>();

			services.AddSingleton<CommandHandler>();
			services.AddSingleton<AlarmMonitoringService>();
			// Name-to-bridge lookup built from the singletons above, so each entry is the same
			// instance a direct resolution returns. Keys are command names written with spaces; a
			// bridge registered above but missing from this map cannot be reached by name through
			// it.
			services.AddSingleton(p => new Dictionary<string, ICommandBridge>() {
				{ "Accel Sensor", p.GetService<TellaVio.AlarmMonitoringService.Libs.CommandBridge.AccelSensorCommandBridge>()                    },
				{ "Activate", p.GetService<ActivateCommandBridge>()                                 },
				{ "Fixed Neighbor Report", p.GetService<FixedNeighborReportCommandBridge>()                 },
				{ "Get Position", p.GetService<GetPositionCommandBridge>()                               },
				{ "Buzz", p.GetService<BuzzCommandBridge>()                                    },
				{ "Get Threshold", p.GetService<GetThresholdCommandBridge>()                              },
				{ "Reset Network", p.GetService<ResetNetworkCommandBridge>()                              },
				{ "Reset Tag", p.GetService<ResetTagCommandBridge>()                                 },
				{ "Resume", p.GetService<ResumeCommandBridge>()                                    },
				{ "Rssi Test", p.GetService<RssiTestCommandBridge>()                                  },
				{ "Set Algorithm", p.GetService<SetAlgorithmCommandBridge>()                              },
				{ "Set Box", p.GetService<SetBoxCommandBridge>()                                    },
				{ "Set Dwell Time", p.GetService<SetDwellTimeCommandBridge>()                              },
				{ "Set Position", p.GetService<SetPositionCommandBridge>()                               },
				{ "Set Reporting Interval", p.GetService<SetReportingIntervalCommandBridge>()                      },
				{ "Set Security", p.GetService<SetSecurityCommandBridge>()                                },
				{ "Set Threshold", p.GetService<SetThresholdCommandBridge>()                              },
				{ "Shutdown", p.GetService<ShutdownCommandBridge>()                                },
			});


            // Second, complete provider. Every service used from here on comes from it, so its
            // singletons are separate instances from anything the first provider created.
            var serviceProvider2 = services.BuildServiceProvider();
			// Hooks Serilog into the Microsoft logging factory, so ILogger<T> output from injected
			// classes reaches the configured sinks. This runs before any logger or the service is
			// resolved.
			serviceProvider2.GetService<ILoggerFactory>().AddSerilog();
			var  logger = serviceProvider2.GetService<ILogger<Program>>();

			logger.LogError($"Starting application. MainTasksTimerTicks={_configSettings.MainTasksTimerTicks}. PrintTaskTimerTicks={_configSettings.PrintTaskTimerTicks}");

			// Resolving the service builds its whole dependency graph now, so a dependency without
			// a registration throws here, before anything starts.
			var ams = serviceProvider2.GetService<AlarmMonitoringService>();

			// Set up our last chance exception handler
			AppDomain.CurrentDomain.UnhandledException += (sender, exc) =>
			{
				// Logs every unhandled exception in the process through the program logger.
				// Registering this handler does not stop the runtime from terminating afterward.
				var exception = exc.ExceptionObject as Exception;
				logger.LogError("ERROR: Got unhandled application exception {0}", exception.FullMessage());
			};

			if (_configSettings.IgnoreCertChains)
			{
				System.Net.ServicePointManager.ServerCertificateValidationCallback += (se, cert, chain, sslerror) =>
				{
					return (sslerror & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None;
				};
			}

            logger.LogInformation("Starting program.");
            // ServiceBase.Run blocks while the service control manager drives the service, so the
            // final log line runs only once the service has stopped.
            if (!isConsoleApp)
            {
                logger.LogInformation("Starting AMS as a service.");
                ServiceBase.Run(new ServiceBase[] { ams });
            }
            else
            {
                logger.LogInformation("Starting AMS as a console app.");
                // In console mode Start is called directly instead of going through the service
                // control manager.
                ams.Start();
            }
            logger.LogInformation("All Done with program.");
		}
	}
}
