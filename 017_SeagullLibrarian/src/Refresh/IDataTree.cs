/*
 * Describes a tree node that exposes its path and its list of child nodes.
 */
using System.Collections.Generic;

namespace Seagull.Librarian.Refresh
{
    public interface IDataTree
    {
        List<DataTreeNode> Children { get; }
        string Path { get; }
    }
}
