using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Newtonsoft.Json.Linq;
using TellaVio.Client;
using TellaVio.Entities;

namespace TellaVio.Handheld.Libs
{
    /// <summary>
    /// Signs the app in at the server's OpenID Connect server: with the stored refresh token when
    /// it still works, else through the system browser (IBrowser). The tokens go to Settings and to
    /// App.ServiceOptions / App.AuthToken, which the REST clients use.
    /// </summary>
    public class LoginHelper
    {
        public const string RedirectUri = "tellavioclient://callback";

        private readonly ApplicationSettingClient applicationSettingClient;
        private readonly IBrowser browser;

        public LoginHelper(ApplicationSettingClient applicationSettingClient, IBrowser browser)
        {
            this.applicationSettingClient = applicationSettingClient;
            this.browser = browser;
        }

        /// <summary>
        /// Asks the TellaVio server (cloudAddress, or the stored one when null) which sign-in server
        /// and mobile client to use, and keeps them in App.ServiceOptions.
        /// </summary>
        public async Task<AuthenticationData> GetAuthenticationServer(string cloudAddress)
        {
            var data = await applicationSettingClient.GetAuthenticationData(cloudAddress ?? Settings.CloudAddress);
            if (data == null)
                throw new Exception("The server sent no authentication data");
            App.ServiceOptions.AuthenticationServer = data.AuthenticationServer;
            App.ServiceOptions.ClientID = data.MobileClientID;
            App.ServiceOptions.ClientSecret = data.MobileClientSecret;
            return data;
        }

        /// <summary>True when the sign-in server named by the address publishes an OpenID Connect discovery document.</summary>
        public async Task<bool> CheckServerUrl(string cloudAddress)
        {
            try
            {
                var server = string.IsNullOrWhiteSpace(App.ServiceOptions.AuthenticationServer) ? cloudAddress : App.ServiceOptions.AuthenticationServer;
                using (var client = new HttpClient())
                {
                    var json = await client.GetStringAsync(server.TrimEnd('/') + "/.well-known/openid-configuration");
                    return JObject.Parse(json)["issuer"] != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Null when signed in, else the error.</summary>
        public async Task<Exception> Login(string loginHint = null)
        {
            try
            {
                var options = App.ServiceOptions;
                var client = new OidcClient(new OidcClientOptions
                {
                    Authority = string.IsNullOrWhiteSpace(options.AuthenticationServer) ? options.BaseUrl : options.AuthenticationServer,
                    ClientId = options.ClientID,
                    ClientSecret = options.ClientSecret,
                    Scope = "openid profile offline_access",
                    RedirectUri = RedirectUri,
                    Browser = browser,
                    LoadProfile = false,
                });

                if (!string.IsNullOrWhiteSpace(Settings.CloudRefreshToken))
                {
                    var refreshed = await client.RefreshTokenAsync(Settings.CloudRefreshToken);
                    if (!refreshed.IsError)
                    {
                        Keep(refreshed.AccessToken, refreshed.RefreshToken, refreshed.AccessTokenExpiration);
                        return null;
                    }
                }

                var result = await client.LoginAsync(new LoginRequest { FrontChannelExtraParameters = loginHint == null ? null : new IdentityModel.Client.Parameters { { "login_hint", loginHint } } });
                if (result.IsError)
                    return new Exception(result.Error);
                Keep(result.AccessToken, result.RefreshToken, result.AccessTokenExpiration);
                Settings.TokenUsername = result.User?.Identity?.Name ?? Settings.TokenUsername;
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        void Keep(string accessToken, string refreshToken, DateTimeOffset expires)
        {
            Settings.AccessToken = accessToken;
            Settings.AccessTokenExpires = expires.UtcDateTime;
            Settings.CloudRefreshToken = refreshToken;
            App.ServiceOptions.RefreshToken = refreshToken;
            App.AuthToken.token = accessToken;
            App.AuthToken.tokenExpires = expires.UtcDateTime;
        }
    }
}
