/*
 * Reads appsettings.json from the executable's folder, sets up Serilog and a dependency-injection
 * container, and binds the window to the MainViewModel resolved from that container. The view
 * model then drives sign-in, while the Check Out and Check In buttons open modal windows only for
 * a signed-in user and call Loaded afterwards to clear the sign-in. Keystrokes are watched for a
 * scanner framed by configured prefix and postfix characters, and the captured text goes to
 * MainViewModel.SmartCardRead. DisplayMessage notifications from the PubSub hub are shown as
 * message boxes, and a DisconnectReaderMessage is published when the window closes.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using TellaVio.Client;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.RADS.Libs;
using TellaVio.RADS.Libs.Messages;
using TellaVio.RADS.Models;
using TellaVio.RADS.ViewModels;
using TellaVio.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using PubSub;

namespace TellaVio.RADS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainViewModel? mainViewModel;
        /// <summary>
        /// Static because MainWindow_TextInput reads ScanPrefix and ScanPostfix from it on every
        /// key; it stays null if setup fails before it is assigned.
        /// </summary>
        private static ConfigSettings? _configSettings;
        private SmartCardModel? smartCardModel;
        private RfidReaderModel? readerModel;
        private ICustomFieldRepository? customFieldRepo;
        private static IConfigurationRoot? Configuration { get; set; }
        public static string AssemblyDirectory
        {
            get
            {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                // CodeBase is a file URI, so its path is unescaped to turn sequences such as %20
                // back into spaces before the file name is stripped, leaving the folder that holds
                // the executable.
                var codeBase = Assembly.GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return System.IO.Path.GetDirectoryName(path);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            }
        }
        /// <summary>
        /// Set to the second, final provider built in the constructor, so services resolved from it
        /// share the same singletons as the window's fields.
        /// </summary>
        public static IServiceProvider AppServiceProvider { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            // Any failure during setup, such as a missing appsettings.json, is shown as a message
            // box with its stack trace; the window still opens, but the view model and the other
            // fields stay null and no DataContext is set.
            try
            {
                string currentpath = System.IO.Directory.GetCurrentDirectory();
                string path = AssemblyDirectory;

                // The base path is the executable's folder rather than the current directory, and
                // optional: false makes a missing file throw here.
                Configuration = new ConfigurationBuilder()
                    .SetBasePath(path)
                    .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                    .Build();

                Log.Logger = new Serilog.LoggerConfiguration()
                    .ReadFrom.Configuration(Configuration)
                    .CreateLogger();

                var serviceCollection = new ServiceCollection();
                // Configure Options from Configuration Managed Options objects
                serviceCollection.ConfigurePOCO<ServiceOptions>(Configuration.GetSection("ConfigSettings:ServiceOptions"));
                serviceCollection.ConfigurePOCO<ConfigSettings>(Configuration.GetSection("ConfigSettings"));
                // A separate provider is built at this point only to read the bound
                // ConfigSettings, because the IgnoreCertChains and scan settings are needed before
                // the main provider exists.
                _configSettings = serviceCollection.BuildServiceProvider().GetService<ConfigSettings>()!;

                // Configure Services
                serviceCollection.AddSingleton<AuthToken>();
                serviceCollection.AddSingleton<IApplicationSettingRepository, ApplicationSettingClient>();
                serviceCollection.AddSingleton<IAssetRepository, AssetClient>();
                serviceCollection.AddSingleton<IMapAreaRepository, MapAreaClient>();
                serviceCollection.AddSingleton<IEventRepository, EventClient>();
                serviceCollection.AddSingleton<ICustomFieldRepository, CustomFieldClient>();
                serviceCollection.AddSingleton<IFileDataRepository, FileDataClient>();
                serviceCollection.AddSingleton<ILocationHistoryRepository, LocationHistoryClient>();
                serviceCollection.AddSingleton<ILocationRepository, LocationClient>();
                serviceCollection.AddSingleton<ISysuserRepository, UserClient>();
                serviceCollection.AddSingleton<IReaderRepository, ReaderClient>();
                serviceCollection.AddSingleton<ICustomFieldRepository, CustomFieldClient>();

                // Configure Connection Options
                serviceCollection.Configure<ConfigSettings>(Configuration.GetSection("ConfigSettings"));

                // Set up Logging
                serviceCollection.AddLogging();
                serviceCollection.AddSingleton<IResourceModel, ResourceModel>();
                serviceCollection.AddSingleton<RfidReaderModel>();
                serviceCollection.AddSingleton<SmartCardModel>();
                serviceCollection.AddSingleton<MainViewModel>();
                serviceCollection.AddSingleton<CheckinViewModel>();
                serviceCollection.AddSingleton<CheckoutViewModel>();
                serviceCollection.AddSingleton<DataCache>();

                // This provider holds the singletons for the rest of the run, and the window's
                // fields below are resolved from it.
                ServiceProvider serviceProvider = serviceCollection.BuildServiceProvider();
                AppServiceProvider = serviceProvider;

                // Add Log Output
                var logFactory = serviceProvider.GetService<ILoggerFactory>();
                // Routes Microsoft.Extensions.Logging output to the Serilog logger configured
                // above, so services that take an ILogger write through Serilog.
                logFactory!.AddSerilog();

                // add logging
                var logger = logFactory!.CreateLogger<MainViewModel>();
                logger.LogInformation("Starting application");

                var vm = serviceProvider.GetService<MainViewModel>();
                mainViewModel = vm!;

                smartCardModel = serviceProvider.GetService<SmartCardModel>();
                readerModel = serviceProvider.GetService<RfidReaderModel>();
                customFieldRepo = serviceProvider.GetService<ICustomFieldRepository>();

                if (_configSettings.IgnoreCertChains)
                {
                    // The added callback is process-wide; it accepts a certificate when there is
                    // no error or when the chain error is the only flag, while a name mismatch, or
                    // a chain error combined with another flag, still fails the equality test.
                    ServicePointManager.ServerCertificateValidationCallback +=
                      delegate (object se, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
                      {
                          return sslerror == SslPolicyErrors.None || sslerror == SslPolicyErrors.RemoteCertificateChainErrors;
                      };
                }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'MainWindow' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                this.DataContext = mainViewModel;
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'MainWindow' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Got error:{0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace));
            }
        }

        private async void btnCheckout_Click(object sender, RoutedEventArgs e)
        {
            // StartCheckout returns false and publishes a "Please sign in first" message when no
            // user is signed in, so the dialog only opens for a signed-in user.
            if (mainViewModel!.StartCheckout())
            {
                CheckoutWindow checkoutWindow = new CheckoutWindow(customFields!);
#pragma warning disable CS8601 // Possible null reference assignment.
                checkoutWindow.User = mainViewModel.CurrentUser;
#pragma warning restore CS8601 // Possible null reference assignment.
                // ShowDialog blocks until the checkout window closes; Loaded then clears
                // CurrentUser and the credential fields, so the next person must sign in again.
                checkoutWindow.ShowDialog();
                await mainViewModel.Loaded();
            }
        }

        /// <summary>
        /// Filled by Window_Loaded once GetAll finishes, and passed to both the checkout and
        /// check-in windows.
        /// </summary>
        private List<CustomField>? customFields;

        private async void btnCheckin_Click(object sender, RoutedEventArgs e)
        {
            if (mainViewModel!.StartCheckin())
            {
                CheckinWindow checkinWindow = new CheckinWindow(customFields!);
#pragma warning disable CS8601 // Possible null reference assignment.
                checkinWindow.User = mainViewModel.CurrentUser!;
#pragma warning restore CS8601 // Possible null reference assignment.
                checkinWindow.ShowDialog();
                await mainViewModel.Loaded();
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the reader list and clears the sign-in state before the custom fields are
            // fetched.
            await mainViewModel!.Loaded();

            this.customFields = await customFieldRepo!.GetAll();

            // TextInput bubbles up to the window, so scanner characters are seen whichever control
            // has focus.
            this.TextInput += new TextCompositionEventHandler(MainWindow_TextInput);

            Hub.Default.Subscribe<DisplayMessage>(message =>
            {
                MessageBox.Show(message.Message);
            });
        }

        /// <summary>
        /// inRead is true between the prefix and postfix characters; readMessage collects the
        /// characters in between.
        /// </summary>
        protected bool inRead = false;
        protected string? readMessage;
        /// <summary>
        /// Example with a prefix of "%" and a postfix of "?": the inputs %, 1, 2, 3 and ? reset
        /// readMessage, build "123", then send "123" to SmartCardRead.
        /// </summary>
        private async void MainWindow_TextInput(object sender, TextCompositionEventArgs e)
        {
#pragma warning disable CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.
            char c = ' ';
#pragma warning restore CS8632 // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context.
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // ControlText is checked before Text, and only the first character of either is used;
            // when both are empty, c stays a space.
            if (e.ControlText != null && e.ControlText.Length > 0)
            {
                c = e.ControlText[0];
            }
            else if (e.Text != null && e.Text.Length > 0)
            {
                c = e.Text[0];
            }
#pragma warning restore CS8602 // Dereference of a possibly null reference.

            // A single character is compared with the whole setting, so a prefix or postfix longer
            // than one character never matches.
            if (c.ToString() == _configSettings!.ScanPrefix)
            {
                inRead = true;
                readMessage = "";
                e.Handled = true;
            }
            else if (c.ToString() == _configSettings!.ScanPostfix)
            {
                inRead = false;

                // If the postfix arrives before any prefix, readMessage is still null, and
                // SmartCardRead treats null as blank and returns false.
                await mainViewModel!.SmartCardRead(readMessage!);
                e.Handled = true;
            }
            else if (inRead == true)
            {
                // Characters inside a read are not marked Handled, so they also reach the focused
                // control.
                readMessage += c.ToString();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the message type carries meaning here; the payload published is null.
            Hub.Default.Publish<DisconnectReaderMessage>(null!);
        }
    }
}
#pragma warning restore CA1416
