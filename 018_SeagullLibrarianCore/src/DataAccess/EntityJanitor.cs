using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Entity and database cleanup class
	/// </summary>
	internal class EntityJanitor
	{
		#region Members
		private static Type[] _typesByDependency = null;
		/// <summary>
		/// Types of entity tables sorted so that each type follows the types its foreign keys depend upon.
		/// </summary>
		public static Type[] TypesByDependency
		{
			// Lazy and unlocked, so two threads may both build the array; each build gives the
			// same content.
			get
			{
				//Don't like using a static initializer for performing initialization on VaultEntity objects
				//since it may cause deadlocks which seem to randomly occur. Haven't figured out why they might occur.
				if (_typesByDependency == null)
				{
					_typesByDependency = GetTypesByDependency();
				}
				return _typesByDependency;
			}
		}

		private VaultConnection _cn;
		private bool _performCleanup = false;
		/// <summary>
		/// Maps an entity type to the IDs of rows in its table that lost a referrer; the dictionary
		/// values are unused and only the keys matter.
		/// </summary>
		private Dictionary<Type, Dictionary<int, object>> _possibleOrphansByTable = new Dictionary<Type, Dictionary<int, object>>();
		private static Dictionary<Type, List<PropertyInfo>> _foreignKeysByPrimaryKeyTable = null;
		/// <summary>
		/// Static, so while Purge runs every janitor ignores deletions.
		/// </summary>
		private static bool _purging = false;

		#endregion

		#region Construction

		public EntityJanitor(VaultConnection cn)
		{
			_cn = cn;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Registers entities that have been deleted that might cause an orphan in another table due to
		/// foreign key reference.
		/// </summary>
		public void RegisterForCleanup(Type entityType)
		{
			// Only types registered here are tracked; calling again discards the IDs collected so
			// far for that type.
			_possibleOrphansByTable[entityType] = new Dictionary<int, object>();
		}

		/// <summary>
		/// Register a particular entity as deleted, and make note of orphan dependents if any.
		/// </summary>
		/// <param name="entity">Entity that was deleted</param>
		public void RegisterDeleted(VaultEntity entity)
		{
			// Purge deletes everything anyway, so orphan tracking is skipped.
			if (_purging)
				return;

			//Get rid of references to deleted entity type if found
			Dictionary<int, object> ids;
			// The deleted row itself can no longer be an orphan that needs deleting.
			if (_possibleOrphansByTable.ContainsKey(entity.GetType()))
			{
				ids = _possibleOrphansByTable[entity.GetType()];
				if (ids.ContainsKey(entity.ID))
				{
					ids.Remove(entity.ID);
				}
			}
			
			//Register all orphans reliant upon the deleted entity
			foreach (PropertyInfo pi in entity.ForeignKeys.Keys)
			{
				Type pkTable = entity.ForeignKeys[pi];
				// Self-references are skipped so a row never marks its own table.
				if (pkTable != entity.GetType())
				{
					if (_possibleOrphansByTable.ContainsKey(pkTable))
					{
						// Set even when the key value is empty, so Cleanup may run with nothing to
						// delete.
						this._performCleanup = true;
						object value = pi.GetValue(entity, null);
						// int.MinValue is the unset marker written by Initialize; a nullable key
						// left empty boxes to null.
						if (value != null && (int)value != int.MinValue)
						{
							ids = _possibleOrphansByTable[pkTable];
							//Putting value in hash table used because only one of each ID should exist in the hash
							ids[(int)value] = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Cleans up entries as deemed appropriate while monitoring deletions. Call when appropriate
		/// after entities are deleted and no longer needed. 
		/// </summary>
		public void Cleanup()
		{		
			//If there was nothing to cleanup, then return.
			if (!_performCleanup)
				return;

			//Initialize helper variables
			List<System.Reflection.PropertyInfo> foreignKeys;
			Dictionary<int, object> ids;
			List<int> idsToDelete;
			bool deleteOK;
			VaultEntity foreignReference;
			List<VaultEntity> result;
			VaultEntity entityReference;
			//Get types of tables that we've deleted entities from
			foreach (Type t in this._possibleOrphansByTable.Keys)
			{
				// Grab all the potential foreign keys referencing entity tables that we have deleted entities from
				foreignKeys = GetForeignKeys(t);
				//Grab the IDs of entities that we've deleted from that table
				ids = _possibleOrphansByTable[t];
				//Create a list of ID's in the below list for entities we need to delete as OK
				idsToDelete = new List<int>();
				
				//Go through all elements that we think are orphans
				foreach (int orphan in ids.Keys)
				{
					// An ID is deleted only when no foreign key in any table still points at it.
					deleteOK = true;
					//Check all tables with foreign keys for outstanding references
					foreach (System.Reflection.PropertyInfo pi in foreignKeys)
					{
						// Builds a probe entity of the referring table with only that foreign key
						// in its where clause.
						foreignReference = Activator.CreateInstance(pi.ReflectedType) as VaultEntity;
						foreignReference.Connection = _cn;
						pi.SetValue(foreignReference, orphan, null);
						foreignReference.SelectedForWhere.Add(pi);
						//Find all references in case there is more than one
						result = _cn.FindAll(foreignReference);
						if (result.Count > 0)
						{
							deleteOK = false;
							break;
						}
					}
					if (deleteOK)
					{
						idsToDelete.Add(orphan);
					}
				}

				//Delete IDs which we deemed to be orphans.
				if (idsToDelete.Count > 0)
				{
					// One instance is reused for every ID; the where list then holds the primary
					// key once for each ID deleted.
					entityReference = Activator.CreateInstance(t) as VaultEntity;
					foreach (int id in idsToDelete)
					{
						if (entityReference != null)
						{
							entityReference.ID = id;
							entityReference.SelectedForWhere.Add(entityReference.PrimaryKey);
							_cn.Delete(entityReference);
						}
					}
				}
				//Clean up orphan holder, as we have deleted those entities.
				this._possibleOrphansByTable[t].Clear();
			}
			this._performCleanup = false;
		}

		/// <summary>
		/// Purge all data in the database that is managed here.
		/// </summary>
		/// <param name="cn">Database Connection</param>
		public static void Purge(VaultConnection cn)
		{
			// The flag is not reset if a delete throws, leaving orphan tracking off.
			_purging = true;
			/* Delete in reverse order for dependencies. Why? Because primary key tables
			 * (tables pointed to by other tables) should be reference by other tables, deleted last since
			 * dependent entity's foreign key fields reference them, so deleting them will
			 * cause a constraint error.*/
			for (int i = TypesByDependency.Length - 1; i >= 0; i--)
			{
				Type t = TypesByDependency[i];
				VaultEntity entity = Activator.CreateInstance(t) as VaultEntity;
				entity.Connection = cn;
				List<VaultEntity> result = cn.FindAll(entity);
				// Every row is deleted by its own primary key.
				for (int j = result.Count - 1; j >= 0; j--)
				{
					VaultEntity deletee = result[j];
					deletee.Delete(deletee.PrimaryKey.Name);
				}
			}
			_purging = false;
		}

		/// <summary>
		/// Check if the Seagull Vault is empty.
		/// </summary>
		/// <param name="cn">Seagull Vault conneciton</param>
		/// <returns>True if the database contains no entries, else false.</returns>
		public static bool IsVaultEmpty(VaultConnection cn)
		{
			// Stops at the first table that has any row.
			foreach (Type t in VaultEntity.EntityTypes)
			{
				VaultEntity entity = Activator.CreateInstance(t) as VaultEntity;
				entity.Connection = cn;
				List<VaultEntity> result = cn.FindAll(entity);
				if (result.Count != 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Retrieves all foreign keys that reference a table as indicated by the entityType parameter
		/// </summary>
		/// <param name="entityType">Type of table that all collected foreign keys refer to</param>
		/// <returns>List of PropertyInfo objects which represent the found foreign keys</returns>
		private List<PropertyInfo> GetForeignKeys(Type entityType)
		{
			// The cache is static but built without a lock.
			if (_foreignKeysByPrimaryKeyTable == null)
				InitializeForeignKeys();

			return _foreignKeysByPrimaryKeyTable[entityType];
		}

		/// <summary>
		/// Iterates through all entities adding reference foreign keys to _foreignKeysByPrimaryKeyTable.
		/// </summary>
		private void InitializeForeignKeys()
		{
			_foreignKeysByPrimaryKeyTable = new Dictionary<Type, List<PropertyInfo>>();

			//Iterate through all entity types and initialize needed data structures.
			foreach (Type t in VaultEntity.EntityTypes)
			{
				VaultEntity.InitializeInfo(t);
			}

			//Now we add each type of primary key table to the dictionary object
			foreach (Type t in VaultEntity.InfoByEntity.Keys)
			{
				// Every known entity type gets a list, even an empty one, so the lookup in
				// GetForeignKeys finds the key for any type initialized here.
				_foreignKeysByPrimaryKeyTable[t] = new List<PropertyInfo>();
			}

			//Match each primary key table to a list of associated foreign keys that reference it.
			foreach (VaultEntityInfo entityInfo in VaultEntity.InfoByEntity.Values)
			{
				Type pkTable;
				foreach (PropertyInfo pi in entityInfo.ForeignKeys.Keys)
				{
					pkTable = entityInfo.ForeignKeys[pi];
					_foreignKeysByPrimaryKeyTable[pkTable].Add(pi);
				}
			}
		}

		/// <summary>
		/// Retrieves an array of Types which represent entities that are sorted by dependency.
		/// The purpose is to get a valid delete order when we want to clean up entities. This gives us a
		/// topological sort so that we can delete entities that form a tree without double checking
		/// to make sure that the reference still exists (since it may have been deleted by a different
		/// entity's deletion cleanup).
		/// </summary>
		/// <returns>Array of Types which represent entities sorted by dependency</returns>
		private static Type[] GetTypesByDependency()
		{
			//Iterate through all entity types and initialize needed data structures.
			foreach (Type t in VaultEntity.EntityTypes)
			{
				VaultEntity.InitializeInfo(t);
			}

			 /*Sort each element by dependency, if an element is dependent upon
			   an unsorted element, then that element is sorted first. Each element
			   is appended to the sorted list and removed from the unsorted list. */  
			List<Type> unsorted = new List<Type>();
			// Types come in assembly order; the sort only reorders them where a dependency
			// requires it.
			unsorted.AddRange(VaultEntity.EntityTypes);
			List<Type> sorted = new List<Type>();

			while (unsorted.Count > 0)
			{
				// SortDependencies always removes the type it is given, so the loop ends.
				Type t = unsorted[0];
				SortDependencies(t, unsorted, sorted);
			}

			return sorted.ToArray();
		}

		/// <summary>
		/// Recursive function that sorts entity types by dependency; every type that an entity
		/// depends upon through a non-nullable foreign key is sorted before the entity itself.
		/// </summary>
		/// <param name="entityType">Type of the entity that we are currently sorting</param>
		/// <param name="unsorted">List of unsorted types that this entity belongs to</param>
		/// <param name="sorted">List of sorted entries that results will be added to</param>
		private static void SortDependencies(Type entityType, List<Type> unsorted, List<Type> sorted)
		{
			VaultEntityInfo info = VaultEntity.InfoByEntity[entityType];
			//Check if the entity in question is dependent
			foreach (PropertyInfo pi in info.ForeignKeys.Keys)
			{
				// Only non-nullable int keys count; int? keys such as HeadRevisionID are left out,
				// which breaks cycles through nullable links.
				if (pi.PropertyType == typeof(int))
				{
					Type dependentType = info.ForeignKeys[pi];
					//If resoruce is dependent upon an unsorted resource, then we must sort that resource first before continuing
					if (dependentType != entityType && !sorted.Contains(dependentType))
					{
						SortDependencies(dependentType, unsorted, sorted);
					}
				}
			}

			//Move type to sorted list
			unsorted.Remove(entityType);
			sorted.Add(entityType);
		}
		#endregion
	}
}
