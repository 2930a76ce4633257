/*
 * Builds the T-SQL text for selecting, inserting, updating and deleting entity rows from the
 * entity's metadata (_entityInfo: table name, primary key, fields) and from the values held in
 * FieldValues for each property. Each Get...Query method clears _parameters first and then adds
 * one parameter per value it writes, so the parameters on hand always belong to the last statement
 * built and must be read before the next one is requested. Insert and update take only the first
 * value listed for a field, while where conditions use every listed value. GetDeleteOrphansQuery
 * instead compares two tables and takes no parameters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Seagull.Librarian.Core.DataAccess
{
    /// <summary>
    /// The SQL Server (T-SQL) form of the entity statements. Identifiers are bracketed; every
    /// value is sent as a parameter (@p0, @p1, ...) that AddParameters puts on the command. A new
    /// row's identity comes back from SCOPE_IDENTITY(), a decimal, as VaultConnection.Save expects.
    /// Rows are selected in the order of their identity.
    /// </summary>
    internal class SqlBuilderSql : SqlBuilder
    {
        public override string GetSelectQuery()
        {
            // Starting from an empty list keeps the parameters of an earlier statement from mixing
            // into this one.
            _parameters.Clear();
            StringBuilder sql = new StringBuilder("SELECT ");
            List<string> columns = new List<string>();
            // The primary key is listed apart from Fields, so an entity without a key selects only
            // its fields.
            if (_entityInfo.PrimaryKey != null)
                columns.Add(Quote(_entityInfo.PrimaryKey.Name));
            foreach (PropertyInfo field in _entityInfo.Fields)
                columns.Add(Quote(field.Name));
            sql.Append(string.Join(", ", columns.ToArray()));
            sql.Append(" FROM ").Append(Quote(_entityInfo.TableName));
            // With _whereFields null or empty, no WHERE is written and every row of the table is
            // selected.
            AppendWhere(sql, _whereFields);
            // Oldest row first, so histories (transactions, revisions) come in the order made.
            if (_entityInfo.PrimaryKey != null)
                sql.Append(" ORDER BY ").Append(Quote(_entityInfo.PrimaryKey.Name));
            return sql.ToString();
        }

        public override string GetInsertQuery()
        {
            _parameters.Clear();
            List<string> columns = new List<string>();
            List<string> values = new List<string>();
            foreach (PropertyInfo field in _entityInfo.Fields)
            {
                columns.Add(Quote(field.Name));
                // Only Fields become columns, so the key is left to the database's identity. A
                // field with no listed value gets a null through FirstValue.
                values.Add(AddParameter(field, FirstValue(field)));
            }
            // Both statements run as one batch, and its scalar result is the identity of the
            // inserted row.
            return string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT SCOPE_IDENTITY()",
                Quote(_entityInfo.TableName), string.Join(", ", columns.ToArray()), string.Join(", ", values.ToArray()));
        }

        public override string GetUpdateQuery()
        {
            _parameters.Clear();
            List<string> assignments = new List<string>();
            foreach (PropertyInfo field in _entityInfo.Fields)
                assignments.Add(Quote(field.Name) + " = " + AddParameter(field, FirstValue(field)));
            StringBuilder sql = new StringBuilder("UPDATE ").Append(Quote(_entityInfo.TableName));
            sql.Append(" SET ").Append(string.Join(", ", assignments.ToArray()));
            // The row is the one the where fields select; with none selected, the entity's own row.
            AppendWhere(sql, HasWhereFields ? _whereFields : new PropertyInfo[] { _entityInfo.PrimaryKey });
            return sql.ToString();
        }

        public override string GetDeleteQuery()
        {
            _parameters.Clear();
            StringBuilder sql = new StringBuilder("DELETE FROM ").Append(Quote(_entityInfo.TableName));
            // Null or empty where fields give a DELETE without WHERE, which removes every row of
            // the table.
            AppendWhere(sql, _whereFields);
            return sql.ToString();
        }

        /// <summary>
        /// Deletes this table's rows that no row of the foreign key's table points to. For example,
        /// with ItemRevisionEntity.BlobID it deletes the LibItemRevisions-unreferenced blob rows.
        /// </summary>
        public override string GetDeleteOrphansQuery(PropertyInfo foreignKey)
        {
            _parameters.Clear();
            string table = Quote(_entityInfo.TableName);
            string key = Quote(_entityInfo.PrimaryKey.Name);
            // ReflectedType is the entity class that declares the foreign key, which gives the
            // referring table.
            VaultEntityInfo referrer = VaultEntity.GetEntityInfo(foreignKey.ReflectedType);
            return string.Format("DELETE FROM {0} WHERE NOT EXISTS (SELECT 1 FROM {1} WHERE {1}.{2} = {0}.{3})",
                table, Quote(referrer.TableName), Quote(foreignKey.Name), key);
        }

        #region Helpers

        private bool HasWhereFields
        {
            get
            {
                if (_whereFields == null)
                    return false;
                // Any first element is enough, so the enumeration stops there.
                foreach (PropertyInfo field in _whereFields)
                    return true;
                return false;
            }
        }

        private static string Quote(string name)
        {
            // A closing bracket is doubled so the name stays one identifier, e.g. a]b becomes
            // [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        private object FirstValue(PropertyInfo field)
        {
            IList<object> values;
            // A field that is missing and a field with an empty list both give null, the same as
            // an explicit null value.
            if (FieldValues.TryGetValue(field, out values) && values.Count > 0)
                return values[0];
            return null;
        }

        /// <summary>
        /// Each where field matches any of its values; a null value matches NULL. The conditions of
        /// several fields are joined with AND.
        /// </summary>
        private void AppendWhere(StringBuilder sql, IEnumerable<PropertyInfo> whereFields)
        {
            if (whereFields == null)
                return;

            List<string> conditions = new List<string>();
            foreach (PropertyInfo field in whereFields)
            {
                IList<object> values;
                if (!FieldValues.TryGetValue(field, out values))
                    values = new List<object>();

                List<string> names = new List<string>();
                bool matchNull = false;
                // DBNull and null both become IS NULL, since "= NULL" never matches in SQL. For
                // example, the values {3, null, 5} give ([F] IN (@pa, @pb) OR [F] IS NULL).
                foreach (object value in values)
                {
                    if (value == null || value is DBNull)
                        matchNull = true;
                    else
                        names.Add(AddParameter(field, value));
                }

                List<string> alternatives = new List<string>();
                if (names.Count == 1)
                    alternatives.Add(Quote(field.Name) + " = " + names[0]);
                else if (names.Count > 1)
                    alternatives.Add(Quote(field.Name) + " IN (" + string.Join(", ", names.ToArray()) + ")");
                if (matchNull)
                    alternatives.Add(Quote(field.Name) + " IS NULL");

                // A where field with no values at all matches no row through "1 = 0" instead of
                // being dropped.
                if (alternatives.Count == 0)
                    conditions.Add("1 = 0");
                else if (alternatives.Count == 1)
                    conditions.Add(alternatives[0]);
                else
                    conditions.Add("(" + string.Join(" OR ", alternatives.ToArray()) + ")");
            }

            if (conditions.Count > 0)
                sql.Append(" WHERE ").Append(string.Join(" AND ", conditions.ToArray()));
        }

        #endregion
    }
}
