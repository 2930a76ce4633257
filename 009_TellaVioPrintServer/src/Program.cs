/*
 * Starts the print server as a Windows service, or as a console app when given a /console
 * argument. Main loads appsettings.json from the entry assembly's folder plus TELLAVIO_-prefixed
 * environment variables and sets up Serilog. It reads ConfigSettings once to choose the SQL
 * formatter, then registers the workers, repositories and PrintServerService as singletons. When
 * certificate chain checks are turned off, it adds a global validation callback before starting
 * the service. Any startup failure is written to a dump file and rethrown with its message and
 * stack trace.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using TellaVio.PrintServer.Libs;
using TellaVio.PrintServer.Libs.Extensions;
using TellaVio.PrintServer.Libs.Workers;
using TellaVio.Repository;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.SqlFormatters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace TellaVio.PrintServer
{
    internal class Program
    {
        private static ConfigSettings _configSettings;
        /// <summary>
        /// This is an absolute path whose folder must already exist, because File.AppendAllText
        /// does not create directories and would throw from inside the catch block.
        /// </summary>
        private const string DUMP_FILE_PATH = "c:\\logs\\printServerExceptionDump.txt";

        private static void Main(params string[] parameters)
        {
            try
            {
                // True only if an argument equals "/console" exactly; the comparison is
                // case-sensitive, so "/Console" runs as a service.
                bool startConsole = parameters.Count(p => p == "/console") > 0;
                string pathToContentRoot = Directory.GetCurrentDirectory();
                // The current-directory value is replaced at once, so configuration always comes
                // from the entry assembly's folder however the process is launched.
                pathToContentRoot = AssemblyDirectory;

                // appsettings.json is required. Environment variables are added last, so they
                // override file values, and the TELLAVIO_ prefix is stripped from their keys.
                Configuration = new ConfigurationBuilder().SetBasePath(pathToContentRoot)
                    .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                    .AddEnvironmentVariables("TELLAVIO_")
                    .Build();
                if (Configuration == null)
                {
                    throw new Exception("Configuration is null!!");
                }
                // Serilog takes its sinks and levels from this same configuration.
                Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(Configuration).CreateLogger();

                ServiceCollection serviceCollection = new ServiceCollection();
                serviceCollection.ConfigurePOCO<DbOptions>(Configuration.GetSection("ConfigSettings:DbOptions"));
                serviceCollection.ConfigurePOCO<ConfigSettings>(Configuration.GetSection("ConfigSettings"));
                // A temporary provider supplies ConfigSettings early, because the formatter choice
                // below needs DbOptions.DbType before the final provider is built.
                _configSettings = serviceCollection.BuildServiceProvider().GetService<ConfigSettings>();

                //app stuff
                serviceCollection.AddSingleton<DataCache>();
                serviceCollection.AddSingleton<MqttClientWorker>();
                serviceCollection.AddSingleton<BatchJobWorker>();
                serviceCollection.AddSingleton<PrintWorker>();
                serviceCollection.AddSingleton<IAssetRepository, AssetRepository>();
                serviceCollection.AddSingleton<IEmployeeRepository, EmployeeRepository>();
                serviceCollection.AddSingleton<IServerStatusRepository, ServerStatusRepository>();
                serviceCollection.AddSingleton<ICustomFieldRepository, CustomFieldRepository>();
                serviceCollection.AddSingleton<IPrintJobRepository, PrintJobRepository>();
                serviceCollection.AddSingleton<ILocationRepository, LocationRepository>();
                serviceCollection.AddSingleton<ILocationHistoryRepository, LocationHistoryRepository>();
                serviceCollection.AddSingleton<IApplicationSettingRepository, ApplicationSettingRepository>();
                serviceCollection.AddSingleton<IEventRepository, EventRepository>();
                serviceCollection.AddSingleton<IMapAreaRepository, MapAreaRepository>();
                serviceCollection.AddSingleton<ITemplateRepository, TemplateRepository>();
                serviceCollection.AddSingleton<IAuditRepository, AuditRepository>();
                serviceCollection.AddSingleton<SysuserRepository, SysuserRepository>();
                serviceCollection.AddSingleton<ApplicationSettingRepository, ApplicationSettingRepository>();
                // SqlServerFormatter is chosen when DbOptions is missing or DbType is exactly
                // "sqlserver". Any other value, such as "postgres" or "SqlServer" with different
                // casing, selects PostgresFormatter.
                if (!(_configSettings.DbOptions != null && _configSettings.DbOptions.DbType != "sqlserver"))
                {
                    serviceCollection.AddSingleton<Entities.Libs.ISqlFormatter, SqlServerFormatter>();
                }
                else
                {
                    serviceCollection.AddSingleton<Entities.Libs.ISqlFormatter, PostgresFormatter>();
                }
                serviceCollection.Configure<DbOptions>(Configuration.GetSection("ConfigSettings:DbOptions"));
                serviceCollection.Configure<ConfigSettings>(Configuration.GetSection("ConfigSettings"));
                serviceCollection.AddLogging();
                serviceCollection.AddSingleton<PrintServerService, PrintServerService>();
                ServiceProvider serviceProvider = serviceCollection.BuildServiceProvider();
                // Routes Microsoft.Extensions.Logging output, including each ILogger<T> resolved
                // from this provider, to the Serilog logger created above.
                serviceProvider.GetService<ILoggerFactory>().AddSerilog();
                ILogger<Program> log = serviceProvider.GetService<ILogger<Program>>();

                log.LogError($"Starting application. MqttServer={_configSettings.MqttServer}, MqttServerPort={_configSettings.MqttServerPort},PrintClientUsername={_configSettings.PrintClientUsername} ");
                // With IgnoreCertChains set, the process-wide callback also accepts certificates
                // whose only problem is a chain error. SslPolicyErrors is a flags value, so chain
                // errors combined with a name mismatch equal neither case and are still rejected.
                if (_configSettings.IgnoreCertChains)
                {
                    ServicePointManager.ServerCertificateValidationCallback += (object se, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslerror) =>
                        sslerror == System.Net.Security.SslPolicyErrors.None
                        || sslerror == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;
                }

                PrintServerService service = serviceProvider.GetService<PrintServerService>();
                if (startConsole)
                {
                    // Logs only whether a password is set, never its value.
                    log.LogError("PrintClientPassword set=" + !string.IsNullOrEmpty(_configSettings.PrintClientPassword));
                }
                if (!startConsole)
                {
                    log.LogInformation("Starting AMS as a service.");
                    // ServiceBase.Run blocks until the service stops, so the closing log line runs
                    // at shutdown.
                    ServiceBase.Run(service);
                }
                else
                {
                    log.LogInformation("Starting AMS as a console app.");
                    service.Start();
                }
                log.LogInformation("All Done with program.");
            }
            catch (Exception e)
            {
                // Deleting first leaves the dump holding only this failure.
                if (File.Exists(DUMP_FILE_PATH))
                {
                    File.Delete(DUMP_FILE_PATH);
                }
                File.AppendAllText(DUMP_FILE_PATH, Environment.NewLine);
                File.AppendAllText(DUMP_FILE_PATH, Environment.NewLine);
                File.AppendAllText(DUMP_FILE_PATH, "__________________Print Server Dump Start1__________________");
                File.AppendAllText(DUMP_FILE_PATH, Environment.NewLine);
                if (e == null)
                {
                    File.AppendAllText(DUMP_FILE_PATH, "Exception is null!");
                    File.AppendAllText(DUMP_FILE_PATH, "__________________Print Server Dump End1_________________");
                    throw new Exception("Threw null exception");
                }
                else
                {
                    File.AppendAllText(DUMP_FILE_PATH, "Exception not null.. ");
                    var errorMessage = new StringBuilder();
                    // Only the first level of InnerException is included.
                    errorMessage.Append("Error in Main. Error Message:" + e.Message + ". ");
                    if (e.InnerException != null)
                    {
                        errorMessage.AppendLine("Inner Error Message:" + e.InnerException.Message + ". ");
                    }

                    errorMessage.Append($"Stack Trace-{e.StackTrace}");

                    File.AppendAllText(DUMP_FILE_PATH, errorMessage.ToString());
                    File.AppendAllText(DUMP_FILE_PATH, "__________________Print Server Dump End2_________________");
                    // A new Exception carries the text, so the original exception type and inner
                    // chain are not kept. An exception thrown here does not reach the sibling
                    // catch below.
                    throw new Exception(errorMessage.ToString());
                }
            }
            catch
            {
                // This clause catches only thrown objects that do not derive from
                // System.Exception. C# code cannot throw these, but other languages can.
                File.AppendAllText(DUMP_FILE_PATH, Environment.NewLine);
                File.AppendAllText(DUMP_FILE_PATH, Environment.NewLine);
                File.AppendAllText(DUMP_FILE_PATH, "__________________Print Server Dump Start2_________________");
                File.AppendAllText(DUMP_FILE_PATH, "Threw Something not an exception.");
                File.AppendAllText(DUMP_FILE_PATH, "__________________Print Server Dump End3_________________");
                throw new Exception("Threw Something not exception");
            }
        }


        private static IConfigurationRoot Configuration { get; set; }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, and UriBuilder.Path keeps percent escapes, for example a
                // space as %20, so the path is unescaped before the directory name is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
