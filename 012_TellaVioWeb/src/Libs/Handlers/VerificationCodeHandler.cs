using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.Messages;
using Microsoft.Extensions.Logging;
using PubSub;

namespace TellaVio.Web.Libs.Handlers;

/// <summary>
/// Answers VerificationCodeRequestMessage (two-factor sign-in): stores a new six-digit code on the
/// user, with its time and a cleared attempt count, and mails it to the user's address by the
/// e-mail method of the settings.
/// </summary>
public class VerificationCodeHandler
{
    private readonly ISysuserRepository sysuserRepository;
    private readonly IDataCache dataCache;
    private readonly SmtpEmailHandler smtpEmailHandler;
    private readonly CloudEmailHandler cloudEmailHandler;
    private readonly ILogger<VerificationCodeHandler> logger;

    public VerificationCodeHandler(ISysuserRepository sysuserRepository, IDataCache dataCache, SmtpEmailHandler smtpEmailHandler,
        CloudEmailHandler cloudEmailHandler, ILogger<VerificationCodeHandler> logger)
    {
        this.sysuserRepository = sysuserRepository;
        this.dataCache = dataCache;
        this.smtpEmailHandler = smtpEmailHandler;
        this.cloudEmailHandler = cloudEmailHandler;
        this.logger = logger;
        Hub.Default.Subscribe<VerificationCodeRequestMessage>(msg => _ = SendCode(msg));
    }

    public async Task SendCode(VerificationCodeRequestMessage msg)
    {
        try
        {
            var sysuser = msg.Sysuser;
            sysuser.VerificationCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            sysuser.VerificationCodeCreated = DateTimeOffset.Now;
            sysuser.VerificationAttempts = 0;
            sysuser.Password = null;
            await sysuserRepository.Update(sysuser.CompanyID, sysuser, "AuthController");

            var subject = "TellaVio Verification Code";
            var body = $"Your TellaVio verification code is {sysuser.VerificationCode}. It is valid for 5 minutes.";
            var settings = await dataCache.GetApplicationSetting();
            var sent = settings.EmailMethod == EmailMethod.CLOUD
                ? await cloudEmailHandler.SendEmailAlert(subject, body, sysuser.Email)
                : await smtpEmailHandler.SendEmail(subject, body, smtpEmailTo: sysuser.Email);
            logger.LogInformation("Verification code for {0} sent={1}", sysuser.Username, sent);
        }
        catch (Exception ex)
        {
            logger.LogError("VerificationCodeHandler error: {0}", ex.FullMessage());
        }
    }
}
