/*
 * Builds a tree of vault items for refreshing. CacheData is a root that holds a path and a list of
 * child nodes. Each DataTreeNode wraps one VaultItem and its own children, and takes its path from
 * that item.
 */
using System.Collections.Generic;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Librarian.Core;
using Seagull.Framework.OS;

namespace Seagull.Librarian.Refresh
{
    public class CacheData : IDataTree
    {
        private List<DataTreeNode> _children = new List<DataTreeNode>();

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        string _path;

        public List<DataTreeNode> Children
        {
            get { return _children; }
        }
    }

    public class DataTreeNode : IDataTree
    {
        public VaultItem Data
        {
            get
            {
                // Reads and writes of Data take the node's lock. Path and the constructors use the
                // field directly.
                lock(_lock)
                {
                    return _data;
                }
            }
            set
            {
                lock(_lock)
                {
                    _data = value;
                }
            }
        }

        public string Path
        {
            get
            {
                // A node whose item was set to null has a null path.
                if (_data != null)
                    return _data.Path;
                else
                    return null;
            }
        }

        public List<DataTreeNode> Children
        {
            get
            {
                // The child list is created on first read, so callers never get null.
                if (_children == null)
                    _children = new List<DataTreeNode>();

                return _children;
            }
        }

        public DataTreeNode(VaultItem item)
        {
            _data = item;
        }

        public DataTreeNode()
        {
            // Because the default constructor supplies an empty VaultItem, Path returns that
            // item's path rather than null.
            _data = new VaultItem();
        }

        VaultItem _data;
        List<DataTreeNode> _children;
        object _lock = new object();
    }
}
