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
    }
}
