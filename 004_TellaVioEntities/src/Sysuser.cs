/*
 * Tenant-scoped user account holding contact details, login name and password, card and RFID
 * identifiers, and verification-code state.
 */
using System;

namespace TellaVio.Entities
{
    public class Sysuser : TenantBusEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string CardID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string RfidTag { get; set; }
        public string UserType { get; set; }
        public string VerificationCode { get; set; }
        /// <summary>
        /// Both this and VerificationAttempts are nullable, so an account with no code issued stays
        /// distinct from one whose code has zero attempts.
        /// </summary>
        public DateTimeOffset? VerificationCodeCreated { get; set; }
        public int? VerificationAttempts { get; set; }
        public string CompanyName { get; set; }
    }
}
