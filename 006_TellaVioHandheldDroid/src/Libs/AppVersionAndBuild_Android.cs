/*
 * Reports the installed app's version name and version code, read once from the Android package
 * manager when the object is built; the assembly attribute also registers it with the
 * Xamarin.Forms DependencyService.
 */
using Android.App;
using Android.Content.PM;
using TellaVio.Handheld.Libs;
using Xamarin.Forms;

[assembly: Dependency(typeof(TellaVio.Handheld.Droid.Libs.AppVersionAndBuild_Android))]
namespace TellaVio.Handheld.Droid.Libs
{
    public class AppVersionAndBuild_Android : IAppVersionAndBuild
    {
        PackageInfo _appInfo = null;

        public AppVersionAndBuild_Android()
        {
            var context = Android.App.Application.Context;
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            // The integer version code, returned as its decimal text.
            return _appInfo.VersionCode.ToString();
        }
    }
}
