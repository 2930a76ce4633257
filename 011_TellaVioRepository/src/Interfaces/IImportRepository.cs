using TellaVio.Entities.Libs;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The bulk import calls of the asset and location repositories: one error text per entity,
    /// empty where the entity was taken.
    /// </summary>
    public interface IImportRepository<T>
    {
        Task<string[]> ImportFast(IImportUpdatable update, long companyId, T[] entities, bool test, string madeBy);
        Task<string[]> Import(IImportUpdatable update, long companyId, T[] entities, bool test, string madeBy);
    }
}
