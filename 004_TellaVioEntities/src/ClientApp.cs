using System.Security.Cryptography;
using System.Text;

namespace TellaVio.Entities
{
    /// <summary>
    /// A client application registered with the token server.
    /// </summary>
    public class ClientApp : TenantBusEntity
    {
        public string ClientID { get; set; }
        public string GrantType { get; set; }
        public string Secret { get; set; }
        public bool AllowRefreshTokens { get; set; }
        /// <summary>Space-separated scopes the client may ask for (read by the web token server; no column yet, so null).</summary>
        public string Scopes { get; set; }

        private const string SecretChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// A random secret of the given length, drawn from letters and digits.
        /// </summary>
        public static string GenerateSecret(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder(length);
            foreach (var b in bytes)
            {
                sb.Append(SecretChars[b % SecretChars.Length]);
            }
            return sb.ToString();
        }
    }
}
