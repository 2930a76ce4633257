/*
 * Carries a verification-code step: the entered code, the credentials and return address it
 * continues with, and flags for a wrong, expired or resent code or too many attempts.
 */
using System.Security;

namespace TellaVio.Web.Models
{
    public class VerificationCodeModel
    {
        public bool BadCode { get; set; }

        public bool CodeExpired { get; set; }

        public bool NewCodeSent { get; set; }

        public string VerificationCode { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool MaxAttemptsExceeded { get; set; }

        public string ReturnUrl { get; set; }
    }
}
