/*
 * Reads, once per entity type, the reflection metadata the data layer needs: the table name from
 * VaultTableAttribute, and the primary key, plain fields and foreign keys from property
 * attributes. The constructor does all the work. The public properties only return what it
 * computed, and the dictionaries they expose are the live instances.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
   /// <summary>
   /// Contains static meta information about a subclass of GenericEntity.
   /// </summary>
   class VaultEntityInfo
   {
      private PropertyInfo[] _fields;
      /// <summary>
      /// Holds every mapped property by name, the primary key included; Add throws on a repeated
      /// name.
      /// </summary>
      private Dictionary<string, PropertyInfo> _fieldsByName = new Dictionary<string, PropertyInfo>();
      private Dictionary<PropertyInfo, Type> _foreignKeys;
      /// <summary>
      /// Null when no property is marked VaultPrimaryKey; if several are marked, the last one
      /// GetProperties returns wins.
      /// </summary>
      private PropertyInfo _primaryKey;
      private string _tableName;
      private Type _type;

      #region Public Properties
      public PropertyInfo[] Fields
      {
         get { return _fields; }
      }

      public Dictionary<string, PropertyInfo> FieldsByName
      {
         get { return _fieldsByName; }
      }

      public Dictionary<PropertyInfo, Type> ForeignKeys
      {
         get { return _foreignKeys; }
      }

      public PropertyInfo PrimaryKey
      {
         get { return _primaryKey; }
      }

      public string TableName
      {
         get { return _tableName; }
      }

      public Type Type
      {
         get { return _type; }
      }
      #endregion

      #region Constructors
      public VaultEntityInfo(Type t)
      {
         _type = t;
         InitTableName();
         InitFieldInfo();
      }
      #endregion

      #region Private Member Functions
      /// <summary>
      /// Takes the first VaultTableAttribute declared on the type itself, ignoring base classes.
      /// For example, ItemBlobEntity maps to "LibItemBlobs", and a class without the attribute maps
      /// to its own name.
      /// </summary>
      private void InitTableName()
      {
         object[] attrs = _type.GetCustomAttributes(typeof(VaultTableAttribute), false);

         if (attrs.Length > 0)
         {
            VaultTableAttribute table = attrs[0] as VaultTableAttribute;

            _tableName = table.TableName;
         }
         else
         {
            _tableName = _type.Name;
         }
      } // InitTableName

      /// <summary>
      /// Sorts each public property. VaultNonField drops it and VaultPrimaryKey makes it the
      /// primary key. Any other attribute deriving from VaultKeyAttribute makes it a foreign key,
      /// which is also kept in Fields. The first matching attribute decides, because each branch
      /// breaks. For ItemTransactionEntity, TransactionID becomes PrimaryKey, and
      /// ParentTransactionID lands in both Fields and ForeignKeys, mapped to ItemTransactionEntity.
      /// </summary>
      private void InitFieldInfo()
      {
         List<PropertyInfo> fields = new List<PropertyInfo>();

         List<PropertyInfo> foreignKeys = new List<PropertyInfo>();

         PropertyInfo[] props = _type.GetProperties();

         foreach (PropertyInfo pi in props)
         {
            bool isField = true;
            bool isPrimaryKey = false;

            Attribute[] attrs = Attribute.GetCustomAttributes(pi);
            
            foreach (Attribute attr in attrs)
            {
               Type attrType = attr.GetType();

               if (attrType == typeof(VaultNonFieldAttribute))
               {
                  isField = false;
                  break;
               }

               // IsSubclassOf excludes VaultKeyAttribute itself, so only derived key attributes
               // count.
               if (attrType.IsSubclassOf(typeof(VaultKeyAttribute)))
               {
                  if (attrType == typeof(VaultPrimaryKeyAttribute))
                  {
                     isPrimaryKey = true;
                     break;
                  }
                  else
                  {
                     foreignKeys.Add(pi);
                     break;
                  }
               }
            }
            if (isField)
            {
               if (isPrimaryKey)
               {
                  _primaryKey = pi;
               }
               else
               {
                  fields.Add(pi);
               }
               _fieldsByName.Add(pi.Name, pi);
            }
         }

         _fields = fields.ToArray();

         _foreignKeys = new Dictionary<PropertyInfo, Type>();

         foreach (PropertyInfo pi in foreignKeys)
         {
            _foreignKeys[pi] = GetPrimaryKeyTable(pi);
         }
      }

      /// <summary>
      /// Returns the PrimaryKeyTable of the last VaultForeignKeyAttribute on the property, or null
      /// when its key attribute is some other VaultKeyAttribute subclass.
      /// </summary>
      private Type GetPrimaryKeyTable(PropertyInfo foreignKey)
      {
         object[] attrs = foreignKey.GetCustomAttributes(false);
         Type primaryKeyTable = null;

         foreach (Attribute attr in attrs)
         {
            VaultForeignKeyAttribute fk = attr as VaultForeignKeyAttribute;
            if (fk != null)
            {
               primaryKeyTable = fk.PrimaryKeyTable;
            }
         }

         return primaryKeyTable;
      }
      #endregion

   } // class VaultEntityInfo
} // namespace
