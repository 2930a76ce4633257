// Stand-in for AspNet.Security.OpenIdConnect.Server (ASOS 2.x, not served here): the discovery document
// and the authorization endpoint of the code flow that a native app signs in through (the handheld, via
// its system browser). The request is validated by the provider's ValidateAuthorizationRequest; a user
// not yet signed in with the site's cookie scheme is sent to its login page and comes back here; a
// signed-in user gets a short-lived code (with PKCE), which the token endpoint redeems for the tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AspNet.Security.OpenIdConnect.Extensions;
using AspNet.Security.OpenIdConnect.Primitives;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Base64UrlTextEncoder = Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder;
using Microsoft.Extensions.DependencyInjection;

namespace AspNet.Security.OpenIdConnect.Server
{
    public partial class OpenIdConnectServerHandler
    {
        private const string DiscoveryPath = "/.well-known/openid-configuration";
        private const string KeysPath = "/.well-known/jwks";

        private string Issuer => $"{Request.Scheme}://{Request.Host}{Request.PathBase}";

        private TicketDataFormat Codes => new TicketDataFormat(Context.RequestServices.GetRequiredService<IDataProtectionProvider>().CreateProtector("ASOS.AuthorizationCode"));

        private async Task<bool> HandleGetAsync()
        {
            if (Request.Path == DiscoveryPath)
            {
                await Response.WriteAsJsonAsync(new Dictionary<string, object>
                {
                    ["issuer"] = Issuer,
                    ["authorization_endpoint"] = Issuer + Options.AuthorizationEndpointPath,
                    ["token_endpoint"] = Issuer + Options.TokenEndpointPath,
                    ["jwks_uri"] = Issuer + KeysPath,
                    ["response_types_supported"] = new[] { "code" },
                    ["grant_types_supported"] = new[] { "authorization_code", "refresh_token", "password", "client_credentials" },
                    ["code_challenge_methods_supported"] = new[] { "S256", "plain" },
                    ["subject_types_supported"] = new[] { "public" },
                    ["id_token_signing_alg_values_supported"] = new[] { "none" },
                });
                return true;
            }
            if (Request.Path == KeysPath)
            {
                await Response.WriteAsJsonAsync(new { keys = new object[0] });
                return true;
            }
            if (Request.Path != Options.AuthorizationEndpointPath)
            {
                return false;
            }

            var request = new OpenIdConnectRequest(Request.Query.Select(q => new KeyValuePair<string, string>(q.Key, q.Value.ToString())));
            var provider = Options.Provider ?? (OpenIdConnectServerProvider)ActivatorUtilities.GetServiceOrCreateInstance(Context.RequestServices, Options.ProviderType);
            var validating = new ValidateAuthorizationRequestContext(Context, request);
            await provider.ValidateAuthorizationRequest(validating);
            if (!validating.IsValidated || string.IsNullOrEmpty(validating.RedirectUri))
            {
                await Error(validating.IsRejected ? validating.Error : OpenIdConnectConstants.Errors.InvalidRequest, validating.ErrorDescription ?? "The authorization request was not validated.");
                return true;
            }

            // The user signs in on the site's own login page (its cookie scheme) and is sent back here.
            var schemes = Context.RequestServices.GetRequiredService<IAuthenticationSchemeProvider>();
            var cookie = (await schemes.GetAllSchemesAsync()).First(s => typeof(CookieAuthenticationHandler).IsAssignableFrom(s.HandlerType)).Name;
            var user = await Context.AuthenticateAsync(cookie);
            if (!user.Succeeded)
            {
                await Context.ChallengeAsync(cookie, new AuthenticationProperties { RedirectUri = Request.PathBase + Request.Path + Request.QueryString });
                return true;
            }

            var identity = new ClaimsIdentity(user.Principal.Claims.Select(c => new Claim(c.Type, c.Value)), OpenIdConnectServerDefaults.AuthenticationScheme);
            // The user's name also under the OpenID Connect claim types, as the other grants issue it.
            identity.AddClaim(new Claim(OpenIdConnectConstants.Claims.Subject, user.Principal.Identity.Name ?? ""));
            identity.AddClaim(new Claim(OpenIdConnectConstants.Claims.Name, user.Principal.Identity.Name ?? ""));
            var properties = new AuthenticationProperties { ExpiresUtc = TimeProvider.GetUtcNow().AddMinutes(5) };
            foreach (var name in new[] { "client_id", "redirect_uri", "code_challenge", "code_challenge_method", "nonce" })
            {
                properties.Items[".code." + name] = request.Parameters.TryGetValue(name, out var value) ? value : null;
            }
            var ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), properties, OpenIdConnectServerDefaults.AuthenticationScheme);
            ticket.SetScopes(request.GetScopes());

            var query = new Dictionary<string, string> { ["code"] = Codes.Protect(ticket) };
            if (request.Parameters.TryGetValue("state", out var state))
            {
                query["state"] = state;
            }
            Response.Redirect(QueryHelpers.AddQueryString(validating.RedirectUri, query));
            return true;
        }

        /// <summary>The ticket a code stands for, when the code is current and was issued to this client, redirect URI and PKCE verifier.</summary>
        private AuthenticationTicket RedeemCode(OpenIdConnectRequest request)
        {
            var ticket = Codes.Unprotect(request.Code ?? "");
            if (ticket == null || ticket.Properties.ExpiresUtc <= TimeProvider.GetUtcNow())
            {
                return null;
            }
            var items = ticket.Properties.Items;
            if (items[".code.client_id"] != request.ClientId || (items[".code.redirect_uri"] ?? request.RedirectUri) != request.RedirectUri)
            {
                return null;
            }
            var challenge = items[".code.code_challenge"];
            if (!string.IsNullOrEmpty(challenge))
            {
                request.Parameters.TryGetValue("code_verifier", out var verifier);
                var expected = items[".code.code_challenge_method"] == "S256"
                    ? Base64UrlTextEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier ?? "")))
                    : verifier;
                if (expected != challenge)
                {
                    return null;
                }
            }
            return ticket;
        }

        /// <summary>An unsigned identity token (alg "none", no key set is published) naming the user to the client.</summary>
        private string IdentityToken(AuthenticationTicket ticket, string clientId, DateTimeOffset now)
        {
            var claims = new Dictionary<string, object>
            {
                ["iss"] = Issuer,
                ["sub"] = ticket.Principal.FindFirst(OpenIdConnectConstants.Claims.Subject)?.Value ?? ticket.Principal.Identity?.Name,
                ["name"] = ticket.Principal.Identity?.Name,
                ["aud"] = clientId,
                ["iat"] = now.ToUnixTimeSeconds(),
                ["exp"] = now.AddHours(1).ToUnixTimeSeconds(),
            };
            if (ticket.Properties.Items.TryGetValue(".code.nonce", out var nonce) && nonce != null)
            {
                claims["nonce"] = nonce;
            }
            string Part(object value) => Base64UrlTextEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(value));
            return Part(new { alg = "none", typ = "JWT" }) + "." + Part(claims) + ".";
        }
    }
}
