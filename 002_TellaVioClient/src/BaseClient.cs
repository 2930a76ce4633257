/*
 * Implements a generic repository over a remote service by turning each operation into a DoGet,
 * DoPost, DoPut or DoDelete call inherited from EntityClient. Subclasses supply two names:
 * single-entity operations address ServiceName, while batch and list operations address
 * ServicesName. Each call passes a suffix string plus optional QueryParam values and awaits the
 * helper's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;


namespace TellaVio.Client
{
	public abstract class BaseClient<T> : EntityClient<T>, IRepository<T> where T : new()
	{
		protected abstract string ServiceName { get; }
		protected abstract string ServicesName { get; }

		public BaseClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
		{
			this.serviceOptions = serviceOptions;
			this.authToken = authToken;
		}

        /// <summary>
        /// The suffix begins the query string, so madeBy is sent with the entity, and the returned
        /// long is whatever DoPost yields.
        /// </summary>
        public async Task<long> Insert(T t, string madeBy)
        {
            return await DoPost<long>(ServiceName, "?madeBy=" + madeBy, t);
        }

        /// <summary>
        /// Same call as Insert but with "Async" placed before the query string, selecting a
        /// different endpoint under ServiceName and returning nothing.
        /// </summary>
        public async Task InsertNonSync(T t, string madeBy)
        {
            await DoPost(ServiceName, "Async?madeBy=" + madeBy, t);
        }

		public async Task<bool> Insert(T[] entities)
		{
			return await DoPost<bool>(ServicesName, "", entities);
		}

        public async Task Update(T[] entities)
        {
			// The bool from DoPut is awaited but discarded, so callers never see it.
			await DoPut<bool>(ServicesName, "", entities);
        }

        public async Task Update(T t, string madeBy)
        {
            await DoPut(ServiceName, "?madeBy=" + madeBy, t);
		}

        public async Task UpdateNonSync(T t, string madeBy)
        {
            await DoPut(ServiceName, "Async?madeBy=" + madeBy, t);
		}

        public async Task Delete(long[] ids, string madeBy)
        {
            // One "ids" entry per id, then madeBy is appended; for ids {3, 7} the list is ids=3,
            // ids=7, madeBy. An empty array leaves only madeBy.
            var queryParams = ids.Select(p=>new QueryParam("ids", p.ToString())).ToArray().ToList();
            queryParams.Add(new QueryParam("madeBy",madeBy));
			await DoDelete(ServicesName, "", null, queryParams.ToArray());
		}

		public async Task<List<T>> GetPaged(string search, int page, int pageSize, string orderColumn, string orderDirection)
         {
             return await DoGet<List<T>>(ServicesName, "Paged",
                 new QueryParam("search", search),
                 new QueryParam("page", page),
                 new QueryParam("pageSize", pageSize),
                 new QueryParam("orderColumn", orderColumn),
                 new QueryParam("orderDirection", orderDirection)
             );
         }

		public async Task<List<T>> GetAll(string search, string orderColumn, string orderDirection)
		{
			return await DoGet<List<T>>(ServicesName, "",
				new QueryParam("search", search),
				new QueryParam("orderColumn", orderColumn),
				new QueryParam("orderDirection", orderDirection)
			);
		}

		public async Task<int> GetCount(string search)
         {
             return await DoGet<int>(ServicesName, "Count", new QueryParam("search", search));
         }

         public async Task<T> Get(long id)
         {
             // The id itself is the suffix, so a lookup addresses ServiceName followed by the
             // number.
             return await DoGet<T>(ServiceName, id.ToString());
         }

		public async Task<List<T>> GetAfter(long id)
		{
			return await DoGet<List<T>>(ServicesName, "After/" + id.ToString());
		}

		public async Task<T> GetMostRecent()
        {
			return await DoGet<T>(ServiceName, "MostRecent");

		}

		public async Task<List<T>> GetIn(long[] ids)
		{
			// Builds the same repeated "ids" entries as Delete, without madeBy.
			var queryParams = ids.Select(p => new QueryParam("ids", p.ToString())).ToArray().ToList();
			return await DoGet<List<T>>(ServicesName, "In", queryParams.ToArray());
		}
    }
}
