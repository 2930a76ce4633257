/*
 * Opens the OIDC start URL in a Chrome Custom Tab and hands back a task for the redirect. The task
 * completes only when OidcCallbackActivity raises its Callbacks event, and the URL it passes
 * becomes the BrowserResult response.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Support.CustomTabs;
using IdentityModel.OidcClient.Browser;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Handheld.Droid.Libs
{
    public class ChromeCustomTabsBrowser : IBrowser
    {
        private readonly Activity _context;
        private readonly CustomTabsActivityManager _manager;

        /// <summary>
        /// Without an argument, the activity that is current at construction is used, and it is
        /// kept for every later launch.
        /// </summary>
        public ChromeCustomTabsBrowser() : this(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity)
        {
        }

        public ChromeCustomTabsBrowser(Activity context)
        {
            _context = context;
            _manager = new CustomTabsActivityManager(_context);
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var taskCompletionSource = new TaskCompletionSource<BrowserResult>();

            var builder = new CustomTabsIntent.Builder(_manager.Session)
                .SetToolbarColor(Color.Argb(255, 52, 152, 219)) // Flat UI Peter River
                .SetShowTitle(true)
                .EnableUrlBarHiding();

            var customTabsIntent = builder.Build();

            customTabsIntent.Intent.AddFlags(ActivityFlags.NoHistory); // Don't keep the browser tab in the activity history

            void callback(string url)
            {
                // Detaching first means a later callback cannot reach this task again, where a
                // second SetResult would throw.
                OidcCallbackActivity.Callbacks -= callback;
                taskCompletionSource.SetResult(new BrowserResult { Response = url });
            }

            // The handler is attached before the tab launches, so a redirect that arrives quickly
            // is not missed.
            OidcCallbackActivity.Callbacks += callback;

            customTabsIntent.LaunchUrl(_context, Android.Net.Uri.Parse(options.StartUrl));

            return taskCompletionSource.Task;
        }
    }
}
