/*
 * Starts the program's own host once for all tests in the "web" collection, as an xUnit collection
 * fixture. InitializeAsync builds the app, inserts the run's user for company 1 and only then
 * starts the host; DisposeAsync stops it. Get resolves services from the app's own container, so
 * tests share singletons such as the settings and the data cache with the running server.
 * RequestToken, Token and Send make raw HTTP calls with password grants and bearer tokens.
 * Eventually polls a condition for checks that depend on background workers.
 */
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>
/// The program's own host on a loopback port (with its MQTT broker on 1884 and its workers) over the
/// database of appsettings.json, and a user of company 1 made for this run.
/// </summary>
public sealed class WebHost : IAsyncLifetime
{
    public const string Url = "http://127.0.0.1:5077";
    public const string MobileClient = "TellaVioMobile";
    public const string MobileSecret = "<MOBILE_CLIENT_SECRET>";

    public WebApplication App { get; private set; }
    /// <summary>
    /// The first 8 hex digits of a new GUID; one value per fixture, so all data made in a run
    /// shares it.
    /// </summary>
    public string Suffix { get; } = Guid.NewGuid().ToString("N").Substring(0, 8);
    public string Username => "webtest" + Suffix;
    public string Password => "pw" + Suffix;
    public long UserId { get; private set; }
    public HttpClient Http { get; } = new HttpClient { BaseAddress = new Uri(Url) };

    /// <summary>
    /// GetRequiredService throws if the type is not registered, and App is only set once
    /// InitializeAsync has run.
    /// </summary>
    public T Get<T>() => App.Services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        App = Program.Build(new[] { "--urls", Url });
        // The user is inserted through the built app's services before Start, so it already exists
        // when the first request arrives.
        UserId = await AddUser(Username, Password, "Create, Edit, Delete");
        await Program.Start(App);
    }

    public Task DisposeAsync() => App.StopAsync();

    public Task<long> AddUser(string username, string password, string userType) =>
        Get<ISysuserRepository>().Insert(1, new Sysuser { Username = username, Password = password, UserType = userType, FirstName = "Web", LastName = "Test", Email = username + "@example.invalid" }, "test");

    public ServiceOptions Options() => new ServiceOptions
    {
        BaseUrl = Url, GrantType = "password", ClientID = MobileClient, ClientSecret = MobileSecret, Username = Username, Password = Password
    };

    /// <summary>The token endpoint's answer to a password grant.</summary>
    public async Task<(HttpResponseMessage Response, JObject Body)> RequestToken(string username, string password, string secret = MobileSecret)
    {
        // The offline_access scope asks the token endpoint for a refresh token in addition to the
        // access token.
        var response = await Http.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["username"] = username, ["password"] = password,
            ["client_id"] = MobileClient, ["client_secret"] = secret, ["scope"] = "offline_access"
        }));
        // The body is parsed whatever the status code, so tests can inspect error answers;
        // JObject.Parse throws if the body is not JSON.
        return (response, JObject.Parse(await response.Content.ReadAsStringAsync()));
    }

    public async Task<HttpResponseMessage> Send(HttpMethod method, string path, string token, HttpContent content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        // A null token sends the request without an Authorization header, so tests can call routes
        // unauthenticated.
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return await Http.SendAsync(request);
    }

    /// <summary>
    /// Yields null when the answer has no access_token, for example after a rejected grant.
    /// </summary>
    public async Task<string> Token() => (string)(await RequestToken(Username, Password)).Body["access_token"];

    /// <summary>Polls until the condition holds or the time is up.</summary>
    public static async Task<bool> Eventually(Func<Task<bool>> condition, int seconds = 40)
    {
        // With seconds = 20 this makes at most about 40 attempts, each 500 ms apart plus the time
        // the condition takes.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            if (await condition())
            {
                return true;
            }
            await Task.Delay(500);
        }
        // Returns false instead of throwing, so the caller decides how to assert.
        return false;
    }
}

/// <summary>
/// Binds the "web" collection name to the fixture; xUnit runs the tests of one collection one after
/// another and gives all of them the same WebHost.
/// </summary>
[CollectionDefinition("web")]
public class WebCollection : ICollectionFixture<WebHost>
{
}
