/*
 * Every public call takes the shared Mutex around its statements and builds its SQL text from the
 * table and column lists a derived class supplies. Writes bind values by position: InsertValues
 * and UpdateValues line up with the ? placeholders of InsertSql and UpdateSql, and Value finds
 * each column's property through HandheldSchema. Reads go through WhereSql for the search and
 * custom clauses, and through GetOrderString for the order. InsertRow and Journal take no lock, so
 * they are only called from inside a locked section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.HandheldRepository.Libs
{
    /// <summary>
    /// The record calls of one local table: derived classes name the table, its columns, search
    /// columns and default order, and this class builds the SQL. Insert, Update and Delete of one
    /// record also write the configurationchange journal that SyncService.SyncUp sends up; the
    /// array forms (used by SyncService.SyncDown) and the NonSync forms do not.
    /// </summary>
    public abstract class RepositoryBase<T> : Repository, IRepository<T> where T : BusEntity, new()
    {
        protected const string DESCDIR = "DESC";
        protected const string ASCDIR = "ASC";

        public RepositoryBase(ISQLite connection, ISqlFormatter sqlFormatter) : base(connection, sqlFormatter)
        {
        }

        /// <summary>
        /// WhereSql joins a LIKE test on every column listed here with OR; an empty array means the
        /// search text is ignored.
        /// </summary>
        public abstract string[] SearchColumns { get; }
        public abstract string TableName { get; }
        /// <summary>Reads may come from another table or view than writes.</summary>
        public virtual string SelectTableName => TableName;
        /// <summary>
        /// GetOrderString uses these unchecked whenever the caller's column or direction is
        /// rejected, so both must be valid SQL for SelectTableName.
        /// </summary>
        public abstract string DefaultOrderColumn { get; }
        public abstract string DefaultOrderDirection { get; }
        /// <summary>The columns that Insert and Update write, each bound from the property of the same (SQL) name.</summary>
        public abstract string[] Columns { get; }

        /// <summary>The journal's name of this table, as SyncService's cases spell it.</summary>
        protected virtual string JournalTable => TableName.ToLowerInvariant();

        /// <summary>
        /// LastModifiedBy is set before InsertRow so it is bound into the row; the ADD journal
        /// entry then uses the id from last_insert_rowid, and both statements run under one lock so
        /// no other repository call comes between them.
        /// </summary>
        public virtual async Task<long> Insert(T t, string madeBy)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                t.LastModifiedBy = madeBy;
                long id = await InsertRow(t).ConfigureAwait(false);
                await Journal(id, ChangeEvent.ADD, madeBy).ConfigureAwait(false);
                return id;
            }
        }

        public async Task InsertNonSync(T t, string madeBy)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                t.LastModifiedBy = madeBy;
                await InsertRow(t).ConfigureAwait(false);
            }
        }

        /// <summary>Inserts all rows in one transaction, keeping the ids they carry.</summary>
        public async Task<bool> Insert(T[] entities)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // The lambda runs synchronously on the underlying connection, hence Execute and
                // ExecuteScalar; an exception inside makes sqlite-net roll back the whole batch
                // and propagate, so true is returned only after every row went in.
                await iSqlLite.GetConnection("Insert").RunInTransactionAsync(conn =>
                {
                    foreach (var t in entities)
                    {
                        conn.Execute(InsertSql, InsertValues(t));
                        // Writes the stored id back onto each entity, so callers see the id the
                        // row actually got.
                        t.ID = conn.ExecuteScalar<long>("select last_insert_rowid()");
                    }
                }).ConfigureAwait(false);
                return true;
            }
        }

        /// <summary>
        /// One transaction, no journal rows, and LastModifiedBy is bound exactly as each entity
        /// already carries it.
        /// </summary>
        public async Task Update(T[] entities)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await iSqlLite.GetConnection("Update").RunInTransactionAsync(conn =>
                {
                    foreach (var t in entities)
                        conn.Execute(UpdateSql, UpdateValues(t));
                }).ConfigureAwait(false);
            }
        }

        public async Task Update(T t, string madeBy = null)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // t.ID must be set, because the row is found by id and the EDIT entry is keyed by
                // it; a null madeBy is stored as null in lastmodifiedby but as db_default in the
                // journal.
                t.LastModifiedBy = madeBy;
                await iSqlLite.GetConnection("Update").ExecuteAsync(UpdateSql, UpdateValues(t)).ConfigureAwait(false);
                await Journal(t.ID.Value, ChangeEvent.EDIT, madeBy).ConfigureAwait(false);
            }
        }

        public async Task UpdateNonSync(T t, string madeBy)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                t.LastModifiedBy = madeBy;
                await iSqlLite.GetConnection("UpdateNonSync").ExecuteAsync(UpdateSql, UpdateValues(t)).ConfigureAwait(false);
            }
        }

        public async Task Delete(long[] ids, string madeBy)
        {
            // Returns before taking the lock when there is nothing to delete, so no statement or
            // journal row is written.
            if (ids.Length == 0) return;
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // The ids are longs, so writing them into the text adds no SQL.
                await iSqlLite.GetConnection("Delete").ExecuteAsync($"DELETE FROM {TableName} WHERE id IN ({string.Join(",", ids)})").ConfigureAwait(false);
                // One DELETE journal row is written for each requested id, whether or not a row
                // with that id existed.
                foreach (var id in ids)
                    await Journal(id, ChangeEvent.DELETE, madeBy).ConfigureAwait(false);
            }
        }

        public Task<List<T>> GetPaged(string search, int page, int pageSize, string orderColumn = null, string orderDirection = null)
        {
            return GetPagedCustom(search, page, pageSize, orderColumn, orderDirection, null, null);
        }

        public Task<List<T>> GetAll(string search = null, string orderColumn = null, string orderDirection = null)
        {
            return GetAllCustom(search, orderColumn, orderDirection, null, null);
        }

        public async Task<int> GetCount(string search)
        {
            var parms = new List<object>();
            // COUNT applies the same search filter as GetPaged; the SQL is built before the lock
            // because building it needs no connection.
            var sql = WhereSql($"SELECT COUNT(id) FROM {SelectTableName}", search, null, null, parms);
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await iSqlLite.GetConnection("GetCount").ExecuteScalarAsync<int>(sql, parms.ToArray()).ConfigureAwait(false);
            }
        }

        public async Task<T> Get(long id)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var list = await iSqlLite.GetConnection("Get").QueryAsync<T>($"SELECT * FROM {SelectTableName} WHERE id=?", id).ConfigureAwait(false);
                return list.FirstOrDefault();
            }
        }

        public async Task<List<T>> GetAfter(long id)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // Returns the rows with an id greater than id, in ascending order; for example, id
                // 0 returns the whole table in id order.
                return await iSqlLite.GetConnection("GetAfter").QueryAsync<T>($"SELECT * FROM {SelectTableName} WHERE id>? ORDER BY id", id).ConfigureAwait(false);
            }
        }

        /// <summary>The row with the highest id, or null.</summary>
        public async Task<T> GetMostRecent()
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                var list = await iSqlLite.GetConnection("GetMostRecent").QueryAsync<T>(sqlFormatter.GetLimitX($"SELECT * FROM {SelectTableName} ORDER BY id DESC", 1)).ConfigureAwait(false);
                return list.FirstOrDefault();
            }
        }

        public async Task<List<T>> GetIn(long[] ids)
        {
            if (ids.Length == 0) return new List<T>();
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await iSqlLite.GetConnection("GetIn").QueryAsync<T>($"SELECT * FROM {SelectTableName} WHERE id IN ({string.Join(",", ids)})").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// One page (1-based) of the rows matching search (any search column LIKE %search%) and the
        /// custom where clause, whose ? placeholders take parms in order.
        /// </summary>
        protected async Task<List<T>> GetPagedCustom(string search, int page, int pageSize, string orderColumn, string orderDirection, List<object> parms, string customWhereClause)
        {
            var args = new List<object>();
            // WhereSql fills args in placeholder order: the search arguments first, then parms.
            var sql = WhereSql($"SELECT {SelectTableName}.* FROM {SelectTableName}", search, customWhereClause, parms, args) + GetOrderString(orderColumn, orderDirection);
            sql = sqlFormatter.GetPaged(sql, page - 1, pageSize);
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await iSqlLite.GetConnection("GetPagedCustom").QueryAsync<T>(sql, args.ToArray()).ConfigureAwait(false);
            }
        }

        /// <summary>Like GetPagedCustom, with every matching row.</summary>
        protected async Task<List<T>> GetAllCustom(string search, string orderColumn, string orderDirection, List<object> parms, string customWhereClause)
        {
            var args = new List<object>();
            var sql = WhereSql($"SELECT {SelectTableName}.* FROM {SelectTableName}", search, customWhereClause, parms, args) + GetOrderString(orderColumn, orderDirection);
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                return await iSqlLite.GetConnection("GetAllCustom").QueryAsync<T>(sql, args.ToArray()).ConfigureAwait(false);
            }
        }

        string WhereSql(string select, string search, string customWhereClause, List<object> parms, List<object> args)
        {
            var clauses = new List<string>();
            if (!string.IsNullOrWhiteSpace(search) && SearchColumns.Length > 0)
            {
                // With SearchColumns firstname and lastname and search Ab, this gives (firstname
                // LIKE ? OR lastname LIKE ?) and adds %ab% twice, one argument per placeholder;
                // the text is always passed as a parameter.
                clauses.Add("(" + string.Join(" OR ", SearchColumns.Select(c => c + sqlFormatter.LikeOperator + "?")) + ")");
                args.AddRange(SearchColumns.Select(c => (object)("%" + search.ToLower() + "%")));
            }
            if (!string.IsNullOrWhiteSpace(customWhereClause))
            {
                clauses.Add("(" + customWhereClause + ")");
                // parms are appended only when the custom clause is used, after the search
                // arguments, which matches where its ? placeholders fall in the text; a null parms
                // adds nothing.
                if (parms != null) args.AddRange(parms);
            }
            return clauses.Count == 0 ? select + " " : select + " WHERE " + string.Join(" AND ", clauses) + " ";
        }

        protected string GetOrderString()
        {
            return GetOrderString(null, null);
        }

        /// <summary>
        /// Only a plain identifier is taken as the order column, and only ASC or DESC as the
        /// direction; anything else falls back to the defaults, because both go into the SQL text.
        /// </summary>
        protected string GetOrderString(string orderColumn, string orderDirection)
        {
            // A column that is not a plain identifier, such as "last name" with a space, fails the
            // pattern and becomes DefaultOrderColumn.
            if (string.IsNullOrWhiteSpace(orderColumn) || !Regex.IsMatch(orderColumn, "^[A-Za-z_][A-Za-z0-9_]*$"))
                orderColumn = DefaultOrderColumn;
            if (string.IsNullOrWhiteSpace(orderDirection) || !(orderDirection.Equals(DESCDIR, StringComparison.OrdinalIgnoreCase) || orderDirection.Equals(ASCDIR, StringComparison.OrdinalIgnoreCase)))
                orderDirection = DefaultOrderDirection;
            // The column is qualified with SelectTableName to match the SELECT table.* of the
            // paged reads; for example, SysuserRepository with no order gives ORDER BY
            // sysuser.username asc.
            return " ORDER BY " + SelectTableName + "." + orderColumn + " " + orderDirection;
        }

        /// <summary>
        /// With Columns a and b this reads INSERT INTO t (id,lastmodified,lastmodifiedby,a,b)
        /// VALUES (?,?,?,?,?): three fixed columns plus one placeholder for each write column.
        /// </summary>
        string InsertSql => $"INSERT INTO {TableName} (id,lastmodified,lastmodifiedby,{string.Join(",", WriteColumns)}) VALUES ({string.Join(",", Enumerable.Repeat("?", WriteColumns.Length + 3))})";

        string UpdateSql => $"UPDATE {TableName} SET lastmodified=?,lastmodifiedby=?,{string.Join(",", WriteColumns.Select(c => c + "=?"))} WHERE id=?";

        /// <summary>
        /// The two audit columns are dropped even when a derived class lists them, because
        /// InsertSql and UpdateSql always write them first; the comparison ignores case.
        /// </summary>
        string[] WriteColumns => Columns.Where(c => !c.Equals("lastmodifiedby", StringComparison.OrdinalIgnoreCase) && !c.Equals("lastmodified", StringComparison.OrdinalIgnoreCase)).ToArray();

        object[] InsertValues(T t) => new object[] { t.ID, DateTimeOffset.Now, t.LastModifiedBy }.Concat(WriteColumns.Select(c => Value(t, c))).ToArray();

        object[] UpdateValues(T t) => new object[] { DateTimeOffset.Now, t.LastModifiedBy }.Concat(WriteColumns.Select(c => Value(t, c))).Concat(new object[] { t.ID }).ToArray();

        static object Value(T t, string column)
        {
            // A column matches the first stored property whose SqlName equals the column in lower
            // case; this lookup runs again for every column of every row.
            var property = HandheldSchema.StoredProperties(typeof(T)).FirstOrDefault(p => HandheldSchema.SqlName(p.Name) == column.ToLowerInvariant());
            // A listed column with no matching property throws here, before that row's statement
            // runs.
            if (property == null)
                throw new InvalidOperationException($"{typeof(T).Name} has no property for column {column}");
            return property.GetValue(t);
        }

        async Task<long> InsertRow(T t)
        {
            // There is no lock here; Insert and InsertNonSync hold Mutex while this runs, so
            // last_insert_rowid reads this insert's id on the shared connection.
            var conn = iSqlLite.GetConnection("Insert");
            await conn.ExecuteAsync(InsertSql, InsertValues(t)).ConfigureAwait(false);
            t.ID = await conn.ExecuteScalarAsync<long>("select last_insert_rowid()").ConfigureAwait(false);
            return t.ID.Value;
        }

        /// <summary>Adds the row that SyncUp reads for this change; called with the lock held.</summary>
        Task Journal(long recordId, string changeEvent, string madeBy)
        {
            return iSqlLite.GetConnection("Journal").ExecuteAsync(
                "insert into configurationchange (modifiedtable,changeevent,recordid,madeby,created) values (?,?,?,?,?)",
                JournalTable, changeEvent, recordId, madeBy ?? "db_default", DateTimeOffset.Now);
        }
    }
}
