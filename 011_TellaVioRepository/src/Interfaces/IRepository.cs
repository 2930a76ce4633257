/*
 * Declares the generic calls that most repository interfaces here inherit. Inserts, array Update
 * and Delete take a required company ID. Single-entity Update and every read take a nullable one.
 * Only single-entity Insert, single-entity Update and Delete take a madeBy name. GetAll and
 * GetCount default their search and ordering to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The tenant CRUD, search and paging calls that RepositoryBase gives every table repository.
    /// </summary>
    public interface IRepository<T>
    {
        Task<long> Insert(long companyId, T t, string madeBy);
        Task<bool> Insert(long companyId, T[] entities);
        Task Update(long companyId, T[] entities);
        Task Update(long? companyId, T t, string madeBy);
        Task Delete(long companyId, long[] ids, string madeBy);
        Task<List<T>> GetPaged(long? companyId, string search, int page, int pageSize, string orderColumn, string orderDirection);
        Task<List<T>> GetIn(long? companyId, long[] ids);
        Task<List<T>> GetAll(long? companyId, string search = null, string orderColumn = null, string orderDirection = null);
        Task<int> GetCount(long? companyId, string search = null);
        Task<T> Get(long? companyId, long id);
        Task<List<T>> GetAfter(long? companyId, long id);
        Task<T> GetMostRecent(long? companyId = null);
    }
}
