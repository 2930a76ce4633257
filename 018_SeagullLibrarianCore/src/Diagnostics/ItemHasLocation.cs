/*
 * Checks that an item row points at an existing file node. Run looks up the item's NodeID on the
 * item's own connection and passes only if a row comes back, while GetParameters reports just the
 * ItemID.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    class ItemHasLocation : ITestable
    {
        private ItemEntity _entity;

        public ItemHasLocation(ItemEntity entity)
        {
            _entity = entity;
        }

        public bool Run()
        {
            FileNodeEntity nodeEntity = FileNodeEntity.FindByID(_entity.Connection, _entity.NodeID);

            return (nodeEntity != null);
        }

        public Dictionary<string, object> GetParameters()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ItemID"] = _entity.ItemID;
            return parameters;
        }
    }
}
