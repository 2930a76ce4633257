// Stand-in for AspNet.Security.OpenIdConnect.Primitives (ASOS 2.x, not served here): the constants,
// the request message and the request helpers that 012's AuthorizationProvider uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AspNet.Security.OpenIdConnect.Primitives
{
    /// <summary>
    /// Holds only the few scopes, errors, claims, destinations and grant types used here, while the
    /// ASOS class defines many more, such as the phone and address scopes.
    /// </summary>
    public static class OpenIdConnectConstants
    {
        public static class Scopes
        {
            public const string OpenId = "openid";
            public const string Email = "email";
            public const string Profile = "profile";
            public const string OfflineAccess = "offline_access";
        }

        public static class Errors
        {
            public const string InvalidClient = "invalid_client";
            public const string InvalidGrant = "invalid_grant";
            public const string InvalidRequest = "invalid_request";
            public const string UnsupportedGrantType = "unsupported_grant_type";
            public const string UnsupportedResponseType = "unsupported_response_type";
        }

        public static class Claims
        {
            public const string Name = "name";
            public const string Role = "role";
            public const string Subject = "sub";
        }

        public static class Destinations
        {
            public const string AccessToken = "access_token";
            public const string IdentityToken = "id_token";
        }

        public static class GrantTypes
        {
            public const string AuthorizationCode = "authorization_code";
            public const string ClientCredentials = "client_credentials";
            public const string Password = "password";
            public const string RefreshToken = "refresh_token";
        }
    }

    /// <summary>
    /// An OpenID Connect / OAuth request: the form or query fields by their protocol names.
    /// </summary>
    public class OpenIdConnectRequest
    {
        public OpenIdConnectRequest()
        {
        }

        public OpenIdConnectRequest(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            foreach (var p in parameters)
            {
                Parameters[p.Key] = p.Value;
            }
        }

        /// <summary>
        /// Every parameter is a plain string keyed by its exact protocol name, whereas ASOS request
        /// parameters are OpenIdConnectParameter values that can also hold JSON arrays or objects.
        /// </summary>
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        string Get(string name) => Parameters.TryGetValue(name, out var v) ? v : null;
        void Set(string name, string value) => Parameters[name] = value;

        public string ClientId { get => Get("client_id"); set => Set("client_id", value); }
        public string ClientSecret { get => Get("client_secret"); set => Set("client_secret", value); }
        public string GrantType { get => Get("grant_type"); set => Set("grant_type", value); }
        public string Username { get => Get("username"); set => Set("username", value); }
        public string Password { get => Get("password"); set => Set("password", value); }
        public string Scope { get => Get("scope"); set => Set("scope", value); }
        public string RefreshToken { get => Get("refresh_token"); set => Set("refresh_token", value); }
        public string Code { get => Get("code"); set => Set("code", value); }
        public string RedirectUri { get => Get("redirect_uri"); set => Set("redirect_uri", value); }
        public string ResponseType { get => Get("response_type"); set => Set("response_type", value); }
        public string ResponseMode { get => Get("response_mode"); set => Set("response_mode", value); }
    }

    public static class OpenIdConnectExtensions
    {
        public static bool IsAuthorizationCodeGrantType(this OpenIdConnectRequest request) => request.GrantType == OpenIdConnectConstants.GrantTypes.AuthorizationCode;
        public static bool IsClientCredentialsGrantType(this OpenIdConnectRequest request) => request.GrantType == OpenIdConnectConstants.GrantTypes.ClientCredentials;
        public static bool IsPasswordGrantType(this OpenIdConnectRequest request) => request.GrantType == OpenIdConnectConstants.GrantTypes.Password;
        public static bool IsRefreshTokenGrantType(this OpenIdConnectRequest request) => request.GrantType == OpenIdConnectConstants.GrantTypes.RefreshToken;
        public static bool IsAuthorizationCodeFlow(this OpenIdConnectRequest request) => request.ResponseType == "code";
        public static bool IsFormPostResponseMode(this OpenIdConnectRequest request) => request.ResponseMode == "form_post";
        public static bool IsFragmentResponseMode(this OpenIdConnectRequest request) => request.ResponseMode == "fragment";
        public static bool IsQueryResponseMode(this OpenIdConnectRequest request) => request.ResponseMode == "query";

        /// <summary>The space-separated scope parameter as a set.</summary>
        public static ISet<string> GetScopes(this OpenIdConnectRequest request) =>
            new HashSet<string>((request.Scope ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.Ordinal);
    }
}
