using Seagull.Framework.Utility;
using Seagull.Librarian.Core.DataAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// Provides methods to retrieve and configure a Vault's workflow, which consists
    /// of a collection of states.
    /// </summary>
    public class Workflow : IWorkflow
    {
        /// <summary>
        /// The highest enumeration a state may have.
        /// </summary>
        private const int MaxStateID = 31; // State enumeration is stored internally as a string of bits; the number of bits is the number of states.

        /// <summary>
        /// Enumeration and sort index of a state that is no longer in use.
        /// </summary>
        private const int FileStateUnused = -1;

        /// <summary>
        /// Returns the states in this workflow, ordered by their sort index.
        /// </summary>
        public ReadOnlyCollection<FileState> GetStates()
        {
            /*
             * Each state has two IDs at the database level: a primary key that only
             * identifies the row, and an enumeration (0 to 31) that is used by the
             * rest of the system. A state that is no longer in use has its
             * enumeration and sort index set to -1; revisions may still reference
             * its row through the primary key.
             */
            
            List<FileState> states = new List<FileState>();

            try
            {
               using(VaultConnection cn = new VaultConnection())
               {
                  FileStateEntity entity = GenericEntity<FileStateEntity>.Create(cn);
                  List<FileStateEntity> fileStateEntities = entity.FindAll();

                  //pregenerate states to make the array the correct size
                  foreach(FileStateEntity fileState in fileStateEntities)
                  {
                     // This first pass only sizes the list so the second pass can assign by sort
                     // index, which may come in any order from FindAll.
                     if(fileState.Enumeration != FileStateUnused) //don't add states marked with -1, these are states that are no longer in use
                        states.Add(null);
                  }

                  //generate states
                  foreach(FileStateEntity fileState in fileStateEntities)
                  {
                     if(fileState.Enumeration != FileStateUnused)//don't load states marked with -1, these are states that are no longer in use
                     {
                        ulong mask = (ulong)fileState.AllowedPreviousStates;
                        List<int> allowedPreviousStates = new List<int>();

                        // Bits 0 through 31 are tested, one per possible enumeration; a bit set
                        // above MaxStateID in the stored mask is never reported.
                        for(int v = 0; v <= MaxStateID; v++)
                        {
                           ulong value = WorkflowSupport.GetEnumerationBit(v);
                           // A state is listed as an allowed predecessor only when its own bit is
                           // set in the mask, so a mask of 0 yields an empty array.
                           if((mask & value) == value)
                              allowedPreviousStates.Add(v);
                        }

                        // This runs one revision query per state, so loading the list costs a
                        // query for each in-use state.
                        bool inUse = IsFileStateInUse(fileState);

                        FileState s = new FileState(fileState.Name, fileState.Enumeration, fileState.Published, fileState.AllowOnAddOrCheckIn, fileState.DefaultOnAddOrCheckIn, inUse, allowedPreviousStates.ToArray());
                        // Sort indexes of in-use states must run 0..n-1 with no gaps or repeats; a
                        // gap leaves a null in the list and an index at or past the count throws
                        // ArgumentOutOfRangeException.
                        states[fileState.SortIndex] = s;
                     }
                  }                  
               }               

            }
            catch(Exception e)
            {
                // Exceptions are shown (when the setting is on) and then rethrown unchanged, so
                // callers still see the original failure.
                HandleException(e);
                throw;
            }

            return new System.Collections.ObjectModel.ReadOnlyCollection<FileState>(states);
        }

        /// <summary>
        /// Gets whether any state in this workflow is published.
        /// </summary>
        public bool HasPublishedWorkflowState
        {
            get
            {
                // NOTE: Ordering does not matter in this situation.
                foreach (var state in GetStates())
                {
                    if (state.Published)
                        return true;
                }

                return false;
            }
        }

        private void AddFileState(VaultConnection cn, List<FileState> newFileStates, out Dictionary<int, int> enumerationMap)
        {
            enumerationMap = new Dictionary<int, int>();

            foreach (FileState fileState in newFileStates)
            {
                FileStateEntity entity = GenericEntity<FileStateEntity>.Create(cn);
                List<FileStateEntity> states = entity.FindAll();
                // The new state is placed after every in-use row FindAll returns; retired rows
                // are not counted.
                int sortIndex = states.FindAll(s => s.Enumeration != FileStateUnused).Count;

                entity.Name = fileState.Name;

                // A name clash counts only if the matching row is still in use; a retired row with
                // the same name does not block reuse of the name.
                if (entity.Find("Name") != int.MinValue && entity.Enumeration != FileStateUnused)
                    throw new VaultException(string.Format(Properties.Resources.ErrorStateExists, fileState.Name), VaultException.Code.StateAlreadyExists);

                // A retired row with this name keeps its revisions; the new state gets its own row.
                if (entity.FileStateID != int.MinValue)
                {
                    entity = GenericEntity<FileStateEntity>.Create(cn);
                    entity.Name = fileState.Name;
                }

                // The lowest enumeration not held by any row is picked; retired rows all hold -1,
                // so their old numbers become free again.
                int enumeration = GetNextStateEnum(cn);

                // Enumerations index bits of a 32-slot mask, so a 33rd state is rejected here.
                if (enumeration > MaxStateID)
                    throw new VaultException(Properties.Resources.ErrorStateMaxedOut, VaultException.Code.StateMaxedOut);

                entity.Enumeration = enumeration;
                entity.SortIndex = sortIndex;
                entity.Published = fileState.Published;
                entity.AllowOnAddOrCheckIn = fileState.AllowedOnCheckIn;
                entity.DefaultOnAddOrCheckIn = fileState.DefaultOnCheckIn;

                entity.Save();

                // Maps the caller's temporary Id to the real enumeration; a repeated temporary Id
                // makes Add throw ArgumentException.
                enumerationMap.Add(fileState.Id, entity.Enumeration);
            }
        }

        private void DeleteFileStates(VaultConnection cn, List<int> stateIDs, out Dictionary<int, int> enumerationToPrimaryKeyMap)
        {
            enumerationToPrimaryKeyMap = new Dictionary<int, int>();
            foreach(int stateID in stateIDs)
            {
                FileStateEntity entity = GenericEntity<FileStateEntity>.Create(cn);
                entity.Enumeration = stateID;
                entity.Find("Enumeration");

                // Find leaves FileStateID at int.MinValue when no row matches the enumeration.
                if(entity.FileStateID == int.MinValue)
                    throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);

                // Recorded before the enumeration is wiped, because afterwards the row can no
                // longer be found by enumeration for remapping.
                enumerationToPrimaryKeyMap.Add(stateID, entity.FileStateID); // mapping the enumeration to its database PKID prior to wiping out the enumeration's database entry to simplify remapping states later on.

                //To mark this state as no longer in use, the Enumeration (0 to 31) is replaced with -1. This does NOT touch the revisions that reference this state's row.
                entity.Enumeration = FileStateUnused; // -1
                entity.SortIndex = FileStateUnused; // -1

                entity.Save();
            }
        }

        private void UpdateFileStates(VaultConnection cn, List<FileState> fileStatesToUpdate)
        {
            foreach(FileState fileState in fileStatesToUpdate)
            {
                int enumeration = fileState.Id;

                FileStateEntity entity_by_enumeration = GenericEntity<FileStateEntity>.Create(cn);

                entity_by_enumeration.Enumeration = enumeration;
                entity_by_enumeration.Find("Enumeration");

                if(entity_by_enumeration.FileStateID == int.MinValue)
                    throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);

                FileStateEntity entity_with_appropriate_primary_key = null;

                if(StringUtility.EqualInvariantCultureIgnoreCase(entity_by_enumeration.Name, fileState.Name))
                {
                    entity_with_appropriate_primary_key = entity_by_enumeration;
                }
                else
                {
                    // Modifying the name of the state is allowed and will not 
                    // change the enumeration.
                    // A renamed state gets a new row in the database with the
                    // same enumeration and sort index; the old row is marked
                    // as no longer in use.


                    FileStateEntity entity_old = GenericEntity<FileStateEntity>.Create(cn);
                    // The new row takes over the same enumeration and sort index, so other states'
                    // allowed-previous masks stay valid.
                    entity_old.Enumeration = enumeration;
                    entity_old.SortIndex = entity_by_enumeration.SortIndex;

                    // The old row keeps its primary key and its revisions until RemapStateID below
                    // moves them to the new row.
                    entity_by_enumeration.Enumeration = FileStateUnused;
                    entity_by_enumeration.SortIndex = FileStateUnused;
                    entity_by_enumeration.Save();

                    entity_with_appropriate_primary_key = entity_old;
                }

                entity_with_appropriate_primary_key.Name = fileState.Name;
                entity_with_appropriate_primary_key.AllowOnAddOrCheckIn = fileState.AllowedOnCheckIn;
                entity_with_appropriate_primary_key.DefaultOnAddOrCheckIn = fileState.DefaultOnCheckIn;
                entity_with_appropriate_primary_key.Published = fileState.Published;

                ulong mask = 0;
                foreach (int previousStateID in fileState.AllowedPreviousStates)
                {
                    ulong bit = WorkflowSupport.GetEnumerationBit(previousStateID);
                    mask |= bit;
                }

                // The mask is stored as a signed long; bit 31 set still fits, and the cast back to
                // ulong on read restores the same bits.
                entity_with_appropriate_primary_key.AllowedPreviousStates = (long)mask;

                entity_with_appropriate_primary_key.Save();

                // Items referencing the old row are moved to the new one.
                if (entity_with_appropriate_primary_key.FileStateID != entity_by_enumeration.FileStateID)
                    RemapStateID(cn, entity_by_enumeration.FileStateID, entity_with_appropriate_primary_key.FileStateID);
            }
        }

        /// <summary>
        /// The ordering of the states in this collection is presumed to be correct on set. If ordering has been
        /// modified, requesting the collection again will reflect those changes.
        /// </summary>
        private void SetFileStateOrder(VaultConnection cn, IEnumerable<int> stateIds)
        {
            // Get the FileStates. This includes those that have a SortIndex of -1.
            FileStateEntity entity = GenericEntity<FileStateEntity>.Create(cn);
            List<FileStateEntity> states = entity.FindAll();

            int sortIndex = 0;

            foreach(int enumeration in stateIds)
            {
                for(int i = 0; i < states.Count; ++i)
                {
                    FileStateEntity state = states[i];
                    if(state.Enumeration == enumeration)
                    {
                        // Moves the matching state to position sortIndex; an enumeration with no
                        // row is skipped but still advances sortIndex.
                        states.Remove(state);
                        states.Insert(sortIndex, state);
                        break;
                    }
                }

                ++sortIndex;
            }

            sortIndex = 0; // Reset to reset SortIndexes.
            foreach(FileStateEntity state in states)
            {
                // Retired rows stay in the list but take no index, so in-use states are numbered
                // 0..n-1 in list order.
                if(state.Enumeration != FileStateUnused) // Skip states no longer in use
                {
                    state.SortIndex = sortIndex;
                    state.Save();
                    ++sortIndex;
                }
            }
        }

		public void SetFileState(string fileName, int stateId, string comment)
		{
            VaultItem transactionProperties = new VaultItem();
            transactionProperties.Comment = comment;
            SetFileState(fileName, stateId, transactionProperties, null);
		}

        /// <summary>
        /// Applies the specified state to a file or a directory.
        /// </summary>
        /// <param name="fileName">Extended FileName of the Item. This is a fully qualified path, optionally followed by '?' and a date, a transaction (t5) or a revision (r2 or 2).</param>
        /// <param name="stateId">The enumeration of the state to be applied to the file or directory.</param>
        /// <param name="transactionProperties">The properties for a new revision.</param>
        /// <param name="requestedProperties">The properties to return in the event the response needs to contain a revision.</param>
        /// <returns>VaultItem representing the new revision when requestedProperties is given; otherwise null.</returns>
        public VaultItem SetFileState(string fileName, int stateId, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            VaultItem newRevision = null;

            try
            {
                int enumeration = stateId;
                VString vs = new VString(fileName);

                using (VaultConnection cn = new VaultConnection())
                {
                    cn.BeginTransaction();
                    RepositoryItem item = RepositoryItem.GetItem(cn, vs.Item, false);

                    if (item == null)
                        throw new VaultException(string.Format(Properties.Resources.ErrorItemNotFound, vs.Item), VaultException.Code.FileNotFound);

                    // Only a revision option selects a specific revision; a date or transaction
                    // option is ignored and the latest revision (-1) is used.
                    int? version = vs.OptionType == VString.VStringOptionType.Revision ? (int?)vs.Revision : null;

                    RepositoryRevision rev = item.GetRevision(version == null ? -1 : version.Value);

                    // A revision with no state may move to any state; the allowed-previous check
                    // applies only when a current state exists.
                    if (rev != null && rev.State != null)
                    {
                        FileStateEntity fileState = GenericEntity<FileStateEntity>.Create(cn);
                        fileState.Enumeration = enumeration;
                        fileState.Find("Enumeration");

                        if (fileState.FileStateID == int.MinValue)
                            throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);

                        ulong bitMask = (ulong)fileState.AllowedPreviousStates;
                        ulong rule = WorkflowSupport.GetEnumerationBit(rev.State.Enumeration);
                        // For example, moving from state 2 needs bit 2 set in the target's mask;
                        // otherwise the move is refused and the transaction is not committed.
                        if ((bitMask & rule) == 0)
                            throw new VaultException(Properties.Resources.ErrorStateNotAllowed, VaultException.Code.StateNotAllowed);
                    }

                    // pass in true so that a new revision will be created
                    item.SetWorkflowState(stateId, version, transactionProperties, true);

                    // build the newRevision VaultItem if it was requested
                    // (only valid with new revisions)                    
                    if (requestedProperties != null)
                        newRevision = VaultItemBuilder.Build(item.Location, requestedProperties);

                    // The state change and the built revision are committed together; an exception
                    // before this leaves nothing saved.
                    cn.Commit();
                }
            }
            catch (Exception e)
            {
                HandleException(e);
                throw;
            }

            return newRevision;
        }

        private void SetAllowedPreviousStates(VaultConnection cn, int stateID, IEnumerable<int> allowedStates)
        {
            int enumeration = stateID;

            FileStateEntity entity = GenericEntity<FileStateEntity>.Create(cn);
            entity.Enumeration = enumeration;
            entity.Find("Enumeration");

            if(entity.FileStateID == int.MinValue)
                throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);

            ulong bitMask = 0;
            foreach(int stateEnum in allowedStates)
            {
                ulong value = WorkflowSupport.GetEnumerationBit(stateEnum);
                bitMask |= value;
            }

            entity.AllowedPreviousStates = (long)bitMask;
            entity.Save();
        }

        private bool IsFileStateInUse(FileStateEntity state)
        {
            ItemRevisionEntity entity = GenericEntity<ItemRevisionEntity>.Create(state.Connection);
            entity.StateID = state.FileStateID;
            List<ItemRevisionEntity> revisions = entity.FindAll("StateID");
            return revisions.Count != 0;
        }

        private int GetNextStateEnum(VaultConnection cn)
        {
            FileStateEntity fileState = GenericEntity<FileStateEntity>.Create(cn);
            List<FileStateEntity> states = fileState.FindAll();

            Dictionary<int, object> enums = new Dictionary<int, object>();
            foreach(FileStateEntity state in states)
                enums[state.Enumeration] = null;

            int i;
            // Stops at the first integer with no row, e.g. rows 0,1,3 give 2.
            for(i = 0; enums.ContainsKey(i); ++i)
            {
            }

            return i;
        }

        private void RemapFileStateIDs(VaultConnection cn, Dictionary<int, int> fileStatesToMap, Dictionary<int, int> enumerationToPrimaryKey, bool workflowDeleted)
        {
            //remap the states
            foreach(KeyValuePair<int, int> remappedState in fileStatesToMap)
            {
                // Throws KeyNotFoundException if the key was not among the deleted states, because
                // only deletions fill this map.
                int oldStateID = enumerationToPrimaryKey[remappedState.Key]; // Key is the enumeration of a deleted state.
                int newStateID;

                if(workflowDeleted)
                {
                    // When the whole workflow is deleted, revisions are left with no state
                    // (int.MinValue) instead of a replacement.
                    newStateID = int.MinValue;
                }
                else
                {
                    FileStateEntity fileState = GenericEntity<FileStateEntity>.Create(cn);
                    fileState.Enumeration = remappedState.Value; // Value is a state enumeration (amongst the set of enumerations still in use) to which such revisions should be transferred.
                    fileState.Find("Enumeration");
                    if(fileState.FileStateID == int.MinValue)
                        throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);

                    newStateID = fileState.FileStateID;
                }

                RemapStateID(cn, oldStateID, newStateID);
            }
        }

        private void RemapStateID(VaultConnection cn, int oldStateID, int newStateID)
        {
            //remap the states in the current revision
            ItemEntity item = GenericEntity<ItemEntity>.Create(cn);
            item.StateID = oldStateID;
            List<ItemEntity> items = item.FindAll("StateID");
            foreach(ItemEntity entity in items)
            {
                entity.StateID = newStateID;
                entity.Save();
            }

            //remap the states in past revisions
            ItemRevisionEntity revision = GenericEntity<ItemRevisionEntity>.Create(cn);
            revision.StateID = oldStateID;
            List<ItemRevisionEntity> revisions = revision.FindAll("StateID");
            foreach(ItemRevisionEntity entity in revisions)
            {
                entity.StateID = newStateID;
                entity.Save();
            }
        }

        public void UpdateWorkflow(WorkflowChange workflowChange)
        {
            if(workflowChange == null || !workflowChange.HasChanges)
                return;

            try
            {
                using (VaultConnection cn = new VaultConnection())
                {
                    cn.BeginTransaction();

                    Dictionary<int, int> enumerationToPrimaryKeyMap = null; // Maps a state enumeration to be deleted to the primary key associated with that enumeration, since the enumeration is wiped when the state is deleted.

                    // Deletion runs first so freed enumerations can be reused by the states added
                    // next.
                    if (workflowChange.FileStatesToDelete != null && workflowChange.FileStatesToDelete.Count > 0)
                        DeleteFileStates(cn, workflowChange.FileStatesToDelete, out enumerationToPrimaryKeyMap);

                    Dictionary<int, int> addStatesEnumerationMap = null; //map a temporary enumeration in the FileStatesToAdd to the real enumeration in the database
                    if (workflowChange.FileStatesToAdd != null && workflowChange.FileStatesToAdd.Count > 0)
                    {
                        AddFileState(cn, workflowChange.FileStatesToAdd, out addStatesEnumerationMap);
                        foreach (FileState newState in workflowChange.FileStatesToAdd)
                        {
                            // Temporary Ids are replaced with real enumerations before the
                            // previous-state masks are saved, since masks use real bit positions.
                            newState.Id = addStatesEnumerationMap[newState.Id];
                            newState.UpdateAllowedPreviousStates(addStatesEnumerationMap); //update the new state's AllowedPreviousStates, too!
                            SetAllowedPreviousStates(cn, newState.Id, newState.AllowedPreviousStates);
                        }
                    }

                    if (workflowChange.FileStatesToUpdate != null && workflowChange.FileStatesToUpdate.Count > 0)
                    {
                        if (addStatesEnumerationMap != null && addStatesEnumerationMap.Count > 0) //we might have changed the temporary IDs to real ones, so update accordingly
                        {
                            foreach (FileState state in workflowChange.FileStatesToUpdate)
                            {
                                state.UpdateAllowedPreviousStates(addStatesEnumerationMap);
                            }
                        }

                        UpdateFileStates(cn, workflowChange.FileStatesToUpdate);
                    }

                    //if states were deleted and new states were added, we need to remap from the temporary id (in fileStatesToMap) to the
                    //new permanent ID from calls above
                    if (workflowChange.FileStatesToMap != null && workflowChange.FileStatesToMap.Count > 0)
                    {
                        Dictionary<int, int> realFileStatesToMap = null;
                        if (addStatesEnumerationMap != null && addStatesEnumerationMap.Count > 0)
                        {
                            //yes, new states were added
                            realFileStatesToMap = new Dictionary<int, int>();
                            foreach (KeyValuePair<int, int> remappedState in workflowChange.FileStatesToMap)
                            {
                                int newId;
                                // A mapping target may name a newly added state by its temporary
                                // Id; any other value is taken as an existing enumeration.
                                if (addStatesEnumerationMap.TryGetValue(remappedState.Value, out newId))
                                    realFileStatesToMap.Add(remappedState.Key, newId);
                                else
                                    realFileStatesToMap.Add(remappedState.Key, remappedState.Value);
                            }
                        }
                        else
                        {
                            //no, no new states - just use what the users sent us
                            realFileStatesToMap = workflowChange.FileStatesToMap;
                        }

                        // If FileStatesToMap is given without deletions, the primary key map is
                        // null and this call throws.
                        RemapFileStateIDs(cn, realFileStatesToMap, enumerationToPrimaryKeyMap, workflowChange.WorkflowDeleted);
                    }

                    // Ordering runs last so it sees the rows added, renamed or retired above.
                    if (workflowChange.FileStatesOrder != null && workflowChange.FileStatesOrder.Count > 0)
                        SetFileStateOrder(cn, workflowChange.FileStatesOrder);

                    cn.Commit();
                }
            }
            catch (Exception e)
            {
                HandleException(e);
                throw;
            }
        }

        private void HandleException(Exception ex)
        {
            Properties.Settings s = new Properties.Settings();
            // Messages show only when the setting is on; the box blocks the calling thread until
            // closed.
            if (s.ShowExceptionMessages)
            {
                string caption = "Workflow Interface Library";
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(ex.Message);
                sb.Append("\n\n");
                sb.Append(ex.StackTrace);
                MessageBox.Show(sb.ToString(), caption);
            }
        }
    }
}
