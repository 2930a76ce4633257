/*
 * Exercises the web server's sign-in through the shared WebHost. It covers tokens from
 * connect/token under the password, refresh-token and authorization-code grants, and refusals for
 * bad credentials, missing or forged bearer tokens, unknown client ids and outside return
 * addresses. Each test gets a token and sends it with host.Send to a protected route such as
 * api/Asset/Test, so a status of 200, 400, 401 or 403 shows which check passed or stopped it. The
 * class is in the xUnit "web" collection, so it never runs in parallel with the other classes of
 * that collection.
 */
using System.Net;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

[Collection("web")]
public class AuthTests
{
    private readonly WebHost host;

    public AuthTests(WebHost host) => this.host = host;

    [Fact]
    public async Task TokenEndpointIssuesTokensAndRefreshTokensThatTheTokenSchemeAccepts()
    {
        // RequestToken returns both the HTTP response and the parsed JSON body; the body's
        // access_token becomes the bearer token, and its refresh_token is traded back below.
        var (response, body) = await host.RequestToken(host.Username, host.Password);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Send(HttpMethod.Get, "api/Asset/Test", (string)body["access_token"])).StatusCode);

        // The refresh_token grant is posted by hand and carries the mobile client's id and secret
        // along with the refresh token.
        var refreshed = await host.Http.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token", ["refresh_token"] = (string)body["refresh_token"],
            ["client_id"] = WebHost.MobileClient, ["client_secret"] = WebHost.MobileSecret
        }));
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
    }

    [Fact]
    public async Task WrongPasswordWrongClientSecretAndMissingOrForgedTokensAreRefused()
    {
        var (wrongPassword, body) = await host.RequestToken(host.Username, "wrong");
        Assert.Equal(HttpStatusCode.BadRequest, wrongPassword.StatusCode);
        // A refused grant still has a body, but without an access_token in it.
        Assert.Null(body["access_token"]);
        // the password grant checks the client's secret too
        Assert.Equal(HttpStatusCode.BadRequest, (await host.RequestToken(host.Username, host.Password, "wrong")).Response.StatusCode);

        // Both no token and a string that is not a real token give 401 rather than 403.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/Asset/Test", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/Asset/Test", "forged")).StatusCode);
        // the server calls no address that a caller without a token gives it
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Send(HttpMethod.Get, "api/ApplicationSetting/ChirpstackTest?baseUrl=http://127.0.0.1:1/", null)).StatusCode);
    }

    [Fact]
    public async Task TheCodeFlowOfAClientThatSendsNoCodeChallengeIssuesATokenToTheSignedInUser()
    {
        // Redirects are turned off so each Location header can be read instead of followed, and
        // the handler's default cookie handling keeps the sign-in cookie from the login post for
        // the authorize request.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(WebHost.Url) };
        Task<HttpResponseMessage> SignIn(string returnUrl) => browser.PostAsync("account/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Username"] = host.Username, ["Password"] = host.Password, ["ReturnUrl"] = returnUrl, ["submit.Login"] = "Login"
        }));
        // an outside return address is not followed after sign-in
        Assert.Null((await SignIn("https://outside.example/")).Headers.Location);
        // A local return path is kept as the redirect target.
        Assert.Equal("/home", (await SignIn("/home")).Headers.Location.OriginalString);
        const string callback = WebHost.Url + "/signin-oidc";
        // a client id that no client app has gets no code
        var unknown = await browser.GetAsync($"connect/authorize?client_id=unknown&response_type=code&scope=openid&redirect_uri={Uri.EscapeDataString(callback)}");
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        // The registered client with the same callback gets a redirect whose query carries the
        // code; no code_challenge is sent.
        var authorize = await browser.GetAsync($"connect/authorize?client_id=tellavio.web&response_type=code&scope=openid&redirect_uri={Uri.EscapeDataString(callback)}");
        var code = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(authorize.Headers.Location.Query)["code"].ToString();
        // The code is exchanged with the same redirect_uri it was issued for, together with the
        // web client's id and secret.
        var token = await browser.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = callback, ["client_id"] = "tellavio.web", ["client_secret"] = "<WEB_CLIENT_SECRET>"
        }));
        Assert.Equal(HttpStatusCode.OK, token.StatusCode);
    }

    [Fact]
    public async Task ViewOnlyUserMayReadButNotAdd()
    {
        var name = "viewonly" + host.Suffix;
        // The role is "View Only", so the read must pass and the insert must get 403: the token is
        // valid but lacks the right.
        await host.AddUser(name, "pw", "View Only");
        await host.Get<IDataCache>().AddUser(null);
        var token = (string)(await host.RequestToken(name, "pw")).Body["access_token"];

        Assert.Equal(HttpStatusCode.OK, (await host.Send(HttpMethod.Get, "api/Asset/Test", token)).StatusCode);
        var insert = await host.Send(HttpMethod.Post, "api/Asset", token, new StringContent("{\"Name\":\"x\"}", System.Text.Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.Forbidden, insert.StatusCode);
    }
}
