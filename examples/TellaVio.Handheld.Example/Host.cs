// The host's part of the handheld app, which Android (MainActivity, Forms' Android platform) does on a
// device: a main thread, Forms' platform services and system resources, answers to the app's alerts,
// and the platform services AppModule binds only on Android. A plain stand-in; nothing is rendered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Ninject;
using PubSub;
using TellaVio.Handheld.Libs.Messages;
using IdentityModel.OidcClient.Browser;
using TellaVio.Handheld.Droid.Libs;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TellaVio.Handheld.Example
{
    /// <summary>The UI thread: work posted to it (Forms' BeginInvokeOnMainThread, awaits) runs in order on one thread.</summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        /// <summary>Runs work on the loop's thread, as the platform runs the app's UI work.</summary>
        public Task<T> Invoke<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>();
            Post(async _ => { try { done.SetResult(await work()); } catch (Exception e) { done.SetException(e); } }, null);
            return done.Task;
        }

        /// <summary>Runs the loop on the calling thread until the task it starts completes.</summary>
        public T Run<T>(Func<Task<T>> start)
        {
            SetSynchronizationContext(this);
            var task = start();
            task.ContinueWith(_ => queue.Add((s => { }, null)), TaskScheduler.Default);
            while (!task.IsCompleted)
            {
                if (queue.TryTake(out var item, 100))
                    item.Item1(item.Item2);
            }
            return task.GetAwaiter().GetResult();
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        public PlatformServices(MainLoop loop) { this.loop = loop; }
        public bool IsInvokeRequired => SynchronizationContext.Current != loop;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => null;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : size == NamedSize.Small ? 12 : 14;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");
        public void QuitApplication() { }
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Run(async () => { do await Task.Delay(interval); while (await Invoke(callback)); });
        Task<bool> Invoke(Func<bool> callback) { var done = new TaskCompletionSource<bool>(); loop.Post(_ => done.SetResult(callback()), null); return done.Task; }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Settings kept in memory, as the device keeps its preferences.</summary>
    public class MemorySettingsStore : ISettingsStore
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) ? (T)v : defaultValue;
        public void Set<T>(string key, T value) => values[key] = value;
    }

    /// <summary>
    /// The system browser the app signs in through: it follows the sign-in server's redirects, signs in
    /// on its login page with the user's name and password, and hands the app the callback URL.
    /// </summary>
    public class SignInBrowser : IBrowser
    {
        readonly string username, password;
        public SignInBrowser(string username, string password) { this.username = username; this.password = password; }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            var url = new Uri(options.StartUrl);
            for (int hop = 0; hop < 10; hop++)
            {
                var response = await http.GetAsync(url, cancellationToken);
                if (response.Headers.Location == null)
                    return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = $"{(int)response.StatusCode} from {url}" };
                url = new Uri(url, response.Headers.Location);
                if (url.ToString().StartsWith(options.EndUrl))
                    return new BrowserResult { ResultType = BrowserResultType.Success, Response = url.ToString() };
                if (url.AbsolutePath.EndsWith("/account/login", StringComparison.OrdinalIgnoreCase))
                {
                    var returnUrl = System.Web.HttpUtility.ParseQueryString(url.Query)["ReturnUrl"];
                    response = await http.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        ["Username"] = username, ["Password"] = password, ["ReturnUrl"] = returnUrl, ["submit.Login"] = "Login"
                    }), cancellationToken);
                    if (response.Headers.Location == null)
                        return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = $"sign-in as {username} refused" };
                    url = new Uri(url, response.Headers.Location);
                }
            }
            return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = "too many redirects" };
        }
    }

    /// <summary>The app's module with what the Android head binds from Mono.Android, as this host binds it.</summary>
    public class HostModule : AppModule
    {
        class Version : IAppVersionAndBuild { public string GetVersionNumber() => "1.0"; public string GetBuildNumber() => "1"; }
        class Location : ILocationServicesManager { public bool LocationServicesEnabled() => true; }
        class Sound : ISystemSound { public void SystemSound(int id) => Console.WriteLine($"[sound] {id}"); }
        class Handler : IMyHttpClientHandler { public HttpClientHandler GetHttpClientHandler() => new HttpClientHandler(); }

        readonly IBrowser browser;
        public HostModule(Context context, IBrowser browser) : base(context) { this.browser = browser; }

        public override void Load()
        {
            base.Load();
            Bind<IAppVersionAndBuild>().To<Version>();
            Bind<ILocationServicesManager>().To<Location>();
            Bind<ISystemSound>().To<Sound>();
            Bind<IMyHttpClientHandler>().To<Handler>();
            Bind<IBrowser>().ToConstant(browser);
        }
    }

    public static class Host
    {
        /// <summary>
        /// Forms start-up as the Android platform does it, with the app's alerts answered by
        /// <paramref name="answer"/>, then what MainActivity does: the app with its module, notifications
        /// shown, permissions granted, and the gateway monitor started.
        /// </summary>
        public static App Start(MainLoop loop, Func<AlertArguments, bool> answer, string username, string password, Action<string> show)
        {
            Device.PlatformServices = new PlatformServices(loop);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(loop, Page.AlertSignalName, (page, alert) => alert.SetResult(answer(alert)));
            // The app keeps its SQLite database in the documents folder, which a device always has.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            Settings.Store = new MemorySettingsStore();
            DeviceMaker.Manufacturer = () => "TellaVio host";
            // This host has no camera for the "Native Barcode" scanner: the CS108 (its stand-in, over BLE) is the scanner.
            Settings.ScannerDevice = "CS108";
            Plugin.BLE.CrossBluetoothLE.Current = new Plugin.BLE.BluetoothLE { State = Plugin.BLE.Abstractions.Contracts.BluetoothState.On };

            var app = new App(new HostModule(new Context(), new SignInBrowser(username, password)));
            Render(app);
            Hub.Default.Subscribe<NotifyMessage>(loop, m => show($"[notify] {m.NotifyText}"));
            Hub.Default.Subscribe<FindTagMessage>(loop, m => show("[notify] Command sent to tag. Check Commands screen for status."));
            Hub.Default.Subscribe<RequestPermissionMessage>(loop, m => Hub.Default.Publish(new RequestPermissionResponseMessage(true, m.Code)));
            Hub.Default.Subscribe<ConnectionModeChangeMessage>(loop, async m => { monitor?.Stop(); monitor = App.Container.Get<GatewayMonitor>(); await monitor.Start(true); });
            app.SendStart();
            monitor = App.Container.Get<GatewayMonitor>();
            _ = monitor.Start(true);
            return app;
        }

        static GatewayMonitor monitor;

        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// The platform's part, as its renderers do it: each element that joins the app is enabled for
        /// the platform (so its alerts are shown), and the page shown (main page, pushed or popped page,
        /// selected tab) disappears and appears as the user moves between pages.
        /// </summary>
        static void Render(Application app)
        {
            var joined = new HashSet<Element>();
            void Join(Element element)
            {
                if (!joined.Add(element)) return;
                if (element is VisualElement visual) IsPlatformEnabled.SetValue(visual, true);
                if (element is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => { Leave(navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault()); Show(e.Page); };
                    navigation.Popped += (s, e) => { Leave(e.Page); Show(navigation.CurrentPage); };
                }
                if (element is TabbedPage tabs)
                {
                    Page selected = null;
                    tabs.CurrentPageChanged += (s, e) => { Leave(selected); Show(selected = tabs.CurrentPage); };
                }
            }
            void Show(Page page)
            {
                if (page == null) return;
                foreach (var element in Descendants(page)) Join(element);
                ((IPageController)page).SendAppearing();
            }
            Page main = null;
            app.DescendantAdded += (s, e) => Join(e.Element);
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(app.MainPage) && app.MainPage != main) { Leave(main); Show(main = app.MainPage); } };
            Show(main = app.MainPage);
        }

        static void Leave(Page page) { if (page != null) ((IPageController)page).SendDisappearing(); }

        /// <summary>The user taps the button with this text on the page.</summary>
        public static void Click(Page page, string text) =>
            ((IButtonController)Descendants(page).OfType<Button>().First(b => b.Text == text)).SendClicked();

        static IEnumerable<Element> Descendants(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));
    }
}
