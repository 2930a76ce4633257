// Stand-in for AspNet.Security.OpenIdConnect.Server (ASOS 2.x, not served here). The provider base
// class and the contexts 012's AuthorizationProvider overrides and calls, and a token endpoint: it
// reads the token request, runs the provider's ValidateTokenRequest and HandleTokenRequest, and issues
// the ticket the provider validated as an access token of an ASP.NET bearer-token scheme (data
// protection), which that scheme then accepts. A refresh token is issued when the ticket holds the
// offline_access scope; a refresh_token request hands its ticket to HandleTokenRequest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using AspNet.Security.OpenIdConnect.Extensions;
using AspNet.Security.OpenIdConnect.Primitives;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.BearerToken;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AspNet.Security.OpenIdConnect.Server
{
    public static class OpenIdConnectServerDefaults
    {
        public const string AuthenticationScheme = "ASOS";
    }

    /// <summary>
    /// Carries no token lifetimes, token formats or signing credentials, unlike the ASOS options.
    /// The handler takes lifetimes and protectors from the bearer-token options named by
    /// AccessTokenScheme.
    /// </summary>
    public class OpenIdConnectServerOptions : AuthenticationSchemeOptions
    {
        /// <summary>The provider type, made from the request's services.</summary>
        public Type ProviderType { get; set; }
        public OpenIdConnectServerProvider Provider { get; set; }
        public PathString TokenEndpointPath { get; set; } = "/connect/token";
        public PathString AuthorizationEndpointPath { get; set; } = "/connect/authorize";
        /// <summary>The bearer-token scheme whose protectors issue and later accept the tokens.</summary>
        public string AccessTokenScheme { get; set; } = BearerTokenDefaults.AuthenticationScheme;
        public bool AllowInsecureHttp { get; set; }
    }

    /// <summary>Outcome of a provider notification: validated, rejected with an error, or neither.</summary>
    public abstract class BaseValidatingContext
    {
        protected BaseValidatingContext(HttpContext httpContext, OpenIdConnectRequest request)
        {
            HttpContext = httpContext;
            Request = request;
        }

        public HttpContext HttpContext { get; }
        public OpenIdConnectRequest Request { get; }
        public bool IsValidated { get; private set; }
        public bool IsRejected { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public virtual void Validate()
        {
            IsValidated = true;
            IsRejected = false;
        }

        /// <summary>
        /// The uri argument is ignored in this stub, so no error_uri ever reaches the response,
        /// whereas ASOS keeps it as ErrorUri and returns it.
        /// </summary>
        public void Reject(string error = null, string description = null, string uri = null)
        {
            IsRejected = true;
            IsValidated = false;
            Error = error ?? OpenIdConnectConstants.Errors.InvalidRequest;
            ErrorDescription = description;
        }
    }

    public class ValidateTokenRequestContext : BaseValidatingContext
    {
        public ValidateTokenRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request) { }
    }

    public class HandleTokenRequestContext : BaseValidatingContext
    {
        public HandleTokenRequestContext(HttpContext httpContext, OpenIdConnectRequest request, AuthenticationTicket ticket) : base(httpContext, request)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; private set; }

        public void Validate(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            Validate();
        }
    }

    public class ValidateAuthorizationRequestContext : BaseValidatingContext
    {
        public ValidateAuthorizationRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request)
        {
            RedirectUri = request.RedirectUri;
        }

        public string RedirectUri { get; private set; }

        public void Validate(string redirectUri)
        {
            RedirectUri = redirectUri;
            Validate();
        }
    }

    public class ValidateUserinfoRequestContext : BaseValidatingContext
    {
        public ValidateUserinfoRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request) { }
    }

    public class ValidateIntrospectionRequestContext : BaseValidatingContext
    {
        public ValidateIntrospectionRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request) { }
    }

    public class ValidateLogoutRequestContext : BaseValidatingContext
    {
        public ValidateLogoutRequestContext(HttpContext httpContext, OpenIdConnectRequest request) : base(httpContext, request) { }
    }

    public class HandleIntrospectionRequestContext : BaseValidatingContext
    {
        public HandleIntrospectionRequestContext(HttpContext httpContext, OpenIdConnectRequest request, AuthenticationTicket ticket) : base(httpContext, request)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; }
        public IDictionary<string, object> Claims { get; } = new Dictionary<string, object>();
    }

    public class HandleUserinfoRequestContext : BaseValidatingContext
    {
        public HandleUserinfoRequestContext(HttpContext httpContext, OpenIdConnectRequest request, AuthenticationTicket ticket) : base(httpContext, request)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; }
        public IDictionary<string, object> Claims { get; } = new Dictionary<string, object>();
    }

    /// <summary>The notifications a server provider may override; each does nothing by default.</summary>
    public abstract class OpenIdConnectServerProvider
    {
        /// <summary>
        /// Only these eight notifications exist here. The ASOS provider has many more, such as
        /// ExtractTokenRequest and ApplyTokenResponse, and this handler raises none of them.
        /// </summary>
        public virtual Task ValidateTokenRequest(ValidateTokenRequestContext context) => Task.CompletedTask;
        public virtual Task HandleTokenRequest(HandleTokenRequestContext context) => Task.CompletedTask;
        public virtual Task ValidateAuthorizationRequest(ValidateAuthorizationRequestContext context) => Task.CompletedTask;
        public virtual Task ValidateUserinfoRequest(ValidateUserinfoRequestContext context) => Task.CompletedTask;
        public virtual Task HandleUserinfoRequest(HandleUserinfoRequestContext context) => Task.CompletedTask;
        public virtual Task ValidateIntrospectionRequest(ValidateIntrospectionRequestContext context) => Task.CompletedTask;
        public virtual Task HandleIntrospectionRequest(HandleIntrospectionRequestContext context) => Task.CompletedTask;
        public virtual Task ValidateLogoutRequest(ValidateLogoutRequestContext context) => Task.CompletedTask;
    }

    /// <summary>Serves the token endpoint (and, in Authorization.cs, discovery and the authorization endpoint); it authenticates nothing itself.</summary>
    public partial class OpenIdConnectServerHandler : AuthenticationHandler<OpenIdConnectServerOptions>, IAuthenticationRequestHandler
    {
        private readonly IOptionsMonitor<BearerTokenOptions> bearerOptions;

        public OpenIdConnectServerHandler(IOptionsMonitor<OpenIdConnectServerOptions> options, ILoggerFactory logger, UrlEncoder encoder,
            IOptionsMonitor<BearerTokenOptions> bearerOptions) : base(options, logger, encoder)
        {
            this.bearerOptions = bearerOptions;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());

        public async Task<bool> HandleRequestAsync()
        {
            if (HttpMethods.IsGet(Request.Method))
            {
                return await HandleGetAsync();
            }
            // A PUT or other method sent to the token path passes through to the rest of the
            // pipeline in this stub. ASOS instead answers any non-POST token request with an
            // invalid_request error.
            if (!HttpMethods.IsPost(Request.Method) || Request.Path != Options.TokenEndpointPath)
            {
                return false;
            }
            if (!Request.IsHttps && !Options.AllowInsecureHttp)
            {
                await Error(OpenIdConnectConstants.Errors.InvalidRequest, "This server only accepts HTTPS requests.");
                return true;
            }
            if (!Request.HasFormContentType)
            {
                await Error(OpenIdConnectConstants.Errors.InvalidRequest, "A form-encoded token request is required.");
                return true;
            }
            var form = await Request.ReadFormAsync(Context.RequestAborted);
            var request = new OpenIdConnectRequest(form.Select(f => new KeyValuePair<string, string>(f.Key, f.Value.ToString())));
            if (string.IsNullOrEmpty(request.GrantType))
            {
                await Error(OpenIdConnectConstants.Errors.InvalidRequest, "The mandatory 'grant_type' parameter is missing.");
                return true;
            }

            var provider = Options.Provider ?? (OpenIdConnectServerProvider)ActivatorUtilities.GetServiceOrCreateInstance(Context.RequestServices, Options.ProviderType);
            var tokens = bearerOptions.Get(Options.AccessTokenScheme);

            var validating = new ValidateTokenRequestContext(Context, request);
            await provider.ValidateTokenRequest(validating);
            if (!validating.IsValidated)
            {
                await Error(validating.IsRejected ? validating.Error : OpenIdConnectConstants.Errors.InvalidClient, validating.ErrorDescription ?? "The token request was not validated.");
                return true;
            }

            AuthenticationTicket previous = null;
            if (request.IsRefreshTokenGrantType())
            {
                // The unprotected ticket is not checked against request.ClientId. ASOS rejects a
                // refresh token presented by a client it was not issued to.
                previous = tokens.RefreshTokenProtector.Unprotect(request.RefreshToken ?? "");
                if (previous == null || previous.Properties.ExpiresUtc <= TimeProvider.GetUtcNow())
                {
                    await Error(OpenIdConnectConstants.Errors.InvalidGrant, "The refresh token is invalid or has expired.");
                    return true;
                }
            }
            else if (request.IsAuthorizationCodeGrantType() && (previous = RedeemCode(request)) == null)
            {
                await Error(OpenIdConnectConstants.Errors.InvalidGrant, "The authorization code is invalid or has expired.");
                return true;
            }

            var handling = new HandleTokenRequestContext(Context, request, previous);
            await provider.HandleTokenRequest(handling);
            if (handling.IsRejected || handling.Ticket == null)
            {
                await Error(handling.IsRejected ? handling.Error : OpenIdConnectConstants.Errors.InvalidGrant, handling.ErrorDescription ?? "The token request was not handled.");
                return true;
            }

            var now = TimeProvider.GetUtcNow();
            var ticket = handling.Ticket;
            var response = new Dictionary<string, object>
            {
                ["access_token"] = tokens.BearerTokenProtector.Protect(Issue(ticket, now + tokens.BearerTokenExpiration)),
                ["token_type"] = "Bearer",
                ["expires_in"] = (long)tokens.BearerTokenExpiration.TotalSeconds,
            };
            if (ticket.HasScope(OpenIdConnectConstants.Scopes.OfflineAccess))
            {
                response["refresh_token"] = tokens.RefreshTokenProtector.Protect(Issue(ticket, now + tokens.RefreshTokenExpiration));
            }
            var scopes = ticket.GetScopes().ToList();
            if (scopes.Contains(OpenIdConnectConstants.Scopes.OpenId))
            {
                response["id_token"] = IdentityToken(ticket, request.ClientId, now);
            }
            if (scopes.Count > 0)
            {
                response["scope"] = string.Join(" ", scopes);
            }
            Response.Headers.CacheControl = "no-store";
            await Response.WriteAsJsonAsync(response);
            return true;
        }

        private AuthenticationTicket Issue(AuthenticationTicket ticket, DateTimeOffset expires)
        {
            var properties = new AuthenticationProperties(new Dictionary<string, string>(ticket.Properties.Items))
            {
                IssuedUtc = TimeProvider.GetUtcNow(),
                ExpiresUtc = expires,
            };
            properties.Items.Remove(".redirect");
            return new AuthenticationTicket(ticket.Principal, properties, Options.AccessTokenScheme);
        }

        private async Task Error(string error, string description)
        {
            Response.StatusCode = StatusCodes.Status400BadRequest;
            Response.Headers.CacheControl = "no-store";
            await Response.WriteAsJsonAsync(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description });
        }
    }

    public static class OpenIdConnectServerExtensions
    {
        public static AuthenticationBuilder AddOpenIdConnectServer(this AuthenticationBuilder builder, Action<OpenIdConnectServerOptions> configure)
        {
            return builder.AddScheme<OpenIdConnectServerOptions, OpenIdConnectServerHandler>(OpenIdConnectServerDefaults.AuthenticationScheme, configure);
        }
    }
}
