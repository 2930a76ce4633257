using TellaVio.Entities;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The user accounts (table sysuser) as the web server and the audit trail call them.
    /// </summary>
    public interface ISysuserRepository : IRepository<Sysuser>
    {
        Task<bool> IsHuman(string username);
        Task<Sysuser> ValidateUsernamePassword(string username, string password);
        Task<Sysuser> GetByCardId(long? companyId, string cardId);
        Task<Sysuser> GetByEmail(long? companyId, string email);
        Task<Sysuser> GetByRfidTag(long? companyId, string rfidTag);
        Task<Sysuser> GetByUsername(long? companyId, string username);
    }
}
