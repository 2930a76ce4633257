/*
 * Wraps a repository of vault files and folders behind static operations. Each operation checks
 * the caller's rights through SecurityContext.Instance, wraps the path in a VString and forwards
 * the call to Repository. Failures go through HandleException, which may show a message box, and
 * are then rethrown, unless NeedThrowException lets the method swallow a file-system permission
 * violation and return an empty or null result instead. The static constructor gives the security
 * client a delegate that fills inherited security descriptors, which GetInheritedPermissions
 * builds by walking a path upward and merging each level's stored rules through AddAccessRules.
 * Exists and HasPermissionsForParent call each other, and the ancestor walk passes
 * skipSecurityCheck so those lookups make no further permission checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Security.Principal;
using System.Text;
using System.Collections.ObjectModel;
using System.Security;
using System.Security.AccessControl;
using System.Linq;
using Seagull.Services.SecuritySettings.Client;
using SecurityContext = Seagull.Services.SecuritySettings.Client.SecurityContext;
using Seagull.Services.SecuritySettings.Contracts;
using Seagull.Librarian.Core.Filter;
namespace Seagull.Librarian.Core
{
    /// <summary>
    /// Every member shown is static, so the class carries no per-instance state. Callers use it
    /// through its static methods, and the state it reads and changes sits in
    /// SecurityContext.Instance, SecuritySupport and Repository.
    /// </summary>
    public class Vault
    {
        /// <summary>
        /// Initialize static on first call.
        /// </summary>
        static Vault() {
            // Set delegate to security context
            SecurityContext.SDDL = delegate(List<Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery> query)
            {
                // The security client hands over a batch of queries, and each one gets its sddl
                // set to the inherited descriptor for its path. This is the same work GetSDDL
                // does. C# runs the static constructor before the first use of any Vault member,
                // so the delegate is installed before any permission check made from this class.
                foreach (Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery fileQuery in query)
                    fileQuery.sddl = GetInheritedPermissions(fileQuery.path);
            };

        }

        #region internal StandardFilters
        /// <summary>
        /// Builds the folder test passed to Repository.GetDirectoryListing. Hidden folders give
        /// null, HideDeleted gives a test that denies deleted folders, and any other flags give a
        /// test that allows every folder.
        /// </summary>
        internal static Seagull.Librarian.Core.Filter.Test GetStandardFolderFilters(ListingFlags flags)
        {
            // Null here is no test at all rather than a deny-all test. GetDirectoryListing handles
            // the case where both files and folders are hidden before it calls this method.
            if ((flags & ListingFlags.HideFolders) != 0) return null;
            // Deleted folder flags
            if ((flags & ListingFlags.HideDeleted) != 0) {
                // The test is judged on the node's entity, so a folder marked deleted is denied
                // even though it is still in the repository.
                return new Seagull.Librarian.Core.Filter.Test(delegate(RepositoryNode i) { 
                    return i.Entity.IsDeleted ? Seagull.Librarian.Core.Filter.TestResult.Deny : Seagull.Librarian.Core.Filter.TestResult.Allow; });
            }
            // With neither flag set, each folder node passes unchanged.
            return new Seagull.Librarian.Core.Filter.Test(delegate(RepositoryNode i) {
                return Seagull.Librarian.Core.Filter.TestResult.Allow; });
            
        }
        
        /// <summary>
        /// Builds the file test as a chain of delegates, each wrapping the one before: a base
        /// allow-all test, then an optional rule for .btw files, then a Published marker, then an
        /// outermost deleted check. For example, HideUnopenable, HideUnpublished and HideDeleted
        /// together, on a workflow that has a published state, for a user with open and publish
        /// rights, give Deny for a deleted file and Published OR Allow for any other file.
        /// </summary>
        internal static Seagull.Librarian.Core.Filter.Test GetStandardFileFilters(ListingFlags flags)
        {
            if ((flags & ListingFlags.HideFiles) != 0)
                return null;

            // This is the innermost link of the chain, and each wrapper added later ends by
            // calling it.
            Seagull.Librarian.Core.Filter.Test theResult = new Seagull.Librarian.Core.Filter.Test(delegate(RepositoryNode i) { return Seagull.Librarian.Core.Filter.TestResult.Allow; });

            // The workflow is asked on every call whether it has a published state. Without one,
            // HideUnpublished has no effect and publish rights are not required.
            Workflow wf = new Workflow();
            bool hasPublishedStatus = wf.HasPublishedWorkflowState;
            // hideUnpublishedMode is true only when the flag is set and the workflow actually has
            // a published state.
            bool hideUnpublishedMode = hasPublishedStatus && ((flags & ListingFlags.HideUnpublished) != 0);
            if ((flags & ListingFlags.HideUnopenable) != 0)
            {
                // The extension is compared case-insensitively by LambdaGenerator, so ".BTW" also
                // matches.
                const string extensionBTW = ".btw";

                // check open and publish permissions on all content item types
                List<Seagull.Services.SecuritySettings.Contracts.SecurityPermission> FileOpenRequest = new List<Seagull.Services.SecuritySettings.Contracts.SecurityPermission>();
                // The three vault rights are asked for in one request, and the answer is read from
                // the breakdown in extra, not from the return value.
                FileOpenRequest.Add(SecurityPermission.VaultCreateView);
                FileOpenRequest.Add(SecurityPermission.VaultRead);
                FileOpenRequest.Add(SecurityPermission.VaultPublish);
                SecurityContextExtraDetails extra = new SecurityContextExtraDetails();
                // The return value is ignored. After the call, extra.allowed lists the granted
                // rights and extra.potential lists the ones that might still be obtained.
                SecurityContext.Instance.HasPermissions(null, 0, 0, null, FileOpenRequest, extra, SecurityContext.Instance.IsUIsuppressed(), false);
                // When UI is suppressed, rights that are only potential are counted as allowed for
                // this filter.
                if (SecurityContext.Instance.IsUIsuppressed())
                {
                    // AddRange may add entries that are already in allowed. The Contains checks
                    // below don't care about duplicates.
                    extra.allowed.AddRange(extra.potential);
                }
                // Opening needs both CreateView and Read. Holding only one of them counts as no
                // open right.
                bool canOpen = extra.allowed.Contains(SecurityPermission.VaultCreateView) && extra.allowed.Contains(SecurityPermission.VaultRead);
                // Without a published workflow state this is always true. For example,
                // hasPublishedStatus false gives canPublish true whatever extra holds.
                bool canPublish = !hasPublishedStatus || extra.allowed.Contains(SecurityPermission.VaultPublish);
                if (!canPublish)
                {
                    // A user who cannot publish gets a test that denies every file. The
                    // HideUnpublished and HideDeleted wrappers below are not applied, which makes
                    // no difference because every file is already denied.
                    return new Seagull.Librarian.Core.Filter.Test(delegate(RepositoryNode i) { return Seagull.Librarian.Core.Filter.TestResult.Deny; });
                }
                // This applies only when the user cannot open files and unpublished files are not
                // already hidden. Then .btw files get the Published flag ORed onto the inner
                // result, and other files go straight to the inner test.
                if (!canOpen && !hideUnpublishedMode)
                {
                    theResult = LambdaGenerator.FileTypeOnlyPublished(extensionBTW, theResult);
                }
            }

            if ( hideUnpublishedMode )
            {
                // The current test is copied to a local first. If the delegate captured theResult
                // itself, it would read the reassigned variable and call itself without end.
                Seagull.Librarian.Core.Filter.Test Then = theResult;
                theResult = new Seagull.Librarian.Core.Filter.Test(delegate(RepositoryNode i)
                {
                    // Published is ORed onto whatever the inner chain returns, so TestResult is
                    // combined as a set of bits here.
                    return Seagull.Librarian.Core.Filter.TestResult.Published | Then.test(i);
                });
            }
            if ((flags & ListingFlags.HideDeleted) != 0)
            {
                // The same capture copy as above. This wrapper is added last, so it runs first,
                // and deleted files are denied before any inner test runs.
                Seagull.Librarian.Core.Filter.Test Else = theResult;
                theResult = new Seagull.Librarian.Core.Filter.Test(delegate(RepositoryNode i)
                {
                    return i.Entity.IsDeleted ? Seagull.Librarian.Core.Filter.TestResult.Deny : Else.test(i);
                });
            }
            // When none of the optional branches apply, the result is the base allow-all test.
            return theResult;
        }
        #endregion

        #region GetDirectoryListing
        /// <summary>
        /// API for listing content in a vault directory
        /// </summary>
        public static ReadOnlyCollection<VaultItem> GetDirectoryListing(
            string directory,
            ListingFlags flags = ListingFlags.DefaultEditCentric,
            IEnumerable<VaultItem.Property> properties = null,
            bool throwIfFileSystemPermissionViolation = false)
        {
            // HideFiles and HideFolders are mapped to a ChildType. For example, HideFiles alone
            // lists Directories, HideFolders alone lists Files, and neither flag lists both.
            ChildType childType = ChildType.FilesAndDirectories;
            switch (flags & (ListingFlags.HideFiles | ListingFlags.HideFolders))
            {
                case ListingFlags.HideFiles:
                    childType = ChildType.Directories;
                    break;
                case ListingFlags.HideFolders:
                    childType = ChildType.Files;
                    break;
                case ListingFlags.HideFiles | ListingFlags.HideFolders:
                    // With both hidden there is nothing to list. An empty collection is returned
                    // before any security check or repository call.
                    return new ReadOnlyCollection<VaultItem>(new List<VaultItem>());
                default:
                    break;
            }
            try 
            {
                // The code after the listing reads Path and IsDirectory on every item, so both are
                // always requested.
                IEnumerable<VaultItem.Property> requestedProperties;
                // The following properties are required for the internal algorithm
                if (properties == null) requestedProperties = DefaultRequestedProperties();
                else if (properties.Contains(VaultItem.Property.Path) && properties.Contains(VaultItem.Property.IsDirectory))
                    requestedProperties = properties;
                else
                {
                    // The caller's properties are copied into a new list, so the caller's sequence
                    // is never changed. For example, a request for {Size} becomes {Size, Path,
                    // IsDirectory}.
                    List<VaultItem.Property> ListWithPathAndIsDirectory
                        = new List<VaultItem.Property>(properties);
                    if (!properties.Contains(VaultItem.Property.Path))
                        ListWithPathAndIsDirectory.Add(VaultItem.Property.Path);
                    if (!properties.Contains(VaultItem.Property.IsDirectory))
                        ListWithPathAndIsDirectory.Add(VaultItem.Property.IsDirectory);
                    requestedProperties = ListWithPathAndIsDirectory;
                }
                
                
                // One suppressed-UI call checks Read on the directory and the VaultAdministrate
                // right together. The breakdown holds the per-path result in fileQuery[0] and the
                // vault rights in allowed and potential.
                SecurityContextExtraDetails SecuritySupportBreakdown = new SecurityContextExtraDetails();
                using (new SuppressSecurityUI())
                    SecurityContext.Instance.HasPermissions(
                        directory,
                        FileSystemPermission.Read,
                        SecurityPermission.VaultAdministrate,
                        null,
                        null,
                        SecuritySupportBreakdown,
                        true,
                        false);
                // Rejection is considered only when Read on the directory is not fully granted
                // (allowed differs from requested) and VaultAdministrate is not already allowed.
                if (SecuritySupportBreakdown.fileQuery[0].allowed != SecuritySupportBreakdown.fileQuery[0].requested
                    && !SecuritySupportBreakdown.allowed.Contains(SecurityPermission.VaultAdministrate))
                {                    
                    // With UI suppressed and VaultAdministrate only potential, the check is
                    // skipped and the listing goes ahead. Every other case goes on to throw or to
                    // ask again.
                    if (!SecurityContext.Instance.IsUIsuppressed() ||
                        !SecuritySupportBreakdown.potential.Contains(SecurityPermission.VaultAdministrate))
                    {

                        // At this point UI is suppressed and administrate is not even potential,
                        // so the listing is refused straight away.
                        if (SecurityContext.Instance.IsUIsuppressed())
                        {
                            throw new VaultSecurityException(directory, FileSystemPermission.Read);
                        }
                        // UI is allowed here, so the vault rights are asked for again with the
                        // seventh argument false. Only VaultAdministrate decides whether the
                        // listing goes ahead.
                        List<Seagull.Services.SecuritySettings.Contracts.SecurityPermission> vaultPermissions = new List<Seagull.Services.SecuritySettings.Contracts.SecurityPermission>();
                        vaultPermissions.Add(SecurityPermission.VaultAdministrate);
                        vaultPermissions.Add(SecurityPermission.VaultCreateView);
                        vaultPermissions.Add(SecurityPermission.VaultRead);
                        vaultPermissions.Add(SecurityPermission.VaultPublish);
                        SecurityContextExtraDetails otherSecurityPermissionsAllowed = new SecurityContextExtraDetails();
                        SecurityContext.Instance.HasPermissions(
                            null, 
                            0, 
                            0, 
                            null, 
                            vaultPermissions, 
                            otherSecurityPermissionsAllowed, 
                            false, 
                            false);
                        // Without administrate, the directory Read failure stands and surfaces as
                        // a security exception. The catch below may turn that into an empty
                        // result.
                        if (!otherSecurityPermissionsAllowed.allowed.Contains(SecurityPermission.VaultAdministrate))
                        {
                            throw new VaultSecurityException(directory, FileSystemPermission.Read);
                        }
                    }
                }

                // Both filter chains are built fresh for this call from the same flags, and
                // Recursive is passed as a bool.
                VString directoryVString = new VString(directory);
                List<VaultItem> result = Repository.GetDirectoryListing(
                    directoryVString,
                    requestedProperties,
                    GetStandardFileFilters(flags),
                    GetStandardFolderFilters(flags),
                    childType,
                    (flags & ListingFlags.Recursive) != 0);

                // Check skip permission files
                if ( (flags & ListingFlags.HideFiles) != 0 ||
                    (flags & ListingFlags.HideUnopenable) == 0 && (flags & ListingFlags.HideUnpublished) == 0 )
                {
                    // Skip, nothing more to filter
                    return new ReadOnlyCollection<VaultItem>(result);
                }
                else if (requestedProperties.Contains(VaultItem.Property.Bytes))
                {
                    // List permission checks to be performed as batch, files without permission to be removed from result
                    List<FileSecurityQuery> openQuery = new List<FileSecurityQuery>();
                    // This point is reached only when files are listed, HideUnopenable or
                    // HideUnpublished is set, and Bytes was requested. Items are then also
                    // filtered on ReadRevision right, because their content is being returned.
                    List<VaultItem> RevisionCheck = new List<VaultItem>();
                    List<VaultItem> intermediate = new List<VaultItem>();
                    // Directories need no revision check and are kept. Files are collected for one
                    // batch query.
                    foreach (VaultItem vi in result)
                    {
                        if (vi.IsDirectory)
                            intermediate.Add(vi);
                        else
                            RevisionCheck.Add(vi);
                    }
                    foreach (VaultItem vi in RevisionCheck)
                    {
                        // One query per file, in the same order as RevisionCheck. The loop below
                        // depends on that order to pair each answer with its item.
                        openQuery.Add(new FileSecurityQuery(vi.Path, (uint)FileSystemPermission.ReadRevision));
                    }
                    // No files, or a batch in which every query passes, returns the listing
                    // exactly as the repository produced it.
                    using (new SuppressSecurityUI())
                        if (openQuery.Count == 0 ||
                            SecurityContext.Instance.HasPermissions(null, 0, 0, openQuery, null, null, false))
                            return new ReadOnlyCollection<VaultItem>(result);

                    // Index i addresses both lists, because openQuery was filled from
                    // RevisionCheck in order.
                    for (int i = 0; i < RevisionCheck.Count; i++)
                    {
                        // A file is kept only when every requested bit was granted. A partial
                        // grant drops it.
                        if (openQuery[i].requested == openQuery[i].allowed)
                        {
                            // The filtered result holds all directories first, then the permitted
                            // files, so it may not keep the repository's order.
                            intermediate.Add(RevisionCheck[i]);
                        }
                    }
                    // Files that failed the ReadRevision check are left out rather than reported.
                    return new ReadOnlyCollection<VaultItem>(intermediate);
                }
                // Filtering flags were set but Bytes was not requested, so no per-file revision
                // check is made.
                return new ReadOnlyCollection<VaultItem>(result);
            }
            catch (Exception ex)
            {
                // A file-system permission violation is rethrown only when the caller asked for
                // that. Otherwise the caller gets an empty collection. Any other exception is
                // rethrown after HandleException.
                if (NeedThrowException(ex, throwIfFileSystemPermissionViolation))
                {
                    HandleException(ex);
                    throw;
                }
                else
                    return new ReadOnlyCollection<VaultItem>(new List<VaultItem>());
            }
        }
        #endregion

        #region GetHistory
        /// <summary>
        /// API for getting the file's full history.
        /// </summary>
        /// <param name="fileName">The name or path of the file in the vault.</param>
        /// <returns>The history for the file.</returns>
        public static ReadOnlyCollection<VaultItem> GetFileHistory(string fileName)
        {
            // The default properties are every property except Bytes and Preview, so no file
            // content is loaded.
            return GetFileHistory(fileName, DefaultRequestedProperties());
        }

        /// <summary>
        /// API for getting the file's full history.
        /// </summary>
        /// <param name="fileName">The name or path of the file in the vault.</param>
        /// <param name="requestedProperties">The metadata properties to return.</param>
        /// <returns>The history for the given file</returns>
        public static ReadOnlyCollection<VaultItem> GetFileHistory(
            string fileName,
            IEnumerable<VaultItem.Property> requestedProperties)
        {
            ReadOnlyCollection<VaultItem> result = null;

            try
            {
                // Without Read on the file, the caller gets an empty history rather than an
                // exception.
                if (!SecurityContext.Instance.HasPermissions(fileName, FileSystemPermission.Read))
                    return new ReadOnlyCollection<VaultItem>(new List<VaultItem>());

                VString fileVString = new VString(fileName);
                // The third argument, false here and true in GetFileRevisionHistory, is the only
                // difference between the two repository calls.
                result = Repository.GetFileHistory(
                    fileVString,
                    requestedProperties,
                    false);
            }
            catch (Exception ex)
            {
                // HandleException only reports. The bare throw then rethrows the original
                // exception with its stack trace.
                HandleException(ex);
                throw;
            }

            return result;
        }
        #endregion

        #region GetRevisionHistory
        /// <summary>
        /// API for getting the file's full revision history (not just logical states changes)
        /// </summary>
        /// <param name="fileName">The name of the file to get the revision history.</param>
        /// <returns>The file's revision history.</returns>
        public static ReadOnlyCollection<VaultItem> GetFileRevisionHistory(string fileName)
        {
            // Uses the same default property set as GetFileHistory.
            return GetFileRevisionHistory(fileName, DefaultRequestedProperties());
        }

        /// <summary>
        /// API for getting the file's full revision history (not just logical states changes)
        /// </summary>
        /// <param name="fileName">The name of the file to get the revision history.</param>
        /// <param name="requestedProperties">The metadata properties to return.</param>
        /// <returns>The file's revision history.</returns>
        public static ReadOnlyCollection<VaultItem> GetFileRevisionHistory(
            string fileName,
            IEnumerable<VaultItem.Property> requestedProperties)
        {
            ReadOnlyCollection<VaultItem> result = null;

            try
            {
                // Unlike GetFileHistory, this history requires Insert on the file rather than
                // Read. Without it the result is an empty collection.
                if (!SecurityContext.Instance.HasPermissions(fileName, FileSystemPermission.Insert))
                    return new ReadOnlyCollection<VaultItem>(new List<VaultItem>());
                VString fileVString = new VString(fileName);
                // Passing true asks the repository for every revision of the file.
                result = Repository.GetFileHistory(
                    fileVString,
                    requestedProperties,
                    true);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }

            return result;
        }
        #endregion

        #region Get
        /// <summary>
        /// API for getting an object from the vault and writing its current content
        /// to a file on the local filesystem.
        /// </summary>
        /// <param name="sourceFile">The repository version of the file to get.</param>
        /// <param name="fileSystemPath">The path on the local file system to write the file to.</param>
        public static void Get( string sourceFile, string fileSystemPath )
        {
            // Fetches the current content with no criteria. A permission violation is swallowed,
            // because the flag defaults to false.
            Get( sourceFile, fileSystemPath, null );
        }

        public static void Get( string sourceFile, string fileSystemPath, VaultItem criteria, bool throwIfFileSystemPermissionViolation = false )
        {
            try
            {
                // Reading content needs ReadRevision on the file itself. Without it this throws,
                // and the catch below may swallow the exception.
                if (!SecurityContext.Instance.HasPermissions(sourceFile, FileSystemPermission.ReadRevision))
                    throw new VaultSecurityException(sourceFile, FileSystemPermission.ReadRevision);

                VString source = new VString( sourceFile );

                // Bytes and Size are requested because the write below copies Size bytes of
                // FileData.
                VaultItem.Property[] requestedProperties = new VaultItem.Property[] { VaultItem.Property.Path, default(VaultItem.Property), VaultItem.Property.Bytes, VaultItem.Property.Size };

                VaultItem results = Repository.Get( source, requestedProperties, criteria );

                // The criteria matched no revision, so this fails before any local file is created
                // or truncated.
                if( results == null )
                    throw new VaultException( Seagull.Librarian.Core.Properties.Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound );
                // FileMode.Create replaces any existing local file, and FileShare.None keeps other
                // handles out until the write finishes.
                using( FileStream data = new FileStream( fileSystemPath, FileMode.Create, FileAccess.Write, FileShare.None ) )
                {
                    data.Write( results.FileData, 0, results.Size );
                }
            }
            catch (Exception ex)
            {
                // When a file-system violation is swallowed, the method returns normally and
                // writes nothing, so the caller cannot tell this from success by the return value.
                if (NeedThrowException(ex, throwIfFileSystemPermissionViolation))
                {
                    HandleException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Called with no properties, params supplies an empty array rather than null, so the
        /// existence-only branch of the full overload is not taken.
        /// </summary>
        public static VaultItem Get( string path, params VaultItem.Property[] requestedProperties )
        {
            return Get( path, requestedProperties, null );
        }

        public static VaultItem Get( string path, IEnumerable<VaultItem.Property> requestedProperties )
        {
            return Get( path, requestedProperties, null );
        }

        /// <summary>
        /// Gates the fetch in two steps: Read on the parent folder (or VaultAdministrate in its
        /// place), then ReadRevision on the item when Bytes is requested. A violation is swallowed
        /// into null unless the caller asks for it to be thrown.
        /// </summary>
        public static VaultItem Get(string path, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria, bool throwIfFileSystemPermissionViolation = false)
        {
            string ancestorPath;
            try
            {
                bool useAncestorPermissionIfParentNotExist = false;
                // The parent check is made without the ancestor walk. ancestorPath therefore names
                // the parent itself, and the exception below reports that path.
                if (!HasPermissionsForParent(path, FileSystemPermission.Read, useAncestorPermissionIfParentNotExist, out ancestorPath))
                {
                    // VaultAdministrate overrides a missing parent Read. The seventh argument true
                    // is passed as in the other administrate checks in this class.
                    if (!SecurityContext.Instance.HasPermissions(null,
                            0,
                            SecurityPermission.VaultAdministrate,
                            null,
                            null,
                            null,
                            true))
                    {
                        // canAskUser false is passed to the exception.
                        bool canAskUser = false;
                        throw new VaultSecurityException(
                            ancestorPath,
                            FileSystemPermission.Read,
                            SecurityPermission.VaultAdministrate,
                            canAskUser);
                    }
                }

                // A null property list makes this an existence probe. It returns an empty
                // VaultItem when Exists holds and null otherwise.
                if (requestedProperties == null)
                {
                    if (Exists(path))
                        return new VaultItem();
                    else
                        return null;
                }

                // Content needs ReadRevision on the item, in addition to the parent Read checked
                // above.
                if (requestedProperties.Contains(VaultItem.Property.Bytes))
                {
                    if (!SecurityContext.Instance.HasPermissions(path, FileSystemPermission.ReadRevision))
                    {
                        throw new VaultSecurityException(path, FileSystemPermission.ReadRevision);
                    }
                }

                return Repository.Get(new VString(path), requestedProperties, criteria);
            }
            catch (Exception ex)
            {
                // A swallowed violation returns null, the same as a missing item, so callers can't
                // tell the two apart.
                if (NeedThrowException(ex, throwIfFileSystemPermissionViolation))
                {
                    HandleException(ex);
                    throw;
                }
                else
                    return null;
            }
        }

        public static VaultItem Get(int itemID, params VaultItem.Property[] requestedProperties)
        {
            return Get(itemID, requestedProperties, null);
        }

        public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties)
        {
            return Get(itemID, requestedProperties, null);
        }

        public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
        {
            try
            {
                List<VaultItem.Property> ListWithPath;
                // Path is added when missing, because the permission checks below need the stored
                // path. For example, a request for {Size} becomes {Size, Path}, and a null request
                // becomes {Path}.
                if (requestedProperties == null || !requestedProperties.Contains(VaultItem.Property.Path))
                {
                    ListWithPath = requestedProperties == null
                        ? new List<VaultItem.Property>()
                        : new List<VaultItem.Property>(requestedProperties);
                    ListWithPath.Add(VaultItem.Property.Path);
                    requestedProperties = ListWithPath;
                }

                // The item is fetched before any check, because its path is only known after the
                // lookup by ID.
                VaultItem result = Repository.Get( itemID, requestedProperties, criteria );

                if (result == null)
                {
                    return null;
                }
                string path = (string)result[VaultItem.Property.Path];
                // No Read on the parent gives null, with no exception, so denial looks the same as
                // a missing ID.
                if (!HasPermissionsForParent(path, FileSystemPermission.Read))
                {
                    return null;
                }
                if (requestedProperties.Contains(VaultItem.Property.Bytes))
                {
                    // Content also needs ReadRevision on the item itself. Without it the fetched
                    // result is thrown away.
                    if (!SecurityContext.Instance.HasPermissions(path, FileSystemPermission.ReadRevision))
                    {
                        return null;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Put
        /// <summary>
        /// Simple version of API for putting a custom object into the vault.
        /// </summary>
        public static bool Put(string fileName, VaultItem transactionProperties)
        {
            // No flags and no requested properties are passed, and the returned properties are
            // thrown away. Only the success flag reaches the caller.
            VaultItem resultingProperties;
            return Put(
                fileName, transactionProperties, PutFlags.None, null, out resultingProperties);
        }

        /// <summary>
        /// API for putting a custom object into the vault.
        /// </summary>
        public static VaultItem Put(
            string fileName,
            VaultItem transactionProperties,
            PutFlags flags,
            IEnumerable<VaultItem.Property> requestedProperties
        )
        {
            // False from the full overload, a swallowed permission violation, becomes null here.
            VaultItem resultingProperties;
            if (!Put(fileName, transactionProperties, flags, requestedProperties,
                out resultingProperties))
                return null;
            return resultingProperties;
        }
        /// <summary>
        /// API for putting a custom object into the vault.
        /// </summary>
        public static bool Put(
            string fileName,
            VaultItem transactionProperties,
            PutFlags flags,
            IEnumerable<VaultItem.Property> requestedProperties,
            out VaultItem properties,
            bool throwIfFileSystemPermissionViolation = false
        )
        {
            // properties is set before the try, so the out parameter has a value on every path,
            // including the false return.
            properties = null;
            try
            {
                VString file = new VString( fileName );
                // Exists also requires Read on the parent. A file whose parent is not readable is
                // therefore treated as new and checked for Insert below.
                if( Exists( fileName ) )
                {
                    // check for open/edit state change
                    bool onlyComment = (transactionProperties.Count == 1 &&
                        (file.OptionType == VString.VStringOptionType.Transaction
                        && transactionProperties.ContainsKey( VaultItem.Property.Comment )
                        ));
                    // A transaction that sets only a Comment, on a VString whose option type is
                    // Transaction, skips the Write check. Any other change to an existing item
                    // needs Write.
                    if( ! onlyComment )
                    {
                        // check write permissions on existing content item
                        if (!SecurityContext.Instance.HasPermissions(fileName, FileSystemPermission.Write))
                            throw new VaultSecurityException(fileName, FileSystemPermission.Write);
                    }
                }
                else
                {
                    // check write permissions on new content item
                    bool useAncestorPermissionIfParentNotExist = false;
                    string ancestorPath;
                    // A new item needs Insert on its direct parent (no ancestor walk) and the
                    // vault-wide VaultChange right. Failing either reports the parent path.
                    if (!HasPermissionsForParent(fileName, FileSystemPermission.Insert, useAncestorPermissionIfParentNotExist, out ancestorPath) ||
                       !SecurityContext.Instance.HasPermissions(null, 0, SecurityPermission.VaultChange))
                    {
                        // canAskUser true is passed here, unlike the read failure in Get.
                        bool canAskUser = true;
                        throw new VaultSecurityException(ancestorPath, FileSystemPermission.Insert, SecurityPermission.VaultChange, canAskUser);
                    }
                }
                // properties holds whatever the repository returns. True means only that no
                // exception was thrown.
                properties = Repository.Put( file, transactionProperties, flags, requestedProperties );
                return true;
            }
            catch (Exception ex)
            {
                // A swallowed file-system violation returns false with properties still null.
                if (NeedThrowException(ex, throwIfFileSystemPermissionViolation))
                {
                    HandleException(ex);
                    throw;
                }
                else
                    return false;
            }
        }
        #endregion

		#region EnableDraft
        /// <summary>
        /// API for allowing the draft state, even if it is in the repository.
        /// returns Updated state ID or 0 if state is not changed.
        /// </summary>
        public static int EnableDraft(string fileName)
        {
            try
            {
                // Without Write the method returns 0, the same value that means the state did not
                // change.
                if (!SecurityContext.Instance.HasPermissions(fileName, FileSystemPermission.Write))
                    return 0;
                VString file = new VString(fileName);
                // The repository decides whether the draft state changes and returns the new state
                // ID.
                int stateId = Repository.EnableDraft(file);
                return stateId;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
		#endregion

        #region Update
        /// <summary>
        /// Overwrite file data without changing its metadata.  
        /// Useful for workflows such as convert to .btw and publish to archive format.
        /// Use very carefully and infrequently.  Not to be used in opposing 
        /// application logic that requires rollback.
        /// </summary>
        public static void Update(string fileName, byte[] data)
        {
            try
            {
                // Without Write the data is not written and the method returns without any signal
                // to the caller.
                if (!SecurityContext.Instance.HasPermissions(fileName, FileSystemPermission.Write))
                    return;
                VString file = new VString(fileName);
                // Only the content is replaced. No transaction properties are passed.
                Librarian.Core.Repository.Update(file, data);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Lock
        /// <summary>
        /// Locks the latest revision with no transaction properties. The returned item is thrown
        /// away.
        /// </summary>
        public static void Lock(string item)
        {
            Lock(item, null, null, null);
        }

        /// <summary>
        /// A null revisionNumber leaves the revision choice to the repository.
        /// </summary>
        public static void Lock(string item, int? revisionNumber)
        {
            Lock(item, revisionNumber, null, null);
        }

        public static VaultItem Lock(
            string item,
            int? revisionNumber,
            VaultItem transactionProperties,
            IEnumerable<VaultItem.Property> requestedProperties)
        {
            try
            {
                // Locking needs Write on the item. Unlike most checks in this class, a denial
                // throws a VaultException with PermissionDenied, not a VaultSecurityException.
                if(!SecurityContext.Instance.HasPermissions(item, FileSystemPermission.Write))
                    throw new VaultException("Couldn't lock vault object", VaultException.Code.PermissionDenied );
                VString key = new VString(item);

                // true selects locking. Unlock calls the same repository method with false.
                return Librarian.Core.Repository.Lock(key, true, revisionNumber, transactionProperties, requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Unlock
        public static void Unlock(string item)
        {
            // Unlock with no transaction or requested properties, so the returned item is thrown
            // away.
            Unlock(item, null, null);
        }

        public static VaultItem Unlock(
            string item,
            VaultItem transactionProperties,
            IEnumerable<VaultItem.Property> requestedProperties)
        {
            try
            {
                VString key = new VString(item);
                // get a fresh copy of the item to use the latest lock info
                VaultItem itemInfo = Librarian.Core.Repository.Get(key,
                    new List<VaultItem.Property>(new VaultItem.Property[] {                    
                    VaultItem.Property.LockedByUser,
                        VaultItem.Property.Locked,
                        VaultItem.Property.ItemID
                    }),
                    null);
                // An item that cannot be found is reported as PermissionDenied.
                if (itemInfo == null)
                {
                    throw new VaultException("Couldn't lock vault object", VaultException.Code.PermissionDenied);
                }
                // An item that is not locked is returned as it stands through Get by ID, which
                // applies its own Read checks and may return null.
                if (!itemInfo.Locked)
                {
                    return Get(itemInfo.ItemID, requestedProperties);
                }
                // The lock owner is compared with the current Windows account name using a
                // case-sensitive comparison. A lock held by anyone else can be released only with
                // VaultAdministrate.
                if (string.Compare(itemInfo.LockUser, WindowsIdentity.GetCurrent().Name)!=0)
                {
                    if (!SecurityContext.Instance.HasPermissions(null, 0, SecurityPermission.VaultAdministrate, null, null, null, true))
                        throw new VaultException("Couldn't unlock vault object. The file has been checked out by another user.",
                            VaultException.Code.PermissionDenied);
                }
                // false releases the lock. No revision number is passed when unlocking.
                return Librarian.Core.Repository.Lock(key, false, null, transactionProperties, requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Simple version of API for marking a repository or file as deleted.
        /// </summary>
        public static bool Delete(string item, string comment)
        {
            // Deletes recursively, with only a comment as transaction data.
            VaultItem transactionProperties = new VaultItem();
            transactionProperties.Comment = comment;
            bool failed;
            Delete(item, transactionProperties, DeleteFlags.Recursive, null, out failed);
            // Success means only that the Insert check passed. Exceptions still propagate.
            return !failed;
        }

        /// <summary>
        /// API for marking a repository or file as deleted.
        /// </summary>
        public static VaultItem Delete(
            string item,
            VaultItem transactionProperties,
            DeleteFlags flags,
            IEnumerable<VaultItem.Property> requestedProperties,
            out bool failed
        )
        {
            // failed stays true only when the Insert check fails. A null from the repository still
            // counts as success.
            failed = true;
            try
            {
                // Deletion is gated on Insert on the item itself, not on its parent.
                if (!SecurityContext.Instance.HasPermissions(item, FileSystemPermission.Insert))
                    return null;
                VString key = new VString(item);
                failed = false;
                return Librarian.Core.Repository.Delete(key, transactionProperties, flags,
                    requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Undelete
        /// <summary>
        /// Simple version of API for unmarking a repository or file as deleted.
        /// </summary>
        public static void Undelete(string item, string comment)
        {
            // The restored item's properties are thrown away, so this overload gives no result.
            VaultItem transactionProperties = new VaultItem();
            transactionProperties.Comment = comment;
            Undelete(item, transactionProperties, null);
        }

        /// <summary>
        /// API for unmarking a repository or file as deleted.
        /// </summary>
        public static VaultItem Undelete(
            string item,
            VaultItem transactionProperties,
            IEnumerable<VaultItem.Property> requestedProperties
        )
        {
            try
            {
                // As with Delete, Insert on the item is required. Without it the method returns
                // null.
                if (!SecurityContext.Instance.HasPermissions(item, FileSystemPermission.Insert))
                    return null;
                VString key = new VString(item);
                return Librarian.Core.Repository.Undelete(key, transactionProperties,
                    requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Rename
        /// <summary>
        /// Simple version of API for renaming a repository or file.
        /// </summary>
        public static bool Rename(string name, string newName, string comment)
        {            
            // Returns true when both permission checks pass, whatever the repository returns.
            VaultItem transactionProperties = new VaultItem();
            transactionProperties.Comment = comment;
            bool failed;
            Rename( name, newName, transactionProperties, null, out failed);
            return !failed;
        }

        /// <summary>
        /// API for renaming a repository or file.
        /// </summary>
        public static VaultItem Rename(
            string name,
            string newName,
            VaultItem transactionProperties,
            IEnumerable<VaultItem.Property> requestedProperties,
            out bool failed
        )
        {
            failed = true;
            try
            {
                // Insert is needed both on the existing item and on the folder that will hold the
                // new name.
                if (!SecurityContext.Instance.HasPermissions(name, FileSystemPermission.Insert))
                    return null;
                // Only the target's direct parent is checked, so renaming into a folder that does
                // not yet exist checks that missing folder's path.
                if (!HasPermissionsForParent(newName, FileSystemPermission.Insert))
                    return null;
                VString nameVString = new VString(name);
                VString newNameVString = new VString(newName);
                // failed is cleared only after both checks pass, so the bool overload reports
                // permission denial as failure.
                failed = false;
                return Librarian.Core.Repository.Rename(nameVString, newNameVString, transactionProperties, requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Copy
        /// <summary>
        /// Simple version of API for copying a repository or file.
        /// </summary>
        public static void Copy(string source, string destinationFolder, string comment)
        {
            // The copied item's properties are thrown away.
            VaultItem transactionProperties = new VaultItem();
            transactionProperties.Comment = comment;
            Copy(source, destinationFolder, transactionProperties, null);
        }

        /// <summary>
        /// API for copying a repository or file.
        /// </summary>
        public static VaultItem Copy(
            string source,
            string destinationFolder,
            VaultItem transactionProperties,
            IEnumerable<VaultItem.Property> requestedProperties
        )
        {
            try
            {
                // The source needs ReadRevision, because its content is read. The destination
                // needs Insert on the folder itself.
                if (!SecurityContext.Instance.HasPermissions(source, FileSystemPermission.ReadRevision))
                    return null;
                if (!SecurityContext.Instance.HasPermissions(destinationFolder, FileSystemPermission.Insert))
                    return null;
                VString nameVString = new VString(source);
                VString newNameVString = new VString(destinationFolder);
                // destinationFolder is passed as the new location, and the repository decides the
                // copy's name inside it.
                return Librarian.Core.Repository.Copy(
                    nameVString, newNameVString, transactionProperties, requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Rollback
        public static void Rollback(string fileName, string comment, int? stateId)
        {
            // Wraps the comment in a transaction. The resulting item is thrown away.
            VaultItem properties = new VaultItem();
            properties.Comment = comment;
            Rollback(fileName, properties, stateId, null);
        }

        public static VaultItem Rollback(string fileName, VaultItem transactionProperties, int? stateId, IEnumerable<VaultItem.Property> requestedProperties)
        {
            try
            {
                // Rollback needs Insert on the file. A null stateId is passed to the repository
                // unchanged.
                if (!SecurityContext.Instance.HasPermissions(fileName, FileSystemPermission.Insert))
                    return null;
                VString file = new VString(fileName);
                return Librarian.Core.Repository.Rollback(file, transactionProperties, stateId, requestedProperties);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Simple version of 'MakeDirectory' for creating a new directory.
        /// </summary>
        /// <returns><b>True</b> if the operation was successful, otherwise
        /// <b>false</b>.</returns>
        public static bool MakeDirectory(string newDirectoryName)
        {
            // Only Path is requested, because the bool result depends only on whether an item came
            // back.
            VaultItem item = MakeDirectory(newDirectoryName, new VaultItem.Property[] {VaultItem.Property.Path });
            return item != null;
        }

        /// <summary>
        /// Create a new directory with the given name.
        /// </summary>
        /// <param name="newDirectoryName">The name of the repository to be created.
        /// If necessary this method will create any necessary parent
        /// directories as well.</param>
        /// <param name="requestedProperties">The metadata properties to return.</param>
        /// <returns>If the operation was successful then the metadata
        /// property collection for the directory is returned, otherwise
        /// <b>null</b> is returned.</returns>
        public static VaultItem MakeDirectory(
            string newDirectoryName,
            IEnumerable<VaultItem.Property> requestedProperties)
        {
            string ancestorPath;
            try
            {
                // The ancestor walk is on, because missing parents are created too. The check
                // therefore moves up to the nearest folder that exists. For example, for c under b
                // under a where only a exists, Remove drops c, b is not found and dropped, a
                // exists, and Insert is checked on a.
                bool useAncestorPermissionIfParentNotExist = true;
                if (!HasPermissionsForParent(newDirectoryName, FileSystemPermission.Insert, useAncestorPermissionIfParentNotExist, out ancestorPath))
                {
                    // The exception names the folder actually checked, not the requested
                    // directory.
                    throw new VaultSecurityException(ancestorPath, FileSystemPermission.Insert);
                }
                VString directoryVString = new VString(newDirectoryName);
                VaultItem item = Librarian.Core.Repository.CreateDirectory(directoryVString, requestedProperties);
            
                return item;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        #region Exists
        /// <summary>
        /// API for checking if a file or directory exists in the vault.
        /// </summary>
        public static bool Exists(string item, VaultItem criteria = null)
        {
            // The public form always checks parent Read and hides deleted items.
            return Exists(item, criteria, false, false);
        }

        static bool Exists(string item, VaultItem criteria, bool skipSecurityCheck, bool showDeleted)
        {
            // The root always exists, with no repository call or permission check.
            if (NodeString.IsRoot(item))
                return true;
            try
            {
                VString key = new VString(item);
                bool result = Librarian.Core.Repository.Exists(key, criteria, showDeleted);
                // An item counts as existing only if the repository has it and, unless the check
                // is skipped, the parent folder is readable.
                if (!result || 
                    !skipSecurityCheck && 
                    !HasPermissionsForParent(item, FileSystemPermission.Read))
                    return false;
                return true;
            }
            catch
            {
                // Any exception, including one from the permission check, is reported as not
                // existing rather than rethrown.
                return false;
            }
        }
        #endregion

        #region Purge
        /// <summary>
        /// Given an item will purge it and all its children from the DB
        /// Item will not appear in ANY version of the vault after this operation is completed
        /// </summary>
        public static void Purge(string item)
        {
            try
            {
                // Without Insert on the item, the purge is skipped silently.
                if (!SecurityContext.Instance.HasPermissions(item, FileSystemPermission.Insert))
                    return;
                VString key = new VString(item);
                Librarian.Core.Repository.Purge(key);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Internal
        #region PurgeDeleted
        /// <summary>
        /// Purges all items marked as deleted
        /// Items will not appear in ANY version of the vault after this operation is completed
        /// </summary>
        public static void PurgeDeleted()
        {
            try
            {
                // Unlike Purge, no permission check is made here before the repository call.
                Librarian.Core.Repository.PurgeDeleted();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region PurgeAll
        public static void PurgeAll()
        {
            try
            {
                // Like PurgeDeleted, this forwards to the repository with no permission check of
                // its own.
                Librarian.Core.Repository.PurgeAll();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Capture
        internal static void Capture(string xmlFile)
        {
            try
            {
                // Passes the XML file path straight to the repository. Only errors are reported
                // through HandleException.
                Repository.Capture(xmlFile);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region Restore
        internal static void Restore(string xmlFile)
        {
            try
            {
                // The counterpart of Capture: it hands the XML file path to the repository, with
                // no permission check.
                Repository.Restore(xmlFile);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion
        #endregion

        #region Connect
        public static void Connect()
        {
            try
            {
                // Connection errors are shown through HandleException when enabled, then rethrown.
                Librarian.Core.Repository.Connect();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        #region GetConnectionString
        public static string GetConnectionString()
        {
            try
            {
                // Returns the repository's connection string as is.
                return Librarian.Core.Repository.GetConnectionString();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        public static void SetCulture(CultureInfo culture)
        {
            // Sets the culture on Repository itself, so it applies to later repository calls from
            // any caller.
            Librarian.Core.Repository.CultureInfo = culture;
        }

        #region GetPermissions
        /// <summary>
        /// Returns the raw descriptor stored for this level only. Nothing is merged from parents
        /// and no permission check is made.
        /// </summary>
        public static string GetPermissions(string path)
        {
            // Every form the root test accepts is mapped to RootNodePath, so the root's stored
            // descriptor is looked up under one key.
            if (NodeString.IsRoot(path))
                path = NodeString.RootNodePath;
            return Librarian.Core.Repository.GetPermissions(new VString(path));
        }
        #endregion

        #region GetInheritedPermissions
        /// <summary>
        /// Builds the effective descriptor by climbing from the path toward the root. Each level's
        /// stored rules are merged until a level's stored string lacks the leading 'I' marker.
        /// </summary>
        public static string GetInheritedPermissions(string path)
        {
            if (NodeString.IsRoot(path))
                path = NodeString.RootNodePath;
            else
            {
                bool skipSecurityCheck = true;
                bool showDeleted = true;
                // The existence test skips the security check and shows deleted items, so this
                // lookup makes no permission check of its own and works for deleted items too.
                if (!Exists(path, null, skipSecurityCheck, showDeleted) &&
                    string.Compare(path, NodeString.RootNodePath) != 0)
                    return "D:"; // Not there yet.
            }

            // DirectorySecurity is used only as a container that collects the rules of every
            // level.
            FileSystemSecurity permissions = new DirectorySecurity(); 
            NodeString node = new NodeString(path);
            // Each level's rules are added, then one segment is dropped. For example, on path x/y,
            // if y's stored string starts with 'I', y's rules are added and the walk goes on. If
            // x's does not, x's rules are added and the walk stops, so the root is not used.
            while (node.Segments > 0)
            {
                if (!AddAccessRules(permissions, GetPermissions(node.ToString())))
                    break;
                node.Remove();
            }
            // Zero segments means every level asked to cascade, so the root's rules are added
            // last.
            if (node.Segments == 0)
                AddAccessRules(permissions, GetPermissions(NodeString.RootNodePath));
            // Only the access section is written out, so owner, group and audit parts are never in
            // the result.
            return permissions.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
        }
        #endregion

        #region GetParentPath
        public static string GetParentPath(string path)
        {
            // The root has no parent and returns null. Any other path loses its last segment.
            if (NodeString.IsRoot(path))
                return null;
            NodeString node = new NodeString(path);
            node.Remove();
            return node.ToString();
        }
        #endregion

        #region SetPermissions
        public static void SetPermissions(string path, string permissions)
        {
            // The root is normalised once, and isRoot also decides whether a parent query is
            // added.
            bool isRoot = NodeString.IsRoot(path);
            if (isRoot)
                path = NodeString.RootNodePath;
            SecurityContextExtraDetails SecuritySupportBreakdown
                = new SecurityContextExtraDetails();
            List<Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery> FullPathDetailList =
                    new List<Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery>();
            // The first query asks for SecurityAdmin on the target path itself.
            FullPathDetailList.Add(
                    new Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery(
                        path, (uint)FileSystemPermission.SecurityAdmin));
            NodeString node;
            if( !isRoot )
            {
                 node = new NodeString(path);
                node.Remove();
                // For a path other than the root, the second query asks for SecurityAdmin on the
                // parent. The parent's node.Path is used here instead of ToString.
                FullPathDetailList.Add(
                        new Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery(
                            node.Path, (uint)FileSystemPermission.SecurityAdmin));
            }
            // The change goes ahead when the batch call returns true, or when SecurityAdmin is
            // fully granted on the path, or when it is fully granted on its parent. If all three
            // fail, VaultAdministrate is needed.
            if (!SecurityContext.Instance.HasPermissions(null, 0, 0, FullPathDetailList, null, SecuritySupportBreakdown, false, false)
                && !(SecuritySupportBreakdown.fileQuery[0].allowed == SecuritySupportBreakdown.fileQuery[0].requested)
                && !(SecuritySupportBreakdown.fileQuery.Count > 1
                && SecuritySupportBreakdown.fileQuery[1].allowed == SecuritySupportBreakdown.fileQuery[1].requested))
            {
                // Without any of these rights the new permissions are dropped silently, with no
                // exception.
                if (!SecurityContext.Instance.HasPermissions(null, 0, SecurityPermission.VaultAdministrate))
                    return;
            }
            // permissions is stored as given. The root's value is stored under RootNodePath.
            Librarian.Core.Repository.SetPermissions(new VString(path), permissions);
        }
        #endregion

        /// <summary>
        /// Get the default set of attributes that will be returned by
        /// a call to Vault.Get() when the (optional) columns array is passed as null.
        /// </summary>
        /// <returns>The default set of attributes that will be returned by
        /// a call to Vault.Get() when the columns array is passed as null.</returns>
        public static IEnumerable<VaultItem.Property> DefaultRequestedProperties()
        {
            // A new list is built on each call from every property value except Bytes and Preview,
            // so callers may change it freely.
            List<VaultItem.Property> defaultRequestedProperties 
                = new List<VaultItem.Property>();
            foreach (VaultItem.Property property in Enum.GetValues(typeof(VaultItem.Property)))
            {
                if (property != VaultItem.Property.Bytes &&
                    property != VaultItem.Property.Preview)
                {
                    defaultRequestedProperties.Add(property);
                }
            }
            return defaultRequestedProperties;
        }

        /// <summary>
        /// Get a list of all attributes
        /// </summary>
        /// <returns>All the defined/possible attributes.</returns>
        public static IEnumerable<VaultItem.Property> AllProperties()
        {
            // Enum.GetValues returns a new array on each call, so the caller's copy cannot change
            // later results.
            return (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property));
        }

        #region Internal helper methods
        /// <summary>
        /// Only reports. Every caller rethrows or swallows the exception itself.
        /// </summary>
        static void HandleException(Exception ex)
        {
            // Helpful while in development
            Seagull.Librarian.Core.Properties.Settings appSettings = new Seagull.Librarian.Core.Properties.Settings();

            // A new Settings instance is read on each call. Only when ShowExceptionMessages is on
            // does the user see a blocking message box with the message and stack trace.
            if (appSettings.ShowExceptionMessages)
            {
                const string caption = "Vault Interface Library";

                StringBuilder message = new StringBuilder();
                message.Append(ex.Message);
                message.Append("\n\n");
                message.Append(ex.StackTrace);
                MessageBox.Show(message.ToString(), caption);
            }
        }

        /// <summary>
        /// Decides whether a caught exception is rethrown. For example, a VaultSecurityException
        /// with a file-system violation follows the caller's flag, while a VaultSecurityException
        /// without one, or any other exception, is rethrown.
        /// </summary>
        static bool NeedThrowException(Exception ex, bool throwIfFileSystemPermissionViolation)
        {
            VaultSecurityException exVs = ex as VaultSecurityException;
            if (exVs == null)
                return true;
            if (exVs.HasFileSystemPermissionViolation)
                return throwIfFileSystemPermissionViolation;
            return true;            
        }

        /// <summary>
        /// Indicates whether or not vault security validation is enabled.
        /// </summary>
        public static bool IsSdk
        {
            // Reads and writes SecuritySupport.ValidationEnabled directly.
            get
            {
                return SecuritySupport.ValidationEnabled;
            }
            set
            {
                SecuritySupport.ValidationEnabled = value;
            }
        }

        public static void ValidateRunPermission()
        {
            // Delegates the VaultRun check to SecuritySupport.
            SecuritySupport.ValidatePermission(SecurityPermission.VaultRun);

        }

        /// <summary>
        /// Adds access rules into existing permissions
        /// </summary>
        /// <param name="accumulatedSecurity">Existing permission that is to be tested as a baseline.</param>
        /// <param name="sddl">Security descriptor of the file to test.</param>
        /// <returns>True if the rules of the parent level are to be collected as well.</returns>
        public static bool AddAccessRules(FileSystemSecurity accumulatedSecurity, string sddl)
        {
            // An empty or missing descriptor adds nothing and returns true, so the walk moves up
            // one more level.
            if (sddl == null || sddl.Length == 0)
            {
                return true;
            }

            // A leading 'I' marks a level that also takes its parent's rules. It is removed before
            // parsing, so it never reaches the SDDL parser.
            bool cascade = (sddl[0] == 'I');
            if (sddl[0] == 'I')
                sddl = sddl.Substring(1);

            // An empty DACL adds no rules but still reports whether to cascade. For example, "I"
            // followed by "D:" returns true and adds nothing.
            if (sddl == "D:")
            {
                return cascade;
            }

            // Create a temporary security structure and apply ACL so it can be used to get AccessRules
            FileSystemSecurity permissions = new DirectorySecurity(); // default is DirectorySecurity
            // Parsing the level's SDDL into a temporary object turns the text into typed access
            // rules.
            permissions.SetSecurityDescriptorSddlForm(sddl);
            // Save access rules
            AuthorizationRuleCollection rules = permissions.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));

            foreach (FileSystemAccessRule rule in rules)
            {
                // Rules are added to the accumulated object, never replacing it, so every level in
                // the walk adds to the result.
                accumulatedSecurity.AddAccessRule(rule);
            }
            return cascade;
        }
        #endregion

        /// <summary>
        /// Fills in the inherited security descriptor of each queried path.
        /// </summary>
        /// <param name="query">The paths whose security descriptors are requested.</param>
        public static void GetSDDL(List<Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery> query)
        {
            // Fills each query in place with the merged descriptor from GetInheritedPermissions.
            foreach (Seagull.Services.SecuritySettings.Contracts.FileSecurityQuery q in query)
                q.sddl = GetInheritedPermissions(q.path);
        }

        public static bool HasPermissionsForParent(
            string path,
            FileSystemPermission permissions
            )
        {
            string ancestorPath;
            bool useAncestorPermissionIfParentNotExist = false;
            // A parent check with no ancestor walk, for callers that don't need the checked path.
            return HasPermissionsForParent(path, permissions, useAncestorPermissionIfParentNotExist, out ancestorPath);
        }

        /// <summary>
        /// Check has permissions for a given path.
        /// </summary>
        /// <param name="path">Path on the vault to check the security accesses.</param>
        /// <param name="permissions">Repository/File access rights to check.</param>
        /// <param name="useAncestorPermissionIfParentNotExist">Tell to look upward a longest-matching folder 
        /// until there are the folder whise is registered or the folder is root if the target folder or target doesn't exist.</param>
        /// <param name="ancestorPath">
        /// Path to the ancestor folder when the parent path not exist and useAncestorPermissionIfParentNotExist is true.
        /// Path to the path which is passed when the parent path not exist and useAncestorPermissionIfParentNotExist is false.
        /// If the useAncestorPermissionIfParentNotExist is true and output null or "", it means no ancestor was found</param>
        /// <returns>True if the user has all of the specified permissions, otherwise false.</returns>
        public static bool HasPermissionsForParent(
            string path,
            FileSystemPermission permissions,
            bool useAncestorPermissionIfParentNotExist,
            out string ancestorPath
            )
        {
            // The node is created before the try, so the finally block can report its path on
            // every exit.
            NodeString node = new NodeString(path);
            try
            {
                // The root has no parent and passes with no permission query. ancestorPath is then
                // the root's own text.
                if (node.IsRoot())
                    return true;
                // Drops the last segment, so the check applies to the parent, not to the item
                // itself.
                node.Remove();

                if (useAncestorPermissionIfParentNotExist)
                {
                    // Ancestor will not be able to produce the correct file permission, 
                    // because created files will inherit the ancestor permission.
                    while (node.Segments > 0)
                    {
                        // Existence here skips the security check and shows deleted items, so a
                        // deleted folder still stops the walk.
                        VaultItem criteria = null;
                        bool skipSecurityCheck = true;
                        bool showDeleted = true;
                        // The walk stops at the first folder that exists. If none does, it runs
                        // down to zero segments and the root text is checked.
                        if (Exists(node.ToString(), criteria, skipSecurityCheck, showDeleted))
                            break;
                        node.Remove();
                    }
                }
                // The permission query uses whichever folder the walk ended on, the direct parent
                // when the walk is off.
                return SecurityContext.Instance.HasPermissions(node.ToString(), permissions);
            }
            finally
            {
                // Set in finally, so the early root return also gives the caller the path that was
                // checked.
                ancestorPath = node.ToString();
            }
        }

        /// <summary>
        /// Check has permissions for a given path.
        /// </summary>
        /// <param name="path">Path on the vault to check the security accesses.</param>
        /// <param name="permissions">Repository/File access rights to check.</param>
        /// <returns>True if the user has all of the specified permissions, otherwise false.</returns>
        public static bool HasPermissions(
            string path,
            FileSystemPermission permissions
            )
        {
            // A direct pass-through to SecurityContext. Unlike HasPermissionsForParent, it checks
            // the path itself.
            return SecurityContext.Instance.HasPermissions(path, permissions);
        }

        /// <summary>
        /// Builds filter links that look at the file extension and pass every other file to the
        /// next test in the chain.
        /// </summary>
        private class LambdaGenerator
        {
            static string extension(string name)
            {
                // Path.GetExtension keeps the leading dot, which matches the ".btw" constant used
                // by the file filters.
                return Path.GetExtension(name);
            }
            public static Test FileTypeDeny(string ext, Test next) {
                return new Test(delegate(RepositoryNode i) {
                    // Files with the given extension are denied outright. Any other file goes to
                    // the next test.
                    return string.Compare(extension(i.Path), ext, true) != 0 ? next.test(i) : TestResult.Deny;
                });
            }

            public static Test FileTypeOnlyPublished(string ext, Test next)
            {
                return new Test(delegate(RepositoryNode i) {
                    // A matching extension gets Published ORed onto the next test's result.
                    // Non-matching files get the next result unchanged.
                    return string.Compare(extension(i.Path), ext, true) != 0 ? next.test(i) : TestResult.Published | next.test(i);
                });
            }
        }
    }
}
