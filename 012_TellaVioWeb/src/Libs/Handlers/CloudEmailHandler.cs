/*
 * Sends an alert e-mail through the inherited e-mail helper. Any recipient, username or password
 * the caller omits is filled from the cached application settings.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Client.Libs;
using TellaVio.Entities.Libs;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Handlers;

public class CloudEmailHandler : EmailUserHelper
{
    private readonly IDataCache dataCache;
    private readonly ILogger<CloudEmailHandler> logger;

    /// <summary>
    /// Both base constructor arguments are null; credentials are supplied per call through
    /// AdminUsername and AdminPassword instead.
    /// </summary>
    public CloudEmailHandler(IDataCache dataCache, ILogger<CloudEmailHandler> logger) : base(null, null)
    {
        this.dataCache = dataCache;
        this.logger = logger;
    }

    public async Task<bool> SendEmailAlert(string subject, string body, string toRecipient = null,
        string username = null, string password = null)
    {
        try
        {
            var settings = await dataCache.GetApplicationSetting();
            var isFarenheit = true;
            // The body goes through fixReport only when the stored temperature format is exactly
            // "Fahrenheit".
            isFarenheit = settings.TemperatureFormat == "Fahrenheit";
            if (isFarenheit)
            {
                body = TemperatureDisplayHelper.fixReport(false, body);
            }
            var to = toRecipient == null ? settings.SmtpEmailTo : toRecipient;
            // The credentials are written to inherited instance properties right before SendEmail,
            // so each call overwrites the values left by the previous one.
            AdminUsername = username == null ? settings.EmailCloudUsername : username;
            AdminPassword = password == null ? settings.EmailCloudPassword : password;
            await SendEmail(subject, body, to);
            logger.LogInformation("E-mail alert sent via cloud!");
            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including one while reading settings, is logged and reported as false
            // rather than thrown.
            logger.LogError($"Cloud E-mail Error: {ex.FullMessage()}");
            return false;
        }
    }
}
