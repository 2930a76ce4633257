using TellaVio.Entities;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The label templates that print jobs name (table template).
    /// </summary>
    public interface ITemplateRepository : IRepository<Template>
    {
    }
}
