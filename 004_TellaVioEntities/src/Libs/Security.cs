using System.Security.Cryptography;

namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// Holds the names of the two e-mail delivery methods as plain strings. These are static fields
    /// rather than constants, so any code can reassign them at run time.
    /// </summary>
    public class EmailMethod
    {
        public static string SMTP = "SMTP";

        public static string CLOUD = "Cloud";
    }

    public class EmailUser
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public bool Admin { get; set; }
    }

    public class GrantTypes
    {
        public const string AuthorizationCode = "Authorization Code";
        public const string ClientCredentials = "Client Credentials";
        public const string ResourceOwnerCredentials = "Resource Owner Credentials";
        public const string RefreshToken = "Refresh Token";
    }

    /// <summary>
    /// Holds a PEM-encoded public key as one constant string. The lines are joined with "\n" so
    /// that the BEGIN and END markers each sit on a line of their own.
    /// </summary>
    public class PublicKeyHelper
    {
        public const string PUBLICKEY = "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA8EmWJUZ/Osz4vXtUU2S+\n" +
            "0M4BP9+s423gjMjoX+qP1iCnlcRcFWxthQGN2CWSMZwR/vY9V0un/nsIxhZSWOH9\n" +
            "iKzqUtZD4jt35jqOTeJ3PCSr48JirVDNLet7hRT37Ovfu5iieMN7ZNpkjeIG/CfT\n" +
            "/QQl7R+kO/EnTmL3QjLKQNV/HhEbHS2/44x7PPoHqSqkOvl8GW0qtL39gTLWgAe8\n" +
            "01/w5PmcQ38CKG0oT2gdJmJqIxNmAEHkatYGHcMDtXRBpOhOSdraFj6SmPyHEmLB\n" +
            "ishaq7Jm8NPPNK9QcEQ3q+ERa5M6eM72PpF93g2p5cjKgyzzfoIV09Zb/LJ2aW2g\n" +
            "QwIDAQAB\n" +
            "-----END PUBLIC KEY-----";
    }

    /// <summary>
    /// Carries the outcome of registering a scanner. ErrorMessage only has meaning when Success is
    /// false.
    /// </summary>
    public class ScannerRegisterResults
    {
        public string ErrorMessage { get; set; }
        public bool Success { get; set; }
    }
}
