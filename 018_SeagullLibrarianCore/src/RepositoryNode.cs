using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using Seagull.BtSystem.Support;
using Seagull.Framework.Utility;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
  /// <summary>
  /// Wraps one file-node record together with its path, and caches its parent, its item and its
  /// lock state for the lifetime of the instance.
  /// </summary>
  internal class RepositoryNode
  {
    VaultConnection _cn;
		FileNodeEntity _entity;
    NodeString _locationString = new NodeString();
    RepositoryNode _parent;
    RepositoryItem _item;
    /// <summary>
    /// Null means the lock state has not been worked out yet. It is filled on first read and
    /// cleared again by Initialize.
    /// </summary>
    bool? _isLockedByOtherUser = null;

    #region Public properties

    /// <summary>
    /// The path of the node.
    /// </summary>
    public string Path { get { return _locationString.Path; } }

    /// <summary>
    /// The entity for this node.
    /// </summary>
    public FileNodeEntity Entity { get { return _entity; } }

    /// <summary>
    /// The parent node.
    /// </summary>
    public RepositoryNode Parent
    {
      get
      {
        // The lookup runs only while nothing is cached. A failed lookup is swallowed and gives
        // null, so it is tried again on the next read.
        if (_parent == null)
        {
          try
          {
            _parent = GetParent();
          }
          catch { }
        }
        return _parent;
      }
    }

    /// <summary>
    /// The item corresopnding to this node.
    /// </summary>
    public RepositoryItem Item
    {
      get
      {
        // Errors from the lookup are swallowed, so a node with no item gives null here rather than
        // throwing.
        if (_item == null)
        {
          try
          {
            _item = RepositoryItem.GetItem(this, false);
          }
          catch { }
        }
        return _item;
      }
      set
      {
        _item = value;
      }
    }

    /// <summary>
    /// Indicates whether this node is locked by another user. This function returns false if
    /// the node is not locked.
    /// </summary>
    public bool IsLockedByOtherUser
    {
      get
      {
        // The answer is cached after the first read, so a lock change saved later through another
        // instance is not seen here.
        if (_isLockedByOtherUser == null)
        {
          if (_entity.LockUserID == null)
          {
            _isLockedByOtherUser = false;
          }
          else
          {
            // If it has a lock ID then we need to check it to see if is equal to the current user id.
            // just by inspection we already know that it's not null
            RepositoryUser user = RepositoryUser.GetCurrentUser(_cn);
            int? userLockID = _entity.LockUserID;
            // The null test can never be true on this branch, because the LockUserID null case is
            // handled above.
            _isLockedByOtherUser = (userLockID != user.Entity.UserID) || (userLockID == null);
          }
        }
        return _isLockedByOtherUser.Value;
      }
    }
    public bool IsLockedByCurrentUser
    { 
      get
      {
        // This is worked out again on every read and is not cached, unlike IsLockedByOtherUser.
        RepositoryUser currentUser = RepositoryUser.GetCurrentUser(_entity.Connection);
        int? userLockID = _entity.LockUserID;
        // Both sides must be non-null to count as locked, so a node that nobody has locked gives
        // false.
        return userLockID == currentUser.Entity.UserID && userLockID != null ;
      }
    }
    #endregion

    #region Static functions

    /// <summary>
    /// Returns a repository location from a path or null if the path does not exist.
    /// </summary>
    /// <param name="path">The path of the location.</param>
    public static RepositoryNode GetLocation(VaultConnection cn, string path)
    {
      // A null type filter means files and directories are both accepted. GetFileNodeEntity also
      // turns off throwing and creation in that case.
      return GetLocation(cn, path, null, false, false);
    }

    /// <summary>
    /// Returns a repository directory location from a path.
    /// </summary>
    /// <param name="path">The path of the location.</param>
    /// <param name="throwIfUnusable">Throw an exception if the path is null or is not a
    /// directory.</param>
    /// <param name="create">Create the directory if it does not already exist. Parent directories
    /// will also be created if they do not already exist.</param>
    public static RepositoryNode GetDirectory(VaultConnection cn, string path, bool throwIfUnusable, bool create)
    {
      return GetLocation(cn, path, true, throwIfUnusable, create);
    }

    /// <summary>
    /// Returns a repository file location from a path or throws an exception if the path is null or 
    /// corresponds to a directory.
    /// </summary>
    /// <param name="path">The path of the location.</param>
    public static RepositoryNode GetFileLocation(VaultConnection cn, string path, bool throwIfUnusable, bool create)
    {
      return GetLocation(cn, path, false, throwIfUnusable, create);
    }

    /// <summary>
    /// Returns a repository file location from a file ID or throws an exception if the ID is null or 
    /// corresponds to a directory.
    /// </summary>
    /// <param name="nodeID">The ID of the location.</param>
    public static RepositoryNode GetFileLocation(VaultConnection cn, int nodeID, bool throwIfUnusable)
    {
      return GetLocation(cn, nodeID, false, throwIfUnusable);
    }

    /// <summary>
    /// Returns a repository location from a path or throws an exception if the path is null or 
    /// the corresponding type of node (directory/file) does not match the value of getDirectory.
    /// </summary>
    /// <param name="path">The path of the location.</param>
    /// <param name="getDirectory">If false the object returned is an item.</param>
    /// <param name="throwIfUnusable">Throw an exception if the path is null or does not
    /// match the value of getDirectory.</param>
    /// <param name="create">Create the directory if it does not already exist.</param>
    private static RepositoryNode GetLocation(VaultConnection cn, string path, bool? getDirectory, bool throwIfUnusable, bool create)
    {
      NodeString nodeString = new NodeString(path);

      // Creation and type checks are applied to every segment of the path, so missing parent
      // directories are created as well.
      FileNodeEntity entity = GetFileNodeEntity(cn, nodeString, getDirectory, throwIfUnusable, create);
      if (entity == null)
        return null;

      return new RepositoryNode(entity, nodeString, null);
    }

    /// <summary>
    /// Returns a repository location node corresponding to the node  ID or null if the ID is does not exist.
    /// </summary>
    /// <param name="nodeID">The ID of the node desired.</param>
    /// <param name="getDirectory">If true then the location must be a directory.</param>
    /// <param name="throwIfUnusable">Throw an exception if the path is null or does not
    /// match the value of getDirectory.</param>
    public static RepositoryNode GetLocation(VaultConnection cn, int nodeID, bool? getDirectory, bool throwIfUnusable)
    {
      RepositoryNode location = null;

      FileNodeEntity nodeEntity = GenericEntity<FileNodeEntity>.Create(cn);
      nodeEntity.NodeID = nodeID;
      // With throwIfUnusable set, the record is first found by ID only. The path is then rebuilt
      // from its ancestors and resolved again, so the type check and the thrown errors use the
      // full path.
      nodeEntity.SelectForWhere("NodeID");
      if (throwIfUnusable)
      {
        // Int32.MinValue from Find means no record has that ID, and the method returns null.
        if (nodeEntity.Find() != Int32.MinValue)
        {
          NodeString nodeString = GetLocationString(nodeEntity);
          nodeEntity = GetFileNodeEntity(cn, nodeString, getDirectory, throwIfUnusable, false);
          if (nodeEntity != null)
          {
            location = new RepositoryNode(nodeEntity);
          }
        }
      }
      else
      {
        // This path applies the visible/type rules straight to the records that match the ID,
        // without rebuilding the path.
        if (GetFileNodeEntity(ref nodeEntity, getDirectory, throwIfUnusable, false))
        {
          location = new RepositoryNode(nodeEntity);
        }
      }
      return location;
    }

    /// <summary>
    /// Returns the children of a location. If the given location does not exist, it throws an exception.
    /// </summary>
    /// <param name="path">The path of a location.</param>
    /// <param name="recursive">If true children of children will also be returned.</param>
    public static List<RepositoryNode> GetChildren(VaultConnection cn, string path, bool recursive)
    {
      return GetChildren(cn, path, ChildType.FilesAndDirectories, recursive);
    }

    /// <summary>
    /// Returns the children of a location. If the given location does not exist, it throws an exception.
    /// </summary>
    /// <param name="path">The path of a location.</param>
    /// <param name="type">You can limits the types of objects returned to files, directories or both.</param>
    /// <param name="recursive">If true children of children will also be returned.</param>
    public static List<RepositoryNode> GetChildren(VaultConnection cn, string path, ChildType type, bool recursive)
    {
      List<RepositoryNode> children = null;

      RepositoryNode location = GetDirectory(cn, path, false, false);
      if (location == null)
        throw new VaultException(String.Format(Resources.ErrorLocationNotFound, path), VaultException.Code.PathNotFound);
      children = location.GetChildren(type, recursive);
      return children;
    }

    /// <summary>
    /// Renames a repository node.
    /// </summary>
    /// <remarks>
    /// If the parent directories of the new path don't exist they are created. If a node that is
    /// not deleted already exists at the new path, the operation fails. The node to be renamed gets
    /// hidden afterwards.
    /// </remarks>
    /// <param name="oldPath">The original path of the node to be renamed.</param>
    /// <param name="newPath">The new path of the node.</param>
    /// <param name="transactionProperties">Transaction-specific information.</param>
    public static RepositoryNode Rename(VaultConnection cn, string oldPath, string newPath, VaultItem transactionProperties)
    {
      RepositoryNode location = GetLocation(cn, oldPath);
      // Hidden and deleted nodes count as not found, so only live nodes can be renamed.
      if (location == null || location.Entity.IsDeleted || !location.Entity.IsVisible)
        throw new VaultException(String.Format(Resources.ErrorLocationNotFound, oldPath), VaultException.Code.PathNotFound);

      // The lock check covers the node and all of its descendants before anything changes.
      location.EnforceLock();

      location.Rename(newPath, transactionProperties, false);
      return location;
    }

    /// <summary>
    /// Copies a location.
    /// </summary>
    public static RepositoryNode Copy(VaultConnection cn, string sourcePath, string destinationFolder, VaultItem transactionProperties)
    {
      RepositoryNode location = GetLocation(cn, sourcePath);
      if (location == null || location.Entity.IsDeleted || !location.Entity.IsVisible)
        throw new VaultException(String.Format(Resources.ErrorLocationNotFound, sourcePath), VaultException.Code.PathNotFound);

      NodeString sourceString = new NodeString(sourcePath);
      NodeString destinationString = new NodeString(destinationFolder);
      string lastSegment = sourceString.LastSegment;
      // The copy keeps the source name under the destination folder. For example, copying
      // "/a/b.txt" to "/c" targets "/c/b.txt".
      destinationString.Add(lastSegment);

      return location.Copy(destinationString.Path, transactionProperties);
    }

    /// <summary>
    /// Deletes a location.
    /// </summary>
    public static RepositoryNode Delete(VaultConnection cn, string path, VaultItem transactionProperties, bool recursive)
    {
      RepositoryNode location = GetLocation(cn, path);
      if (location == null)
        throw new VaultException(String.Format(Resources.ErrorLocationNotFound, path), VaultException.Code.PathNotFound);

      if (!recursive)
      {
        // A non-recursive delete is refused only when a descendant is still undeleted. Children
        // that are already deleted do not block it.
        List<RepositoryNode> children = location.GetChildren(true);
        if (children != null && children.Count > 0)
        {
          if (children.Any(i => !i.Entity.IsDeleted))
            throw new VaultException(String.Format(Resources.ErrorLocationDirectoryHasChildren, path), VaultException.Code.DirectoryHasChildren);
        }
      }

      location.EnforceLock();
      // Passing childrenOnly false deletes the node itself as well as its whole subtree.
      location.DeleteChildren(true, transactionProperties, false);

      return location;
    }

    /// <summary>
    /// Undeletes a location.
    /// </summary>
    public static RepositoryNode Undelete(VaultConnection cn, string path, VaultItem transactionProperties)
    {
      RepositoryNode location = GetLocation(cn, path);
      if (location == null)
        throw new VaultException(String.Format(Resources.ErrorLocationNotFound, path), VaultException.Code.PathNotFound);

      location.EnforceLock();

      // The node and its ancestors are undeleted first, and then the subtree is undeleted without
      // touching this node again.
      location.Undelete(transactionProperties);
      location.DeleteChildren(false, transactionProperties, true);

      return location;
    }

    /// <summary>
    /// Removes all orphans from the database.
    /// </summary>
    public static void RemoveDeleted(VaultConnection cn)
    {
      // Remove orphan blobs.
      VaultEntityInfo info = VaultEntity.GetEntityInfo(typeof(ItemRevisionEntity));
      // Blobs and previews that no revision refers to any more are removed first, before the nodes
      // are purged.
      cn.DeleteOrphans<ItemBlobEntity>(info.FieldsByName["BlobID"]);

      // Remove orphan previews.
      cn.DeleteOrphans<ItemPreviewEntity>(info.FieldsByName["PreviewID"]);

      // Remove the file node entities.
      FileNodeEntity nodeEntity = GenericEntity<FileNodeEntity>.Create(cn);
      // Only records that are deleted and still visible are purged. Hidden records are left alone.
      nodeEntity.IsDeleted = true;
      nodeEntity.IsVisible = true;

      List<FileNodeEntity> entities = nodeEntity.FindAll("IsDeleted", "IsVisible");

      foreach (FileNodeEntity entity in entities)
      {
        // The record is read again because an earlier Remove in this loop may already have deleted
        // it as a descendant. A MinValue NodeID then means it is gone.
        entity.Find("NodeID");
        if (entity.NodeID != Int32.MinValue)
        {
          RepositoryNode location = new RepositoryNode(entity);
          location.Remove();
        }
      }
    }

    /// <summary>
    /// Returns a the items corresponding to a list of nodes.
    /// </summary>
    /// <param name="locations">The list of nodes.</param>
    public static List<RepositoryItem> GetItems(IList<RepositoryNode> locations)
    {
	    List<RepositoryNode> nodes = new List<RepositoryNode>();
      // remove directories.
      foreach (RepositoryNode location in locations)
      {
        if ( !location.Entity.IsDirectory )
        {
          nodes.Add(location);
        }
      }
      if ( nodes.Count == 0 )
      {
        // A list made only of directories has no items, so the item query is skipped.
        return new List<RepositoryItem>();
      }
      List<RepositoryItem> items = RepositoryItem.GetItems(nodes);

      // Associate items and nodes
      for (int i = 0; i < items.Count; i++)
      {
        RepositoryItem item = items[i];
        RepositoryNode node = nodes[i];
        // If items are not ordered by NodeID
        if ( node.Entity.NodeID != item.Entity.NodeID )
        {
          node = null;
          foreach (RepositoryNode n in nodes)
          {
            if ((int)n.Entity.NodeID == item.Entity.NodeID)
            {
              node = n;
              break;
            }
          }
        }
        // If no node with a matching ID is found, node is null here and this line throws.
        node._item = item;
      }
      return items;
    }
    #endregion

		#region Private methods

    /// <summary>
    /// Returns the path of a database record.
    /// </summary>
    private static NodeString GetLocationString(FileNodeEntity entity)
    {
      // Builds the path by walking ParentID links up to the root record, which is the one whose
      // Find gives NodeID Int32.MinValue.
      NodeString locationString = null;
      FileNodeEntity nodeEntity = GenericEntity<FileNodeEntity>.Create(entity.Connection);

      nodeEntity.Name = entity.Name;
      nodeEntity.ParentID = entity.ParentID;
      Stack<string> segments = new Stack<string>();
      // We'll recursively find all the ancestors.
      do
      {
        // The root record's own name is pushed as well, so the path starts with the root segment.
        segments.Push(nodeEntity.Name);

        nodeEntity.NodeID = nodeEntity.ParentID;
        nodeEntity.Find("NodeID"); // We only need to get the parent ID, name and visible/deleted status.
      } while (nodeEntity.NodeID != Int32.MinValue);

      // Now the stack contains the path, segment by segment.
      locationString = new NodeString();
      // A Stack enumerates last-pushed first, so the segments come out from the root down.
      foreach (string segment in segments)
      {
        locationString.Add(segment);
      }
      return locationString;
    }

    /// <summary>
    /// Returns a entity object corresponding to a given path and optionally creates it.
    /// </summary>
    /// <param name="location">The path of the node.</param>
    /// <param name="getDirectory">Indicates whether the object to retun for the given path should
    /// be a file or a directory.</param>
    /// <param name="throwIfUnusable">Indicates whether an exception should be thrown if no
    /// suitable object exists for the given path.</param>
    /// <param name="create">Indicates whether a new object should be created if no
    /// suitable object exists for the given path.</param>
    private static FileNodeEntity GetFileNodeEntity(VaultConnection cn, NodeString location, bool? getDirectory, bool throwIfUnusable, bool create)
    {
      FileNodeEntity entity = GenericEntity<FileNodeEntity>.Create(cn);
      for (int segment = 0; segment < location.Segments; segment++)
      {
        // Every segment before the last has to resolve to a directory. The fresh entity at the
        // start of the loop is assumed to pass this check.
        if (!entity.IsDirectory)
          throw new VaultException(Resources.ErrorLocationNotDirectory);

        string name = location[segment];
        bool lastSegment = (segment == location.Segments - 1);

        entity.Name = name;
        // Each step searches under the node that the previous segment resolved to.
        entity.ParentID = entity.NodeID;

        // If we're looking for an item then we need to make the intermediate 
        // locations to be directories
        bool? directory = lastSegment ? getDirectory : true;

        entity.SelectForWhere("Name", "ParentID");
        if (!GetFileNodeEntity(ref entity, directory, throwIfUnusable, create))
          return null;

        // reset the name to the "correct" case. 
        // This accounts for cases where an item gets renamed to the same string but in a different case.
        // This step assumes that the database is NOT case-sensitive
        if ( !Utils.EqualInvariantCulture(name, entity.Name, false) )
        {
          entity.Name = name;
        }
      }
      return entity;
    }

    /// <summary>
    /// Returns a FileNodeEntity object corresponding to a given path and optionally creates it.
    /// </summary>
    /// <param name="entity">An entity to store the new object.</param>
    /// <param name="getDirectory">Indicates whether the object to retun for the given path should
    /// be a file or a directory.</param>
    /// <param name="throwIfUnusable">Indicates whether an exception should be thrown if no
    /// suitable object exists for the given path.</param>
    /// <param name="create">Indicates whether a new object should be created if no
    /// suitable object exists for the given path.</param>
    private static bool GetFileNodeEntity(ref FileNodeEntity entity, bool? getDirectory, bool throwIfUnusable, bool create)
    {
      // When any type is accepted there is no way to decide what to create or report, so both
      // flags are turned off.
      if (getDirectory == null)
      {
        throwIfUnusable = false;
        create = false;
      }

      // Get all nodes with the given path.
      List<FileNodeEntity> entities = entity.FindAll();
      FileNodeEntity visibleEntity = null;

      // If the nodes are all deleted we will use the first one.
      // If not we'll use the last visible one.
      foreach (FileNodeEntity item in entities)
      {
        // The loop keeps overwriting, so the last visible match wins.
        if (item.IsVisible)
        {
          visibleEntity = item;
        }
      }

      if (visibleEntity != null)
      {
        // If a visible node of the wrong type exists, it is never replaced by a hidden one of the
        // right type.
        if (getDirectory == null || visibleEntity.IsDirectory == getDirectory)
        {
          entity = visibleEntity;
          return true;
        }
        else if (throwIfUnusable || create)
        {
          // The message is named after the type that already exists: a file when a directory was
          // wanted.
          string message = (getDirectory == true) ?
            Resources.ErrorLocationFileExists :
            Resources.ErrorLocationDirectoryExists;
          message = String.Format(message, entity.Name);
          VaultException.Code code = (getDirectory == true) ?
            VaultException.Code.FileAlreadyExists :
            VaultException.Code.DirectoryAlreadyExists;
          throw new VaultException(message, code);
        }
        return false;
      }
      else
      {
        // Look for a node of the expected type.
        foreach (FileNodeEntity item in entities)
        {
          if (getDirectory == null || item.IsDirectory == getDirectory)
          {
            entity = item;
            return true;
          }
        }

        // If we did not find any valid node, create a new one.
        if (create == true)
        {
          // Clearing the ID makes Save insert a new record, using the Name and ParentID already
          // set as the filter.
          entity.NodeID = Int32.MinValue;
          entity.IsDirectory = getDirectory==null || (bool)getDirectory;
          // New records start with no permissions of their own rather than copying them from a
          // previously found record.
          entity.Permissions = null;
          if (entity.Save() != Int32.MinValue)
            return true;
        }
      }
      return false;
    }
    #endregion

    #region  Private methods

    private RepositoryNode(FileNodeEntity entity, NodeString locationString, RepositoryNode parent)
    {
      Initialize(entity, locationString, parent);
    }

    private RepositoryNode(FileNodeEntity entity)
    {
      // The path is rebuilt from the database, which costs one query for each ancestor.
      NodeString locationString = GetLocationString(entity);
      Initialize(entity, locationString, null);
    }

    private void Initialize(FileNodeEntity entity, NodeString locationString, RepositoryNode parent)
    {
      _entity = entity;
			_cn = (entity != null) ? entity.Connection : null;
			_locationString = locationString;
      _parent = parent;
      _item = null;
      _isLockedByOtherUser = null;
    }

    /// <summary>
    /// Moves this node to path by copying its state onto a destination node, then hides this node.
    /// When transactionOnly is set, only the case of the name changes.
    /// </summary>
    private bool Rename(string path, VaultItem transactionProperties, bool transactionOnly)
    {
      if (!_entity.IsVisible)
        return false;

      NodeString newPath = new NodeString(path);
      // A node cannot be renamed into its own subtree, because that would make a cycle of parent
      // links.
      if(newPath.IsChildOf(_locationString))
        throw new VaultException(Resources.ErrorInvalidRenameSubdirectory, VaultException.Code.InvalidOperation);

      bool pathsAreIdentical = false;
      RepositoryNode destLocation = GetLocation(_cn, path, _entity.IsDirectory, true, false);
      if (destLocation != null)
      {
        if (destLocation.Entity.IsVisible)
        {
          if (destLocation.Entity.NodeID != _entity.NodeID)
          {
            if (!destLocation.Entity.IsDeleted)
            {
              string message = _entity.IsDirectory ?
                Resources.ErrorLocationDirectoryExists :
                Resources.ErrorLocationFileExists;
              message = String.Format(message, path);
              VaultException.Code code = _entity.IsDirectory ?
                VaultException.Code.DirectoryAlreadyExists :
                VaultException.Code.FileAlreadyExists;
              throw new VaultException(message, code, path);
            }
            else if (_entity.IsDirectory == false)
            {
              string message = _entity.IsDirectory ?
                Resources.ErrorLocationDirectoryExists :
                Resources.ErrorLocationFileExists;
              message = String.Format(message, path);
              throw new VaultException(message, VaultException.Code.FileAlreadyExistsDeleted, path);
            }
          }
          else
          {
            // If both nodes are visible and have the same ID, then they have the same name. This means
            // that renaming a node but preserving the name only changes the locking information.
            if ( StringUtility.EqualInvariantCultureIgnoreCase(this.Path, path) )
            {
              pathsAreIdentical = true;
              _entity.Name = destLocation.Entity.Name; // This changes the capitalization in the name
              _entity.Save();
            }
            else
            {
              // in theory we shouldn't ever get here
              return false;
            }
          }
        }
        else
        {
          // A hidden destination is brought back into use, and its own lock is checked first.
          destLocation.EnforceLock();
          destLocation.Unhide();
        }
      }

      // No destination node is found copy this node
      if (!pathsAreIdentical)
      {
        if (destLocation == null)
        {
          destLocation = GetLocation(_cn, path, _entity.IsDirectory, true, true);

          if (destLocation == null)
            return false;
        }

        // The destination takes over the deleted state of this node.
        if (_entity.IsDeleted)
        {
          destLocation.DeleteChildren(true, null, false);
        }
        else
        {
          destLocation.Undelete(null);
        }

        // Lock and permissions are copied only when the source has some, so existing values on the
        // destination are not cleared.
        if (_entity.LockUserID != null || _entity.Permissions != null)
        {
          destLocation.Entity.LockUserID = _entity.LockUserID;
          destLocation.Entity.Permissions = _entity.Permissions;
          if (destLocation.Entity.Save() == Int32.MinValue)
            return false;
        }
      }

      // Rename all the children.
      List<RepositoryNode> children = this.GetChildren(false);
      foreach (RepositoryNode child in children)
      {
        if (child.Entity.IsVisible)
        {
          // The full path is destination's path + child's name.
          NodeString newChildPath = new NodeString(path);
          newChildPath.Add(child.Entity.Name);
          // Children are renamed before this node is hidden. Hiding afterwards would otherwise
          // hide their records as well.
          child.Rename(newChildPath.Path, transactionProperties, pathsAreIdentical);
        }
      }

      if (!_entity.IsDirectory)
      {
        RepositoryItem item = this.Item;
        if (item != null)
        {
          // The item's history moves to the destination node ID. destLocation is null here only if
          // pathsAreIdentical, and this line would then throw.
          item.Rename(destLocation.Entity.NodeID, transactionProperties);
          destLocation.Entity.Save();
          _item = null;
        }
      }

      if (!pathsAreIdentical)
      {
        // hide this node.
        if (!Hide())
          return false;

        // Make the node point to the destination,
        // this is necessary so that parents of this node are unhidden.
        Initialize(destLocation._entity, destLocation._locationString, null);
      }
      return true;
    }

    private RepositoryNode Copy(string path, VaultItem transactionProperties)
    {
      RepositoryNode destLocation = null;
      if (_entity.IsDeleted || !_entity.IsVisible)
        return null;

      if (_entity.IsDirectory)
      {
        // Directories are copied by creating them and then copying each child. Files are copied
        // through their item, which creates the destination.
        destLocation = GetDirectory(_cn, path, true, true);
        if (destLocation == null)
          return null;
        destLocation.Unhide();

        // Copy all the children.
        List<RepositoryNode> children = this.GetChildren(false);
        foreach (RepositoryNode child in children)
        {
          if (child.Entity.IsVisible)
          {
            // The full path is destination's path + child's name.
            NodeString newChildPath = new NodeString(path);
            newChildPath.Add(child.Entity.Name);
            child.Copy(newChildPath.Path, transactionProperties);
          }
        }
      }
      else
      {
        RepositoryItem sourceItem = this.Item;
        if (sourceItem == null)
          return null;

        RepositoryItem destItem = sourceItem.Copy(path, transactionProperties);
        destLocation = destItem.Location;
      }
      return destLocation;
    }

    /// <summary>
    /// Deletes (or undeletes) the children of the node.
    /// </summary>
    public bool DeleteChildren(bool delete, VaultItem transactionProperties, bool childrenOnly)
    {
      // A node that is already deleted is treated as done, and its subtree is not visited.
      if (delete && _entity.IsDeleted)
        return true;

      // This is worked out before the children are changed, and it records whether this node's own
      // flag needs flipping.
      bool changed = !(delete == _entity.IsDeleted);

      // Don't bother to do anything with this node if it's hidden
      if ( !this.Entity.IsVisible )
        return true;

      List<RepositoryNode> children = this.GetChildren(false);
      foreach (RepositoryNode child in children)
      {
        // Children are processed first. The first failure stops the walk, which can leave part of
        // the tree changed.
        if (!child.DeleteChildren(delete, transactionProperties, false))
          return false;
      }

      if (childrenOnly)
        return true;

      // Handle the root directory
      if (NodeString.IsRoot(this.Path))
        return true;

      // Then delete (or undelete) this node.
      if (changed)
      {
        _entity.IsDeleted = delete;
        // Deleting or undeleting also clears any check-out lock.
        _entity.LockUserID = null;
        if (_entity.Save() == Int32.MinValue)
          return false;

        if (!_entity.IsDirectory)
        {
          RepositoryItem item = this.Item;
          if (item != null)
          {
            item.EnableDraft(false);
            item.RecordTransaction(delete ? TransactionType.Delete : TransactionType.Undelete, transactionProperties, null);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Hides the subtree, children first, and clears locks on the way. A node that is already
    /// hidden ends the walk early.
    /// </summary>
    public bool Hide()
    {
      if (!_entity.IsVisible)
        return true;

      // Hide all the children.
      List<RepositoryNode> children = this.GetChildren(false);
      foreach (RepositoryNode child in children)
      {
        if (!child.Hide())
          return false;
      }

      // Handle the root directory
      if (NodeString.IsRoot(this.Path))
        return true;

      _entity.IsVisible = false;
      _entity.LockUserID = null;
      if (_entity.Save() == Int32.MinValue)
        return false;

      return true;
    }

    /// <summary>
    /// On success the instance is cleared, so its entity and path are null afterwards.
    /// </summary>
    private bool DeleteDatabaseRecord()
    {
      if (_entity.Delete("NodeID") != 1)
        return false;
      Initialize(null, null, null);
      return true;
    }
    #endregion

    #region Public functions
    /// <summary>
    /// Sets the lock for this node.
    /// </summary>
    public bool Lock(RepositoryUser user, bool setLocked, bool recordTransaction, VaultItem transactionProperties)
    {
      // A locked node stores the user's ID, and an unlocked node stores null. If nothing changes,
      // nothing is saved and no transaction is recorded.
      int? lockID = setLocked ? (int?)user.Entity.UserID : null;
      if (lockID == _entity.LockUserID)
        return true;

      // if we're trying to clear the lock
      // the lock must be set appropriately
      // unless the user's an administrator.
      if (setLocked || !user.IsAdministrator)
        EnforceLock();

      _entity.LockUserID = lockID;
      if (_entity.Save() == Int32.MinValue)
        return false;

      // Disable the draft if the item is being unlocked.
      if (!_entity.IsDirectory)
      {
        RepositoryItem item = this.Item;
        if (item != null)
        {
          if (!setLocked)
            item.EnableDraft(false);
          if (recordTransaction)
          {
            TransactionType transactionType = setLocked ? TransactionType.CheckOut : TransactionType.CancelCheckOut;
            item.RecordTransaction(transactionType, null);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Gets an item's children.
    /// </summary>
    public List<RepositoryNode> GetChildren(bool recursive)
    {
      return GetChildren(ChildType.FilesAndDirectories, recursive);
    }

    /// <summary>
    /// Returns the children of this node.
    /// </summary>
    /// <param name="childType">The type of node desired</param>
    /// <param name="recursive">If true children of children will also be returned.</param>
    public List<RepositoryNode> GetChildren(ChildType childType, bool recursive)
    {
      List<RepositoryNode> children = new List<RepositoryNode>();

      // Find all the children of the node.
      FileNodeEntity entity = GenericEntity<FileNodeEntity>.Create(_cn);
      List<FileNodeEntity> entities;
      if (childType != ChildType.FilesAndDirectories)
      {
        entity.ParentID = _entity.NodeID;
        entity.IsDirectory = (childType == ChildType.Directories ? true : false);
        entities = entity.FindAll("ParentID", "IsDirectory");
      }
      else
      {
        // The ParentID filter only applies when filtering by type. Otherwise FindChildren is used.
        entities = _entity.FindChildren("ParentID");
      }

      foreach (FileNodeEntity childEntity in entities)
      {
        NodeString locationString = new NodeString();
        // Child paths are built from this node's path rather than read from the database again.
        locationString.Path = this.Path;
        locationString.Add(childEntity.Name);
        RepositoryNode childNode = new RepositoryNode(childEntity, locationString, this);
        children.Add(childNode);
        if (recursive)
          children.AddRange(childNode.GetChildren(childType, true));
      }
      return children;
    }

    /// <summary>
    /// Undeletes the database record.
    /// </summary>
    public void Undelete(VaultItem transactionProperties = null)
    {
      // Check the database record.
      if (_entity.IsDeleted)
      {
        // Undelete the parents.
        RepositoryNode parent = GetParent();
        if (parent != null)
        {
          parent.Undelete(transactionProperties);
        }

        _entity.IsDeleted = false;
        _entity.Save();
        
        // Record the undelete transaction.  (Only if there are other transactions, otherwise
        // there's no use.)
        if (!_entity.IsDirectory)
        {
          RepositoryItem item = this.Item;
          // The undelete is recorded only for items that have a head revision.
          if ((item != null) && (item.Entity.HeadRevisionID.HasValue))
          {
            item.RecordTransaction(TransactionType.Undelete, transactionProperties);
          }
        }
      }
    }

    /// <summary>
    /// Unhides the database record.
    /// </summary>
    public void Unhide()
    {
      // Check the database record.
      if (!_entity.IsVisible)
      {
        // Unhide the parents.
        RepositoryNode parent = GetParent();
        if (parent != null)
        {
          parent.Unhide();
        }
        _entity.IsVisible = true;
        _entity.Save();
      }
    }

    /// <summary>
    /// Returns the parent of this node.
    /// </summary>
    public RepositoryNode GetParent()
    {
      // If this is the root then there is no parent.
      if (_entity.ParentID == Int32.MinValue)
        return null;

      // Get the database record for the parent.
      FileNodeEntity parentEntity = GenericEntity<FileNodeEntity>.Create(_cn);
      parentEntity.NodeID = _entity.ParentID;
      parentEntity.Find("NodeID");
      if (parentEntity.NodeID == Int32.MinValue)
        return null;

      NodeString parentLocationString = new NodeString();
      parentLocationString.Path = _locationString.Path;
      // The parent path is this node's path with its last segment removed. It relies on
      // _locationString being set for this node.
      parentLocationString.Remove();

      RepositoryNode parent = new RepositoryNode(parentEntity, parentLocationString, null);
      return parent;
    }

    /// <summary>
    /// Throws an exception if the node or any of its children are locked by someone else.
    /// </summary>
    public void EnforceLock()
    {
      // Children are checked before this node, and the first locked node found, at any depth,
      // throws.
      List<RepositoryNode> children = this.GetChildren(false);
      foreach (RepositoryNode child in children)
      {
        child.EnforceLock();
      }

      if (this.IsLockedByOtherUser)
        throw new VaultException(String.Format(Resources.ErrorLocationLockedByAnotherUser, _locationString.Path), VaultException.Code.LockedByAnotherUser);
    }

    /// <summary>
    /// Removes a node from the database.
    /// </summary>
    public void Remove()
    {
      // Only nodes that are visible and deleted are purged. Hidden records are kept.
      if (!_entity.IsVisible || !_entity.IsDeleted)
        return;

      // First remove all the children.
      List<RepositoryNode> children = this.GetChildren(false);
      foreach (RepositoryNode child in children)
      {
        if (child.Entity.IsVisible)
          child.Remove();
      }

      if (_entity.IsVisible && !_entity.IsDirectory)
      {
        RepositoryItem repItem = Item;
        // A file node with no item is an error here, and purging stops before the node record is
        // deleted.
        if ( repItem == null )
          throw new VaultException(String.Format(Resources.ErrorItemNotFound, this.Path), VaultException.Code.FileNotFound);
        // remove transactions
        RepositoryTransaction.RemoveHistory(repItem);
        // remove info from ItemEntity
        repItem.Entity.Delete("ItemID");
      }

      _entity.Delete("NodeID");
    }

    /// <summary>
    /// Returns the path of a node.
    /// </summary>
    public override string ToString()
    {
      return this.Path;
    }

    /// <summary>
    /// Sets the permissions of a given node.
    /// </summary>
    /// <param name="permissions">The string containing permissions data.</param>
    public void SetPermissions(string permissions)
    {
      _entity.Permissions = permissions;
      // Stored as given. A null value clears the permissions.
      _entity.Save();
    }

    /// <summary>
    /// Gets the permissions of a given node.
    /// </summary>
    /// <returns>The string containing permissions data.</returns>
    public string GetPermissions()
    {
      return _entity.Permissions;
    }
    #endregion
  }
}
