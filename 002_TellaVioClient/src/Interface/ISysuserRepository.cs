/*
 * Adds to the shared Sysuser record calls single-user lookups by card, email, RFID tag or
 * username, two bool checks, and a username and password check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Users (UserClient).
    /// </summary>
    public interface ISysuserRepository : IRepository<Sysuser>
    {
        Task<Sysuser> GetByCardId(string cardId);
        Task<Sysuser> GetByEmail(string email);
        Task<Sysuser> GetByRfidTag(string rfidTag);
        Task<Sysuser> GetByUsername(string username);
        Task<bool> InventoryLimitedUser();
        Task<bool> UsernameExists(string username);
        /// <summary>
        /// Returns a Sysuser, not a bool.
        /// </summary>
        Task<Sysuser> ValidateUsernamePassword(string username, string password);
    }
}
