/*
 * Signs in through the web login page with two-factor verification by a mailed code, using the
 * WebHost supplied to the web collection. The test switches the most recent application settings
 * to two-factor sign-in and cloud mail, then refreshes the data cache so the running site uses
 * them. It restores the saved values and the cache in finally. In between, it posts the login form
 * step by step and checks the pages, the stored code, the mail file, the attempt count, the
 * redirect and the cookies.
 */
using System.Net;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

[Collection("web")]
public class AccountTests
{
    private readonly WebHost host;

    public AccountTests(WebHost host) => this.host = host;

    /// <summary>
    /// Posts the name/value pairs as a URL-encoded form to the login route. The tests choose the
    /// step by which submit field they include.
    /// </summary>
    private Task<HttpResponseMessage> Post(HttpClient client, params (string, string)[] fields) =>
        client.PostAsync("account/login", new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

    [Fact]
    public async Task SignInWithTheMailedVerificationCodeAndSignOut()
    {
        var settingsRepository = host.Get<IApplicationSettingRepository>();
        var settings = await settingsRepository.GetMostRecent(null);
        // The three mail values are saved before they are changed, so finally can put them back.
        var (method, cloudUser, cloudPassword) = (settings.EmailMethod, settings.EmailCloudUsername, settings.EmailCloudPassword);
        settings.TwoFactorAuthEnabled = true;
        (settings.EmailMethod, settings.EmailCloudUsername, settings.EmailCloudPassword) = (EmailMethod.CLOUD, "alerts", "cloudpw");
        await settingsRepository.Update(settings.CompanyID, settings, "test");
        // Refreshes the cached settings so the running site reads the new values, not the cached
        // ones.
        await host.Get<IDataCache>().UpdateApplicationSetting();
        try
        {
            // Redirects are not followed, so the 302 response and its Location and Set-Cookie
            // headers can be checked directly.
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(WebHost.Url) };
            Assert.Contains("submit.Login", await client.GetStringAsync("account/login?returnUrl=/home"));

            var bad = await (await Post(client, ("Username", host.Username), ("Password", "wrong"), ("submit.Login", "Login"))).Content.ReadAsStringAsync();
            Assert.Contains("not right", bad);

            var login = await Post(client, ("Username", host.Username), ("Password", host.Password), ("ReturnUrl", "/home"), ("submit.Login", "Login"));
            Assert.Contains("submit.VerificationCode", await login.Content.ReadAsStringAsync());

            // The code request handler stores the code it mails on the user.
            var users = host.Get<ISysuserRepository>();
            string code = null;
            // Polls until the user row carries a code. The assignment inside the lambda keeps that
            // code for the steps below.
            Assert.True(await WebHost.Eventually(async () => (code = (await users.Get(null, host.UserId)).VerificationCode) != null, 10));
            // ...and, with the shipped empty CloudEmailPickupFolder, the cloud mail lands in the temp folder.
            var pickup = Path.Combine(Path.GetTempPath(), "tellavio-cloud-mail");
            Assert.True(await WebHost.Eventually(() => Task.FromResult(Directory.Exists(pickup)
                && Directory.GetFiles(pickup, "*.eml").Any(f => File.ReadAllText(f).Contains(host.Username) && File.ReadAllText(f).Contains(code))), 10));

            var fields = new[] { ("Username", host.Username), ("Password", host.Password), ("ReturnUrl", "/home"), ("submit.VerificationCode", "Verify") };
            // The wrong code is whichever of 000000 and 111111 differs from the real one, so it
            // can never match by chance.
            var wrong = await Post(client, fields.Append(("VerificationCode", code == "000000" ? "111111" : "000000")).ToArray());
            var wrongPage = await wrong.Content.ReadAsStringAsync();
            Assert.Contains("The code is not right", wrongPage);
            Assert.DoesNotContain("Too many", wrongPage);
            // A single wrong code counts one attempt and does not yet bring the too-many message.
            Assert.Equal(1, (await users.Get(null, host.UserId)).VerificationAttempts);

            var right = await Post(client, fields.Append(("VerificationCode", code)).ToArray());
            Assert.Equal(HttpStatusCode.Found, right.StatusCode);
            Assert.Equal("/home", right.Headers.Location.OriginalString);
            // The auth cookie set on success is the one that logout later clears.
            Assert.Contains(right.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.ServerCookie="));

            var logout = await client.GetAsync("account/logout");
            // Logout sends the same cookie back empty with a 1970 date, which makes the browser
            // drop it.
            Assert.Contains(logout.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.ServerCookie=;") && c.Contains("1970"));
        }
        finally
        {
            // This runs even after a failed assertion, so two-factor sign-in is switched off again
            // for the other tests in the collection.
            settings.TwoFactorAuthEnabled = false;
            (settings.EmailMethod, settings.EmailCloudUsername, settings.EmailCloudPassword) = (method, cloudUser, cloudPassword);
            await settingsRepository.Update(settings.CompanyID, settings, "test");
            await host.Get<IDataCache>().UpdateApplicationSetting();
        }
    }
}
