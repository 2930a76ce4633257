/*
 * An AndroidClientHandler whose SendAsync awaits the base send and returns its response unchanged;
 * exceptions from the base send pass through as they are.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Android.Net;

namespace TellaVio.Handheld.Droid.Libs
{
    public class CustomAndroidClientHandler : AndroidClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var result = await base.SendAsync(request, cancellationToken);
            return result;
        }
    }
}
