/*
 * Hosts the Xamarin.Forms app on Android and connects its PubSub messages to platform features.
 * OnCreate initializes the UI libraries and loads App. It then subscribes handlers for tag, map,
 * notify, permission and connection-mode messages, and fetches the GatewayMonitor from
 * App.Container. OnStart and OnStop start and stop that monitor, a connection-mode change replaces
 * it, and OnDestroy removes the subscriptions and disposes App.Scanner. Permission requests go out
 * through OnRequestPermission and come back as RequestPermissionResponseMessage from
 * OnRequestPermissionsResult, while OidcCallbackActivity hands the sign-in redirect URI to its
 * static Callbacks event and brings MainActivity forward again.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Xamarin.Forms.Platform.Android;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Util;
using TellaVio.Handheld.Droid;
using TellaVio.Handheld.Droid.Libs;
using TellaVio.Handheld.Droid.Libs.Services;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using Ninject;
using PubSub;
using ZXing.Mobile;

using Plugin.CrossPlatformTintedImage.Android;
using Plugin.CurrentActivity;
using SQLitePCL;

namespace TellaVio.Handheld.Droid
{
	/// <summary>
	/// SingleTask keeps one instance of this activity in its task, so the StartActivity call in
	/// OidcCallbackActivity returns to it instead of stacking a new copy; screen size and
	/// orientation changes are handled without recreating the activity.
	/// </summary>
	[Activity(Label = "TellaVio", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTask)]
	public class MainActivity : FormsAppCompatActivity
	{
        private BindableProgress bindableProgress;
        /// <summary>
        /// OnConnectionModeChange replaces the instance held here, so OnStart and OnStop act on
        /// whichever monitor was fetched last.
        /// </summary>
        private GatewayMonitor gatewayMonitor = null;


        protected override async void OnCreate(Bundle bundle)
		{
            // These must be set before base.OnCreate, which uses them to inflate the tab bar and
            // toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Init user dialogs
            Acr.UserDialogs.UserDialogs.Init(this);


            CrossCurrentActivity.Current.Init(this, bundle);

            // Setup Xamarin forms
            Xamarin.Forms.Forms.Init(this, bundle);

            try
            {
                // The callback returns true only when there are no SSL policy errors, so a
                // certificate with any chain or name error fails System.Net HTTPS requests; +=
                // adds it alongside any callback already registered.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                LoadApplication(new App(new AppModule(Android.App.Application.Context)));

                // Add loading bar on start
                bindableProgress = new BindableProgress(this);

                PubSub.Hub.Default.Subscribe<FindTagMessage>(OnFindTag);
                PubSub.Hub.Default.Subscribe<MapItemMessage>(OnMapItem);
                PubSub.Hub.Default.Subscribe<NotifyMessage>(OnNotify);
                PubSub.Hub.Default.Subscribe<RequestPermissionMessage>(OnRequestPermission);
                PubSub.Hub.Default.Subscribe<ConnectionModeChangeMessage>(OnConnectionModeChange);

                MobileBarcodeScanner.Initialize(Application);

                // initialize customRenderer for barcode images 
                TintedImageRenderer.Init();

                //initialize and load sound file for use later
                SystemSound_Android.Initialization(this.ApplicationContext);

                // Routes exceptions that escape every handler to the same Fatal.log writer used by
                // the catch below.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
             

                SQLitePCL.Batteries_V2.Init();

                // Fetched after LoadApplication, since App.Container is used here. If anything
                // above throws, this stays null and OnStart/OnStop pass it by.
                gatewayMonitor = App.Container.Get<GatewayMonitor>();

            }
            catch (Exception ex)
            {
                // A failure anywhere in setup is logged and swallowed, so the activity stays open
                // with whatever was initialized before the throw.
                LogUnhandledException(ex);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The shared scanner is disposed whenever this activity is destroyed.
            App.Scanner.Dispose();
            // The hub is static; a new activity subscribes again in its OnCreate.
            PubSub.Hub.Default.Unsubscribe<FindTagMessage>();
            PubSub.Hub.Default.Unsubscribe<MapItemMessage>();
            PubSub.Hub.Default.Unsubscribe<NotifyMessage>();
            PubSub.Hub.Default.Unsubscribe<RequestPermissionMessage>();
            PubSub.Hub.Default.Unsubscribe<ConnectionModeChangeMessage>();
        }


        /// <summary>
        /// ExceptionObject is wrapped in a new exception; if it is not an Exception, the inner
        /// exception is null and only the fixed message is logged.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var e = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);

            LogUnhandledException(e);
        }


        /// <summary>
        /// Writes the report to Fatal.log in the Personal folder and to logcat under the tag "Crash
        /// Report". WriteAllText replaces the file, so only the latest report survives, and the
        /// bare catch means a failure while logging never reaches the caller.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                const string errorFileName = "Fatal.log";
                var libraryPath =
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
                var errorFilePath = System.IO.Path.Combine(libraryPath, errorFileName);

                var errorMessage = String.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}",
                    DateTime.Now, exception.ToString());
                System.IO.File.WriteAllText(errorFilePath, errorMessage);

                // Log to Android Device Logging.
                Log.Error("Crash Report", errorMessage);
            }
            catch
            {
                // just suppress any error logging exceptions
            }
        }

        /// <summary>
        /// Stopping here and starting again in OnStart ties the monitor's activity to the app being
        /// visible.
        /// </summary>
        protected override void OnStop()
		{
            base.OnStop();
            gatewayMonitor?.Stop();
		}

		protected override async void OnStart()
		{
            base.OnStart();
            
            if (gatewayMonitor != null)
                await gatewayMonitor.Start(true);
        }

		/// <summary>
		/// Opens the position in an external map app through a geo: intent. For Latitude 1.5,
		/// longitude 2.5 and TagID 7 the URI is geo:1.5,2.5?q=1.5,2.5(Tag ID+7), where the query
		/// labels the point. Nothing happens while the activity is finishing.
		/// </summary>
		public void OnMapItem(MapItemMessage message)
		{
            bool isDestroyed = IsFinishing;
            if (!isDestroyed)
            {
                var uri = Android.Net.Uri.Parse(String.Format("geo:{0},{1}?q={0},{1}(Tag ID+{2})", message.Latitude, message.longitude, message.TagID));
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
		}

		public void OnFindTag(FindTagMessage message)
		{
            // Goes through the Snackbar branch of OnNotify with fixed text and a 7000 duration;
            // nothing from the message itself is read.
            OnNotify(new NotifyMessage("Command sent to tag. Check Commands screen for status.", false, null, 7000));
        }

        /// <summary>
        /// Stops the current monitor, fetches one again from App.Container and starts it, so a mode
        /// change takes effect without restarting the activity.
        /// </summary>
        private async void OnConnectionModeChange(ConnectionModeChangeMessage message)
        {
           

            if (gatewayMonitor != null)
                gatewayMonitor.Stop();

            gatewayMonitor = App.Container.Get<GatewayMonitor>();
            await gatewayMonitor.Start(true);

        }

        private void OnNotify(NotifyMessage message)
		{
          

            // Errors appear as a modal alert that must be dismissed. Other notices appear as a
            // Snackbar over the content view, whose length SetDuration replaces with
            // message.Duration in milliseconds.
            if (message.IsError)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(message.NotifyText);
            }
            else
            {
                var view = this.FindViewById(Android.Resource.Id.Content);
                Snackbar.Make(view, message.NotifyText, Snackbar.LengthLong)
                    .SetDuration(message.Duration).Show();
            }
		}

		/// <summary>
		/// Resolves a permission request into a RequestPermissionResponseMessage. Below Android M,
		/// permissions are granted at install, so the reply comes at once and always carries code
		/// 199. Code 199 selects the coarse and fine location pair, and only the first entry
		/// decides whether the pair counts as granted or needs a rationale.
		/// </summary>
		private void OnRequestPermission(RequestPermissionMessage message)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				Hub.Default.Publish(new RequestPermissionResponseMessage(true, 199));
				return;
			}

			string[] permissions = null;
			if (message.Code == 199)
			{
				permissions = new[] 
				{
					Android.Manifest.Permission.AccessCoarseLocation,
					Android.Manifest.Permission.AccessFineLocation
				};
			}

			if (CheckSelfPermission(permissions[0]) == Permission.Granted)
			{
				Hub.Default.Publish(new RequestPermissionResponseMessage(true, message.Code));
				return;
			}

			// If the user declined before, a Snackbar shows message.Reason and stays until OK is
			// tapped; only then does the system request start. In every case the answer arrives
			// through OnRequestPermissionsResult.
			if (ShouldShowRequestPermissionRationale(permissions[0]))
			{
				var view = FindViewById(Android.Resource.Id.Content);
				Snackbar.Make(view, message.Reason, Snackbar.LengthIndefinite).SetAction("OK", v =>
				{
					RequestPermissions(permissions, message.Code);
				}).Show();
			}
			else
			{
				RequestPermissions(permissions, message.Code);
			}
		}

		/// <summary>
		/// Only the first result counts, so for the location pair coarse location decides. A null
		/// or empty array, as when the request is interrupted, is reported as not granted, and the
		/// request code is echoed so subscribers can match it to their request.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			var granted = grantResults != null && grantResults.Length > 0 && grantResults[0] == Permission.Granted;
			Hub.Default.Publish(new RequestPermissionResponseMessage(granted, requestCode));
		}
    }

    /// <summary>
    /// Receives the sign-in redirect through the tellavioclient scheme and passes the URI on to
    /// whoever subscribed.
    /// </summary>
    [Activity(Label = "OidcCallbackActivity")]
    [IntentFilter(new[] { Intent.ActionView },
       Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
                   DataScheme = "tellavioclient")
       ]
    public class OidcCallbackActivity : Activity
    {

        // Static, so a subscriber can attach before the system creates this activity; handlers
        // receive Intent.DataString, the full redirect URI.
        public static event Action<string> Callbacks;

        public OidcCallbackActivity()
        {
            Log.Debug("OidcCallbackActivity", "constructing OidcCallbackActivity");
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);            

            // Finish removes this activity from the stack, and StartActivity then brings the
            // existing MainActivity forward.
            OidcCallbackActivity.Callbacks?.Invoke(Intent.DataString);

            this.Finish();

            StartActivity(typeof(MainActivity));
        }
    }
}
