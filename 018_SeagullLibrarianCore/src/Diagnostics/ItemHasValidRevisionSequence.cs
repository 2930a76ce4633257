/*
 * Walks an item's revisions from the head back through ParentRevisionID links and checks their
 * numbering, with one FindByID query per step. The walk passes only if the numbers fall by one at
 * each link down to revision 1, the only revision allowed no parent.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    class ItemHasValidRevisionSequence : ITestable
    {
        private ItemEntity _item;
        private ItemRevisionEntity _headRevision;

        public ItemHasValidRevisionSequence(ItemEntity item, ItemRevisionEntity headRevision)
        {
            _item = item;
            _headRevision = headRevision;
        }

        public bool Run()
        {
            if (_headRevision == null)
                return false;

            ItemRevisionEntity rev = _headRevision;
            while (rev != null)
            {
                ItemRevisionEntity parent = null;
                if (rev.ParentRevisionID != null)
                {
                    parent = ItemRevisionEntity.FindByID(rev.Connection, rev.ParentRevisionID.Value);
                }
                // A revision has a parent exactly when its number is not 1. For example, revision
                // 1 with a parent fails, and so does revision 3 whose parent row is missing.
                if ((parent == null) != (rev.RevisionNumber == 1))
                    return false;
                // Head 4 needs parents 3, 2 and 1 in turn, and any gap or repeat fails.
                if (parent != null && parent.RevisionNumber != rev.RevisionNumber - 1)
                    return false;

                rev = parent;
            }

            return true;
        }

        public Dictionary<string, object> GetParameters()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ItemID"] = _item.ItemID;
            parameters["HeadRevisionID"] = _item.HeadRevisionID;
            return parameters;
        }
    }
}
