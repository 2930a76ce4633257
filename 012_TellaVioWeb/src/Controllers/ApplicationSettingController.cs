/*
 * Exposes HTTP endpoints under api/ApplicationSetting for reading and changing a company's
 * application settings: license summary and seats, authentication server and client credentials,
 * asset name serial counters, plus connection tests for Chirpstack and email delivery. Reads
 * resolve the caller's company with GetCompanyID and query the repository, often for the most
 * recent settings record. Writes go to the repository first and then call
 * dataCache.UpdateApplicationSetting so the cached copy is rebuilt from stored data. Insert and
 * Update also publish an ApplicationSettingUpdatedMessage on the shared PubSub hub once that
 * refresh has completed.
 */
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Handlers;
using TellaVio.Web.Libs.Messages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using PubSub;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.Web.Controllers
{
    [Route("api/[controller]")]
    public class ApplicationSettingController : BaseController<ApplicationSetting>
    {
        /// <summary>
        /// Holds the same repository instance given to the base controller. It is typed as the
        /// settings interface to reach settings-specific queries, and cast back to
        /// IRepository&lt;ApplicationSetting&gt; where GetMostRecent is needed.
        /// </summary>
        private IApplicationSettingRepository myRepo;
        private readonly IDataCache dataCache;
        private readonly ConfigSettings configSettings;
        private readonly SmtpEmailHandler smtpEmailHandler;
        private readonly CloudEmailHandler cloudEmailHandler;
        private readonly ILogger<ApplicationSettingController> logger;

        public ApplicationSettingController(IApplicationSettingRepository repo, IDataCache dataCache, ConfigSettings configSettings, SmtpEmailHandler smtpEmailHandler, CloudEmailHandler cloudEmailHandler, ILogger<ApplicationSettingController> logger) : base(repo)
        {
            myRepo = repo;
            this.dataCache = dataCache;
            this.configSettings = configSettings;
            this.smtpEmailHandler = smtpEmailHandler;
            this.cloudEmailHandler = cloudEmailHandler;
            this.logger = logger;

        }

        [HttpGet]
        [Route("LicenseSummary")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<string> LastObservedTime()
        {
            var companyId = this.GetCompanyID();
            return await myRepo.GetLicenseSummary(companyId);
        }

        [HttpGet]
        [Route("AuthenticationServer")]
        public async Task<string> AuthenticationServer()
        {
            long? companyId = this.GetCompanyID();
            // GetMostRecent comes from the generic interface, hence the cast; if it returns null,
            // reading AuthenticationServer throws a NullReferenceException.
            ApplicationSetting appSetting = await (myRepo as IRepository<ApplicationSetting>).GetMostRecent(companyId);

            return appSetting.AuthenticationServer;
        }

        [HttpGet]
        [Route("AuthenticationData")]
        public async Task<object> AuthenticationData()
        {
            long? companyId = this.GetCompanyID();
            ApplicationSetting appSetting = await (myRepo as IRepository<ApplicationSetting>).GetMostRecent(companyId);
            // Web client values come from configuration, while mobile client values come from the
            // stored settings record. A blank or whitespace-only value falls back to a fixed
            // default, so a WebClientId of "  " yields "tellavio.web".
            string webClientId = string.IsNullOrWhiteSpace(configSettings.WebClientId) ? "tellavio.web" : configSettings.WebClientId;
            string webClientSecret = string.IsNullOrWhiteSpace(configSettings.WebClientSecret)? "<WEB_CLIENT_SECRET>":  configSettings.WebClientSecret;
            string mobileClientId = string.IsNullOrWhiteSpace(appSetting.MobileClientID)? "TellaVioMobile" : appSetting.MobileClientID ;
            string mobileClientSecret = string.IsNullOrWhiteSpace(appSetting.MobileClientSecret)? "<MOBILE_CLIENT_SECRET>":  appSetting.MobileClientSecret;
            // A stored null becomes true, and a stored false stays false, so the later .Value
            // always has a value to read.
            bool? localStorage = appSetting.WebClientUseLocalStorage.HasValue ? appSetting.WebClientUseLocalStorage.Value : true; 
;            return new AuthenticationData { AuthenticationServer = appSetting.AuthenticationServer, WebClientID = webClientId, WebClientSecret = webClientSecret, MobileClientID = mobileClientId, MobileClientSecret = mobileClientSecret, UseLocalStorage = localStorage.Value };
        }

        [HttpGet]
        [Route("ChirpstackTest")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<bool> TestChirpstack([FromQuery] string baseUrl, [FromQuery] string username, [FromQuery] string password, [FromServices] ILogger<ChirpstackClient> chirpstackClientLogger)
        {
            try
            {
                // A new client is built per request and configured only from the query values, not
                // from stored settings, so unsaved credentials can be tried.
                var service = new ChirpstackClient(chirpstackClientLogger);
                //Set Service Options
                var options = new ChirpstackClient.ServiceOptions
                {
                    BaseUrl = baseUrl,
                    Username = username,
                    Password = password
                };
                service.SetServiceOptions(options);
                // The call serves only as a probe. Any exception, whether from a bad URL or
                // rejected credentials, is caught and reported as false.
                var org = await service.GetOrganization();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        [HttpGet("AppVersion")]
        public async Task<string> GetAppVersion()
        {
            return await myRepo.GetAppVersion();
        }

        [HttpGet]
        [Route ("Evaluation")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<bool> GetEvaluation()
        {
            return await myRepo.GetEvaluation();
        }

        [HttpGet]
        [Route("LicenseSeats")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<int> GetLicenseSeats()
        {
            return await myRepo.GetLicenseSeats();
        }

        [HttpPut]
        [Route("License")]
        [Authorize (Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task UpdateLicense([FromQuery] string licenseKey)
        {
            // Value throws InvalidOperationException when the caller has no company id, before the
            // repository is touched.
            var companyId = this.GetCompanyID();
            await myRepo.UpdateLicense(companyId.Value, licenseKey);
            var appSetting = await GetMostRecent(null);
            // The cache is refreshed after the repository write so that cached readers see the new
            // license.
            await dataCache.UpdateApplicationSetting();
        }

        [HttpPut]
        [Route("PositionReportingMode")]
        [Authorize (Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task UpdatePositionReportingMode([FromQuery] string mode)
        {
            var companyId = this.GetCompanyID();
            await myRepo.UpdateValleVikPositionReportingMode(companyId.Value, mode);
            var appSetting = await GetMostRecent(null);
            await dataCache.UpdateApplicationSetting();
        }

        [HttpPost]
        [Route("AdvanceAssetSerialTo")]
        [Authorize (Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task AdvanceAssetSerialTo([FromQuery] int serialNumber)
        {
            // This overload moves the serial to a given number, while AdvanceAssetSerial calls the
            // overload without one. Here the cache refresh runs before GetMostRecent.
            await myRepo.AdvanceAssetNameSerial(this.GetCompanyID().Value, serialNumber);
            await dataCache.UpdateApplicationSetting();
            var appSetting = await GetMostRecent(null);

        }

        [HttpPost]
        [Route("AdvanceAssetSerial")]
        [Authorize (Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task AdvanceAssetSerial()
        {
            var companyId = this.GetCompanyID();
            await myRepo.AdvanceAssetNameSerial(companyId.Value);
            await dataCache.UpdateApplicationSetting();
        }

        [HttpPost]
        [Route("TestCloudEmail")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<bool> TestCloudEmail([FromQuery] string toRecipient, [FromQuery] string username, [FromQuery] string password)
        {
            var companyId = this.GetCompanyID();
            // Sends a fixed subject and body to the given recipient using the credentials from the
            // query, and returns the handler's result unchanged.
            return await cloudEmailHandler.SendEmailAlert("TellaVio Test Email", "This is a test email from TellaVio", toRecipient, username, password);
        }

        [HttpPost]
        [Route("TestSmtpEmail")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<bool> TestSmtpEmail([FromQuery] string emailHost, [FromQuery] int? emailPort, [FromQuery] string emailUsername, [FromQuery] string emailPassword, [FromQuery] string toRecipient, [FromQuery] bool? enableSsl)
        {
            var companyId = this.GetCompanyID();
            // The sender address is fixed. Port and SSL stay nullable and are passed through as
            // received.
            return await smtpEmailHandler.SendEmail("TellaVio Test Email", "This is a test email from TellaVio", emailHost, emailPort, emailUsername, emailPassword, "test@mailer.example", toRecipient, enableSsl);
        }

        public override async Task<long> Insert([FromBody] ApplicationSetting t, [FromQuery] string madeBy)
        {
            // The authenticated user name takes priority, so the query's madeBy is used only when
            // GetUserName returns null. The winning name is stamped on the record before saving.
            madeBy = this.GetUserName() ?? madeBy;
            t.LastModifiedBy = madeBy;
            var result = await base.Insert(t, madeBy);
            await dataCache.UpdateApplicationSetting();
            Hub.Default.Publish(new ApplicationSettingUpdatedMessage(t));
            return result;
        }

        public override async Task Update([FromBody] ApplicationSetting t, [FromQuery] string madeBy)
        {
            // Update uses madeBy exactly as sent in the query, without consulting GetUserName.
            t.LastModifiedBy = madeBy;
            await base.Update(t, madeBy);
            // The refresh finishes before the message is published, so subscribers are notified
            // only after the cache has been rebuilt.
            await dataCache.UpdateApplicationSetting();
            Hub.Default.Publish(new ApplicationSettingUpdatedMessage(t));
        }
        

    }


}
