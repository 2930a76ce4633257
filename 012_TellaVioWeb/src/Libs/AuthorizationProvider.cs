/*
 * Acts as the OpenID Connect server's provider, deciding which authorization, token, userinfo,
 * introspection and logout requests pass and what goes into issued tokens. For token requests the
 * server calls ValidateTokenRequest first. It checks the client through ValidateClientId and, for
 * the password grant, the user. HandleTokenRequest then builds a claims identity for
 * client-credentials or password grants and wraps it in a ticket. Both kinds of lookup go through
 * the two repositories given to the constructor, and the logger records client-credentials checks.
 */
using AspNet.Security.OpenIdConnect.Extensions;
using AspNet.Security.OpenIdConnect.Primitives;
using AspNet.Security.OpenIdConnect.Server;
using TellaVio.Repository.Interfaces;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace TellaVio.Web.Libs
{
    public sealed class AuthorizationProvider : OpenIdConnectServerProvider
    {
        private readonly IClientAppRepository clientAppRepository;

        private readonly ISysuserRepository sysuserRepository;

        private readonly ILogger<AuthorizationProvider> logger;

        public AuthorizationProvider(IClientAppRepository clientAppRepository, ISysuserRepository sysuserRepository,
            ILogger<AuthorizationProvider> logger)
        {
            this.clientAppRepository = clientAppRepository;
            this.sysuserRepository = sysuserRepository;
            this.logger = logger;
        }


        /// <summary>
        /// Runs after ValidateTokenRequest has accepted the request, so the client and user checks
        /// here repeat ones already passed. Authorization-code and refresh-token requests match
        /// neither branch below and are not touched here. The client app is looked up by id and
        /// secret even for the password grant, where it only decides whether offline_access is
        /// allowed.
        /// </summary>
        public override async Task HandleTokenRequest(HandleTokenRequestContext context)
        {
            var clientApp = await this.clientAppRepository.GetByClientIDSecret(context.Request.ClientId,
                context.Request.ClientSecret);

            var scopes = clientApp?.Scopes?.Split(' ') ?? new string[] { };
            // Every ticket's scopes come from this fixed list, narrowed later to the ones the
            // request asked for.
            var allowedScopes = new List<string>
                () { OpenIdConnectConstants.Scopes.OpenId, OpenIdConnectConstants.Scopes.Email, OpenIdConnectConstants.Scopes.Profile,  };

            // offline_access, which lets the client get refresh tokens, goes to the mobile client
            // by id alone, or to a stored client app flagged AllowRefreshTokens; an unknown
            // client, with a null clientApp, does not get it.
            if (context.Request.ClientId == "TellaVioMobile" || (clientApp?.AllowRefreshTokens == true))
            {
                allowedScopes.Add(OpenIdConnectConstants.Scopes.OfflineAccess);
            };

            scopes = allowedScopes.ToArray();

            // Client-credentials tokens identify the client itself: the subject is the client id,
            // and the identity carries an admin marker, the client app's company id and an admin
            // role.
            if (context.Request.IsClientCredentialsGrantType())
            {
                if (clientApp == null)
                {
                    // Rejected as invalid_grant when no client app matches the id and secret pair.
                    context.Reject(
                        error: OpenIdConnectConstants.Errors.InvalidGrant,
                        description: "Invalid credentials.");

                    return;
                }


                // Create the claims-based identity that will be used by OpenIddict to generate tokens.
                var identity = new ClaimsIdentity(
                    authenticationType: OpenIdConnectServerDefaults.AuthenticationScheme,
                    nameType: OpenIdConnectConstants.Claims.Name,
                    roleType: OpenIdConnectConstants.Claims.Role);

                identity.AddClaim(OpenIdConnectConstants.Claims.Subject, context.Request.ClientId,
                    OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken);

                identity.AddClaim(new Claim("tellavioadmin", "tellavioadmin")
                    .SetDestinations(OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken));

                // The company id is written as a decimal string, so company 42 becomes the claim
                // value "42".
                identity.AddClaim(new Claim("cmpid", clientApp.CompanyID.Value.ToString())
                    .SetDestinations(OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken));

                identity.AddClaim(OpenIdConnectConstants.Claims.Role, "admin role",
                    OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken);

                // Create a new authentication ticket holding the user identity.
                var ticket = new AuthenticationTicket(
                    new ClaimsPrincipal(identity),
                    new AuthenticationProperties(),
                    OpenIdConnectServerDefaults.AuthenticationScheme);

                // Granted scopes are the allowed list intersected with the requested ones: a
                // request for "openid offline_access api" from a client without refresh tokens
                // yields only openid, and a request naming no scopes yields none.
                ticket.SetScopes(scopes.Intersect(context.Request.GetScopes()));
                // Marks the token as meant for the tellavio_api resource.
                ticket.SetResources("tellavio_api");
                // Signal ASOS that the ticket is valid (required for calling context.Validate()).
                context.Validate(ticket);
            }

            // Password grants identify the user, with the username as both subject and name.
            if (context.Request.IsPasswordGrantType())
            {

                // Validate the user credentials.
                var user = await this.sysuserRepository.ValidateUsernamePassword(context.Request.Username,
                    context.Request.Password);
                if (user == null)
                {
                    // A wrong username or password is reported as invalid_client.
                    context.Reject(
                        error: OpenIdConnectConstants.Errors.InvalidClient,
                        description: "Invalid credentials.");

                    return;
                }

                // Create the claims-based identity that will be used by OpenIddict to generate tokens.
                var identity = new ClaimsIdentity(
                    authenticationType: OpenIdConnectServerDefaults.AuthenticationScheme,
                    nameType: OpenIdConnectConstants.Claims.Name,
                    roleType: OpenIdConnectConstants.Claims.Role);


                // Add the mandatory subject/user identifier claim.
                identity.AddClaim(OpenIdConnectConstants.Claims.Subject, user.Username,
                    OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken);

                // Add some claim, don't forget to add destination otherwise it won't be added to the access token.
                identity.AddClaim(OpenIdConnectConstants.Claims.Name, user.Username,
                    OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken);

                // Exactly one of cmpid or tellaviosuperadmin is added, depending on whether the
                // user has a company id.
                if (user.CompanyID.HasValue)
                {
                    identity.AddClaim(new Claim("cmpid", user.CompanyID.Value.ToString())
                        .SetDestinations(OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken));
                }
                else
                {
                    identity.AddClaim(new Claim("tellaviosuperadmin", "tellaviosuperadmin")
                        .SetDestinations(OpenIdConnectConstants.Destinations.AccessToken, OpenIdConnectConstants.Destinations.IdentityToken));
                }

                // Create a new authentication ticket holding the user identity.
                var ticket = new AuthenticationTicket(
                    new ClaimsPrincipal(identity),
                    new AuthenticationProperties(),
                    OpenIdConnectServerDefaults.AuthenticationScheme);

                // Same scope narrowing and resource as the client-credentials ticket.
                ticket.SetScopes(scopes.Intersect(context.Request.GetScopes()));
                ticket.SetResources("tellavio_api");
                // Signal ASOS that the ticket is valid (required for calling context.Validate()).
                context.Validate(ticket);
            }
        }


        /// <summary>
        /// Accepts every userinfo request with no checks of its own before the base implementation
        /// runs.
        /// </summary>
        public override Task ValidateUserinfoRequest(ValidateUserinfoRequestContext context)
        {
            // This sample doesn't perform any request validation.
            context.Validate();

            return base.ValidateUserinfoRequest(context);
        }

        /// <summary>
        /// Accepts every introspection request with no checks of its own before the base
        /// implementation runs.
        /// </summary>
        public override Task ValidateIntrospectionRequest(ValidateIntrospectionRequestContext context)
        {
            // This sample doesn't perform any request validation.
            context.Validate();

            return base.ValidateIntrospectionRequest(context);
        }

        /// <summary>
        /// Copies each claim of the introspected token's principal into the response under its
        /// claim type, then lets the base handler run.
        /// </summary>
        public override Task HandleIntrospectionRequest(HandleIntrospectionRequestContext context)
        {
            // Retrieve the claims principal stored in the ticket.
            var principal = context.Ticket.Principal;

            foreach (var claim in principal.Claims)
            {
                context.Claims.Add(claim.Type, claim.Value);
            }

            return base.HandleIntrospectionRequest(context);
        }

        /// <summary>
        /// Adds custom-claim only when the ticket holds custom-scope; nothing else is added here,
        /// and the base handler is not called.
        /// </summary>
        public override Task HandleUserinfoRequest(HandleUserinfoRequestContext context)
        {
            var principal = context.Ticket.Principal;

            if (context.Ticket.HasScope("custom-scope"))
            {
                // Include the claim in the response
                context.Claims["custom-claim"] = "claim-value";
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Authorization requests pass only if they use the code flow, give an empty or supported
        /// response_mode, and name a client id the repository knows.
        /// </summary>
        public override async Task ValidateAuthorizationRequest(ValidateAuthorizationRequestContext context)
        {
            // Reject the request if response_type is not fixed to "code".
            if (!context.Request.IsAuthorizationCodeFlow())
            {
                context.Reject(
                    error: OpenIdConnectConstants.Errors.UnsupportedResponseType,
                    description: "Only the authorization code flow is supported by this authorization server.");

                return;
            }

            // Reject the request if response_mode is not set to form_post, fragment or query.
            if (!string.IsNullOrEmpty(context.Request.ResponseMode) &&
                !context.Request.IsFormPostResponseMode() && !context.Request.IsFragmentResponseMode() &&
                !context.Request.IsQueryResponseMode())
            {
                context.Reject(
                    error: OpenIdConnectConstants.Errors.InvalidRequest,
                    description: "The specified 'response_mode' is unsupported.");

                return;
            }

            // A client app registers no redirect address, so the one asked for is kept for a known client.
            var client = await this.clientAppRepository.GetByClientID(context.Request.ClientId);
            var application = client == null ? null : new { RedirectUri = context.RedirectUri };
            if (application == null)
            {
                context.Reject(
                    error: OpenIdConnectConstants.Errors.InvalidClient,
                    description: "The specified client identifier is invalid.");

                return;
            }

            if (!string.IsNullOrEmpty(context.RedirectUri) &&
                !string.Equals(context.RedirectUri, application.RedirectUri, StringComparison.Ordinal))
            {
                context.Reject(
                    error: OpenIdConnectConstants.Errors.InvalidClient,
                    description: "The specified 'redirect_uri' is invalid.");

                return;
            }

            context.Validate(redirectUri: application.RedirectUri);
        }

        /// <summary>
        /// Checks each grant type before HandleTokenRequest runs. Authorization-code requests need
        /// only a known client id. Client-credentials, password and refresh-token requests need a
        /// matching id and secret, and password requests also a valid user. Any other grant type,
        /// and every failed client check, is rejected with unsupported_grant_type.
        /// </summary>
        public override async Task ValidateTokenRequest(ValidateTokenRequestContext context)
        {
            if (context.Request.IsAuthorizationCodeGrantType())
            {

                bool clientOk = await this.ValidateClientId(context.Request.ClientId, context.Request.ClientSecret, false);
                if (!clientOk)
                {
                    context.Reject("unsupported_grant_type", description: "Client Id rejected.");
                    return;
                }

            }
            else if (context.Request.IsClientCredentialsGrantType())
            {
                // Logs the client id before the check and again with its outcome.
                logger.LogInformation(
                        $"Validating client id {context.Request.ClientId}.");
                bool clientOk = await this.ValidateClientId(context.Request.ClientId, context.Request.ClientSecret, true);

                logger.LogInformation(
                    $"Validated client id {context.Request.ClientId}. clientOk={clientOk}");

                if (!clientOk)
                {
                    context.Reject("unsupported_grant_type", description: "Client credentials rejected.");
                    return;
                }
            }
            else if (context.Request.IsPasswordGrantType())
            {
                // The client is checked before the user, so a bad client secret is reported
                // without any user lookup.
                bool clientOk = await this.ValidateClientId(context.Request.ClientId, context.Request.ClientSecret, true);
                if (!clientOk)
                {
                    context.Reject("unsupported_grant_type", description: "Client Id rejected.");
                    return;
                }
                string username = context.Request.Username;
                string password = context.Request.Password;

                // Validate the user credentials.
                var user = await this.sysuserRepository.ValidateUsernamePassword(username, password);
                if (user == null)
                {
                    // A wrong username or password is reported as invalid_client rather than
                    // unsupported_grant_type.
                    context.Reject(
                        error: OpenIdConnectConstants.Errors.InvalidClient,
                        description: "Client credentials rejected.");

                    return;
                }

            }
            else if (context.Request.IsRefreshTokenGrantType())
            {
                bool clientOk = await this.ValidateClientId(context.Request.ClientId, context.Request.ClientSecret, true);
                if (!clientOk)
                {
                    context.Reject("unsupported_grant_type", description: "Client credentials rejected.");
                    return;
                }
            }
            else
            {
                context.Reject("unsupported_grant_type", description: "Only authorization code, client token and password grant types are accepted by this authorization server.");
                return;
            }

            // Reached only when the matching grant branch found nothing to reject.
            context.Validate();
        }

        /// <summary>
        /// Returns whether a client may go on; validatePassword picks an id-and-secret lookup or an
        /// id-only lookup. Two ids are settled before the repository is asked: tellavio.web passes
        /// with no lookup when no secret check is wanted, and TellaVioMobile passes in either mode
        /// when it sends the secret compared below.
        /// </summary>
        private async Task<bool> ValidateClientId(string clientId, string secret, bool validatePassword)
        {
            if (clientId == "tellavio.web" && !validatePassword)
            {
                return true;
            }

            if (clientId == "TellaVioMobile" && secret == "MOBILE_CLIENT_SECRET_PLACEHOLDER")
            {
                return true;
            }

            TellaVio.Entities.ClientApp client = null;
            if (validatePassword)
            {
                client = await this.clientAppRepository.GetByClientIDSecret(clientId, secret);
            }
            else
            {
                client = await this.clientAppRepository.GetByClientID(clientId);
            }

            if (client != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts every logout request with no checks.
        /// </summary>
        public override async Task ValidateLogoutRequest(ValidateLogoutRequestContext context)
        {
            context.Validate();
        }
    }
}
