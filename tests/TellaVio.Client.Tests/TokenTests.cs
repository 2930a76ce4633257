/*
 * Checks how the API clients get, renew and give up on access tokens, with one FakeWebServer
 * acting as both the token endpoint and the API. The constructor subscribes to four message types
 * on the shared Hub.Default and collects them in one list. Dispose unsubscribes them and closes
 * the server, so each test starts with an empty list. Every test scripts server.Respond, calls one
 * client method, and then checks the recorded requests, the AuthToken and the published messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PubSub;
using TellaVio.Client.Libs;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using Xunit;

namespace TellaVio.Client.Tests
{
    /// <summary>Getting and renewing the token, and the hub messages the handheld app waits for.</summary>
    public class TokenTests : IDisposable
    {
        private readonly FakeWebServer server = new FakeWebServer();
        private readonly List<object> messages = new List<object>();

        public TokenTests()
        {
            Hub.Default.Subscribe<NewAccessTokenMessage>(m => messages.Add(m));
            Hub.Default.Subscribe<GotTokenMessage>(m => messages.Add(m));
            Hub.Default.Subscribe<TokenRenewErrorMessage>(m => messages.Add(m));
            Hub.Default.Subscribe<LicenseExceededMessage>(m => messages.Add(m));
        }

        public void Dispose()
        {
            Hub.Default.Unsubscribe<NewAccessTokenMessage>();
            Hub.Default.Unsubscribe<GotTokenMessage>();
            Hub.Default.Unsubscribe<TokenRenewErrorMessage>();
            Hub.Default.Unsubscribe<LicenseExceededMessage>();
            server.Dispose();
        }

        [Fact]
        public async Task NoToken_GetsOne_And401RenewsAndRetries()
        {
            var options = new ServiceOptions { BaseUrl = server.BaseUrl, GrantType = GrantTypes.ClientCredentials, ClientID = "svc", ClientSecret = "s3" };
            var token = new AuthToken();
            var issued = 0;
            // Trace: the first token request returns A1 for 3600 s, and the API call with Bearer
            // A1 gets 401. The second token request returns A2 for 60 s with refresh token R2, and
            // the retry with Bearer A2 gets "true".
            server.Respond = r => r.Url == "/connect/token"
                ? (200, ++issued == 1 ? "{\"access_token\":\"A1\",\"expires_in\":3600}" : "{\"access_token\":\"A2\",\"expires_in\":60,\"refresh_token\":\"R2\"}")
                : r.Auth == "Bearer A2" ? (200, "true") : (401, "");

            Assert.True(await new AssetClient(options, token).TestDB());

            // Token posts carry no Authorization header, which is why a null comes before each
            // bearer call.
            Assert.Equal(new[] { null, "Bearer A1", null, "Bearer A2" }, server.Requests.Select(r => r.Auth));
            var tokenRequest = "POST /connect/token grant_type=client_credentials&client_id=svc&client_secret=s3";
            Assert.Equal(new[] { tokenRequest, "GET /api/Asset/Test", tokenRequest, "GET /api/Asset/Test" }, server.Take());
            Assert.Equal("A2", token.token);
            // An expires_in of 60 puts the expiry about a minute ahead, and the lower bound leaves
            // room for the time the calls took.
            Assert.InRange(token.tokenExpires, DateTime.UtcNow.AddSeconds(50), DateTime.UtcNow.AddSeconds(61));
            // The refresh token from the second reply is written back into the options.
            Assert.Equal("R2", options.RefreshToken);
            Assert.Equal(new[] { "A1", "A2" }, messages.OfType<NewAccessTokenMessage>().Select(m => m.AccessToken));
            Assert.Equal("R2", Assert.Single(messages.OfType<GotTokenMessage>()).Token);
        }

        [Fact]
        public async Task ExpiredToken_RefusedRenewal_PublishesTokenRenewError()
        {
            // BaseUrl points at port 9 on loopback. The single request checked below shows that
            // the call stops at the refused renewal, which goes to AuthenticationServer under its
            // idp path.
            var options = new ServiceOptions
            {
                BaseUrl = "http://127.0.0.1:9/", AuthenticationServer = server.BaseUrl + "idp",
                GrantType = GrantTypes.RefreshToken, RefreshToken = "R0", ClientID = "TellaVioMobile", ClientSecret = "m"
            };
            // The token expired a minute ago, so the client has to renew it before calling the
            // API.
            var token = new AuthToken { token = "old", tokenExpires = DateTime.UtcNow.AddMinutes(-1) };
            server.Respond = r => (400, "{\"error\":\"invalid_grant\"}");

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new LocationClient(options, token).GetSites());

            Assert.Equal(new[] { "POST /idp/connect/token grant_type=refresh_token&refresh_token=R0&client_id=TellaVioMobile&client_secret=m" }, server.Take());
            Assert.IsType<TokenRenewErrorMessage>(Assert.Single(messages));
            // A refused renewal leaves the old token in place.
            Assert.Equal("old", token.token);
        }

        [Fact]
        public async Task LicenceRefusal_PublishesLicenseExceeded()
        {
            var options = new ServiceOptions { BaseUrl = server.BaseUrl };
            var token = new AuthToken { token = "t0", tokenExpires = DateTime.UtcNow.AddHours(1) };
            server.Respond = r => (403, "{\"message\":\"License limits exceeded\",\"isError\":true}");

            // The message in the 403 body becomes the exception message checked on the next line.
            var error = await Assert.ThrowsAsync<TellaVioLicenseException>(() => new AssetClient(options, token).Insert(new Entities.Asset(), "bob"));

            Assert.Equal("License limits exceeded", error.Message);
            Assert.IsType<LicenseExceededMessage>(Assert.Single(messages));
        }
    }
}
