/*
 * Checks that a file node has no children by searching for file nodes whose ParentID equals its
 * NodeID. The test passes only when that search returns nothing, and the node's ID and name are
 * reported so a failure can be traced.
 */
using Seagull.Librarian.Core.DataAccess;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	internal class FileNodeIsChildless : ITestable
	{
		private FileNodeEntity _node;

		public FileNodeIsChildless(FileNodeEntity node)
		{
			_node = node;
		}

		public bool Run()
		{
			FileNodeEntity entity = GenericEntity<FileNodeEntity>.Create(_node.Connection);
			entity.ParentID = _node.NodeID;
			List<FileNodeEntity> children = entity.FindAll("ParentID");
			if (children.Count > 0)
				return false;

			return true;
		}

		public Dictionary<string, object> GetParameters()
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["NodeID"] = _node.NodeID;
			parameters["Name"] = _node.Name;

			return parameters;
		}
	}
}
