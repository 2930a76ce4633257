/*
 * Checks that a hidden file node has no lock user; a visible node passes whatever its lock. The
 * parameters report the node's ID, name, visibility and lock user so a failure can be traced.
 */
using Seagull.Librarian.Core.DataAccess;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	internal class FileNodeUnlockedIfHidden : ITestable
	{
		private FileNodeEntity _node;

		public FileNodeUnlockedIfHidden(FileNodeEntity node)
		{
			_node = node;
		}

		public bool Run()
		{
			if (!_node.IsVisible)
				return (_node.LockUserID == null);

			return true;
		}

		public Dictionary<string, object> GetParameters()
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["NodeID"] = _node.NodeID;
			parameters["Name"] = _node.Name;
			parameters["IsVisible"] = _node.IsVisible;
			parameters["LockUserID"] = _node.LockUserID;

			return parameters;
		}
	}
}
