using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Diagnostics;
using Seagull.BtSystem.Support;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Librarian.Core
{
    internal class Repository
    {
        #region Members

        internal static CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            set { _cultureInfo = value; }
        }
        private static CultureInfo _cultureInfo;

        #endregion

        #region Constructors

        static Repository()
        {
#if !Lightning
            try
            {
                var settings = new Properties.Settings();
                if (!String.IsNullOrEmpty(settings.AutoSnapshotPath))
                {
                    using (var cn = new VaultConnection())
                    {
                        var s = new Snapshot(cn);
                        s.Capture(settings.AutoSnapshotPath);
                    }
                }
            }
            catch { }
#endif
        }

        #endregion

        #region GetDirectoryListing

        /// <summary>
        /// Gets a collection of items that correspond to children of specified directory path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="requestedProperties"></param>
        /// <param name="fileFilter">Function that filters files to be included</param>
        /// <param name="folderFilter">Function that filters folders to be included</param>
        /// <param name="types"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        internal static List<VaultItem> GetDirectoryListing(VString path, IEnumerable<VaultItem.Property> requestedProperties, Filter.Test fileFilter, Filter.Test folderFilter, ChildType types, bool recursive)
        {
            using (var cn = CreateConnection())
            {
                var nodes = RepositoryNode.GetChildren(cn, path.Item, types, recursive);
                return nodes != null ? new VaultItemProcessBuilder(requestedProperties).Build(nodes, new Filter.Test((i) => (i.Entity.IsVisible) ? fileFilter.test(i) : Filter.TestResult.Deny), new Filter.Test((i) => (i.Entity.IsVisible) ? folderFilter.test(i) : Filter.TestResult.Deny)) : new List<VaultItem>();
            }
        }

        #endregion

        #region GetFileHistory

        /// <summary>
        /// Gets a list of items representing the revision history of the given file path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="requestedProperties"></param>
        /// <param name="revisionsOnly"></param>
        /// <returns></returns>
        public static ReadOnlyCollection<VaultItem> GetFileHistory(VString path, IEnumerable<VaultItem.Property> requestedProperties, bool revisionsOnly)
        {
            List<VaultItem> results = new List<VaultItem>();
            var builder = new VaultItemProcessBuilder(requestedProperties);
            using (var cn = CreateConnection())
            {
                var item = RepositoryItem.GetItem(cn, path.Item);
                if (item == null)
                {
                    throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, path.Item), VaultException.Code.FileNotFound);
                }
                if (revisionsOnly)
                {
                    var revisions = item.GetRevisionHistory();
                    results = builder.Build(revisions);
                }
                else
                {
                    var transactions = item.GetTransactionHistory();
                    results = builder.Build(transactions);
                }
            }
            return new ReadOnlyCollection<VaultItem>(results);
        }

        #endregion

        #region Get

        /// <summary>
        /// Gets a vault item corresponding to the item path and criteria provided.
        /// Raises an exception if the criteria cannot be matched.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="requestedProperties"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public static VaultItem Get(VString path, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
        {
            using (var cn = CreateConnection())
            {
                var location = RepositoryNode.GetLocation(cn, path.Item);

                var locationFound = false;
                if (location != null)
                {
                    locationFound = true;

                    // match additional criteria

                    if (criteria != null)
                    {
                        // if a directory is expected, ensure that directory was found

                        if (criteria.ContainsKey(VaultItem.Property.IsDirectory) && location.Entity.IsDirectory != criteria.IsDirectory)
                        {
                            locationFound = false;
                        }

                        // if a visible file is expected, ensure that node is visible

                        if (criteria.ContainsKey(VaultItem.Property.IsDeleted))
                        {
                            if (location.Entity.IsDeleted != criteria.IsDeleted)
                            {
                                locationFound = false;
                            }
                            if (!criteria.IsDeleted && !location.Entity.IsVisible)
                            {
                                locationFound = false;
                            }
                        }
                    }
                }

                if (!locationFound)
                {
                    VaultException.Code exceptionCode = (criteria != null && !criteria.IsDirectory) ? VaultException.Code.IsDirectory : VaultException.Code.FileOrDirectoryNotFound;
                    throw new VaultException(String.Format(Properties.Resources.ErrorLocationNotFound, path.Item), exceptionCode);
                }

                if (location.Entity.IsDirectory)
                {
                    var response = VaultItemBuilder.Build(location, requestedProperties);
                    return response;
                }
                else
                {
                    RepositoryItem item = location.Item;
                    if (item == null)
                    {
                        throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, path.Item), VaultException.Code.FileNotFound);
                    }

                    if (path.OptionType != VString.VStringOptionType.Unknown)
                    {
                        criteria = criteria == null ? new VaultItem() : new VaultItem(criteria);
                        switch (path.OptionType)
                        {
                            case VString.VStringOptionType.Date:
                                break;
                            case VString.VStringOptionType.Revision:
                                criteria.Revision = path.Revision;
                                break;
                            case VString.VStringOptionType.Transaction:
                                criteria.Transaction = path.Transaction;
                                break;
                        }
                    }

                    // get solicited item

                    var response = Get(item, requestedProperties, criteria);
                    return response;
                }
            }
        }


        public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
        {
            using (var cn = CreateConnection())
            {
                RepositoryItem item = RepositoryItem.GetItem(cn, itemID);
                if (item == null)
                {
                    throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, itemID.ToString()), VaultException.Code.FileNotFound);
                }
                return Get(item, requestedProperties, criteria);
            }
        }

        private static VaultItem Get(RepositoryItem item, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
        {
            if (criteria != null)
            {
                if (criteria.ContainsKey(VaultItem.Property.IsPublished) && criteria.IsPublished)
                {
                    var revision = item.GetLastPublishedRevision();
                    if (revision == null)
                    {
                        throw new VaultException(Properties.Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
                    }
                    return VaultItemBuilder.Build(revision, requestedProperties);
                }
                else if (criteria.ContainsKey(VaultItem.Property.Revision))
                {
                    var revision = item.GetRevision(criteria.Revision);
                    if (revision == null)
                    {
                        throw new VaultException(Properties.Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
                    }
                    return VaultItemBuilder.Build(revision, requestedProperties);
                }
                else if (criteria.ContainsKey(VaultItem.Property.Transaction))
                {
                    var transaction = item.GetTransaction(criteria.Transaction);
                    if (transaction == null)
                    {
                        throw new VaultException(Properties.Resources.ErrorTransactionNotFound, VaultException.Code.TransactionNotFound);
                    }
                    return VaultItemBuilder.Build(transaction, requestedProperties);
                }
                // All else must be the head revision
            }

            return VaultItemBuilder.Build(item.Location, requestedProperties);
        }

        #endregion

        #region Put

        /// <summary>
        /// Inserts a revision at the given path with the properties defined. Intermediate paths are 
        /// created if they do not exist. The inserted revision  fills in any empty properties 
        /// using the previous revision as a template, or defaults where no template exists.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="transactionProperties">User name and modified time
        /// are examples of supported transaction properties.
        /// These properties override the default username and timestamp otherwise
        /// assigned by the Atlas filesystem.</param>
        /// <param name="flags">When ThrowIfFileExists is set, this function fails if a visible file already exists at the given path.</param>
        /// <param name="requestedProperties"></param>
        /// <returns>The resulting item, or null when no properties are requested</returns>
        public static VaultItem Put(VString path, VaultItem transactionProperties, PutFlags flags, IEnumerable<VaultItem.Property> requestedProperties)
        {
            // permission checks

            bool isAdd = (path.OptionType == VString.VStringOptionType.Unknown) && transactionProperties.ContainsKey(VaultItem.Property.Bytes);
            if (isAdd)
            {
                // user is changing file contents
                SecuritySupport.ValidatePermission(SecurityPermission.FileRevise);
            }
            bool isUpdateComment = (path.OptionType == VString.VStringOptionType.Transaction) && transactionProperties.ContainsKey(VaultItem.Property.Comment);
            if (isUpdateComment)
            {
                // user is changing the comment on an existing transaction
                SecuritySupport.ValidatePermission(SecurityPermission.FileEditComment);
            }
            ValidateTransactionProperties(transactionProperties);

            // preprocess item properties

            VaultItem response = null;

            if (NodeString.IsRoot(path.Item))
            {
                throw new VaultException(Properties.Resources.ErrorInvalidRevisionRoot, VaultException.Code.InvalidOperation);
            }

            string comment = null;
            if (transactionProperties.ContainsKey(VaultItem.Property.Comment))
            {
                comment = transactionProperties.Comment;
            }

            byte[] fileData = null;
            byte[] previewData = null;
            if (isAdd)
            {
                fileData = transactionProperties.FileData;
                if (transactionProperties.ContainsKey(VaultItem.Property.Preview))
                {
                    previewData = transactionProperties.PreviewData;
                }
                else
                {
                    previewData = new byte[] { };
                }
            }

            // apply item to repository

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();

                // if mode is to throw an error if file path is in use, do it

                RepositoryItem item = null;
                if ((flags & PutFlags.ThrowIfFileExists) != 0)
                {
                    item = RepositoryItem.GetItem(cn, path.Item);
                    if (item != null && (item.Location.Entity.IsVisible && !item.Location.Entity.IsDeleted))
                    {
                        throw new VaultException(String.Format(Properties.Resources.ErrorLocationFileExists, path.Item), VaultException.Code.FileAlreadyExists);
                    }
                }

                // if we don't already have an item by that path, get or create one

                if (item == null)
                {
                    item = RepositoryItem.GetItem(cn, path.Item, true);
                    if (item == null)
                    {
                        throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, path.Item), VaultException.Code.FileNotFound);
                    }
                }

                if (isUpdateComment)
                {
                    if (!String.IsNullOrEmpty(comment))
                    {
                        RepositoryTransaction transaction = RepositoryTransaction.GetTransaction(item, path.Transaction);
                        transaction.Entity.Comment = comment;
                        transaction.Entity.Save();
                    }
                }
                else if (isAdd)
                {
                    // determine file state (if any)

                    int? stateID = null;
                    if (transactionProperties.ContainsKey(VaultItem.Property.State) && !String.IsNullOrEmpty(transactionProperties.State))
                    {
                        FileStateEntity state = GenericEntity<FileStateEntity>.Create(cn);
                        state.Name = transactionProperties.State;
                        state.Find(new string[] { "Name" });
                        if (state.FileStateID == Int32.MinValue)
                        {
                            throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);
                        }
                        if (!state.AllowOnAddOrCheckIn)
                        {
                            throw new VaultException(Properties.Resources.ErrorStateNotAllowed, VaultException.Code.StateNotAllowed);
                        }
                        stateID = state.FileStateID;
                    }

                    // get property(ies) that requires locked file, to insert atomically

                    bool isLocked = transactionProperties.ContainsKey(VaultItem.Property.Locked) && transactionProperties.Locked;

                    // insert or update a revision

                    RepositoryRevision revision = item.AddRevision(fileData, transactionProperties, previewData, stateID, isLocked);

                    if (revision != null && requestedProperties != null)
                    {
                        response = VaultItemBuilder.Build(revision, requestedProperties);
                    }
                }
                else
                {
                    int? revisionID = null;
                    if (path.OptionType == VString.VStringOptionType.Revision)
                    {
                        RepositoryRevision revision = RepositoryRevision.GetRevision(item, path.Revision);
                        if (revision == null)
                        {
                            throw new VaultException(Properties.Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
                        }
                        revisionID = revision.Entity.RevisionID;
                    }

                    item.RecordTransaction(TransactionType.AddComment, transactionProperties, revisionID);

                    if (requestedProperties != null)
                    {
                        response = VaultItemBuilder.Build(item.Location, requestedProperties);
                    }
                }

                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Permissions

        public static string GetPermissions(VString path)
        {
            using (var cn = CreateConnection())
            {
                var location = RepositoryNode.GetLocation(cn, path.Item);
                return location != null ? location.GetPermissions() : String.Empty;
            }
        }

        public static void SetPermissions(VString path, string permissions)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.Admin);
            if (path.OptionType != VString.VStringOptionType.Unknown)
            {
                throw new VaultException("SetPermissions does not support revision, transaction, or date paths.", VaultException.Code.InvalidPath);
            }

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var location = RepositoryNode.GetLocation(cn, path.Item);
                location.SetPermissions(permissions);
                cn.Commit();
            }
        }

        #endregion

        #region Drafts

        public static int EnableDraft(VString path)
        {
            using (var cn = CreateConnection())
            {
                RepositoryItem item = RepositoryItem.GetItem(cn, path.Item);
                if (item == null)
                {
                    throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, path.Item), VaultException.Code.FileNotFound);
                }
                item.EnableDraft(true);
                return item.Entity.ItemID;
            }
        }

        #endregion

        #region Update

        /// <param name="path">Must contain a revision number.</param>
        /// <param name="data"></param>
        public static void Update(VString path, byte[] data)
        {
            if (path.OptionType != VString.VStringOptionType.Revision)
            {
                throw new VaultException(Properties.Resources.ErrorRevisionNumberUnspecified, VaultException.Code.InvalidOperation);
            }
            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var item = RepositoryItem.GetItem(cn, path.Item);
                if (item == null)
                {
                    throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, path.Item), VaultException.Code.FileNotFound);
                }
                var revision = item.GetRevision(path.Revision);
                if (revision == null)
                {
                    throw new VaultException(Properties.Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
                }
                revision.Update(data);
                cn.Commit();
            }
        }

        #endregion

        #region Delete

        public static VaultItem Delete(VString path, VaultItem transactionProperties, DeleteFlags flags, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.FileEditLocation);

            ValidateTransactionProperties(transactionProperties);

            VaultItem response = null;
            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var recursive = (flags & DeleteFlags.Recursive) != 0 ? true : false;
                var deletedNode = RepositoryNode.Delete(cn, path.Item, transactionProperties, recursive);

                if (requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(deletedNode, requestedProperties);
                }
                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Undelete

        public static VaultItem Undelete(VString path, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.FileEditLocation);

            ValidateTransactionProperties(transactionProperties);

            VaultItem response = null;
            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var undeletedNode = RepositoryNode.Undelete(cn, path.Item, transactionProperties);

                if (requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(undeletedNode, requestedProperties);
                }
                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Rename

        /// <summary>
        /// Moves the file from the old path to the new path. Intermediate paths are created if they
        /// do not exist. Renaming a file does not move any other files (e.g. file revisions or folders).
        /// </summary>
        /// <param name="oldPath">Path and name of the file that will be moved.</param>
        /// <param name="newPath">Path and name of the moved file.</param>
        /// <param name="transactionProperties">User name and modified time
        /// are examples of supported transaction properties.
        /// These properties override the default username and timestamp otherwise
        /// assigned by the Atlas filesystem.</param>
        /// <returns></returns>
        public static VaultItem Rename(VString oldPath, VString newPath, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.FileEditLocation);

            ValidateTransactionProperties(transactionProperties);

            VaultItem response = null;

            if (NodeString.IsRoot(oldPath.Item))
            {
                throw new VaultException(Properties.Resources.ErrorInvalidRenameRoot, VaultException.Code.InvalidOperation);
            }

            if (oldPath.Item.EqualInvariantCulture(newPath.Item))
            {
                throw new VaultException(Properties.Resources.ErrorInvalidRenameIdentical, VaultException.Code.InvalidOperation);
            }

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var renamedNode = RepositoryNode.Rename(cn, oldPath.Item, newPath.Item, transactionProperties);

                if (requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(renamedNode, requestedProperties);
                }
                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Copy

        public static VaultItem Copy(VString sourcePath, VString destinationFolder, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.FileRevise);

            ValidateTransactionProperties(transactionProperties);

            VaultItem response = null;

            if (NodeString.IsRoot(sourcePath.Item))
            {
                throw new VaultException(Properties.Resources.ErrorInvalidCopy, VaultException.Code.InvalidOperation);
            }

            if (sourcePath.Item.EqualInvariantCulture(destinationFolder.Item))
            {
                throw new VaultException(Properties.Resources.ErrorInvalidCopy, VaultException.Code.InvalidOperation);
            }

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var copiedNode = RepositoryNode.Copy(cn, sourcePath.Item, destinationFolder.Item, transactionProperties);

                if (requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(copiedNode, requestedProperties);
                }
                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Rollback

        public static VaultItem Rollback(VString path, VaultItem transactionProperties, int? stateId, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.FileRevise);

            ValidateTransactionProperties(transactionProperties);

            VaultItem response = null;
            if (path.OptionType != VString.VStringOptionType.Revision)
            {
                throw new VaultException(Properties.Resources.ErrorRevisionNumberUnspecified, VaultException.Code.InvalidOperation);
            }

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                RepositoryItem item = RepositoryItem.GetItem(cn, path.Item);
                if (item == null)
                {
                    throw new VaultException(String.Format(Properties.Resources.ErrorItemNotFound, path.Item), VaultException.Code.FileNotFound);
                }

                // check state before doing anything

                if (stateId != null)
                {
                    FileStateEntity state = GenericEntity<FileStateEntity>.Create(cn);
                    state.Enumeration = stateId.Value;
                    state.Find(new string[] { "Enumeration" });
                    if (state.FileStateID == Int32.MinValue)
                    {
                        throw new VaultException(Properties.Resources.ErrorStateNotFound, VaultException.Code.StateNotFound);
                    }
                    if (!state.AllowOnAddOrCheckIn)
                    {
                        throw new VaultException(Properties.Resources.ErrorStateNotAllowed, VaultException.Code.StateNotAllowed);
                    }
                    item.SetWorkflowState(state.Enumeration, null, transactionProperties, false);
                }

                RepositoryRevision newRevision = item.Rollback(path.Revision, transactionProperties);
                if (newRevision != null && requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(newRevision, requestedProperties);
                }
                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Create Directory

        public static VaultItem CreateDirectory(VString path, IEnumerable<VaultItem.Property> requestedProperties)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.FileEditLocation);

            VaultItem response = null;

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();
                var location = RepositoryNode.GetDirectory(cn, path.Item, true, false);
                if (location != null)
                {
                    if (location.Entity.IsVisible)
                    {
                        if (!location.Entity.IsDeleted)
                        {
                            String message = String.Format(Properties.Resources.ErrorLocationDirectoryExists, path.Item);
                            throw new VaultException(message, VaultException.Code.DirectoryAlreadyExists);
                        }
                    }
                    else
                    {
                        location.Unhide();
                    }
                }
                else
                {
                    location = RepositoryNode.GetDirectory(cn, path.Item, true, true);
                    if (location == null)
                    {
                        throw new VaultException(String.Format(Properties.Resources.ErrorLocationNotCreated, path.Item), VaultException.Code.DirectoryCreateFailed);
                    }
                }

                // make sure directory is not marked as deleted 

                location.Undelete();

                if (requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(location, requestedProperties);
                }
                cn.Commit();
            }
            return response;
        }

        #endregion

        #region Purge

        public static void Purge(VString path)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.Admin);

            using (var cn = new VaultConnection())
            {
                cn.BeginTransaction();
                var location = RepositoryNode.GetLocation(cn, path.Item);
                if (location == null) throw new VaultException(String.Format(Properties.Resources.ErrorLocationNotFound, path.Item), VaultException.Code.FileNotFound);
                location.Remove();
                cn.Commit();
            }
        }

        public static void PurgeDeleted()
        {
            SecuritySupport.ValidatePermission(SecurityPermission.Admin);

            using (var cn = new VaultConnection())
            {
                cn.BeginTransaction();
                RepositoryNode.RemoveDeleted(cn);
                cn.Commit();
            }
        }

        public static void PurgeAll()
        {
            SecuritySupport.ValidatePermission(SecurityPermission.Admin);

            using (var cn = new VaultConnection())
            {
                cn.BeginTransaction();
                EntityJanitor.Purge(cn);
                cn.Commit();
            }
        }

        #endregion

        #region Capture

        public static void Capture(string xmlFile)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.Admin);

            using (var cn = new VaultConnection())
            {
                cn.BeginTransaction();
                var x = new Snapshot(cn);
                x.Capture(xmlFile);
                cn.Commit();
            }
        }

        #endregion

        #region Restore

        public static void Restore(string xmlFile)
        {
            SecuritySupport.ValidatePermission(SecurityPermission.Admin);

            using (var cn = new VaultConnection())
            {
                cn.BeginTransaction();
                var x = new Snapshot(cn);
                x.Restore(xmlFile);
                cn.Commit();
            }
        }

        #endregion

        #region Exists

        public static bool Exists(VString path, VaultItem criteria, bool showDeleted = false)
        {
            using (var cn = CreateConnection())
            {
                if (criteria != null)
                {
                    VaultItem item = null;
                    try
                    {
                        item = Get(path, null, criteria);
                    }
                    catch { }
                    return (item != null);
                }
                else
                {
                    RepositoryNode location = RepositoryNode.GetLocation(cn, path.Item);
                    if (location == null || (!showDeleted && location.Entity.IsDeleted) || !location.Entity.IsVisible)
                    {
                        return false;
                    }
                    if (!location.Entity.IsDirectory)
                    {
                        RepositoryItem item = RepositoryItem.GetItem(location);
                        if (item == null)
                        {
                            return false;
                        }

                        if (path.OptionType == VString.VStringOptionType.Revision)
                        {
                            var revision = RepositoryRevision.GetRevision(item, path.Revision);
                            if (revision == null)
                            {
                                return false;
                            }
                        }
                        else if (path.OptionType == VString.VStringOptionType.Transaction)
                        {
                            var transaction = RepositoryTransaction.GetTransaction(item, path.Transaction);
                            if (transaction == null)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
        }


        #endregion

        #region Lock

        public static VaultItem Lock(VString path, bool setLocked, int? revisionNumber, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
        {
            if (setLocked)
            {
                SecuritySupport.ValidatePermission(SecurityPermission.FileRevise);
            }
            ValidateTransactionProperties(transactionProperties);

            VaultItem response = null;

            if (NodeString.IsRoot(path.Item))
            {
                throw new VaultException(Properties.Resources.ErrorInvalidLockRoot, VaultException.Code.InvalidOperation);
            }

            using (var cn = CreateConnection())
            {
                cn.BeginTransaction();

                var location = RepositoryNode.GetFileLocation(cn, path.Item, false, false);
                if (location == null || location.Entity.IsDeleted || !location.Entity.IsVisible)
                {
                    throw new VaultException(String.Format(Properties.Resources.ErrorLocationNotFound, path.Item), VaultException.Code.FileNotFound);
                }

                if (revisionNumber != null)
                {
                    RepositoryItem item = RepositoryItem.GetItem(location, false);
                    if (item == null || revisionNumber != item.HeadRevision.Entity.RevisionNumber)
                    {
                        throw new VaultException(Properties.Resources.ErrorItemModified, VaultException.Code.FileModified);
                    }
                }

                var user = RepositoryUser.GetCurrentUser(cn);

                location.Lock(user, setLocked, true, transactionProperties);

                if (requestedProperties != null)
                {
                    response = VaultItemBuilder.Build(location, requestedProperties);
                }

                cn.Commit();
            }

            return response;
        }

        #endregion

        #region Connect


        /// <summary>
        /// Refreshes the vault connection settings and opens a connection to verify them.
        /// </summary>
        public static void Connect()
        {
            VaultProvider.RefreshConnection();
            using (var cn = CreateConnection())
            {
                // no-op
            }
        }

        public static string GetConnectionString()
        {
            using (var cn = CreateConnection())
            {
                return cn.DbConnection.ConnectionString;
            }
        }

        private static VaultConnection CreateConnection()
        {
            var cn = new VaultConnection();
            cn.TransactionCompleting += new EventHandler(cn_TransactionCompleting);
            return cn;
        }

        private static void cn_TransactionCompleting(object sender, EventArgs e)
        {
#if !Lightning
            var settings = new Properties.Settings();
            if (settings.ValidateTransactions)
            {
                ValidateDataIntegrity(sender as VaultConnection);
            }
#endif
        }

        private static void ValidateTransactionProperties(VaultItem transactionProperties)
        {
            // permission checks

            bool isUpdateUser = (transactionProperties != null) && transactionProperties.ContainsKey(VaultItem.Property.UserName);
            bool isUpdateModified = (transactionProperties != null) && transactionProperties.ContainsKey(VaultItem.Property.ModifiedTime);
            if (isUpdateUser || isUpdateModified)
            {
                // user is spoofing either transaction user or modified time
                SecuritySupport.ValidatePermission(SecurityPermission.Admin);
            }
        }

        private static void ValidateDataIntegrity(VaultConnection cn)
        {
#if !Lightning
            var tests = new TestDbIntegrity(cn);
            if (!tests.Run())
            {
                var failure = new StringBuilder("Database integrity test(s) failed:\n");
                foreach (ITestable failedTest in tests.Failed)
                {
                    failure.AppendLine();
                    failure.Append(failedTest.GetType());
                    failure.Append(": ");

                    var parameters = failedTest.GetParameters();
                    bool first = false;
                    foreach (var key in parameters.Keys)
                    {
                        if (first)
                        {
                            failure.Append(", ");
                        }
                        else
                        {
                            first = true;
                        }
                        failure.Append(key);
                        failure.Append("={");
                        failure.Append(parameters[key]);
                        failure.Append("}");
                    }
                }
                throw new VaultException(failure.ToString());
            }
#endif
        }

        #endregion
    }
}
