/*
 * Sends an HTML e-mail over SMTP. Each connection and address value comes from its argument when
 * given, and from the cached application settings otherwise. Before sending, it installs a
 * process-wide server certificate callback, but only if none is set; that callback accepts a
 * certificate only when there are no policy errors. The body may pass through fixReport for
 * Fahrenheit display and is then wrapped in a styled span. Any exception during sending is logged
 * with its message and first inner message and becomes a false result.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Handlers;

public class SmtpEmailHandler
{
    private readonly IDataCache dataCache;
    private readonly ILogger<SmtpEmailHandler> logger;

    public SmtpEmailHandler(IDataCache dataCache, ILogger<SmtpEmailHandler> logger)
    {
        this.dataCache = dataCache;
        this.logger = logger;
    }

    public async Task<bool> SendEmail(string subject, string body, string smtpEmailHost = null,
        int? smtpEmailPort = null, string smtpEmailUsername = null,
        string smtpEmailPassword = null, string smtpEmailFrom = null, string smtpEmailTo = null,
        bool? smtpEmailEnableSsl = null)
    {
        var settings = await dataCache.GetApplicationSetting();

        // Only null selects the stored setting, so an empty string passed for the host, username
        // or addresses is used as given.
        var host = smtpEmailHost == null ? settings.SmtpEmailHost : smtpEmailHost;
        var port = smtpEmailPort == null ? settings.SmtpEmailPort : smtpEmailPort.Value;
        var username = smtpEmailUsername == null ? settings.SmtpEmailUsername : smtpEmailUsername;
        var password = smtpEmailPassword == null ? settings.SmtpEmailPassword : smtpEmailPassword;
        var from = smtpEmailFrom == null ? settings.SmtpEmailFrom : smtpEmailFrom;
        var to = smtpEmailTo == null ? settings.SmtpEmailTo : smtpEmailTo;
        var enableSsl = smtpEmailEnableSsl == null ? settings.SmtpEmailEnableSSL : smtpEmailEnableSsl.Value;

        logger.LogInformation($"E-mail parameters {host} {port} {username} {from} {to} {enableSsl}");

        try
        {
            // ServicePointManager's callback is static state shared by the whole process. The null
            // check leaves any callback already installed, from here or elsewhere, in place.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback =
                    (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
                        CertificateValidationCallBack(sender, certificate, chain, sslPolicyErrors);
            }

            var smtp = new SmtpClient(host, Convert.ToInt32(port));
            // Credentials are attached only when both username and password are non-empty;
            // otherwise the client is given no explicit credentials.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                smtp.Credentials = new NetworkCredential(username, password);
            }

            smtp.EnableSsl = enableSsl;

            //Convert Temps if needed
            var isFarenheit = true;
            isFarenheit = settings.TemperatureFormat == "Fahrenheit";
            if (isFarenheit)
            {
                body = TemperatureDisplayHelper.fixReport(false, body);
            }

            //Adding font styling allowing consistent font display in all mail clients
            //This is especially helpful when the body are already html-based/created by html-helpers
            var fontStyleStart = @"<span style='font-size:11.0pt;font-family:""Calibri"",""sans-serif"";color:#1F497D'>";
            var fontStyleEnd = "</span>";
            // Wrapping happens after the temperature pass, so fixReport sees the body without the
            // span.
            body = fontStyleStart + body + fontStyleEnd;
            
            var message = new MailMessage(from, to);
            message.Subject = subject;
            message.Body = body;
            // Marking the body as HTML makes clients render the span styling instead of showing
            // the markup as text.
            message.IsBodyHtml = true;
            await smtp.SendMailAsync(message);
            logger.LogInformation("E-mail alert sent!");
            return true;
        }
        catch (Exception ex)
        {
            // Only one level of inner exception is recorded in the log entry.
            var inner = new StringBuilder();
            inner.AppendLine(ex.Message);
            if (ex.InnerException != null)
            {
                inner.AppendLine("Inner Exception:");
                inner.AppendLine(ex.InnerException.Message);
            }

            logger.LogError($"SMTP E-mail Error: {inner}");

            return false;
        }
    }

    private bool CertificateValidationCallBack(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            logger.LogError($"Warning validation of SMTP host e-mail certificates gives: {sslPolicyErrors}");
        }

        // A false result rejects the server's certificate; any policy error, even a single one,
        // leads to rejection.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
