using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// The record calls BaseClient offers for every entity. The defaults are those the callers
    /// leave out (GetAll(), GetAll(search), GetPaged(search, page, pageSize), Update(t)).
    /// </summary>
    public interface IRepository<T>
    {
        Task<long> Insert(T t, string madeBy);
        Task InsertNonSync(T t, string madeBy);
        Task<bool> Insert(T[] entities);
        Task Update(T[] entities);
        Task Update(T t, string madeBy = null);
        Task UpdateNonSync(T t, string madeBy);
        Task Delete(long[] ids, string madeBy);
        Task<List<T>> GetPaged(string search, int page, int pageSize, string orderColumn = null, string orderDirection = null);
        Task<List<T>> GetAll(string search = null, string orderColumn = null, string orderDirection = null);
        Task<int> GetCount(string search);
        Task<T> Get(long id);
        Task<List<T>> GetAfter(long id);
        Task<T> GetMostRecent();
        Task<List<T>> GetIn(long[] ids);
    }
}
