/*
 * Checks that a file node has an item record exactly when it is visible, by searching items whose
 * NodeID matches the node. The ID of the first item found during Run is kept, so GetParameters
 * reports it only after Run has been called.
 */
using Seagull.Librarian.Core.DataAccess;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	internal class FileNodeHasItemIffVisible : ITestable
	{
		private FileNodeEntity _node;
		private int? _itemID = null;

		public FileNodeHasItemIffVisible(FileNodeEntity node)
		{
			_node = node;
		}

		public bool Run()
		{
			ItemEntity entity = GenericEntity<ItemEntity>.Create(_node.Connection);
			entity.NodeID = _node.NodeID;
			List<ItemEntity> items = entity.FindAll("NodeID");

			// hasItem is true when no item is found, so comparing it with !IsVisible passes for a
			// visible node with at least one item or a hidden node with none. Example: a visible
			// node with 2 items gives false == false, which passes.
			bool hasItem = items.Count == 0;
			if (items.Count > 0)
				_itemID = items[0].ItemID;

			// hasItem and isVisible both true or both false => return true
			return (hasItem == !_node.IsVisible);
		}

		public Dictionary<string, object> GetParameters()
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["NodeID"] = _node.NodeID;
			parameters["Name"] = _node.Name;
			parameters["Visible"] = _node.IsVisible;
			parameters["ItemID"] = _itemID;

			return parameters;
		}
	}
}
