/*
 * Backs an about screen. Load fills AppVersion from the injected version provider, then
 * WebAppVersion and LicenseSummary from the application-setting repository. Each value goes
 * through SetProperty, so bound views update.
 */
using TellaVio.Client.Interface;
using TellaVio.Handheld.Libs;
using System;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private readonly IApplicationSettingRepository applicationSettingRepository;
        private readonly IAppVersionAndBuild appVersionAndBuild;

        //PROPERTIES
        private string webAppVersion;
        public string WebAppVersion { get { return webAppVersion; } set { SetProperty(ref webAppVersion, value); } }

        private string appVersion;
        public string AppVersion { get { return appVersion; } set { SetProperty(ref appVersion, value); } }

        private string licenseSummary;
        public string LicenseSummary { get { return licenseSummary; } set { SetProperty(ref licenseSummary, value); } }

        public AboutViewModel(IApplicationSettingRepository applicationSettingRepository, IAppVersionAndBuild appVersionAndBuild)
        {
            this.applicationSettingRepository = applicationSettingRepository;
            this.appVersionAndBuild = appVersionAndBuild;
        }

        /// <summary>
        /// Runs the three lookups in order. If one throws, the properties after it keep their old
        /// values, and the error goes to HandleException instead of reaching the caller.
        /// </summary>
        public override async Task Load()
        {
            try
            {
                AppVersion = appVersionAndBuild.GetVersionNumber();
                WebAppVersion = await applicationSettingRepository.GetAppVersion();
                LicenseSummary = await applicationSettingRepository.GetLicenseSummary();
            }
            catch (Exception e)
            {
                HandleException("Error getting data", e);
            }
        }
    }
}
