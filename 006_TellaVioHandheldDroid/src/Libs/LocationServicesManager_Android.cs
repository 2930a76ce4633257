/*
 * Tells whether network-based location is available, using the system location service fetched
 * once when the object is built; the assembly attribute registers it with the Xamarin.Forms
 * DependencyService.
 */
using System;
using Xamarin.Forms;
using TellaVio.Handheld.Libs;
using Android.Locations;
using Android.Content;
using Plugin.CurrentActivity;
using Android.App;

[assembly: Dependency(typeof(TellaVio.Handheld.Droid.Libs.LocationServicesManager_Android))]
namespace TellaVio.Handheld.Droid.Libs
{
    class LocationServicesManager_Android : ILocationServicesManager
    {
        LocationManager locationManager;

        public LocationServicesManager_Android()
        {
            var context = Android.App.Application.Context;
            locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
        }

        public bool LocationServicesEnabled()
        {
            // True only when the manager exists and the network provider is both present and
            // enabled; a device with only GPS enabled reports false.
            return locationManager != null &&
            locationManager.AllProviders.Contains(LocationManager.NetworkProvider) &&
            locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
        }
    }
}
