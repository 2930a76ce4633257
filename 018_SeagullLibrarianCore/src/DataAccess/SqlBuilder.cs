using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Collections.Generic;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core.DataAccess
{
    /// <summary>
    /// This class is in charge of generating SQL statements to insert, 
    /// update and retrieve information for an entity. This class is 
    /// abstract to allow the different database software supported
    /// by the library to add variations on this generation process.
    /// </summary>
    abstract internal class SqlBuilder
    {
        /// <summary>
        /// Entity information used to generate the SQL staments.
        /// </summary>
        protected VaultEntityInfo _entityInfo;

        /// <summary>
        /// Contains the value of each entity property mapped by the definition
        /// of each property in _entityInfo.FieldINfoByName.
        /// The value is contained in a list so that a field can be matched
        /// against several values.
        /// </summary>
        protected Dictionary<PropertyInfo, IList<object>> _fieldValues;

        /// <summary>
        /// Collection of properties that should be conitioned in the where
        /// clause of the SQL statement.
        /// </summary>
        protected IEnumerable<PropertyInfo> _whereFields;

        /// <summary>
        /// The values of the statement last built, in the order of their names @p0, @p1, ...,
        /// each with the entity field it is compared with or written to.
        /// </summary>
        protected List<KeyValuePair<PropertyInfo, object>> _parameters = new List<KeyValuePair<PropertyInfo, object>>();

        /// <summary>
        /// Registers a value of the statement being built and returns its parameter name.
        /// </summary>
        protected string AddParameter(PropertyInfo field, object value)
        {
            _parameters.Add(new KeyValuePair<PropertyInfo, object>(field, value));
            return "@p" + (_parameters.Count - 1);
        }

        /// <summary>
        /// Puts the values of the statement last built on the command, typed after their fields.
        /// </summary>
        public void AddParameters(DbCommand command)
        {
            for (int i = 0; i < _parameters.Count; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                Type type = _parameters[i].Key.PropertyType;
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type == typeof(byte[])) parameter.DbType = DbType.Binary;
                else if (type == typeof(string)) parameter.DbType = DbType.String;
                else if (type == typeof(long)) parameter.DbType = DbType.Int64;
                else if (type == typeof(int)) parameter.DbType = DbType.Int32;
                else if (type == typeof(bool)) parameter.DbType = DbType.Boolean;
                parameter.Value = _parameters[i].Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Returns the SQL statement that selects the rows in the database
        /// according to the entity values assigned to the EntityInfo, 
        /// FieldValues and WhereFields properties.
        /// </summary>
        /// <returns>The SQL statement</returns>
        public abstract string GetSelectQuery();

        /// <summary>
        /// Returns the SQL statement that inserts the values assigned to 
        /// the entity information FieldValues property. 
        /// </summary>
        /// <returns>The SQL statement</returns>
        public abstract string GetInsertQuery();

        /// <summary>
        /// Returns the SQL statement that updates the values of the row selected
        /// by the entity information WhereFields property, assigning the values
        /// in the FieldValues property. 
        /// </summary>
        /// <returns>The SQL statement</returns>
        public abstract string GetUpdateQuery();

        /// <summary>
        /// Returns the SQL statement that delete the rows selected
        /// by the entity information WhereFields property.
        /// </summary>
        /// <returns>The SQL statement</returns>
        public abstract string GetDeleteQuery();

        /// <summary>
        /// Returns the SQL statement that deletes the rows whose given
        /// foreign key references no existing row.
        /// </summary>
        /// <param name="foreignKey">The foreign key field to check</param>
        /// <returns>The SQL statement</returns>
        public abstract string GetDeleteOrphansQuery(PropertyInfo foreignKey);


        /// <summary>
        /// Specifies the value of the fields on the entity to be used when
        /// generating the different types of queries.
        /// </summary>
        /// <remarks>For selection and deletion queries only the fields that are
        /// specified in the Entity.SelectedForWhere property will be used as part of
        /// the query's where clause.
        /// For insertion and update queries, all the fields of the entity will be included
        /// in the query.
        /// </remarks>
        /// <param name="entity">The entity to retrieve values from</param>
        public void InitializeFromEntity(VaultEntity entity)
        {
            // Every field value is loaded, because insert and update queries include all fields of
            // the entity.
            _entityInfo = entity.EntityInfo;

            _fieldValues = new Dictionary<PropertyInfo, IList<object>>();
            var values = new List<object>();
            foreach (PropertyInfo field in _entityInfo.FieldsByName.Values)
            {
                values = new List<object>();
                values.Add(field.GetValue(entity, null));
                _fieldValues.Add(field, values);
            }

            // This is the entity's own collection, not a copy. If the caller clears
            // SelectedForWhere before the query is built, the where clause loses those fields.
            _whereFields = entity.SelectedForWhere;
        }

        
        /// <summary>
        /// Reference to an entity information class containing supplementary 
        /// information about the class that is using this builder.
        /// </summary>
        public VaultEntityInfo EntityInfo
        {
            get { return _entityInfo; }
            set { _entityInfo = value; }
        }

        /// <summary>
        /// A collection of entity fields mapped to the values assigned to each 
        /// field. The values are stored in a list so that a field can be
        /// matched against several values.
        /// </summary>
        public Dictionary<PropertyInfo, IList<object>> FieldValues
        {
            get 
            {
                // Created on first use, so callers can add values without setting this property
                // first.
                if (_fieldValues == null)
                {
                    _fieldValues = new Dictionary<PropertyInfo, IList<object>>();
                }

                return _fieldValues; 
            }
            set { _fieldValues = value; }
        }

        /// <summary>
        /// List of entity fields that will be part of the where condition 
        /// in the generated statement. The value will be retrieved from 
        /// the FieldVaules property.
        /// </summary>
        public IEnumerable<PropertyInfo> WhereFields
        {
            get { return _whereFields; }
            // Only fields listed here are filtered on, and each one takes its values from
            // FieldValues.
            set { _whereFields = value; }
        }
    }
}
