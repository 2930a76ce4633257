/*
 * Every request goes through Send on one HttpClient shared by all clients, and the reply body
 * comes back as text or, through Parse, as R. Send builds the address with BuildUrl. It renews the
 * bearer token first when it is missing or expires within 30 seconds, and after a first 401 it
 * renews once and resends. RenewToken posts the fields from TokenRequestFields to TokenUrl and
 * writes the result into the AuthToken object in place. The static tokenLock, together with a
 * check of which token failed, makes callers that fail at the same time renew only once. A failed
 * reply is turned by Error into an exception chosen by its status code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubSub;
using TellaVio.Client.Libs;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;

namespace TellaVio.Client
{
    /// <summary>
    /// Base of every client: sends requests to the web server's api/{service}/{action} routes with
    /// the bearer token, and gets or renews that token from the token endpoint as ServiceOptions
    /// says. Token changes and licence refusals are published on the PubSub hub.
    /// </summary>
    public abstract class EntityClient<T>
    {
        /// <summary>Used when ServiceOptions.TokenEndpoint is empty, relative to the authentication server.</summary>
        public const string DefaultTokenEndpoint = "connect/token";

        /// <summary>
        /// Static, so clients of every T share one connection pool; the bearer header goes on each
        /// request message, not on this instance.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Static as well, so only one renewal runs at a time across all clients in the process.
        /// </summary>
        private static readonly SemaphoreSlim tokenLock = new SemaphoreSlim(1, 1);

        protected ServiceOptions serviceOptions;
        /// <summary>
        /// RenewToken and Logout change this object in place, so every client that holds the same
        /// instance sees the new token.
        /// </summary>
        protected AuthToken authToken;

        public EntityClient(ServiceOptions serviceOptions, AuthToken authToken)
        {
            this.serviceOptions = serviceOptions;
            this.authToken = authToken;
        }

        protected Task<string> DoGet(string service, string action = "", params QueryParam[] queryParams)
        {
            return Send(HttpMethod.Get, service, action, null, queryParams);
        }

        protected async Task<R> DoGet<R>(string service, string action = "", params QueryParam[] queryParams)
        {
            return Parse<R>(await DoGet(service, action, queryParams));
        }

        protected Task<string> DoPost(string service, string action = "", object body = null, params QueryParam[] queryParams)
        {
            return Send(HttpMethod.Post, service, action, body, queryParams);
        }

        protected async Task<R> DoPost<R>(string service, string action = "", object body = null, params QueryParam[] queryParams)
        {
            return Parse<R>(await DoPost(service, action, body, queryParams));
        }

        protected Task<string> DoPut(string service, string action = "", object body = null, params QueryParam[] queryParams)
        {
            return Send(HttpMethod.Put, service, action, body, queryParams);
        }

        protected async Task<R> DoPut<R>(string service, string action = "", object body = null, params QueryParam[] queryParams)
        {
            return Parse<R>(await DoPut(service, action, body, queryParams));
        }

        protected Task<string> DoDelete(string service, string action = "", object body = null, params QueryParam[] queryParams)
        {
            return Send(new HttpMethod("DELETE"), service, action, body, queryParams);
        }

        /// <summary>
        /// An empty body gives default(R). A string result the server sent as plain text is
        /// returned as it is.
        /// </summary>
        private static R Parse<R>(string body)
        {
            // An empty or whitespace body, such as that of a 204 reply, returns null for reference
            // types and zero or false for value types.
            if (string.IsNullOrWhiteSpace(body))
            {
                return default(R);
            }
            // Example: with R = string, the body hello comes back as hello, and the JSON body
            // "hello" is deserialized to hello without its quotes.
            if (typeof(R) == typeof(string) && !body.TrimStart().StartsWith("\""))
            {
                return (R)(object)body;
            }
            return JsonConvert.DeserializeObject<R>(body);
        }

        /// <summary>
        /// Builds {BaseUrl}/api/{service}/{action}; an action that starts with '?' (a query the
        /// caller wrote itself) follows the service name directly. Parameters with a null value
        /// are left out.
        /// </summary>
        private string BuildUrl(string service, string action, QueryParam[] queryParams)
        {
            action = action ?? "";
            // Example: a BaseUrl of B/ with service Reader and action GetAll gives
            // B/api/Reader/GetAll.
            var url = new StringBuilder(serviceOptions.BaseUrl.TrimEnd('/')).Append("/api/").Append(service);
            if (action.Length > 0 && !action.StartsWith("?"))
            {
                url.Append('/');
            }
            url.Append(action);
            // Example: action "GetAll?x=1" with parameter y=2 gives GetAll?x=1&y=2, while an empty
            // action with y=2 and z=null gives B/api/Reader?y=2.
            var separator = action.Contains("?") ? '&' : '?';
            foreach (var queryParam in (queryParams ?? new QueryParam[0]).Where(p => p != null && p.Value != null))
            {
                // Both name and value are percent-escaped, so spaces, '&' and '=' inside them
                // cannot break the query.
                url.Append(separator).Append(Uri.EscapeDataString(queryParam.Name)).Append('=').Append(Uri.EscapeDataString(Format(queryParam.Value)));
                separator = '&';
            }
            return url.ToString();
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                // Uses the invariant culture and the round-trip "o" format, so the server reads
                // the same value whatever the culture of this machine; bools are lower case, where
                // Convert.ToString would give True.
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset d: return d.ToString("o", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sends one request. A missing or expiring token is renewed first; a 401 renews it once
        /// and sends the request again. A 403 is the server's licence refusal.
        /// </summary>
        private async Task<string> Send(HttpMethod method, string service, string action, object body, QueryParam[] queryParams)
        {
            var url = BuildUrl(service, action, queryParams);
            // Serialized once, outside the loop, so a resend after a 401 carries the same body.
            var json = body == null ? null : JsonConvert.SerializeObject(body);

            // A missing token also triggers renewal. With no GrantType, RenewToken returns at once
            // and the request goes out without Authorization.
            if (string.IsNullOrEmpty(authToken.token) || authToken.tokenExpires.ToUniversalTime() <= DateTime.UtcNow.AddSeconds(30))
            {
                await RenewToken(authToken.token);
            }

            for (var attempt = 0; ; attempt++)
            {
                // The token actually sent is kept so that RenewToken can tell whether another call
                // has already replaced it.
                var sentToken = authToken.token;
                // A new message is built on each attempt, because HttpClient refuses to send the
                // same request message twice.
                using (var request = new HttpRequestMessage(method, url))
                {
                    if (!string.IsNullOrEmpty(sentToken))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sentToken);
                    }
                    if (json != null)
                    {
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }
                    using (var response = await httpClient.SendAsync(request))
                    {
                        // The body is read before the status check so that the server's error text
                        // can go into the exception.
                        var content = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            return content;
                        }
                        // Only the first attempt may renew, so a second 401 throws and the loop
                        // runs at most twice.
                        if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0 && CanRenew())
                        {
                            await RenewToken(sentToken);
                            continue;
                        }
                        throw Error(response, content);
                    }
                }
            }
        }

        private static Exception Error(HttpResponseMessage response, string content)
        {
            string message = null;
            try
            {
                // Takes the message field of a JSON error body; a body that is not JSON leaves
                // message null and falls through to the next line.
                message = JsonConvert.DeserializeObject<ApiError>(content)?.message;
            }
            catch (JsonException)
            {
            }
            // Example: a 404 with an empty body and the reason phrase Not Found gives "404 Not
            // Found"; a plain-text body becomes the message unchanged.
            message = message ?? (string.IsNullOrWhiteSpace(content) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : content);

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    // Each 403, whether from Send or from the token endpoint through RenewToken,
                    // publishes the licence message before the exception is returned.
                    Hub.Default.Publish(new LicenseExceededMessage());
                    return new TellaVioLicenseException(message);
                case HttpStatusCode.Unauthorized:
                    return new UnauthorizedAccessException(message);
                default:
                    return new HttpRequestException(message);
            }
        }

        private bool CanRenew()
        {
            // Without a GrantType no token can be requested: RenewToken does nothing, and a 401 is
            // thrown rather than retried.
            return !string.IsNullOrWhiteSpace(serviceOptions.GrantType);
        }

        /// <summary>
        /// The form fields of a token request for ServiceOptions.GrantType, given as the 004
        /// GrantTypes names or as the OAuth grant_type itself. An authorization-code login can
        /// only be renewed through its refresh token.
        /// </summary>
        private Dictionary<string, string> TokenRequestFields()
        {
            var fields = new Dictionary<string, string>();
            switch (serviceOptions.GrantType)
            {
                case GrantTypes.ClientCredentials:
                case "client_credentials":
                    fields["grant_type"] = "client_credentials";
                    break;
                case GrantTypes.ResourceOwnerCredentials:
                case "password":
                    fields["grant_type"] = "password";
                    fields["username"] = serviceOptions.Username;
                    fields["password"] = serviceOptions.Password;
                    break;
                case GrantTypes.RefreshToken:
                case GrantTypes.AuthorizationCode:
                case "refresh_token":
                case "authorization_code":
                    fields["grant_type"] = "refresh_token";
                    // The refresh token is the configured one until RenewToken stores one that the
                    // server sends back.
                    fields["refresh_token"] = serviceOptions.RefreshToken;
                    break;
                default:
                    throw new NotSupportedException("Unknown grant type: " + serviceOptions.GrantType);
            }
            // The client ID and secret go in the form for every grant; fields that are null are
            // dropped in RenewToken before posting.
            fields["client_id"] = serviceOptions.ClientID;
            fields["client_secret"] = serviceOptions.ClientSecret;
            return fields;
        }

        private string TokenUrl()
        {
            var endpoint = string.IsNullOrWhiteSpace(serviceOptions.TokenEndpoint) ? DefaultTokenEndpoint : serviceOptions.TokenEndpoint;
            // An absolute endpoint is used as it is. A relative one is joined to
            // AuthenticationServer, or to BaseUrl when that is empty; for example, no endpoint and
            // a server of S/ give S/connect/token.
            if (Uri.IsWellFormedUriString(endpoint, UriKind.Absolute))
            {
                return endpoint;
            }
            var server = string.IsNullOrWhiteSpace(serviceOptions.AuthenticationServer) ? serviceOptions.BaseUrl : serviceOptions.AuthenticationServer;
            return server.TrimEnd('/') + "/" + endpoint.TrimStart('/');
        }

        /// <summary>
        /// Forgets the access token this program's clients share, so the next request signs in
        /// afresh (the handheld calls it when the app goes to sleep).
        /// </summary>
        public Task Logout()
        {
            authToken.token = null;
            // MinValue makes the expiry check in Send true as well. The refresh token in
            // ServiceOptions is kept, so the next request can sign in with it.
            authToken.tokenExpires = DateTime.MinValue;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets a new access token unless another client already replaced failedToken. Publishes
        /// NewAccessTokenMessage, and GotTokenMessage when a new refresh token comes back; a
        /// refusal publishes TokenRenewErrorMessage (or LicenseExceededMessage for a 403) and throws.
        /// </summary>
        private async Task RenewToken(string failedToken)
        {
            // Returns without a token when no grant is configured; Send then goes on with whatever
            // token it has.
            if (!CanRenew())
            {
                return;
            }
            // Waits with no timeout, so all callers queue here while one renewal runs.
            await tokenLock.WaitAsync();
            try
            {
                // Example: two requests get a 401 with token A. The first renews to B, and the
                // second finds B here instead of A and returns without posting again.
                if (authToken.token != failedToken)
                {
                    return;
                }
                string content;
                // Fields with a null value, such as an unset client secret, are left out of the
                // form.
                using (var response = await httpClient.PostAsync(TokenUrl(), new FormUrlEncodedContent(TokenRequestFields().Where(f => f.Value != null))))
                {
                    content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // For a 403, Error has already published LicenseExceededMessage and that
                        // exception is rethrown; any other refusal publishes
                        // TokenRenewErrorMessage and throws UnauthorizedAccessException.
                        if (response.StatusCode != HttpStatusCode.Forbidden)
                        {
                            Hub.Default.Publish(new TokenRenewErrorMessage());
                        }
                        var error = Error(response, content);
                        throw response.StatusCode == HttpStatusCode.Forbidden ? error : new UnauthorizedAccessException("Token renewal failed: " + error.Message);
                    }
                }

                var result = JObject.Parse(content);
                var expiresIn = (double?)result["expires_in"];
                authToken.token = (string)result["access_token"];
                // The expiry is counted from the local clock at receipt. With no expires_in, the
                // token never expires by this check and is renewed only after a 401; MaxValue is
                // marked UTC so that ToUniversalTime in Send leaves it unchanged.
                authToken.tokenExpires = expiresIn.HasValue ? DateTime.UtcNow.AddSeconds(expiresIn.Value) : DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
                Hub.Default.Publish(new NewAccessTokenMessage(authToken.token, authToken.tokenExpires));

                var refreshToken = (string)result["refresh_token"];
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    // A new refresh token returned by the server replaces the stored one, so the
                    // next refresh_token grant sends the new value.
                    serviceOptions.RefreshToken = refreshToken;
                    Hub.Default.Publish(new GotTokenMessage(refreshToken));
                }
            }
            finally
            {
                tokenLock.Release();
            }
        }
    }
}
