/*
 * Checks that the transaction passed in as an item's last one agrees with the item and really ends
 * its history. Run fails if the transaction is missing or its ItemID, NodeID or StateID differs
 * from the item's, then passes only if no transaction row names it as parent.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    class ItemHasValidLastTransaction : ITestable
    {
        private ItemEntity _item;
        private ItemTransactionEntity _lastTransaction;

        public ItemHasValidLastTransaction(ItemEntity item, ItemTransactionEntity lastTransaction)
        {
            _item = item;
            _lastTransaction = lastTransaction;
        }

        public bool Run()
        {
            if (_lastTransaction == null)
                return false;
            if (_lastTransaction.ItemID != _item.ItemID)
                return false;
            // The last transaction must have recorded the item's current node and state, so an
            // item whose NodeID or StateID differs from it fails.
            if (_lastTransaction.NodeID != _item.NodeID)
                return false;
            if (_lastTransaction.StateID != _item.StateID)
                return false;

            ItemTransactionEntity query = ItemTransactionEntity.Create(_item.Connection);
            query.ParentTransactionID = _lastTransaction.TransactionID;
            List<ItemTransactionEntity> trans = query.FindAll("ParentTransactionID");
            return (trans.Count == 0);
        }

        public Dictionary<string, object> GetParameters()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ItemID"] = _item.ItemID;
            parameters["LastTransactionID"] = _item.LastTransactionID;
            return parameters;
        }
    }
}
