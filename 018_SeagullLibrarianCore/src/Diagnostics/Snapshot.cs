using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Linq;
using System.Security.Principal;
using System.Net;

using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    /// <summary>
    /// Takes a snapshot of the server database that consists of an XML document
    /// with all the Librarian Entities represented in the server at the time the
    /// snapshot was taken.
    /// This class can also restore snapshot xml files overwriting the current 
    /// database contents with the information of the xml file.
    /// </summary>
    internal class Snapshot
    {
        /// <summary>
        /// Element and column names written into the snapshot file. Renaming them makes earlier
        /// snapshot files unreadable by name.
        /// </summary>
        private const string XmlElementRoot = "LabelVaultSnapshot";
        private const string XmlElementDateTime = "DateTime";
        private const string XmlElementUser = "User";
        private const string XmlElementClient = "Client";

        /// <summary>
        /// Connection to the server running the librarian processes where the 
        /// snapshot will be taken or restored.
        /// </summary>
        private VaultConnection _cn;
        /// <summary>
        /// For each entity type, maps the identity a row had in the snapshot file to the identity
        /// the database gave it on re-insertion. Restore creates a type's entry just before saving
        /// that type.
        /// </summary>
        private Dictionary<Type, Dictionary<int, int>> _identityMappings;
        /// <summary>
        /// For each entity type, the foreign key properties whose target type had no identity
        /// mapping yet when that type was saved. They are translated in the second pass.
        /// </summary>
        private Dictionary<Type, List<PropertyInfo>> _foreignKeysRequiringUpdate;

        public Snapshot(VaultConnection cn)
        {
            _cn = cn;
        }

        #region Snapshot Capturing

        /// <summary>
        /// Takes a snapshot of the whole system and saves it in 'path'
        /// </summary>
        /// <param name="path">Full path to where the xml will be created.</param>
        public void Capture(string path)
        {
            // The DataSet name becomes the root element of the written XML.
            DataSet ds = new DataSet(XmlElementRoot);

            // Create a table for holding diagnostic information
            DataTable diagnosticInfo = new DataTable("DiagnosticInfo");
            diagnosticInfo.Columns.Add(XmlElementDateTime);
            diagnosticInfo.Columns.Add(XmlElementUser);
            diagnosticInfo.Columns.Add(XmlElementClient);
            // A single row. The columns have no declared type, so these values are stored as
            // strings.
            diagnosticInfo.Rows.Add (
                new object[]
                { 
                    DateTime.Now.ToString(),
                    WindowsIdentity.GetCurrent().Name,
                    Dns.GetHostName()
                });

            ds.Tables.Add(diagnosticInfo);

            // For each relevant type of entity create a datatable that will store
            // all the rows of the entities in the server.
            foreach (Type entityType in EntityJanitor.TypesByDependency)
            {
                // Tables are added in dependency order. Restore finds tables by name, so it does
                // not depend on their order in the file.
                ds.Tables.Add(CreateDataTable(entityType));
            }

            ds.WriteXml(path);
        }

        /// <summary>
        /// Creates a data table named after the entity type that holds all the
        /// entities of that type stored in the server.
        /// </summary>
        /// <param name="entityType">Type of entity to extract</param>
        /// <returns>DataTable with one row per entity</returns>
        private DataTable CreateDataTable(Type entityType)
        {
            // Create the table to hold the information and give it the name of the type
            DataTable table = new DataTable(entityType.FullName);

            // The entity type must derive from VaultEntity and have a public parameterless
            // constructor. With no where fields selected, this instance makes FindAll return every
            // row of the type.
            VaultEntity genericEntity = Activator.CreateInstance(entityType) as VaultEntity;
            genericEntity.Connection = _cn;

            // Add the columns of the table based on the fields of the entity type
            Dictionary<string, PropertyInfo> columns = genericEntity.FieldInfoByName;
            Type columnType;
            foreach (string columnName in columns.Keys)
            {
                columnType = columns[columnName].PropertyType;
                // DataColumn does not accept Nullable<T>, so the column takes the underlying type
                // instead, e.g. int for int?.
                if ( columnType.IsGenericType && 
                     columnType.GetGenericTypeDefinition() == typeof ( Nullable<> ) )
                {
                    columnType = Nullable.GetUnderlyingType(columnType);
                }
                table.Columns.Add(new DataColumn(columnName, columnType));
            }

            // Extract the entities from the server using the genericEntity
            // to generate the SQL used for selection.
            List<VaultEntity> entities = _cn.FindAll(genericEntity);

            // Once the selection is complete, create a row for every single row
            // in the list of entities and add it into the table
            List<object> fieldValues;
            Type fieldType;
            bool useGenericByteArray;
            foreach (VaultEntity entity in entities)
            {
                fieldValues = new List<object>();

                foreach (string columnName in columns.Keys)
                {
                    PropertyInfo field = columns[columnName];
                    fieldType = field.PropertyType;
                    if (fieldType.IsGenericType &&
                        fieldType.GetGenericTypeDefinition() == typeof(Nullable<>) )
                    {
                        fieldType = Nullable.GetUnderlyingType(fieldType);
                    }
                    // Byte array fields are always written as empty arrays, so blob contents are
                    // never part of a snapshot. Restore also writes empty arrays back.
                    useGenericByteArray = ( fieldType == typeof ( byte[] ) );

                    var value = useGenericByteArray 
                                ? new byte[0] // Workaround to avoid problems saving/loading BLOBs
                                : field.GetValue(entity, null);
                    if ( fieldType.IsGenericType &&
                         fieldType.GetGenericTypeDefinition() == typeof ( Nullable<> ) &&
                         value == null )
                    {
                        // Workaround to be able to restore null foreign keys
                        value = int.MaxValue;
                    }

                    fieldValues.Add(value);
                }

                // The values line up with the columns because both loops enumerate columns.Keys of
                // the same dictionary.
                table.Rows.Add(fieldValues.ToArray());
            }

            return table;
        }

        #endregion

        #region Snapshot Restoring

        /// <summary>
        /// Overwrites the database with the snapshot at 'path'. Every row is inserted again and
        /// gets a new identity, and foreign keys are translated through _identityMappings.
        /// </summary>
        public void Restore(string path)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(path);

            // Empty the database
            EntityJanitor.Purge(_cn);

            // A dictionary to map source identities to new identities
            // when the xml is saved it is not guaranteed to have the 
            // same identities and the restoring process has to take
            // care of the identity translations.
            _identityMappings = 
                new Dictionary<Type, Dictionary<int, int>>();
            
            // Some relationships are circular and cannot be restored 
            // while iterating entities in and order. Save not to be
            // updated in the first loop and apply after all entities
            // have been inserted
            _foreignKeysRequiringUpdate =
                new Dictionary<Type, List<PropertyInfo>>();

            // Iterate by type on the entities
            for (int index = 0; index < EntityJanitor.TypesByDependency.Length; index++)
            {
                Type entityType = EntityJanitor.TypesByDependency[index];
                // The entry exists before Save runs. Save therefore counts types earlier in the
                // order as already restored when it sorts its foreign keys, and defers keys to
                // this type itself.
                _identityMappings[entityType] = new Dictionary<int, int>();
                _foreignKeysRequiringUpdate[entityType] = new List<PropertyInfo>();

                foreach (DataTable table in ds.Tables)
                {
                    if (table.TableName == entityType.FullName)
                    {
                        Save ( entityType, table );
                        // Only the first table with a matching name is restored. A type with no
                        // table keeps empty entries, and the second pass still visits it.
                        break;
                    }
                }
            }

            // This pass runs only after every type has been inserted, so the deferred foreign keys
            // can find their target mappings.
            foreach (Type entityType in EntityJanitor.TypesByDependency)
            {
                this.Update(entityType);
            }
        }

        /// <summary>
        /// Iterate through all the rows in the datatable corresult to the
        /// given entityType and save them to the database.
        /// </summary>
        /// <param name="entityType">The type of the entities to restore</param>
        /// <param name="table">The table with the definition of the entities</param>
        private void Save(Type entityType, DataTable table)
        {
            Dictionary<int, int> identities = _identityMappings[entityType];

            VaultEntity entity = Activator.CreateInstance(entityType) as VaultEntity;
            entity.Connection = _cn;
            Type targetType;

            // Remove foreign keys that reference dependencies that have still to be restored.
            // The update process for these entities will take care of assigning the correct
            // foreign key for the entity.
            foreach (PropertyInfo foreignKey in entity.ForeignKeys.Keys)
            {
                targetType = entity.ForeignKeys[foreignKey];
                if (!_identityMappings.ContainsKey(targetType) || targetType == entityType)
                {
                    _foreignKeysRequiringUpdate[entityType].Add(foreignKey);
                }
            }
            
            foreach (DataRow row in table.Rows)
            {
                // The same entity instance is reused for every row. Initialize resets it before it
                // is filled.
                entity.Initialize();

                FillEntityFromDataRow(row, entity);                

                // Update the known foreign keys to the corresponding 'new' identities
                foreach (PropertyInfo foreignKey in entity.ForeignKeys.Keys)
                {
                    if (!_foreignKeysRequiringUpdate[entityType].Contains(foreignKey))
                    {
                        UpdateForeignKey(entity, foreignKey);
                    }
                }
  
                // The identity from the file becomes the mapping key. If two rows share an old
                // identity, the later one overwrites the mapping.
                int oldIdentity = entity.ID;
                // Saving the entity with  int.MinValue forces the insertion 
                // query to be created
                entity.ID = int.MinValue;

                identities[oldIdentity] = entity.Save();
            }
        }

        /// <summary>
        /// Some entities and updated after being thir rows have been saved.
        /// This is the case with the foreign keys that have been previously
        /// restored but not the relationship and therefore could not be included
        /// in the initial insert query.
        /// </summary>
        /// <param name="entityType"></param>
        private void Update(Type entityType)
        {
            VaultEntity entity =
                Activator.CreateInstance(entityType) as VaultEntity;
            entity.Connection = _cn;
            // Reads back every stored row of the type and saves each one, even when the type has
            // no deferred keys.
            List<VaultEntity> entities = _cn.FindAll(entity);

            foreach (VaultEntity retrieved in entities)
            {
                // Update the previously unknown foreign keys
                foreach (PropertyInfo foreignKey in _foreignKeysRequiringUpdate[entityType])
                {
                    this.UpdateForeignKey(retrieved, foreignKey);
                }
               
                // Save the entity to the database
                retrieved.Save();
            }
        }

        /// <summary>
        /// Transfers the values in each row of a data table to an entity
        /// </summary>
        /// <param name="row">The row in the data table</param>
        /// <param name="entity">The entity that will be filled based on the row's values</param>
        private void FillEntityFromDataRow(DataRow row, VaultEntity entity)
        {
            if (row == null)
                return;

            PropertyInfo property = null;
            object value;

            foreach (DataColumn column in row.Table.Columns)
            {
                property = null;
                if (entity.FieldInfoByName.TryGetValue(column.ColumnName, out property))
                {
                    value = row[column];
                    // Converting DBNull to null lets nullable properties take the value and keeps
                    // the parse branches below away from null.
                    if (value.GetType() == typeof(DBNull)) value = null;

                    // This conversion is needed since the restore xml file will return
                    // every value as string. Try to map the string into the value
                    // expected as per the target entity's property definition.
                    if (property.PropertyType != column.DataType)
                    {
                        // Conversion to numeric could fail if the column returned a
                        // dbnull value when trying to convert to string. In that case
                        // check that value is not null before trying to convert it
                        if (property.PropertyType == typeof(int) || 
                            ( property.PropertyType == typeof ( Nullable<int> ) && value != null ) )
                        {
                            // The XML gives strings. A null value for a plain int property makes
                            // int.Parse throw.
                            value = int.Parse(value as string);
                        }
                        else if (property.PropertyType == typeof(long))
                        {
                            value = long.Parse(value as string);
                        }
                        else if (property.PropertyType == typeof(Guid))
                        {
                            value = new Guid(value as string);
                        }
                        else if (property.PropertyType == typeof(Byte[]))
                        {
                            // Blob properties are always restored as empty arrays, to match the
                            // capture side.
                            value = new byte[0];
                        }
                        else if (property.PropertyType == typeof(bool))
                        {
                            value = bool.Parse(value as string);
                        }
                    }

                    // Set the value on the target entity
                    property.SetValue(entity, value, null);
                }
            }
        }

        private void UpdateForeignKey(VaultEntity entity, PropertyInfo foreignKey)
        {
            // Need to know what kind of entities this FK refers to
            Type targetType = entity.ForeignKeys[foreignKey];
            // The result is null when the property value is null or is not an int.
            int? oldIdentity = foreignKey.GetValue(entity, null) as int?;
            int newIdentity;

            // int.MaxValue is used to represent null since FK are never negative.
            if (oldIdentity == int.MaxValue)
            {
                // Assign a null value
                foreignKey.SetValue(entity, null, null);
                return;

            }

            // int.MinValue represents a not initialized foreign key
            // if there are no entities of the required type stored in
            // the db the value of the field will be int.MinValue
            if (oldIdentity.HasValue && oldIdentity != int.MinValue)
            {
                // Throws KeyNotFoundException if the snapshot holds an identity for which no row
                // of the target type was restored.
                newIdentity = _identityMappings[targetType][oldIdentity.Value];
                foreignKey.SetValue(entity, newIdentity, null);
            }
        }
        #endregion
    }
}
