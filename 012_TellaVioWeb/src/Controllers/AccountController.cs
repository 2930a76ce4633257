/*
 * Runs cookie login with an optional two-factor step: a GET shows the login form, and three POST
 * actions share one URL, chosen by which submit button the form sent. Every POST checks the
 * username and password again through the user repository, because the only state kept between
 * steps is the form model, which carries them forward. When the newest application setting turns
 * on two-factor auth, a VerificationCodeRequestMessage is published on the PubSub default hub and
 * the code page is shown. After a matching, unexpired code, or at once when two-factor is off,
 * LogInTheUser builds the claims and signs in under the "ServerCookie" scheme, the same scheme
 * Logout signs out of.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Messages;
using TellaVio.Web.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using PubSub;
using Microsoft.Extensions.Configuration;

namespace TellaVio.Web.Controllers;

public class AccountController : Controller
{
    readonly ISysuserRepository sysuserRepository;
    readonly IApplicationSettingRepository applicationSettingRepository;
    readonly ISessionRepository sessionRepository;
    readonly ILogger<AccountController> logger;
    public AccountController(
        ISysuserRepository sysuserRepository,
        IApplicationSettingRepository applicationSettingRepository,
        ISessionRepository sessionRepository,
        ILogger<AccountController> logger)
    {
        this.sysuserRepository = sysuserRepository;
        this.applicationSettingRepository = applicationSettingRepository;
        this.sessionRepository = sessionRepository;
        this.logger = logger;
    }

    [HttpGet("~/account/login")]
    public IActionResult Login([FromQuery] string returnUrl)
    {
        // BadLogin is false, so the view first shows the form without an error.
        return View("Login", new LoginModel { ReturnUrl = returnUrl, BadLogin = false });
    }

    [HttpGet("~/account/logout")]
    public async Task<IActionResult> Logout()
    {
        var properties = new AuthenticationProperties
        {
            RedirectUri = "",
        };
        await HttpContext.SignOutAsync("ServerCookie", properties);

        return View("Logout");
    }

    /// <summary>
    /// This action, ResendVerificationCode and VerificationCode all post to ~/account/login.
    /// FormValueRequired picks one by the submit field in the form: submit.Login,
    /// submit.ResendVerificationCode or submit.VerificationCode.
    /// </summary>
    [HttpPost("~/account/login")]
    [FormValueRequired("submit.Login")]
    public async Task<IActionResult> LoggingIn(LoginModel loginModel)

    {
        var username = loginModel.Username;
        var password = loginModel.Password;
        var returnUrl = loginModel.ReturnUrl;

        //check the userName and Password
        var sysuser = await sysuserRepository.ValidateUsernamePassword(username, password);

        if (sysuser == null)
        {
            return View("Login", new LoginModel { ReturnUrl = returnUrl, BadLogin = true });
        }

        //check to see if the two factor authentication is check and if so, get the verification code.
        var settings = await applicationSettingRepository.GetMostRecent(null);
        if (settings.TwoFactorAuthEnabled == true)
        {
            // The username and password go back into the code page's model so the next POST can
            // check them again.
            Hub.Default.Publish(new VerificationCodeRequestMessage(sysuser));

            return View("VerificationCode", new VerificationCodeModel { ReturnUrl = returnUrl, Username = username, Password = password });
        }
        else
        {
            var result = await LogInTheUser(sysuser, returnUrl);
            return result;
        }

    }

    [HttpPost("~/account/login")]
    [FormValueRequired("submit.ResendVerificationCode")]
    public async Task<IActionResult> ResendVerificationCode(VerificationCodeModel model)
    {

        // The code is resent only after the carried credentials still validate. A failure falls
        // back to the login form with BadLogin set.
        var sysuser = await sysuserRepository.ValidateUsernamePassword(model.Username, model.Password);

        if (sysuser == null)
        {
            return View("Login", new LoginModel { ReturnUrl = model.ReturnUrl, BadLogin = true, Username = model.Username, Password = model.Password });
        }

        Hub.Default.Publish(new VerificationCodeRequestMessage(sysuser));

        return View("VerificationCode", new VerificationCodeModel { ReturnUrl = model.ReturnUrl, NewCodeSent = true, Username = model.Username, Password = model.Password });
    }


    [HttpPost("~/account/login")]
    [FormValueRequired("submit.VerificationCode")]
    public async Task<IActionResult> VerificationCode(VerificationCodeModel model)
    {
        var sysuser = await sysuserRepository.ValidateUsernamePassword(model.Username, model.Password);

        if (sysuser == null)
        {
            return View("Login", new LoginModel { ReturnUrl = model.ReturnUrl, BadLogin = true });
        }

        //check to make sure we have a code and the time is valid
        if (string.IsNullOrWhiteSpace(sysuser.VerificationCode) || !sysuser.VerificationCodeCreated.HasValue)
        {
            return View("VerificationCode", new VerificationCodeModel { ReturnUrl = model.ReturnUrl, BadCode = true, Username = model.Username, Password = model.Password });
        }

        //check to see if code has expired
        var min = (DateTimeOffset.Now - sysuser.VerificationCodeCreated.Value).TotalMinutes;
        if (min > 5)
        {
            Hub.Default.Publish(new VerificationCodeRequestMessage(sysuser));

            return View("VerificationCode", new VerificationCodeModel { ReturnUrl = model.ReturnUrl, CodeExpired = true, Username = model.Username, Password = model.Password });
        }

        //make sure they haven't tried too many times
        if (model.VerificationCode != sysuser.VerificationCode)
        {
            // A null count counts as 0, so the first wrong entry stores 1. The count is saved
            // before the view is chosen.
            sysuser.VerificationAttempts = (sysuser.VerificationAttempts ?? 0) + 1;
            sysuser.Password = null;
            await sysuserRepository.Update(sysuser.CompanyID, sysuser, "AuthController");

            // Wrong entries 1 to 9 show BadCode. The 10th, and any after it, publish a fresh code
            // request and show MaxAttemptsExceeded.
            if (sysuser.VerificationAttempts < 10)
            {
                return View("VerificationCode", new VerificationCodeModel { ReturnUrl = model.ReturnUrl, BadCode = true, Username = model.Username, Password = model.Password });
            }
            else
            {
                Hub.Default.Publish(new VerificationCodeRequestMessage(sysuser));

                return View("VerificationCode", new VerificationCodeModel { ReturnUrl = model.ReturnUrl, MaxAttemptsExceeded = true, Username = model.Username, Password = model.Password });
            }
        }
        else
        {
            var result = await LogInTheUser(sysuser, model.ReturnUrl);
            return result;
        }
    }

    #region private

    /// <summary>
    /// Builds a "ServerCookie" identity holding the username as Name and NameIdentifier and a
    /// "cmpid" claim holding the company ID as text. A user with no CompanyID gets an empty "cmpid"
    /// and the extra "tellaviosuperadmin" claim. The redirect target is returnUrl only when
    /// Url.IsLocalUrl accepts it; otherwise it is null. The action returns an empty result after
    /// signing in.
    /// </summary>
    private async Task<ActionResult> LogInTheUser(Sysuser sysuser, string returnUrl)

    {
        var properties = new AuthenticationProperties
        {
            RedirectUri = Url.IsLocalUrl(returnUrl) ? returnUrl : null
        };

        var cmpId = "";
        if (sysuser != null && sysuser.CompanyID.HasValue)
        {
            cmpId = sysuser.CompanyID.ToString();
        }

        var identity = new ClaimsIdentity("ServerCookie");
        identity.AddClaim(new Claim(ClaimTypes.Name, sysuser.Username));
        identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, sysuser.Username));
        identity.AddClaim(new Claim("cmpid", cmpId));

        if (!sysuser.CompanyID.HasValue)
        {
            identity.AddClaim(new Claim("tellaviosuperadmin", "tellaviosuperadmin"));
        }

        var principal = new ClaimsPrincipal(identity);

        logger.LogInformation("**********Logging in the user!");

        await HttpContext.SignInAsync("ServerCookie", principal, properties);

        return new EmptyResult();
    }
    #endregion
}
