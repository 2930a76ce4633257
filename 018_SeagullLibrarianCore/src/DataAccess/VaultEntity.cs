using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Base class of all entities mapped to tables of the vault database.
	/// </summary>
	internal abstract class VaultEntity
	{
		#region Members

		private static Type[] _entityTypes = null;
		private static Dictionary<Type, VaultEntityInfo> _entityInfoByType = new Dictionary<Type, VaultEntityInfo>();

		private VaultConnection _connection;
		private VaultEntityInfo _entityInfo;
		private List<PropertyInfo> _selectedForWhere = new List<PropertyInfo>();

		#endregion

		#region Construction

		protected VaultEntity()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// All non-abstract entity types declared in this assembly.
		/// </summary>
		[VaultNonField]
		public static Type[] EntityTypes
		{
			get
			{
				if (_entityTypes == null)
				{
					List<Type> types = new List<Type>();
					// Only the first module of this assembly is searched, for concrete subclasses.
					Module main = Assembly.GetExecutingAssembly().GetModules(false)[0];
					Type[] allTypes = main.FindTypes(Module.FilterTypeName, "*");
					foreach (Type t in allTypes)
					{
						if (t.IsSubclassOf(typeof(VaultEntity)) && !t.IsAbstract)
						{
							types.Add(t);
						}
					}
					_entityTypes = types.ToArray();
				}
				return _entityTypes;
			}
		}

		[VaultNonField]
		public static Dictionary<Type, VaultEntityInfo> InfoByEntity
		{
			get { return _entityInfoByType; }
		}

		[VaultNonField]
		public PropertyInfo[] FieldInfo
		{
			get { return EntityInfo.Fields; }
		}

		[VaultNonField]
		public Dictionary<string, PropertyInfo> FieldInfoByName
		{
			get { return EntityInfo.FieldsByName; }
		}

		/// <summary>
		/// Value of the primary key
		/// </summary>
		[VaultNonField]
		public int ID
		{
			// Throws if the primary key is an int? that holds null.
			get { return (int)PrimaryKey.GetValue(this, null); }
			set { PrimaryKey.SetValue(this, value, null); }
		}

		[VaultNonField]
		public PropertyInfo PrimaryKey
		{
			get { return EntityInfo.PrimaryKey; }
		}

		[VaultNonField]
		public Dictionary<PropertyInfo, Type> ForeignKeys
		{
			get { return EntityInfo.ForeignKeys; }
		}

		[VaultNonField]
		public string TableName
		{
			get { return EntityInfo.TableName; }
		}

		[VaultNonField]
		public VaultConnection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		[VaultNonField]
		public VaultEntityInfo EntityInfo
		{
			get
			{
				if (_entityInfo == null)
				{
					Type t = GetType();
					InitializeInfo(t);
					// Lock because the type table is static and shared between threads.
					lock (_entityInfoByType)
					{
						_entityInfo = _entityInfoByType[t];
					}
				}
				return _entityInfo;
			}
		}

		/// <summary>
		/// Fields used in the where clause of the next operation
		/// </summary>
		[VaultNonField]
		public List<PropertyInfo> SelectedForWhere
		{
			get { return _selectedForWhere; }
		}

		#endregion

		#region Methods

		public static VaultEntityInfo GetEntityInfo(Type t)
		{
			InitializeInfo(t);
			VaultEntityInfo info;
			lock (_entityInfoByType)
			{
				// Returns null if no entry exists for the type.
				_entityInfoByType.TryGetValue(t, out info);
			}
			return info;
		}

		public static void InitializeInfo(Type entityType)
		{
			lock (_entityInfoByType)
			{
				if (!_entityInfoByType.ContainsKey(entityType))
				{
					_entityInfoByType.Add(entityType, new VaultEntityInfo(entityType));
				}
			}
		}

		public int Save()
		{
			return Connection.Save(this);
		}

		/// <summary>
		/// Deletes the entities matching the given fields. Nothing is deleted if no fields are given.
		/// </summary>
		public int Delete(params string[] whereFields)
		{
			// No fields means no where clause, so nothing is deleted instead of the whole table.
			if (whereFields.Length == 0)
				return 0;

			SelectForWhere(whereFields);
			return Connection.Delete(this);
		}

		/// <summary>
		/// Finds the entity referenced by the given foreign key of this entity.
		/// </summary>
		public T FindOwner<T>(string foreignKey) where T : VaultEntity, new()
		{
			T owner = default(T);
			PropertyInfo pi = EntityInfo.FieldsByName[foreignKey];
			object value = pi.GetValue(this, null);
			// A nullable key left empty gives null here; an int key set to int.MinValue is still
			// looked up.
			if (value != null)
			{
				owner = Connection.FindByID<T>((int)value);
			}
			return owner;
		}

		/// <summary>
		/// Finds all entities whose given foreign key references this entity.
		/// </summary>
		public List<T> FindAssociated<T>(string foreignKey) where T : VaultEntity, new()
		{
			T entity = new T();
			entity.Connection = Connection;
			// Clears the probe's keys to the unset marker before the single where field is set.
			entity.Initialize();
			PropertyInfo pi = entity.EntityInfo.FieldsByName[foreignKey];
			pi.SetValue(entity, ID, null);
			entity.SelectForWhere(foreignKey);
			return Connection.FindAll<T>(entity);
		}

		public void SelectForWhere(params string[] whereFields)
		{
			// Replaces, not appends to, the previous where selection; an unknown field name throws
			// KeyNotFoundException.
			SelectedForWhere.Clear();
			foreach (string field in whereFields)
			{
				PropertyInfo pi = FieldInfoByName[field];
				SelectedForWhere.Add(pi);
			}
		}

		/// <summary>
		/// Resets the where selection, the primary key and the non-nullable foreign keys.
		/// </summary>
		public void Initialize()
		{
			_selectedForWhere.Clear();
			// int.MinValue marks the key as unset; RegisterDeleted also skips this value.
			ID = int.MinValue;
			foreach (PropertyInfo pi in ForeignKeys.Keys)
			{
				if (pi.PropertyType == typeof(int))
				{
					pi.SetValue(this, int.MinValue, null);
				}
			}
		}

		#endregion
	}
}
