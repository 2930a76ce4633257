using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    /// <summary>
    /// User accounts (table sysuser). A user signs in with username (any case) and password;
    /// only changes made under a username that exists here count as made by a person.
    /// </summary>
    public class SysuserRepository : RepositoryBase<Sysuser>, ISysuserRepository
    {
        public SysuserRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<SysuserRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
        }

        public override string[] SearchColumns => new[] { "firstname", "lastname", "email", "username" };

        public override string TableName => "sysuser";

        public override string DefaultOrderColumn => "username";

        public override string DefaultOrderDirection => "asc";

        public override string[] Columns => new[] { "firstname", "lastname", "phone", "email", "cardid", "username", "password", "rfidtag", "usertype",
                                                    "verificationcode", "verificationcodecreated", "verificationattempts", "lastmodifiedby", "companyid" };

        public async Task<bool> IsHuman(string username)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = $"select count(id) from sysuser where {SqlFormatter.GetLowerCase("username")}=@username";
                return await conn.ExecuteScalarAsync<int>(sql, logger, new { username = username?.ToLower() }) > 0;
            }
        }

        /// <summary>
        /// The user, or null when the name or the password does not match.
        /// </summary>
        public async Task<Sysuser> ValidateUsernamePassword(string username, string password)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = SqlFormatter.GetLimitX($"select * from sysuser where {SqlFormatter.GetLowerCase("username")}=@username and password=@password", 1);
                return await conn.QueryFirstOrDefaultAsync<Sysuser>(sql, logger, new { username = username?.ToLower(), password });
            }
        }

        public Task<Sysuser> GetByCardId(long? companyId, string cardId) => GetBy(companyId, "cardid", cardId);

        public Task<Sysuser> GetByEmail(long? companyId, string email) => GetBy(companyId, SqlFormatter.GetLowerCase("email"), email?.ToLower());

        public Task<Sysuser> GetByRfidTag(long? companyId, string rfidTag) => GetBy(companyId, "rfidtag", rfidTag);

        public Task<Sysuser> GetByUsername(long? companyId, string username) => GetBy(companyId, SqlFormatter.GetLowerCase("username"), username?.ToLower());

        /// <summary>
        /// The first user whose column equals the value, within the company when one is given
        /// (a caller without a company, a super admin, looks in all of them); null when none does.
        /// </summary>
        private async Task<Sysuser> GetBy(long? companyId, string column, string value)
        {
            using (DbConnection conn = GetConnection())
            {
                string sql = SqlFormatter.GetLimitX($"select * from sysuser where {column}=@value" + (companyId.HasValue ? " and companyid=@companyId" : ""), 1);
                return await conn.QueryFirstOrDefaultAsync<Sysuser>(sql, logger, new { value, companyId });
            }
        }

        /// <summary>
        /// A null Password keeps the stored one.
        /// </summary>
        public override async Task Update(long? companyId, Sysuser t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
            if (t.Password == null && t.ID.HasValue)
            {
                t.Password = (await Get(companyId, t.ID.Value))?.Password;
            }
            await base.Update(companyId, t, madeBy);
        }
    }
}
