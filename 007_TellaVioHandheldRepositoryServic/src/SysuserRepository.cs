/*
 * Keeps the users a sync stored in the local sysuser table, reading and writing them through
 * RepositoryBase with the column lists below. Each user-specific lookup and check throws
 * NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.HandheldRepository.Services
{
    /// <summary>
    /// The users as the last sync brought them down; the handheld lists them (e.g. for checkout).
    /// Sign-in and user administration are the server's.
    /// </summary>
    public class SysuserRepository : RepositoryBase<Sysuser>, ISysuserRepository
    {
        public SysuserRepository(ISQLite connection, ISqlFormatter sqlFormatter) : base(connection, sqlFormatter)
        {
        }

        /// <summary>
        /// A search matches on any of these four columns.
        /// </summary>
        public override string[] SearchColumns => new[] { "firstname", "lastname", "email", "username" };
        public override string TableName => "sysuser";
        public override string DefaultOrderColumn => "username";
        public override string DefaultOrderDirection => "asc";
        /// <summary>
        /// phone, cardid, rfidtag, usertype and companyname are written, but not searched.
        /// </summary>
        public override string[] Columns => new[] { "firstname", "lastname", "phone", "email", "cardid", "username", "rfidtag", "usertype", "companyname" };

        /// <summary>
        /// These members are not async, so the NotSupportedException is thrown at the call itself
        /// rather than stored in a returned task.
        /// </summary>
        public Task<Sysuser> GetByCardId(string cardId) => throw new NotSupportedException();
        public Task<Sysuser> GetByEmail(string email) => throw new NotSupportedException();
        public Task<Sysuser> GetByRfidTag(string rfidTag) => throw new NotSupportedException();
        public Task<Sysuser> GetByUsername(string username) => throw new NotSupportedException();
        public Task<bool> InventoryLimitedUser() => throw new NotSupportedException();
        public Task<bool> UsernameExists(string username) => throw new NotSupportedException();
        public Task<Sysuser> ValidateUsernamePassword(string username, string password) => throw new NotSupportedException();
    }
}
