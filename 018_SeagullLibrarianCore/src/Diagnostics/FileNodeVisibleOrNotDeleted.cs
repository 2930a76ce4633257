/*
 * Fails only for a node that is both hidden and deleted. A visible node passes even if it is
 * deleted, and a node that is not deleted passes either way. The parameters report the ID, name
 * and both flags.
 */
using Seagull.Librarian.Core.DataAccess;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	internal class FileNodeVisibleOrNotDeleted : ITestable
	{
		private FileNodeEntity _node;

		public FileNodeVisibleOrNotDeleted(FileNodeEntity node)
		{
			_node = node;
		}

		public bool Run()
		{
			return _node.IsVisible || !_node.IsDeleted;
		}

		public Dictionary<string, object> GetParameters()
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["NodeID"] = _node.NodeID;
			parameters["Name"] = _node.Name;
			parameters["IsVisible"] = _node.IsVisible;
			parameters["IsDeleted"] = _node.IsDeleted;

			return parameters;
		}
	}
}
