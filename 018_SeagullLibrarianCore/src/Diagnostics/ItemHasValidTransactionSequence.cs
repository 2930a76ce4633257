/*
 * Walks an item's transactions from the last one back through ParentTransactionID links, with one
 * FindByID query per step, and checks their numbering. It passes only if the numbers fall by
 * exactly one at each link and the chain ends at transaction 1, the only one allowed no parent.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    class ItemHasValidTransactionSequence : ITestable
    {
        private ItemEntity _item;
        private ItemTransactionEntity _lastTransaction;

        public ItemHasValidTransactionSequence(ItemEntity item, ItemTransactionEntity lastTransaction)
        {
            _item = item;
            _lastTransaction = lastTransaction;
        }

        public bool Run()
        {
            if (_lastTransaction == null)
                return false;

            ItemTransactionEntity trans = _lastTransaction;
            while (trans != null)
            {
                ItemTransactionEntity parent = null;
                if (trans.ParentTransactionID != null)
                {
                    parent = ItemTransactionEntity.FindByID(trans.Connection, trans.ParentTransactionID.Value);
                }
                // A parent is expected exactly when the number is not 1, so transaction 1 with a
                // parent fails, and so does a later one whose parent row is missing.
                if ((parent == null) != (trans.TransactionNumber == 1))
                    return false;
                // For example, last transaction 5 needs parents 4, 3, 2 and 1. Because the numbers
                // must strictly fall, a loop in the links fails instead of repeating forever.
                if (parent != null && parent.TransactionNumber != trans.TransactionNumber - 1)
                    return false;

                trans = parent;
            }

            return true;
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
