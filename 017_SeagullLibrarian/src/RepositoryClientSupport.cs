/*
 * Maps repository paths to local temporary files and keeps both sides in sync. Obtain downloads a
 * chosen revision, or the current user's draft copy, into a temp file. It records the repository
 * path → temp path pair in _fileSystemPaths and the fetched item properties in _properties, and
 * the lookup methods search these two dictionaries in either direction. Submit and the
 * check-out/check-in helpers hand this instance to operation objects, which call back into the
 * internal draft, permission and update helpers; most of these read _fileSystemPaths[path] or
 * _properties and so need a prior Obtain. Draft copies are kept per item ID in a shared local
 * folder. Virtual On* hooks let a subclass supply the user's answers, and Dispose deletes every
 * recorded temp file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Cryptography;

using Seagull.Services.SecuritySettings.Contracts;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Framework.Utility;
using Seagull.IO;
using Seagull.Librarian.Core;
using Seagull.Librarian.Properties;
using Support = Seagull.Librarian.Support;

namespace Seagull.Librarian
{
    /// <summary>
    /// Handles interaction between the calling application and Seagull.Librarian.
    /// </summary>
    public class RepositoryClientSupport : IDisposable
    {
        #region Types

        /// <summary>
        /// Kinds returned by GetPathType; Unknown covers null, empty and anything that is neither
        /// vault-prefixed, a ".lnk" name nor an absolute file URI.
        /// </summary>
        public enum PathType
        {
            File, Vault, Shortcut, Unknown
        }
        
        #endregion

        #region Fields

        /// <summary>
        /// The property set requested whenever a full item is fetched (DoObtainProperties,
        /// HasNewerRevision), so every VaultItem cached in _properties carries these fields and
        /// later code reads Revision, HeadRevision, IsPublished, ConnectionString, Path and ItemID
        /// from it.
        /// </summary>
        internal readonly VaultItem.Property[] CachedProperties = new VaultItem.Property[] 
        {
            VaultItem.Property.Path,
            VaultItem.Property.Name,
            VaultItem.Property.Properties,
            VaultItem.Property.ItemID,
            VaultItem.Property.Revision,
            VaultItem.Property.HeadRevision,
            VaultItem.Property.IsDeleted,
            VaultItem.Property.IsPublished,
            VaultItem.Property.ConnectionString,
            VaultItem.Property.LastWriteTime
        };

        /// <summary>
        /// One workflow instance, handed out by GetWorkflow for every vault path.
        /// </summary>
        private IWorkflow _workflow;

        /// <summary>
        /// Key is the vault path exactly as passed to Obtain, including any '?' suffix; value is
        /// the local temp file. Entries are added on first Obtain and removed only by Release.
        /// </summary>
        private Dictionary<string, string> _fileSystemPaths;
        /// <summary>
        /// Shares keys with _fileSystemPaths and holds the properties from the last successful
        /// download, so Revision describes the content of the temp file.
        /// </summary>
        private Dictionary<string, VaultItem> _properties;

        /// <summary>
        /// Static, so shared by all instances; built lazily by DraftDirectory and reset to null by
        /// ReReadDraftDirectory.
        /// </summary>
        private static string _draftDirectory;

        /// <summary>
        /// Set once cleanup has run, so temp files are not deleted a second time.
        /// </summary>
        private bool _disposed = false;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live dictionary rather than a copy, so internal callers see and change the
        /// same cache.
        /// </summary>
        internal Dictionary<string, VaultItem> Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// Clearing the cached folder makes the next DraftDirectory access recompute it from the
        /// environment.
        /// </summary>
        public static void ReReadDraftDirectory()
        {
            _draftDirectory = null;
        }

        #endregion

        #region Construction, destruction

        /// <summary>
        /// Both caches start empty; nothing is fetched from the vault until Obtain runs.
        /// </summary>
        public RepositoryClientSupport()
        {
            _workflow = new Workflow();

            _fileSystemPaths = new Dictionary<string, string>();
            _properties = new Dictionary<string, VaultItem>();
        }

        #endregion       

        #region Methods

        /// <summary>
        /// Convenience overload: no forced refresh, no user interaction, and prefers the last
        /// published revision.
        /// </summary>
        public string GetFileSystemPath(string path)
        {
            return GetFileSystemPath(path, false, false, true);
        }

        /// <summary>
        /// Vault paths are downloaded through Obtain, which can return null if the user cancelled.
        /// Shortcuts resolve to their target, and every other path, including Unknown or null, is
        /// returned unchanged.
        /// </summary>
        public string GetFileSystemPath(string path, bool doRefresh, bool allowInteraction, bool getPublished)
        {
            string fileSystemPath = null;

            switch (GetPathType(path))
            {
                case PathType.Vault:
                    fileSystemPath = Obtain(path, doRefresh, allowInteraction, getPublished);
                    break;
                case PathType.Shortcut:
                    fileSystemPath = SystemShortCut.GetRealFilePath(path);
                    break;
                default:
                    fileSystemPath = path;
                    break;
            }

            return fileSystemPath;
        }

        /// <summary>
        /// Reverse lookup that scans every cached pair for the vault path mapped to this temp file.
        /// The input is returned unchanged when nothing matches, so plain file paths pass straight
        /// through.
        /// </summary>
        public string GetFileName(string fileSystemPath)
        {
            foreach (string key in _fileSystemPaths.Keys)
            {
                string value = null;

                _fileSystemPaths.TryGetValue(key, out value);

                if (value == fileSystemPath)
                    return key;
            }
            
            return fileSystemPath;
        }

        /// <summary>
        /// A cached vault key resolves to the vault's own Path for that item, which drops a '?'
        /// suffix the key may carry. A temp file path resolves to its vault item's Path, or to the
        /// raw key when no properties were stored. Anything else comes back unchanged.
        /// </summary>
        public string GetDisplayPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            if (_properties.ContainsKey(path))
                return _properties[path].Path;

            foreach (string key in _fileSystemPaths.Keys)
            {
                string value = null;

                _fileSystemPaths.TryGetValue(key, out value);

                if (value == path)
                {
                    VaultItem item = null;

                    if (this.Properties.TryGetValue(key, out item) && item != null)
                        return item.Path;
                    else
                        return key;
                }
            }

            return path;
        }

        /// <summary>
        /// Returns the revision that was last downloaded, looked up by vault key or by temp file
        /// path. The result is 0 when the path is unknown or no properties were stored.
        /// </summary>
        public int GetObtainedRevisionNumber(string path)
        {
            if (_properties.ContainsKey(path))
                return _properties[path].Revision;

            foreach (string objKey in _fileSystemPaths.Keys)
            {
                string objValue = null;

                if (_fileSystemPaths.TryGetValue(objKey, out objValue))
                {
                    if (objValue == path)
                    {
                        VaultItem item;
                        Properties.TryGetValue(objKey, out item);

                        if (item == null)
                            return 0;
                        else
                            return item.Revision;
                    }
                }
            }
            
            return 0;

        }

        /// <summary>
        /// Returns the local temp path for a vault path, creating and filling it as needed, or null
        /// when the user cancelled or was shown a permission denial. Non-vault paths are returned
        /// unchanged.
        /// </summary>
        public string Obtain(string path, bool doRefresh, bool allowInteraction, bool getLastPublished)
        {
            string fileSystemPath = null;

            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return path;

            // A suffix of exactly "l" after '?' switches off the published-revision preference for
            // this call.
            string[] splitPath = path.Split('?');

            if (splitPath.Length == 2 && splitPath[1] == "l")
                getLastPublished = false;

            _fileSystemPaths.TryGetValue(path, out fileSystemPath);

            // An existing mapping means a temp file name was reserved earlier; whether it still
            // holds content is checked below.
            bool itemIsCached = !string.IsNullOrEmpty(fileSystemPath);

            if (!itemIsCached)
            {
                // First obtain: reserve a random temp file and give it the extension of the vault
                // name. For example ".../Label.btw?r2" is split to ".../Label.btw", whose last '.'
                // part "btw" gives tempFile + ".btw".
                string tempFilePath = TempFile.CreateRandomTempFile(null, null); ;

                splitPath = splitPath[0].Split('.');

                if (splitPath.Length > 1)
                {
                    try
                    {
                        fileSystemPath = tempFilePath + "." + splitPath[splitPath.Length - 1];
                        File.Move(tempFilePath, fileSystemPath);
                    }
                    catch
                    {
                        // If the rename fails, the extensionless temp file is used instead of
                        // failing the obtain.
                        fileSystemPath = tempFilePath;
                    }
                }
                else
                {
                    fileSystemPath = tempFilePath;
                }

                // The mapping is recorded before downloading because CreateTempFile and
                // CopyFromDraft look up the target file through _fileSystemPaths[path].
                _fileSystemPaths.Add(path, fileSystemPath);
            }
            else if (doRefresh)
            {
                // Cached and a refresh was requested: the download is skipped when the item no
                // longer exists. It is also skipped when no draft exists, the cached Revision
                // equals the server HeadRevision and the local file was written after the server
                // ModifiedTime.
                using (ScopedSecurityContext context = new ScopedSecurityContext())
                {
                    if (!Vault.Exists(path))
                        doRefresh = false;
                    else
                    {
                        VaultItem itemCached;
                        _properties.TryGetValue(path, out itemCached);

                        if (itemCached != null && !DraftExists(path))
                        {
                            VaultItem itemPublished =
                                Vault.Get(path, VaultItem.Property.HeadRevision, VaultItem.Property.ModifiedTime);

                            if (itemCached.Revision == itemPublished.HeadRevision)
                            {
                                DateTime cachedFileLastWriteTime = File.GetLastWriteTime(fileSystemPath);
                                if (cachedFileLastWriteTime > itemPublished.ModifiedTime)
                                    doRefresh = false;
                            }
                        }
                    }
                }
            }
            else if (!File.Exists(fileSystemPath))
            {
                // Cached with no refresh requested, but the local file has disappeared: download
                // again if the item still exists.
                using (ScopedSecurityContext context = new ScopedSecurityContext())
                {
                    if (Vault.Exists(path))
                        doRefresh = true;
                }
            }

            bool cancelled = false;
            // Downloads on the first obtain, or when doRefresh survived the checks above.
            if (!itemIsCached || doRefresh)
            {
                bool success = false;
                VaultItem item = null;

                using (ScopedSecurityContext context = new ScopedSecurityContext())
                {
                    // ObtainProperties picks the published or latest revision, may ask the user,
                    // and sets cancelled on a refusal or denial.
                    item = ObtainProperties(path, getLastPublished, allowInteraction, out cancelled);

                    if (item != null)
                    {
                        SecurityPermission permission;

                        // A denial cancels only when interaction is allowed. Otherwise success
                        // stays false, the temp file is deleted below, and cancelled remains
                        // false.
                        if (!HasOpenPermission(path, item.IsPublished, allowInteraction, out permission))
                        {
                            if (allowInteraction)
                            {
                                OnPermissionDenied(permission);

                                cancelled = true;
                            }
                        }
                        else
                        {
                            success = CreateTempFile(path, item);
                        }
                    }
                }

                // Properties are cached only after content was written, so _properties matches the
                // temp file. On failure the temp file is deleted but its mapping is kept.
                if (success)
                {
                    _properties[path] = item;
                }
                else
                {
                    File.Delete(_fileSystemPaths[path]);
                }
            }

            if (!cancelled)
                return fileSystemPath;
            else
                return null;
        }

        /// <summary>
        /// Deletes the temp file and drops both cache entries; paths never obtained are ignored.
        /// </summary>
        public void Release(string path)
        {
            string fileSystemPath;
            _fileSystemPaths.TryGetValue(path, out fileSystemPath);

            if (!string.IsNullOrEmpty(fileSystemPath))
            {
                File.Delete(fileSystemPath);

                _fileSystemPaths.Remove(path);  
                _properties.Remove(path);   
            }
        }

        /// <summary>
        /// Saves through SubmitOperation (new revision) or SaveDraftOperation. checkedOut receives
        /// whether the operation left the item locked.
        /// </summary>
        public bool Submit(string path, string fileSystemPath, IntPtr parent, SubmitType submitType, ref bool checkedOut)
        {
            bool saveAsRevision = true;

            if (!Exists(path))
                submitType = SubmitType.Revision;  // For now at least always save a first revision

            switch (submitType)
            {
                case SubmitType.Revision:
                    saveAsRevision = true;
                    break;
                case SubmitType.Draft:
                    saveAsRevision = false;
                    break;
                // Prompt: a Yes from the dialog saves a revision and any other answer saves a
                // draft. With prompting disabled a draft is saved. Ticking DontAskAgain stores
                // prompting as disabled for later calls.
                case SubmitType.Prompt:
                    if (IsPromptForCheckInEnabled())
                    {
                        PromptForCheckInForm promptForCheckInForm = new PromptForCheckInForm();

                        saveAsRevision = (promptForCheckInForm.ShowDialog(new WindowWrapper(parent)) == DialogResult.Yes);

                        if (promptForCheckInForm.DontAskAgain)
                            SetPromptForCheckInEnabled(false);
                    }
                    else
                    {
                        saveAsRevision = false;
                    }
                    break;
            }

            bool success = false;

            RepositoryClientOperation operation;

            if (!saveAsRevision)
                operation = new SaveDraftOperation(this, path, parent);
            else
                operation = new SubmitOperation(this, path, fileSystemPath, parent);

            success = operation.Execute();
            checkedOut = operation.IsItemLocked;

            return success;
        }

        /// <summary>
        /// Undeletes the item first, then uploads the local file's bytes. An empty fileSystemPath
        /// only undeletes.
        /// </summary>
        public void Update(string path, string fileSystemPath)
        {
            Vault.Undelete(path, null);

            if (!string.IsNullOrEmpty(fileSystemPath))
            {
                byte[] contents = null;
                
                if(!string.IsNullOrEmpty(fileSystemPath))
                    contents = File.ReadAllBytes(fileSystemPath);

                string updatePath;

                string[] splitPath = path.Split('?');

                // Without a suffix, the upload targets the revision recorded at download time:
                // ".../A.btw" with cached Revision 4 becomes ".../A.btw?r4". A path never obtained
                // returns after the undelete without uploading.
                if (splitPath.Length == 1)
                {
                    VaultItem item;
                    _properties.TryGetValue(path, out item);

                    if (item == null)
                        return;

                    updatePath = path + "?r" + item.Revision;
                }
                else
                {
                    updatePath = path;
                }

                Vault.Update(updatePath, contents);
            }
        }

        /// <summary>
        /// Checks, before saving, whether the obtained item was moved, deleted or belongs to
        /// another vault connection, consulting the On* hooks. It returns false to abort the save
        /// and may rewrite fullLibrarianPath, setting it to an empty string on the
        /// connection-changed and SaveAs branches.
        /// </summary>
        public bool ValidateCurrentProperties(ref string fullLibrarianPath, bool addingRevision)
        {
            VaultItem item;
            _properties.TryGetValue(fullLibrarianPath, out item);

            // Items not obtained through this instance have nothing to validate.
            if (item == null)
                return true;

            bool vaultChanged = !StringUtility.EqualInvariantCultureIgnoreCase(item.ConnectionString, Vault.GetConnectionString());

            // Only the keys matter here: they select which properties Vault.Get returns.
            VaultItem itemCriteria = new VaultItem();
            itemCriteria[VaultItem.Property.Path] = null;
            itemCriteria[VaultItem.Property.IsDeleted] = null;
            VaultItem newProperties = null;

            if (!vaultChanged)
            {
                try
                {
                    // Same vault: look the item up by ItemID, so a moved or renamed item is still
                    // found. A failed or empty lookup is treated as valid.
                    newProperties = Vault.Get(item.ItemID, itemCriteria.Keys);
                }
                catch
                {
                }

                if (newProperties == null)
                {
                    return true;
                }
            }
            else
            {
                // Different vault: only when adding a revision is the item looked up by path,
                // including HeadRevision. If it is not found or its head revision differs, the
                // connection-changed hook decides.
                if (addingRevision)
                {
                    try
                    {
                        itemCriteria[VaultItem.Property.HeadRevision] = null;
                        newProperties = Vault.Get(item.Path, itemCriteria.Keys);
                    }
                    catch
                    {
                    }
                }

                if (newProperties == null || (item.HeadRevision != newProperties.HeadRevision))
                {
                    if (!OnDatabaseConnectionChanged(item.Path))
                        return false;

                    fullLibrarianPath = string.Empty;
                    return true;
                }
            }

            //Moved or renamed
            if (!StringUtility.EqualInvariantCultureIgnoreCase(item.Path, newProperties.Path))
            {
                if (!OnFileRenamedByOtherUser(item.Path, newProperties.Path))
                    return false;

                string[] splitPath = fullLibrarianPath.Split('?');

                fullLibrarianPath = newProperties.Path;

                if (splitPath.Length == 2)
                    fullLibrarianPath += "?" + splitPath[1];
            }

            // Has been deleted
            if (newProperties.IsDeleted)
            {
                // UndeleteAndSave continues only with the needed permission: edit when adding a
                // revision or checking in, undelete-draft when saving a draft. A denial is shown
                // to the user.
                FileDeletedResult result = OnFileDeletedByOtherUser(newProperties.Path);

                switch (result)
                {
                    case FileDeletedResult.Cancel:
                        return false;
                    case FileDeletedResult.SaveAs:
                        fullLibrarianPath = string.Empty;
                        return true;
                    case FileDeletedResult.UndeleteAndSave:
                        SecurityPermission undeletePermission;

                        if (addingRevision || IsCheckedOut(fullLibrarianPath)) // Add revision or check in
                            undeletePermission = SecurityPermission.VaultFileEdit;
                        else  // Save draft
                            undeletePermission = SecurityPermission.VaultFileUndeleteDraft;
                        if (!HasPermission(undeletePermission, true))
                            return false;

                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlocks vault paths only. IsVaultPath returns true for every vault-type path, so it just
        /// adds a connection attempt.
        /// </summary>
        public bool UndoCheckout(string path)
        {
            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return false;

            if (!IsVaultPath(path))
                return false;

            Vault.Unlock(path);

            return true;
        }

        public bool CheckOutIfNeeded(string path)
        {
            return CheckOutIfNeeded(path, IntPtr.Zero);
        }

        /// <summary>
        /// File paths need no checkout, and an item already locked by the current user counts as
        /// checked out. Shortcut and Unknown paths still go to CheckOutOperation. Any exception
        /// yields false.
        /// </summary>
        public bool CheckOutIfNeeded(string path, IntPtr parentWindow)
        {
            try
            {
                if (GetPathType(path) == PathType.File)
                    return true;

                if (IsCheckedOut(path))
                    return true;

                CheckOutOperation op = new CheckOutOperation(this, path, parentWindow);

                return op.Execute();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always runs the check-in operation; the operation itself decides whether anything needs
        /// doing.
        /// </summary>
        public bool CheckInIfNeeded(string path, IntPtr parentWindow)
        {
            CheckInOperation op = new CheckInOperation(this, path, parentWindow);

            return op.Execute();
        }

        /// <summary>
        /// True when the vault lock user equals the current Windows account name, compared
        /// case-insensitively. File paths and any lookup exception give false.
        /// </summary>
        public bool IsCheckedOut(string path)
        {
            try
            {
                if (GetPathType(path) == PathType.File)
                    return false;

                string user = GetLockUser(path);

                return IsCurrentUser(user);
            }
            catch { }

            return false;
        }

        private bool IsCurrentUser(string user)
        {
            string currentUser = WindowsIdentity.GetCurrent().Name;

            return (StringUtility.EqualInvariantCultureIgnoreCase(user, currentUser));
        }

        public bool Exists(string path)
        {
            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return false;

            if (!IsVaultPath(path))
                return false;

            using (new ScopedSecurityContext())
            {
                return Vault.Exists(path);
            }
        }

        /// <summary>
        /// GetDraft may delete a stale draft file as a side effect. Any exception, such as a
        /// missing item, gives false.
        /// </summary>
        public bool DraftExists(string path)
        {
            try
            {
                string filePath = GetDraft(path);

                return (!string.IsNullOrEmpty(filePath));
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// The vault prefix is tested first against the lowercased path, so it matches only as far
        /// as the constant itself is lowercase. Relative or malformed paths make the Uri
        /// constructor throw and fall through to Unknown.
        /// </summary>
        public static PathType GetPathType(string path)
        {
            try
            {
                if (String.IsNullOrEmpty(path))
                    return PathType.Unknown;

                if (path.ToLowerInvariant().StartsWith(Constants.VaultRootString))
                    return PathType.Vault;
                else if (path.ToLowerInvariant().EndsWith(".lnk"))
                    return PathType.Shortcut;

                Uri url = new Uri(path);

                if (url.IsFile)
                    return PathType.File;
            }
            catch
            { }

            return PathType.Unknown;
        }

        /// <summary>
        /// Files use Path.GetDirectoryName. Other paths keep the text up to and including the last
        /// '/', so "a/b/c.btw" gives "a/b/" and a path with no '/' gives "". A null path throws
        /// inside the try and yields null.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            try
            {
                if (GetPathType(path) == PathType.File)
                    return Path.GetDirectoryName(path);
                else
                    return path.Substring(0, path.LastIndexOf('/') + 1);
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Tries to connect and ignores any failure, so the result depends only on the path type.
        /// </summary>
        public bool IsVaultPath(string path)
        {
            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return false;

            try
            {
                Vault.Connect();
            }
            catch
            {
            }

            return true;
        }

        public IWorkflow GetWorkflow(string path)
        {
            switch (GetPathType(path))
            {
                case PathType.Vault:
                    return _workflow;
            }

            return null;
        }

        /// <summary>
        /// Matches the item's State text against the workflow state names. The result is null for
        /// non-vault paths, missing items or a state with no match.
        /// </summary>
        public FileState GetCurrentState(string path)
        {
            FileState currentState = null;

            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return null;

            IWorkflow workflow = GetWorkflow(path);

            if (workflow != null && IsVaultPath(path))
            {
                ReadOnlyCollection<FileState> states = workflow.GetStates();

                if (Vault.Exists(path))
                {
                    VaultItem item = Vault.Get(path, VaultItem.Property.State);

                    foreach (FileState state in states)
                    {
                        if (state.Name == item.State)
                        {
                            currentState = state;
                            break;
                        }
                    }
                }
            }

            return currentState;
        }

        /// <summary>
        /// Requires the item to exist in the vault, then answers from the cached properties of the
        /// last download rather than a fresh query.
        /// </summary>
        public bool IsPublished(string path)
        {
            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return false;

            if (!Exists(path))
                return false;

            VaultItem item;
            _properties.TryGetValue(path, out item);

            return ((item != null) && item.IsPublished);
        }

        /// <summary>
        /// Falls back to the current local time for non-vault paths or a missing item; the server
        /// time is converted to local time.
        /// </summary>
        public DateTime GetFileLastWriteTime(string path)
        {
            DateTime localTime = DateTime.Now;

            if (GetPathType(path) != RepositoryClientSupport.PathType.Vault)
                return localTime;

            VaultItem item = Vault.Get(path, VaultItem.Property.LastWriteTime);

            if (item == null)
                return localTime;

            return item.LastWriteTime.ToLocalTime();
        }

        /// <summary>
        /// Compares the cached item with the current vault item. A user who can edit neither
        /// revisions nor drafts is checked against published items only. getPublished tells the
        /// caller which kind to fetch. For example, cached published Revision 3 against published
        /// Revision 5 gives true with getPublished true, and a change in the published flag alone
        /// also gives true.
        /// </summary>
        public bool HasNewerRevision(string path, out bool getPublished)
        {
            getPublished = true;

            VaultItem item;
            _properties.TryGetValue(path, out item);

            if (item == null)
                return false;

            if (!SecurityManager.Instance.HasPotentialPermission(SecurityPermission.VaultFileOpenLatest, true))
                return false;

            if (!IsVaultPath(path))
                return false;

            VaultItem criteria = new VaultItem();

            if (!SecurityManager.Instance.HasPotentialPermission(SecurityPermission.VaultFileEdit, true) &&
                !SecurityManager.Instance.HasPotentialPermission(SecurityPermission.VaultFileEditDraft, true))
                criteria.IsPublished = true;

            VaultItem newItem = Vault.Get(path, CachedProperties, criteria, false);

            if (newItem == null)
                return false;

            getPublished = newItem.IsPublished;

            if (item.IsPublished != newItem.IsPublished)
                return true;

            return (newItem.Revision > item.Revision);
        }
        
        /// <summary>
        /// Defaults to prompting when the settings cannot be loaded.
        /// </summary>
        public bool IsPromptForCheckInEnabled()
        {
            try
            {
                VaultSettings settings = VaultSettings.Load();

                return settings.PromptForCheckIn;
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Failures to load or save the setting are ignored, leaving the stored value unchanged.
        /// </summary>
        public void SetPromptForCheckInEnabled(bool enabled)
        {
            try
            {
                VaultSettings settings = VaultSettings.Load();

                settings.PromptForCheckIn = enabled;

                settings.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks edit and file-state permissions together. On failure it reports edit first if
        /// that alone is denied, otherwise the state permission. With no state and no edit check,
        /// the list is empty.
        /// </summary>
        public bool HasPermissionToAddFiles(FileState state, bool checkEditPermission, IntPtr parentWindow)
        {
            List<SecurityPermission> permissions = new List<SecurityPermission>();

            if (checkEditPermission)
                permissions.Add(SecurityPermission.VaultFileEdit);

            if (state != null)
                permissions.Add(GetFileStatePermission(state));

            if (!SecurityContext.Instance.HasPermissions(null, 0, 0, null, permissions, null, false, false, null))
            {
                if (checkEditPermission)
                {
                    if (!SecurityContext.Instance.HasPermissions(null, 0, SecurityPermission.VaultFileEdit, null, null, null, false, false, null))
                    {
                        OnPermissionDenied(SecurityPermission.VaultFileEdit);
                        return false;
                    }
                }

                if (state != null)
                    OnPermissionDenied(GetFileStatePermission(state));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a workflow state's Id to the per-state security permission.
        /// </summary>
        public SecurityPermission GetFileStatePermission(FileState state)
        {
            return SecurityPermissions.GetSecurityPermission(SecurityApplication.SeagullVault_Seagull,
                (uint)state.Id);
        }

        /// <summary>
        /// Reconnects to the vault, ignoring any connection error.
        /// </summary>
        private void RefreshConnection()
        {
            try
            {
                Vault.Connect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Virtual hooks for a subclass's user interface; these defaults proceed without asking.
        /// </summary>
        public virtual bool OnCheckingOut(string path)
        {
            return true;
        }

        public virtual bool OnFileModifiedByOtherUser(string path)
        {
            return true;
        }

        /// <summary>
        /// The default picks the latest revision, so ObtainProperties then skips the published
        /// copy.
        /// </summary>
        public virtual SelectRevisionResult OnSelectingRevision(string path)
        {
            return SelectRevisionResult.Latest;
        }

        public virtual void OnFileLockedByOtherUser(string path)
        {
        }

        public virtual bool OnDatabaseConnectionChanged(string path)
        {
            return true;
        }

        public virtual bool OnFileRenamedByOtherUser(string oldPath, string newPath)
        {
            return true;
        }

        /// <summary>
        /// The default restores the item and saves, subject to the permission check in
        /// ValidateCurrentProperties.
        /// </summary>
        public virtual FileDeletedResult OnFileDeletedByOtherUser(string path)
        {
            return FileDeletedResult.UndeleteAndSave;
        }

        /// <summary>
        /// Default denial handling shows a warning naming the current Windows user, the permission
        /// and the application.
        /// </summary>
        public virtual void OnPermissionDenied(SecurityPermission permission)
        {
            string message = string.Format(Resources.denyMessage,
                WindowsIdentity.GetCurrent().Name,
                SecurityPermissions.PermissionName(permission),
                SecurityPermissions.ApplicationName(SecurityApplication.Vault));

            Support.ShowMessage(message, MessageBoxIcon.Warning);
        }

        #region IDisposable Members

        /// <summary>
        /// Suppressing finalization means the finalizer does not repeat the cleanup after an
        /// explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        ~RepositoryClientSupport()
        {
            Dispose(false);
        }

        /// <summary>
        /// Deletes every temp file still mapped whichever way it is called; the dictionaries
        /// themselves are left as they are.
        /// </summary>
        protected virtual void Dispose(bool bCanDisposeManaged)
        {
            if (_disposed)
                return;
            
            // Clean up the temporary files...
            foreach (string key in _fileSystemPaths.Keys)
            {
                File.Delete(_fileSystemPaths[key]);
            }

            _disposed = true;
        }


        #endregion

        /// <summary>
        /// A null state needs no permission. Otherwise only the potential permission is checked,
        /// without prompting.
        /// </summary>
        internal bool HasPotentialFileStatePermission(FileState fileState)
        {
            if (fileState == null)
                return true;

            SecurityPermission fileStatePermission = SecurityPermissions.GetSecurityPermission(SecurityApplication.SeagullVault_Seagull,
             (uint)fileState.Id);

            bool permission = SecurityManager.Instance.HasPotentialPermission(fileStatePermission, false);

            return permission;
        }

        /// <summary>
        /// An empty state list passes. Otherwise all state permissions plus write access to every
        /// path are checked together. On interactive denial, one state gets its specific message
        /// and several states get a generic one.
        /// </summary>
        internal bool HasFileStatesPermission(FileState[] fileStates, string[] paths, bool allowInteractive)
        {
            if (fileStates.Length == 0)
                return true;

            List<SecurityPermission> fileStatePermissions = new List<SecurityPermission>();

            foreach (FileState state in fileStates)
            {
                fileStatePermissions.Add(SecurityPermissions.GetSecurityPermission(SecurityApplication.SeagullVault_Seagull,
                    (uint)state.Id));
            }

            List<FileSecurityQuery> queryPaths = new List<FileSecurityQuery>();

            foreach (string path in paths)
            {
                queryPaths.Add(new FileSecurityQuery(path, (uint)FileSystemPermission.FileWrite));
            }

            bool permission = SecurityContext.Instance.HasPermissions(null, 0, 0, queryPaths,
                fileStatePermissions, null, false, !allowInteractive, null);

            if (!permission && allowInteractive)
            {
                if (fileStatePermissions.Count == 1)
                {
                    OnPermissionDenied(fileStatePermissions[0]);
                }
                else
                {
                    string message = string.Format(Resources.denyChangeStateMessage,
                        WindowsIdentity.GetCurrent().Name,
                        SecurityPermissions.ApplicationName(SecurityApplication.Vault));

                    Support.ShowMessage(message, MessageBoxIcon.Warning);
                }
            }

            return permission;
        }

        /// <summary>
        /// Prompting is suppressed unless allowInteractive, and the denial message is shown only in
        /// that case.
        /// </summary>
        internal bool HasPermission(SecurityPermission permission, bool allowInteractive)
        {
            if (SecurityContext.Instance.HasPermissions(null, 0, permission,
                null, null, null, false, !allowInteractive, null))
            {
                return true;
            }

            if (allowInteractive)
                OnPermissionDenied(permission);

            return false;
        }

        internal string GetLockUser(string path)
        {
            VaultItem item = Vault.Get(path, VaultItem.Property.LockUser);
            return item.LockUser;
        }

        /// <summary>
        /// Turns on draft mode for the item and copies its temp file to "&lt;itemID&gt;&lt;ext&gt;"
        /// in the draft folder, overwriting. It needs a prior Obtain for the _fileSystemPaths
        /// lookup. Errors go to HandleException and return false.
        /// </summary>
        internal bool CopyToDraft(string librarianPath)
        {
            try
            {
                int itemId = Vault.EnableDraft(librarianPath);

                string tempDraftFile;

                if (!GenerateDraftFileName(librarianPath, itemId, out tempDraftFile))
                    return false;

                File.Copy(
                    _fileSystemPaths[librarianPath],
                    tempDraftFile,
                    true);

                return true;
            }
            catch (Exception e)
            {
                Support.HandleException(e);
            }

            return false;
        }

        /// <summary>
        /// Overwrites the temp file with the draft copy when GetDraft finds a valid one. It returns
        /// false when there is none or on error.
        /// </summary>
        internal bool CopyFromDraft(string librarianPath)
        {
            try
            {
                string tempDraftFile = GetDraft(librarianPath);

                if (File.Exists(tempDraftFile))
                {
                    File.Copy(
                        tempDraftFile,
                        _fileSystemPaths[librarianPath],
                        true);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Support.HandleException(ex);
            }

            return false;
        }

        internal void DeleteDraft(string librarianPath)
        {
            try
            {
                string tempDraftFile = GetDraft(librarianPath);

                if (File.Exists(tempDraftFile))
                {
                    File.Delete(tempDraftFile);
                }
            }
            catch (Exception e)
            {
                Support.HandleException(e);
            }
        }

        /// <summary>
        /// The '?' suffix is removed because drafts belong to the item, not to a revision. A draft
        /// file counts only while the item is in draft and locked by the current user; otherwise a
        /// leftover file is deleted and null returned. Vault.Get failures propagate to the caller.
        /// </summary>
        internal string GetDraft(string librarianPath)
        {
            VaultItem properties = new VaultItem();
            
            string[] splitPath = librarianPath.Split('?');
            if (splitPath.Length == 2)
                librarianPath = splitPath[0];

            properties[VaultItem.Property.IsInDraft] = null;
            properties[VaultItem.Property.ItemID] = null;
            properties[VaultItem.Property.LockUser] = null;

            properties = Vault.Get(librarianPath, properties.Keys);
                
            string tempDraftFile;

            if (!GenerateDraftFileName(librarianPath, properties.ItemID, out tempDraftFile))
                return null;

            if (File.Exists(tempDraftFile))
            {
                if (IsCurrentUser(properties.LockUser) && properties.IsInDraft)
                    return tempDraftFile;
                else
                    File.Delete(tempDraftFile);
            }

            return null;
        }

        /// <summary>
        /// Returns the text before the first '?', so "a/Label.btw?r2" gives "a/Label.btw".
        /// </summary>
        internal static string GetBaseLibrarianPath(string path)
        {
            string[] splitPath = path.Split('?');

            if (splitPath.Length > 0)
                return splitPath[0];

            return path;
        }

        /// <summary>
        /// Published access needs open-latest and other access needs edit, combined with file read.
        /// The check never prompts the user.
        /// </summary>
        protected virtual bool HasPotentialOpenPermission(string path, bool published, out SecurityPermission permission)
        {
            permission = published ? SecurityPermission.VaultFileOpenLatest : SecurityPermission.VaultFileEdit;

            bool canAccess;

            using (new ScopedSecurityContext(ScopedSecurityContext.UISuppression.AvoidPrompting))
            {
                canAccess = SecurityContext.Instance.HasPermissions(path, FileSystemPermission.FileRead, permission,
                    null, null, null, true, false, null);
            }

            return canAccess;
        }

        /// <summary>
        /// Same permission choice as HasPotentialOpenPermission, but prompting follows
        /// allowInteractive.
        /// </summary>
        protected virtual bool HasOpenPermission(string path, bool published, bool allowInteractive, out SecurityPermission permission)
        {
            permission = published ? SecurityPermission.VaultFileOpenLatest : SecurityPermission.VaultFileEdit;

            bool canAccess;

            using (new ScopedSecurityContext(allowInteractive ? ScopedSecurityContext.UISuppression.AllowPrompting : ScopedSecurityContext.UISuppression.AvoidPrompting))
            {
                canAccess = SecurityContext.Instance.HasPermissions(path, FileSystemPermission.FileRead,
                    permission, null, null, null, false, false, null);
            }

            return canAccess;
        }

        /// <summary>
        /// Decides whether to fetch the published or the latest revision. It returns null and sets
        /// cancelled only for interactive denials or a cancelled choice.
        /// </summary>
        private VaultItem ObtainProperties(string path, bool getLastPublished, bool allowInteraction, out bool cancelled)
        {
            cancelled = false;

            if (!Vault.Exists(path))
                return null;

            SecurityPermission permission;

            if (!HasPotentialOpenPermission(path, true, out permission))
            {
                if (allowInteraction)
                {
                    OnPermissionDenied(permission);
                    cancelled = true;
                }

                return null;
            }

            // A suffixed path names its own revision and is fetched as addressed, ignoring the
            // published preference.
            if (path.Contains("?"))
                return DoObtainProperties(path, false);

            VaultItem publishedCriteria = new VaultItem();
            publishedCriteria.IsPublished = true;

            bool publishedExists = Vault.Exists(path, publishedCriteria);

            // Without edit permission, fall back to the published revision if one exists;
            // otherwise deny.
            if (!HasPotentialOpenPermission(path, false, out permission))
            {
                if (publishedExists)
                {
                    getLastPublished = true;
                }
                else
                {
                    if (allowInteraction)
                    {
                        OnPermissionDenied(permission);
                        cancelled = true;
                    }

                    return null;
                }
            }
            else if (publishedExists)
            {
                // With both available, the user is asked only when interaction is allowed, the
                // newest item is unpublished and the workflow has a published state.
                if (allowInteraction)
                {
                    VaultItem item = Vault.Get(path, VaultItem.Property.IsPublished);

                    if (!item.IsPublished && new Workflow().HasPublishedWorkflowState)
                    {
                        SelectRevisionResult result = OnSelectingRevision(path);
                        getLastPublished = (result == SelectRevisionResult.Published);

                        if (result == SelectRevisionResult.Cancel)
                        {
                            cancelled = true;
                            return null;
                        }
                    }
                }
            }
            else
            {
                // No published revision exists, so the latest is the only choice.
                getLastPublished = false;
            }

            return DoObtainProperties(path, getLastPublished);
        }

        /// <summary>
        /// Returns null when no item matches, such as when no published revision exists while one
        /// was required.
        /// </summary>
        private VaultItem DoObtainProperties(string path, bool getLastPublished)
        {
            VaultItem criteria = new VaultItem();

            if (getLastPublished)
                criteria.IsPublished = true;

            VaultItem item = null;

            if (Vault.Exists(path, criteria))
                item = Vault.Get(path, CachedProperties, criteria, false);

            return item;
        }

        /// <summary>
        /// Fills the temp file for a downloaded item and returns false for deleted items or missing
        /// data. At the head revision a valid draft takes precedence over the server copy.
        /// </summary>
        private bool CreateTempFile(string librarianPath, VaultItem item)
        {
            if (item.IsDeleted)
                return false;

            // Check if there's a draft version:
            if (item.Revision == item.HeadRevision)
            {
                if (CopyFromDraft(librarianPath))
                    return true;
            }

            // Addresses the exact cached revision, for example ".../A.btw?r4".
            string revisionString = item.Path + "?r" + item.Revision;

            VaultItem file = Vault.Get(revisionString, VaultItem.Property.FileData);

            if (file == null)
                return false;

            string fileSystemPath = _fileSystemPaths[librarianPath];

            // FileMode.Create truncates any earlier content, and FileShare.None blocks other
            // access while writing.
            using (FileStream stream = new FileStream(fileSystemPath, FileMode.Create, FileAccess.Write,
                                                            FileShare.None))
            {
                stream.Write(file.FileData, 0, file.FileData.Length);
            }

            return true;
        }

        /// <summary>
        /// Builds the draft file name from the item ID and the path's extension, so ID 57 with
        /// "x/Label.btw?r2" gives "57.btw". It returns false when no draft folder is available.
        /// </summary>
        private bool GenerateDraftFileName(string librarianPath, int itemID, out string path)
        {
            path = null;

            string cleanLibrarianPath = librarianPath.Contains("?") ?
                librarianPath.Substring(0, librarianPath.IndexOf('?')) :
                librarianPath;

            string draftFileName = itemID.ToString() + Path.GetExtension(cleanLibrarianPath);
            string directory = DraftDirectory;

            if (string.IsNullOrEmpty(directory))
                return false;

            path = Path.Combine(directory, draftFileName);

            return true;
        }

        /// <summary>
        /// Lives under the user's local application data folder. It is recreated on every access if
        /// it has been removed, and returns null when that base folder is unavailable.
        /// </summary>
        private static string DraftDirectory
        {
            get
            {
                if (_draftDirectory == null)
                {
                    string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                    if (string.IsNullOrEmpty(myDocuments))
                        return null;

                    myDocuments = Path.Combine(myDocuments, "Seagull\\Librarian\\Drafts");

                    _draftDirectory = myDocuments;
                }

                if (!Directory.Exists(_draftDirectory))
                    Directory.CreateDirectory(_draftDirectory);

                return _draftDirectory;
            }
        }

        #endregion
    }
}
