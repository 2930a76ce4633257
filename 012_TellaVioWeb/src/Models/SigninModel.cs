/*
 * Pairs an incoming OpenID Connect request with a flag for a failed sign-in.
 */
using AspNet.Security.OpenIdConnect.Primitives;

namespace TellaVio.Web.Models
{
    public class SigninModel
    {
        public bool BadLogin { get; set; }

        public OpenIdConnectRequest ConnectRequest { get; set; }
    }
}
