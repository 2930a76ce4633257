/*
 * Builds and runs the SQL for a tenant-scoped table through Dapper, as a generic base that
 * subclasses configure with a table name, column lists and a default sort order. Writes go to
 * TableName and reads go to SelectTableName. When HasCompanyID is true and a company id is given,
 * most statements get a companyid condition. Search, custom WHERE fragments and ordering are
 * assembled as text, and only values such as @search or entity properties are bound as parameters.
 * Bulk inserts and updates share one connection and one transaction, delegating each row to the
 * protected single-row overloads. Each public method opens its own connection and disposes it when
 * the call ends.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Dapper.SqlMapper;

namespace TellaVio.Repository
{
    /// <summary>
    /// Everything below builds SQL text from the abstract members, so a subclass only has to
    /// describe its table.
    /// </summary>
    public abstract class RepositoryBase<T> : Repository, IRepository<T>
        
        where T : TenantBusEntity
    {
        /// <summary>
        /// DESCDIR and ASCDIR are the only sort directions GetOrderString accepts, compared
        /// case-insensitively; anything else falls back to DefaultOrderDirection.
        /// </summary>
        protected const string DESCDIR = "DESC";
        protected string ASCDIR => "ASC";
        ISqlFormatter sqlFormatter;
        /// <summary>
        /// The one logger passed to the constructor, exposed under three names; every query here
        /// passes it to the connection extension methods.
        /// </summary>
        protected readonly  ILogger repositoryLogger;
        protected ILogger logger => repositoryLogger;
        protected ILogger Logger => repositoryLogger;

        



        public RepositoryBase(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger logger) : base(dbOptions,sqlFormatter)
        {
            this.sqlFormatter = sqlFormatter;
            repositoryLogger = logger;
        }

        /// <summary>
        /// When a subclass returns false, every companyid condition below is skipped even if a
        /// company id is passed in, though the single-row Insert and Update still assign CompanyID
        /// on the entity.
        /// </summary>
        public virtual bool HasCompanyID { get { return true; } }
        /// <summary>
        /// Reads, counts and ordering use this name, while Insert, Update and Delete use TableName;
        /// an override must still provide the id column, and companyid when HasCompanyID is true.
        /// </summary>
        public virtual string SelectTableName { get { return TableName; } }
        public abstract string[] SearchColumns { get; }
        public abstract string[] Columns { get; }
        public abstract string TableName { get; }

      

        public abstract string DefaultOrderColumn { get; }
        public abstract string DefaultOrderDirection { get; }
        public virtual string KeyColumn
        {
            get { return "id"; }
        }

        


        /// <summary>
        /// Opens a connection just for this insert and returns the key produced by the formatter's
        /// insert statement.
        /// </summary>
        public virtual async Task<long> Insert(long companyId, T t, string madeBy)
        {
            using (DbConnection conn = GetConnection())
                return await Insert(companyId, t, madeBy, conn);



        }

        protected string InsertSQL
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("insert into ")
                    .Append(TableName)
                    .Append("(")
                    .Append(GetCombinedColumns())
                    .Append(") VALUES (")
                    .Append(GetCombinedParameterizedColumns())
                    .Append(")");

                return sqlFormatter.GetInsert(sb.ToString(), "id");
            }

        }

        /// <summary>
        /// The same statement as InsertSQL but not passed through GetInsert, so running it yields
        /// no generated key.
        /// </summary>
        protected string InsertSQLNoReturning
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("insert into ")
                    .Append(TableName)
                    .Append("(")
                    .Append(GetCombinedColumns())
                    .Append(") VALUES (")
                    .Append(GetCombinedParameterizedColumns())
                    .Append(") ");

                return sb.ToString();
            }

        }

        /// <summary>
        /// Overwrites t.CompanyID with companyId before binding, so any tenant already on the
        /// entity is replaced; the scalar read is the key that GetInsert's statement returns.
        /// </summary>
        protected virtual async Task<long> Insert(long companyId, T t, string madeBy, DbConnection con, DbTransaction transaction = null)
        {
            try
            {
                t.CompanyID = companyId;
                long id = await con.ExecuteScalarAsync<long>(InsertSQL, repositoryLogger, t, transaction);

                return id;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Inserts every entity in one transaction: a failing row is recorded and the loop
        /// continues, so the exception lists every failing index rather than only the first.
        /// </summary>
        public async Task<bool> Insert(long companyId, T[] entities)
        {
            using (DbConnection con = GetConnection())
            {
                using (DbTransaction trans = con.BeginTransaction())
                {
                    bool hasErrors = false;
                    StringBuilder sb = new StringBuilder();
                    for (int x = 0; x < entities.Length; x++)
                    {
                        T t = entities[x];

                        t.CompanyID = companyId;
                        try
                        {
                            // madeBy is passed as null, and the row joins the shared transaction.
                            long id = await Insert(companyId, t, null, con, trans);
                            // The key is set as each row succeeds, so after a rollback, earlier
                            // entities still carry IDs whose rows were discarded.
                            t.ID = id;
                        }
                        catch (Exception ex)
                        {
                            hasErrors = true;
                            sb.Append("Got insert error on index " + x + ": " + ex.Message);

                        }
                    }

                    // Any single failure rolls back the whole batch before throwing, so either all
                    // rows commit or none do.
                    if (hasErrors)
                    {
                        trans.Rollback();
                        throw new TellaVioException(sb.ToString());
                    }


                    trans.Commit();
                   
                    return true;
                }
            }
        }


        /// <summary>
        /// Same all-or-nothing pattern as the bulk Insert: each entity is updated in one shared
        /// transaction, and a single failure rolls back the batch before the combined messages are
        /// thrown.
        /// </summary>
        public async Task Update(long companyId, T[] entities)
        {
            using (DbConnection con = GetConnection())
            {
                using (DbTransaction trans = con.BeginTransaction())
                {
                    bool hasErrors = false;
                    StringBuilder sb = new StringBuilder();
                    for (int x = 0; x < entities.Length; x++)
                    {
                        T t = entities[x];

                        t.CompanyID = companyId;
                        try
                        {
                            await Update(companyId, t, null, con, trans);

                        }
                        catch (Exception ex)
                        {
                            hasErrors = true;
                            sb.Append("Got insert error on index " + x + ": " + ex.Message);

                        }
                    }

                    if (hasErrors)
                    {
                        trans.Rollback();
                        throw new TellaVioException(sb.ToString());
                    }


                    trans.Commit();
                    return;
                }
            }
        }

        /// <summary>
        /// Opens a connection for one update; an update that matches no row (wrong id or wrong
        /// company) is not reported.
        /// </summary>
        public virtual async Task Update(long? companyId, T t, string madeBy)
        {
            try
            {
                using (DbConnection conn = GetConnection())
                {



                    await Update(companyId, t, madeBy, conn);
                    return;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected async Task Update(long? companyId, T t, string madeBy, DbConnection con, DbTransaction transaction = null)
        {
            try
            {
                t.CompanyID = companyId;
                string sql = UpdateSql;
                // Without this condition the update matches on id alone, which is what a null
                // companyId or HasCompanyID=false gives.
                if (companyId.HasValue && HasCompanyID)
                {
                    sql = sql + " AND companyid=@CompanyID";
                }
                await con.ExecuteAsync(sql,repositoryLogger, t, transaction);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        protected string UpdateSql
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("UPDATE ").Append(TableName).Append(" SET ");
                // Copied to a list because Columns may return a new array each call and entries
                // are removed below.
                var cols = Columns.ToList();


                // Dropping companyid from SET means an update never moves a row to another tenant;
                // the column only appears in the WHERE added by the caller.
                cols.RemoveAll(p => p == "companyid");

                for (int x = 0; x < cols.Count; x++)
                {
                    sb.Append(cols[x]).Append("=").Append("@").Append(cols[x]);
                    if (x < cols.Count - 1)
                    {
                        sb.Append(",");
                    }
                }

                // For Scanner this gives "UPDATE Scanner SET
                // deviceid=@deviceid,inactive=@inactive,companyname=@companyname,description=@description
                // WHERE id=@ID".
                sb.Append(" WHERE id=").Append("@ID");
                return sb.ToString();

            }

        }


        /// <summary>
        /// Deletes from TableName by id list, restricted to the company when HasCompanyID is true;
        /// ids are written into the SQL as numbers.
        /// </summary>
        public virtual async Task Delete(long companyId, long[] ids, string madeBy)
        {
            // Returning early avoids building "IN ()", which is not valid SQL.
            if(ids.Length == 0)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("DELETE FROM ")
                .Append(TableName)
                .Append(" WHERE ")
                .Append("id")
                .Append(" IN (");

            // ids [3,7] become "IN (3,7)".
            for (int x = 0; x < ids.Length; x++)
            {
                sb.Append(ids[x]);
                if (x < ids.Length - 1)
                {
                    sb.Append(",");
                }

            }
            sb.Append(") ");
            if (HasCompanyID)
            {
                // Here the company id is bound as the @companyId parameter, unlike the read
                // methods, which write it into the text.
                sb.Append(" AND companyid=@companyId ");
            }

            using (DbConnection conn = GetConnection())
                await conn.ExecuteAsync(sb.ToString(), repositoryLogger, new { companyId = companyId });
        }

        /// <summary>
        /// Paged read with no custom clause or extra parameters; page is one-based, as
        /// GetPagedCustom expects.
        /// </summary>
        public virtual async Task<List<T>> GetPaged(long? companyId, string search, int page, int pageSize, string orderColumn, string orderDirection)
        {
            return await GetPagedCustom(companyId, search, page, pageSize, orderColumn, orderDirection, null, null);
        }

        /// <summary>
        /// Builds "select [WHERE ...]". The search OR-group comes first, then the custom clause,
        /// then the tenant filter, all joined with AND. customWhereClaus is inserted as raw SQL.
        /// The custom clause is wrapped in parentheses, so an OR in it cannot escape the tenant filter.
        /// </summary>
        string GetCustomWhereSql(long? companyId, string selectClause, string search, string customWhereClaus, DynamicParameters dbArgs)
        {



            StringBuilder sb = new StringBuilder();
            sb.Append(selectClause).Append(" ");
            // Example with search columns a,b, search "Ab", custom "x=1" and company 5: "SELECT
            // ... WHERE (a[like] @search OR b[like] @search ) AND (x=1) AND companyid=5", with
            // @search bound to "%ab%".
            if (!String.IsNullOrWhiteSpace(search))
            {

                sb.Append(GetSearchWhere(SearchColumns));
                // dbArgs is filled here as a side effect, so callers must pass the same
                // DynamicParameters object to the query that runs this SQL.
                dbArgs.Add("search", formatForLike(search));
                if (!String.IsNullOrWhiteSpace(customWhereClaus))
                {
                    sb.Append(" AND (")
                        .Append(customWhereClaus)
                        .Append(") ");
                }
                if (companyId.HasValue && HasCompanyID)
                {
                    // The company id is a long written straight into the text, not a bound
                    // parameter.
                    sb.Append(" AND companyid="+companyId.Value.ToString());
                }

            }
            else if (!String.IsNullOrWhiteSpace(customWhereClaus))
            {
                sb.Append(" WHERE (")
                .Append(customWhereClaus).Append(") ");
                if (companyId.HasValue && HasCompanyID)
                {
                    sb.Append(" AND companyid="+companyId.Value.ToString());
                }

            }
            else if (companyId.HasValue && HasCompanyID)
            {
                sb.Append(" WHERE companyid="+companyId.Value.ToString() +" ");
            }

            return sb.ToString();
        }


        protected async Task<List<T>> GetPagedCustom(long? companyId, string search, int page, int pageSize, string orderColumn, string orderDirection, string customWhereClaus = null, DynamicParameters parameters = null)
        {
            // Converts the one-based page to zero-based before GetPaged, so page 1 becomes 0.
            page--;
            DynamicParameters dbArgs = new DynamicParameters();


           

            StringBuilder sb = new StringBuilder(GetCustomWhereSql(companyId, SelectSection, search, customWhereClaus, dbArgs));
         
            sb.Append(GetOrderString(orderColumn, orderDirection));
            string sql = sqlFormatter.GetPaged(sb.ToString(), page, pageSize);
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    // Caller parameters are merged after the SQL is built, so they sit alongside
                    // the @search value GetCustomWhereSql added.
                    if (parameters != null)
                    {
                        dbArgs.AddDynamicParams(parameters);
                    }
                    return (await conn.QueryAsync<T>(sql, repositoryLogger, dbArgs)).ToList();

                }catch(Exception ex)
                {
                    throw ex;
                }
               
            }


        }

        /// <summary>
        /// Reads from SelectTableName, like Get.
        /// </summary>
        public async Task<List<T>> GetIn(long? companyId, long[] ids)
        {
            // An empty id array returns an empty list without opening a connection, which also
            // avoids an empty IN list.
            if (ids.Length == 0)
                return new List<T>();
           
         

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT * FROM " + SelectTableName + " WHERE ")
            .Append("id")
            .Append(" IN (");

            for(int x = 0;x < ids.Length; x++)
            {
                sb.Append(ids[x]);
                if(x < ids.Length-1)
                {
                    sb.Append(",");
                }
            }
            sb.Append(") ");
            // The company condition follows the IN list, so it narrows the requested ids to that
            // tenant.
            if (companyId.HasValue && HasCompanyID)
            {
                sb.Append(" AND companyid=" + companyId.Value.ToString() + " ");
            }
           

            using (DbConnection conn = GetConnection())
            {

                
                return (await conn.QueryAsync<T>(sb.ToString(), repositoryLogger)).ToList();           

            }
        }

        /// <summary>
        /// Reads every matching row without paging, using the defaults GetOrderString applies for
        /// null order arguments.
        /// </summary>
        public async Task<List<T>> GetAll(long? companyId, string search = null, string orderColumn = null, string orderDirection = null)
        {
            return await GetAllCustom(companyId, search, orderColumn, orderDirection);
        }

        /// <summary>
        /// Builds the same WHERE as GetCustomWhereSql, with search group, custom clause and company
        /// condition in that order, but inline, then adds ORDER BY with no paging.
        /// </summary>
        protected async Task<List<T>> GetAllCustom(long? companyId, string search, string orderColumn, string orderDirection, string customWhereClaus = null, DynamicParameters parameters = null)
        {



            DynamicParameters dbArgs = new DynamicParameters();
          
            StringBuilder sb = new StringBuilder();
            sb.Append(SelectSection).Append(" ");
            if (!String.IsNullOrWhiteSpace(search))
            {

                sb.Append(GetSearchWhere(SearchColumns));
                dbArgs.Add("search", formatForLike(search));
                if (!String.IsNullOrWhiteSpace(customWhereClaus))
                {
                    sb.Append(" AND (")
                        .Append(customWhereClaus)
                        .Append(") ");
                }
                if (companyId.HasValue && HasCompanyID)
                {
                    sb.Append(" AND companyid=" + companyId.Value.ToString());
                }

            }
            else if (!String.IsNullOrWhiteSpace(customWhereClaus))
            {
                sb.Append(" WHERE (")
                .Append(customWhereClaus).Append(") ");
                if (companyId.HasValue && HasCompanyID)
                {
                    sb.Append(" AND companyid=" + companyId.Value.ToString());
                }

            }
            else if (companyId.HasValue && HasCompanyID)
            {
                sb.Append(" WHERE companyid=" + companyId.Value.ToString() + " ");
            }

            sb.Append(GetOrderString(orderColumn, orderDirection));

            using (DbConnection conn = GetConnection())
            {
                try
                {
                    if (parameters != null)
                    {
                        dbArgs.AddDynamicParams(parameters);
                    }
                    return (await conn.QueryAsync<T>(sb.ToString(), repositoryLogger, dbArgs)).ToList();

                }catch(Exception ex)
                {
                    throw ex;
                }
            }


        }

        /// <summary>
        /// Counts rows with the same search and tenant filtering GetPaged uses, so the two can be
        /// paired to compute page counts.
        /// </summary>
        public async Task<int> GetCount(long? companyId, string search = null)
        {
            return await GetCountCustom(companyId, search, null, null);
        }

        protected async Task<int> GetCountCustom(long? companyId, string search, string customWhereClause = null, DynamicParameters parameters = null)
        {
            DynamicParameters dbArgs = new DynamicParameters();

            // COUNT(id) over SelectTableName with no ORDER BY; the WHERE is built by the same
            // helper as the paged query so the two stay consistent.
            StringBuilder sb = new StringBuilder(GetCustomWhereSql(companyId, "SELECT COUNT(id) FROM " + SelectTableName, search, customWhereClause, dbArgs));

            using (DbConnection conn = GetConnection())
            {
                if (parameters != null)
                {
                    dbArgs.AddDynamicParams(parameters);
                }
                try
                {
                    return await conn.ExecuteScalarAsync<int>(sb.ToString(), repositoryLogger, dbArgs);

                }catch(Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns null when no row has this id, or when the row belongs to another company while
        /// the tenant filter applies.
        /// </summary>
        public virtual async Task<T> Get(long? companyId, long id)
        {
            using (DbConnection conn = GetConnection())
            {


                var parameters = new DynamicParameters();
                parameters.Add("id", id);
                // The id is a long formatted directly into the statement text.
                var sql = new StringBuilder(string.Format("SELECT * FROM {0} WHERE id={1}", SelectTableName, id));
                if (companyId.HasValue && HasCompanyID)
                {
                    sql.Append(" AND companyid=" + companyId.Value.ToString());
                }

                return await conn.QueryFirstOrDefaultAsync<T>(sql.ToString(), repositoryLogger);
            }
        }

        /// <summary>
        /// Returns rows whose id is greater than the given one, without an ORDER BY, so result
        /// order is left to the database.
        /// </summary>
        public async Task<List<T>> GetAfter(long? companyId, long id)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    var parameters = new DynamicParameters();
                    parameters.Add("id", id);
                    var sql = new StringBuilder(string.Format("SELECT * FROM {0} WHERE id>{1}", SelectTableName, id));
                    if (companyId.HasValue && HasCompanyID)
                    {
                        sql.Append(" AND companyid=" + companyId.Value.ToString());
                    }

                    return (await conn.QueryAsync<T>(sql.ToString(), repositoryLogger)).ToList();
                }catch(Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Treats the row with the highest id as the most recent one; without a company id it
        /// searches the whole table.
        /// </summary>
        public async Task<T> GetMostRecent(long? companyId = null)
        {
            using (DbConnection conn = GetConnection())
            {

                try
                {
                    string sql = string.Format("SELECT * FROM {0} ", SelectTableName);
                    if (companyId.HasValue && HasCompanyID)
                    {
                        sql = sql + " WHERE companyid=" + companyId.Value.ToString();
                    }
                    sql = sql + " ORDER BY id DESC ";
                    // GetLimitX adds the formatter's row-limit syntax for one row to the ordered
                    // query.
                    sql = sqlFormatter.GetLimitX(sql, 1);
                    return await conn.QueryFirstOrDefaultAsync<T>(sql, repositoryLogger);
                }catch(Exception ex)
                {
                    throw ex;
                }

            }
        }


        /// <summary>
        /// Column names joined with commas in Columns order, matching
        /// GetCombinedParameterizedColumns position by position.
        /// </summary>
        protected string GetCombinedColumns()
        {
            return String.Join(",", Columns);
        }

        /// <summary>
        /// Qualifies the * with the table name so an override that adds joins still returns only
        /// this table's columns.
        /// </summary>
        protected virtual string SelectSection
        {
            get { return $"SELECT {SelectTableName}.* FROM {SelectTableName} "; }
        }

        protected string GetSearchWhere(string[] columns)
        {
            StringBuilder sb = new StringBuilder();
            if (columns.Length > 0)
            {
                sb.Append(" WHERE (");
                for (var x = 0; x < columns.Length; x++)
                {
                
                    sb.Append(columns[x]).Append(sqlFormatter.LikeOperator).Append(" @search ");

                    if (x < columns.Length - 1)
                    {
                        sb.Append("OR ");
                    }
                }
                sb.Append(") ");
            }
            return sb.ToString();
        }

        protected string GetOrderString()
        {
            return GetOrderString(null, null);
        }

        /// <summary>
        /// Column and direction are concatenated into SQL text, so only values passing these checks
        /// are kept and anything else is replaced by the subclass defaults.
        /// </summary>
        protected string GetOrderString(string orderColumn, string orderDirection)
        {
            // The pattern accepts one plain identifier such as "device_id"; an empty value, a
            // dotted name or anything with spaces or symbols falls back to DefaultOrderColumn.
            if (string.IsNullOrWhiteSpace(orderColumn) || !Regex.IsMatch(orderColumn, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                orderColumn = DefaultOrderColumn;
            }
            // An accepted direction keeps the caller's casing ("desc" stays "desc"); the default
            // direction is used exactly as the subclass returns it.
            if (String.IsNullOrWhiteSpace(orderDirection) || (!orderDirection.Equals(DESCDIR, StringComparison.OrdinalIgnoreCase) && !orderDirection.Equals(ASCDIR, StringComparison.OrdinalIgnoreCase)))
            {
                orderDirection = DefaultOrderDirection;
            }

            // For Scanner with no arguments this yields " ORDER BY Scanner.deviceid asc".
            return " ORDER BY " + SelectTableName + "." + orderColumn + " " + orderDirection;
        }


        protected string GetCombinedParameterizedColumns()
        {


            StringBuilder sb = new StringBuilder();
            string[] columns = Columns;
            for (int x = 0; x < columns.Length; x++)
            {
                sb.Append("@" + columns[x]);
                if (x < columns.Length - 1)
                {
                    sb.Append(",");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// "Ab" becomes "%ab%": lowercased and wrapped so it matches anywhere in the column; the
        /// column side is not lowercased here.
        /// </summary>
        protected string formatForLike(String val)
        {
            return "%" + val.ToLower() + "%";
        }

    }
}
