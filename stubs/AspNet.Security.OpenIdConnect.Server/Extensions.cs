// Stand-in for AspNet.Security.OpenIdConnect.Extensions (ASOS 2.x, not served here): claim
// destinations and the scopes/resources kept in an authentication ticket's properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;

namespace AspNet.Security.OpenIdConnect.Extensions
{
    /// <summary>
    /// None of these methods checks its first argument for null, so a null claim, identity or
    /// ticket throws NullReferenceException in this stub, unlike the library, which throws
    /// ArgumentNullException.
    /// </summary>
    public static class OpenIdConnectExtensions
    {
        public const string DestinationsProperty = ".destinations";
        public const string ScopesProperty = ".scopes";
        public const string ResourcesProperty = ".resources";

        public static Claim SetDestinations(this Claim claim, params string[] destinations)
        {
            claim.Properties[DestinationsProperty] = string.Join(" ", destinations ?? new string[0]);
            return claim;
        }

        public static ClaimsIdentity AddClaim(this ClaimsIdentity identity, string type, string value, params string[] destinations)
        {
            identity.AddClaim(new Claim(type, value).SetDestinations(destinations));
            return identity;
        }

        public static AuthenticationTicket SetScopes(this AuthenticationTicket ticket, IEnumerable<string> scopes)
        {
            ticket.Properties.Items[ScopesProperty] = string.Join(" ", scopes.Distinct(StringComparer.Ordinal));
            return ticket;
        }

        public static AuthenticationTicket SetResources(this AuthenticationTicket ticket, params string[] resources)
        {
            ticket.Properties.Items[ResourcesProperty] = string.Join(" ", resources.Distinct(StringComparer.Ordinal));
            return ticket;
        }

        public static IEnumerable<string> GetScopes(this AuthenticationTicket ticket) =>
            ticket.Properties.Items.TryGetValue(ScopesProperty, out var s) && s != null
                ? s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];

        public static bool HasScope(this AuthenticationTicket ticket, string scope) => ticket.GetScopes().Contains(scope);
    }
}
