/*
 * Checks that a deleted file node has no lock user; a node that is not deleted passes whatever its
 * lock. The parameters report the node's ID, name, deleted flag and lock user so a failure can be
 * traced.
 */
using Seagull.Librarian.Core.DataAccess;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	internal class FileNodeUnlockedIfDeleted : ITestable
	{
		private FileNodeEntity _node;

		public FileNodeUnlockedIfDeleted(FileNodeEntity node)
		{
			_node = node;
		}

		public bool Run()
		{
			if (_node.IsDeleted)
				return (_node.LockUserID == null);

			return true;
		}

		public Dictionary<string, object> GetParameters()
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["NodeID"] = _node.NodeID;
			parameters["Name"] = _node.Name;
			parameters["IsDeleted"] = _node.IsDeleted;
			parameters["LockUserID"] = _node.LockUserID;

			return parameters;
		}
	}
}
