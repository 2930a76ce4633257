using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using Seagull.BtSystem.Support;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core.DataAccess
{
    /// <summary>
    /// Connection to the label's database
    /// </summary>
    internal class VaultConnection : IDisposable
    {
        /// <summary>
        /// Open for the lifetime of this object and closed only in Dispose.
        /// </summary>
        private DbConnection _cn;
        /// <summary>
        /// Non-null only between BeginTransaction and Commit, or until Dispose.
        /// </summary>
        private DbTransaction _transaction;
        private EntityJanitor _janitor;

        /// <summary>
        /// Rows retrieved by key value, cached by key field.
        /// </summary>
        private Dictionary<PropertyInfo, Dictionary<object, DataRow>> _rowsByKey =
            new Dictionary<PropertyInfo, Dictionary<object, DataRow>>();

        /// <summary>
        /// Raised right before the current transaction is committed.
        /// </summary>
        public event EventHandler TransactionCompleting;

        /// <summary>
        /// The underlying database connection.
        /// </summary>
        public DbConnection DbConnection
        {
            get { return _cn; }
        }

        #region Constructor

        /// <summary>
        /// Creates a SQL connection to the label's database.
        /// </summary>
        public VaultConnection()
        {
            // Create the connection and try to open it. An error will mean that the 
            // user is not authorized, doens't exist or some other authentication problem
            _cn = VaultProvider.CreateConnection();
            // Any failure to open is reported as DbCantConnect, and the original exception is not
            // kept.
            try
            {
                _cn.Open();
            }
            catch
            {
                throw new VaultException(Resources.ErrorDbCantConnect, VaultException.Code.DbCantConnect);
            }

            // The version test runs before the schema check, so it can fail first.
            DbSchemaVersion.TestVersion(_cn);
            if (!IsCompatibleLibrarianSchema(_cn))
            {
                throw new VaultException(Resources.ErrorDbSchemaMismatch, VaultException.Code.DbSchemaMismatch);
            }

            // Create an object that will take care of any cleanup that 
            // isn't handled by the database
            _janitor = new EntityJanitor(this);
            // These types get extra cleanup when Commit runs.
            _janitor.RegisterForCleanup(typeof(FileNodeEntity));
            _janitor.RegisterForCleanup(typeof(ItemBlobEntity));
            _janitor.RegisterForCleanup(typeof(ItemPreviewEntity));
            _janitor.RegisterForCleanup(typeof(UserEntity));
            _janitor.RegisterForCleanup(typeof(ClientEntity));
        }

        #endregion

        #region VaultConnection Implementation of IDisposable

        /// <summary>
        /// Implementation of IDisposable.Dispose()
        /// </summary>
        public void Dispose()
        {
            // Work left uncommitted is rolled back before the connection closes.
            if (_transaction != null)
            {
                _transaction.Rollback();
            }

            _cn.Close();
            _cn.Dispose();
        }

        #endregion

        #region Transactions

        public void BeginTransaction()
        {
            // Serializable isolation keeps range locks on the rows read until Commit, so
            // concurrent writers to those ranges wait.
            _transaction = _cn.BeginTransaction(IsolationLevel.Serializable);
        }

        public void Commit()
        {
            // Cleanup and the event run before the commit, so their commands belong to the same
            // transaction. If either throws, the transaction stays open and Dispose rolls it back.
            _janitor.Cleanup();
            if (TransactionCompleting != null)
            {
                TransactionCompleting(this, null);
            }

            // BeginTransaction must have been called first, otherwise _transaction is null here.
            _transaction.Commit();
            _transaction = null;
        }
        #endregion

        #region Saving

        /// <summary>
        /// Inserts the entity when it has no identity yet, otherwise updates it.
        /// </summary>
        /// <param name="entity">The entity to save</param>
        /// <returns>The identity of the saved entity</returns>
        public int Save(VaultEntity entity)
        {
            int newIdentity = int.MinValue;
            DbCommand cm = this.CreateCommand();
            SqlBuilder b = VaultProvider.CreateSqlBuilder(entity);
            // An ID of int.MinValue marks an entity that has never been stored, so it is inserted
            // rather than updated.
            cm.CommandText = entity.ID == int.MinValue
                             ? b.GetInsertQuery()
                             : b.GetUpdateQuery();
            b.AddParameters(cm);

            object result = cm.ExecuteScalar();
            // Only a decimal scalar is taken as a new identity. Any other result leaves the
            // entity's ID unchanged.
            if (result != null && result.GetType() == typeof(decimal))
            {
                newIdentity = Convert.ToInt32(result);
            }

            if (newIdentity != int.MinValue && entity.ID != newIdentity)
            {
                entity.ID = newIdentity;
            }

            return entity.ID;
        }

        #endregion

        #region Finding entities

        /// <summary>
        /// Retrieves from the database all the entities of the given type that match 
        /// the rest of the entity's values.
        /// </summary>
        /// <typeparam name="T">The entity type to find in the database</typeparam>
        /// <param name="entity">The entity that holds the find conditions</param>
        /// <returns>A collection of entities that match the find conditions.</returns>
        public List<T> FindAll<T>(T entity) where T : VaultEntity, new()
        {
            List<T> entities = new List<T>();

            DataTable results = this.FillDataTable(entity);
            T newEntity;
            foreach (DataRow row in results.Rows)
            {
                newEntity = GenericEntity<T>.Create(this);
                DbSupport.FillEntityFromDataRow(row, newEntity);
                entities.Add(newEntity);
            }

            // The where selection is cleared after each query, so the same entity can be filled
            // again for the next find.
            entity.SelectedForWhere.Clear();
            return entities;
        }

        /// <summary>
        /// Retrieves from the database all the entities of the same type as the given
        /// one that match the rest of the entity's values.
        /// </summary>
        /// <param name="entity">The entity that holds the find conditions</param>
        /// <returns>A collection of entities that match the find conditions.</returns>
        public List<VaultEntity> FindAll(VaultEntity entity)
        {
            List<VaultEntity> entities = new List<VaultEntity>();

            DataTable results = this.FillDataTable(entity);
            VaultEntity newEntity;
            foreach (DataRow row in results.Rows)
            {
                newEntity = Activator.CreateInstance(entity.GetType()) as VaultEntity;
                newEntity.Connection = this;
                DbSupport.FillEntityFromDataRow(row, newEntity);
                entities.Add(newEntity);
            }

            entity.SelectedForWhere.Clear();
            return entities;
        }

        /// <summary>
        /// Retrieves from the database the entity of the given type that match the rest
        /// of the entity's values. This methods modifies the input entity to
        /// reference the retrieved entity (if any). If the result doesn't contains a 
        /// single entry, then the entity's identity is set to int.MinValue.
        /// </summary>
        /// <typeparam name="T">The entity type to find in the database</typeparam>
        /// <param name="entity">The entity that holds the find conditions</param>
        /// <returns>The entity ID (int.MinValue if not found) that match the find conditions.</returns>
        public int Find<T>( T entity ) where T : VaultEntity, new()
        {
            DataTable results = this.FillDataTable(entity);

            // Both zero matches and several matches give int.MinValue. The other fields of the
            // entity are left as they were.
            if ( results.Rows.Count != 1 )
            {
                entity.ID = Int32.MinValue;
            }
            else
            {
                DbSupport.FillEntityFromDataRow(results.Rows[0], entity);
            }

            entity.SelectedForWhere.Clear();
            return entity.ID;
        }

        #endregion
        
        #region Finding multiple entities by field value

        /// <summary>
        /// Retrieves from the database all the entities of the given type that have a 
        /// specific field set to one of the specified values.
        /// </summary>
        /// <typeparam name="T">The entity type to find in the database</typeparam>
        /// <param name="fieldName">The name of the field to match</param>
        /// <param name="values">The values the field may have</param>
        /// <returns>A collection of entities that match the find conditions.</returns>
        public List<T> FindAll<T>( string fieldName, IList<object> values ) where T : VaultEntity, new()
        {
            Type entityType = typeof ( T );
            VaultEntityInfo info = VaultEntity.GetEntityInfo(entityType);
            // An unknown entity type or an unknown field name gives an empty list instead of an
            // error.
            if (info == null)
            {
                return new List<T>();
            }

            PropertyInfo field = null;
            info.FieldsByName.TryGetValue(fieldName, out field);
            if (field == null)
            {
                return new List<T>();
            }

            var fieldValues = new Dictionary<PropertyInfo, IList<object>>();
            fieldValues.Add(field, values);

            return this.FindAll<T>(fieldValues);
        }

        /// <summary>
        /// Retrieves from the database all the entities of the given type that have the
        /// specified fields set to the specified values.
        /// </summary>
        /// <typeparam name="T">The entity type to find in the database</typeparam>
        /// <param name="fieldValues">The collection of fields that represent the find conditions</param>
        /// <returns>A collection of entities that match the find conditions.</returns>
        public List<T> FindAll<T>(Dictionary<PropertyInfo, IList<object>> fieldValues) where T : VaultEntity, new()
        {
            List<T> result = new List<T>();
            Type entityType = typeof(T);

            VaultEntityInfo info = VaultEntity.GetEntityInfo(entityType);
            if ( info == null )
            {
                return result;
            }

            DataTable table = this.FillDataTable(info, fieldValues);
            T rowEntity;
            foreach ( DataRow row in table.Rows )
            {
                rowEntity = Activator.CreateInstance(entityType) as T;
                rowEntity.Connection = this;
                DbSupport.FillEntityFromDataRow(row, rowEntity);

                result.Add(rowEntity);
            }

            return result;
        }

        #endregion

        #region Finding Single entity by field value
        public T FindByID<T>(int ID) where T : VaultEntity, new()
        {
            T result = default(T);
            Type entityType = typeof(T);

            VaultEntityInfo info = VaultEntity.GetEntityInfo(entityType);
            if (info == null)
            {
                return default ( T );
            }

            // Passing false skips the row cache, so the row is always read from the database.
            DataRow row = this.GetRowByKeyValue(info, info.PrimaryKey, ID, false);

            if (row != null)
            {
                result = GenericEntity<T>.Create(this);
                DbSupport.FillEntityFromDataRow(row, result);
            }

            return result;
        }

        /// <summary>
        /// Retrieves the entity with the given identity, reusing rows already
        /// retrieved through this connection when possible.
        /// </summary>
        public T GetCachedEntity<T>(int ID) where T : VaultEntity, new()
        {
            Type entityType = typeof(T);
            VaultEntityInfo info = VaultEntity.GetEntityInfo(entityType);
            if (info == null)
            {
                return default(T);
            }

            T result = default(T);
            // The cache lasts as long as the connection. Save and Delete never refresh it, so
            // cached rows can be stale.
            DataRow row = this.GetRowByKeyValue(info, info.PrimaryKey, ID, true);

            if (row != null)
            {
                result = GenericEntity<T>.Create(this);
                DbSupport.FillEntityFromDataRow(row, result);
            }

            return result;
        }
        #endregion

        #region Deleting
        public bool DeleteByID<T>(int ID) where T : VaultEntity, new()
        {
            T entity = GenericEntity<T>.Create(this);

            entity.ID = ID;
            // Only the primary key is used in the where clause.
            entity.SelectedForWhere.Add(entity.PrimaryKey);

            return this.Delete(entity) == 1;
        }

        /// <summary>
        /// Deletes the rows selected by the entity's where fields.
        /// </summary>
        /// <param name="entity">The entity that holds the delete conditions</param>
        /// <returns>The number of deleted rows</returns>
        public int Delete(VaultEntity entity)
        {
            DbCommand cm = this.CreateCommand();
            SqlBuilder b = VaultProvider.CreateSqlBuilder(entity);
            cm.CommandText = b.GetDeleteQuery();
            b.AddParameters(cm);
            entity.SelectedForWhere.Clear();

            int deleted = cm.ExecuteNonQuery();
            // The janitor is told about a deletion only when exactly one row was removed.
            if (deleted == 1)
            {
                _janitor.RegisterDeleted(entity);
            }

            return deleted;
        }
        #endregion


        #region FK support
        public void DeleteOrphans<T>(PropertyInfo foreignKey) where T : VaultEntity, new()
        {
            DbCommand cm = this.CreateCommand();
            VaultEntityInfo info = VaultEntity.GetEntityInfo(typeof(T));

            SqlBuilder b = VaultProvider.CreateSqlBuilder(info);
            cm.CommandText = b.GetDeleteOrphansQuery(foreignKey);
            b.AddParameters(cm);
            cm.ExecuteNonQuery();
        }
        #endregion

        #region DataTable methods

        /// <summary>
        /// Retrieves the single row whose key field has the given value.
        /// </summary>
        /// <returns>The row, or null if there is not exactly one match.</returns>
        private DataRow GetRowByKeyValue(VaultEntityInfo info, PropertyInfo key, object value, bool useCache)
        {
            List<object> values = new List<object>();
            values.Add(value);

            List<DataRow> rows = this.GetRowsByKeyValue(info, key, values, useCache);
            if (rows.Count != 1)
            {
                return null;
            }

            return rows[0];
        }

        /// <summary>
        /// Retrieves the rows whose key field has one of the given values. When the
        /// cache is used, rows already retrieved are not queried again and newly
        /// retrieved rows are added to the cache.
        /// </summary>
        private List<DataRow> GetRowsByKeyValue(VaultEntityInfo info, PropertyInfo key, IEnumerable<object> values, bool useCache)
        {
            if (info == null || key == null)
            {
                return null;
            }

            List<object> missingValues = new List<object>(values);
            List<DataRow> rows = new List<DataRow>();
            Dictionary<object, DataRow> cache = null;
            DataRow cachedRow;

            if (useCache)
            {
                if (!_rowsByKey.TryGetValue(key, out cache))
                {
                    cache = new Dictionary<object, DataRow>();
                    _rowsByKey.Add(key, cache);
                }

                // Remove drops only the first occurrence of a value, so a duplicated value can
                // still be queried once more.
                if (cache.Count > 0)
                {
                    foreach (object value in values)
                    {
                        if (cache.TryGetValue(value, out cachedRow))
                        {
                            missingValues.Remove(value);
                            rows.Add(cachedRow);
                        }
                    }
                }
            }

            if (missingValues.Count == 0)
            {
                return rows;
            }

            var fieldValues = new Dictionary<PropertyInfo, IList<object>>();
            fieldValues.Add(key, missingValues);

            DataTable table = this.FillDataTable(info, fieldValues);
            if (cache != null && table.Rows.Count != 0)
            {
                // If the key column is missing, the rows just queried are returned neither to the
                // caller nor to the cache.
                DataColumn keyColumn = table.Columns[key.Name];
                if (keyColumn == null)
                {
                    return rows;
                }

                foreach (DataRow row in table.Rows)
                {
                    // Dictionary.Add throws if the query returns two rows with the same key value.
                    cache.Add(row[keyColumn], row);
                }
            }

            foreach (DataRow row in table.Rows)
            {
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// Given the entity's information and where conditions, create a DataTable
        /// that match the find conditions.
        /// </summary>
        /// <param name="entity">The entity that holds the find conditions</param>
        /// <returns>A DataTable with the results of the search performed with the
        /// conditions in the given entity</returns>
        private DataTable FillDataTable(VaultEntity entity)
        {
            VaultEntityInfo info = entity.EntityInfo;
            Dictionary<PropertyInfo, IList<object>> fieldValues = new Dictionary<PropertyInfo, IList<object>>();
            // Each selected field is matched against its own current value on the entity.
            foreach ( PropertyInfo field in entity.SelectedForWhere )
            {
                var values = new List<object>();
                values.Add(field.GetValue(entity, null));
                fieldValues.Add(field, values);
            }

            return FillDataTable(info, fieldValues);
        }

        /// <summary>
        /// Given the entity's information and where conditions re create a DataTable that match
        /// the find conditions.
        /// </summary>
        /// <param name="info">The entity used to generate the underlying Select statement.</param>
        /// <param name="fieldValues">The conditions for the find.</param>
        /// <returns>A data table that will contain the search results.</returns>
        private DataTable FillDataTable(VaultEntityInfo info, Dictionary<PropertyInfo, IList<object>> fieldValues)
        {
            DbCommand cm = this.CreateCommand();
            SqlBuilder b = VaultProvider.CreateSqlBuilder(info);
            b.FieldValues = fieldValues;
            b.WhereFields = fieldValues.Keys;
            cm.CommandText = b.GetSelectQuery();
            b.AddParameters(cm);
            DataTable table = new DataTable();
            DbDataAdapter da = VaultProvider.CreateDataAdapter();
            da.SelectCommand = cm;
            da.Fill(table);

            return table;
        }

        private DbCommand CreateCommand()
        {
            DbCommand cm = VaultProvider.CreateCommand();
            cm.Connection = this.DbConnection;
            // While a transaction is open, every command must take part in it. SqlClient rejects
            // commands on a connection that has a pending transaction but no Transaction set.
            if ( _transaction != null )
            {
                cm.Transaction = _transaction;
            }

            return cm;
        }
        #endregion

        #region Schema

        /// <summary>
        /// Checks whether the database schema can be used by this library, based on
        /// the presence of the SpGetLibVersion stored procedure.
        /// </summary>
        private static bool IsCompatibleLibrarianSchema(IDbConnection connection)
        {
            bool procedureExists = false;
            try
            {
                using (DbCommand cm = connection.CreateCommand() as DbCommand)
                {
                    // Looks for the procedure as either a SQL procedure ('P') or a CLR procedure
                    // ('PC').
                    cm.CommandText = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SpGetLibVersion]') AND type in (N'P', N'PC')) SELECT 1 ELSE SELECT 0";
                    object result = cm.ExecuteScalar();
                    if (result == null)
                    {
                        return false;
                    }

                    // The cast expects the int that SELECT 1 or SELECT 0 returns.
                    int exists = (int)result;
                    procedureExists = exists > 0;
                }
            }
            catch
            {
            }

            return procedureExists;
        }

        #endregion
    }
}
