/*
 * Checks that the revision passed in as an item's head really is its newest revision. Run fails if
 * the head is missing or belongs to another item, then passes only if no revision row at all names
 * the head as its parent.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    class ItemHasValidHeadRevision : ITestable
    {
        private ItemEntity _item;
        private ItemRevisionEntity _headRevision;

        public ItemHasValidHeadRevision(ItemEntity item, ItemRevisionEntity headRevision)
        {
            _item = item;
            _headRevision = headRevision;
        }

        public bool Run()
        {
            if (_headRevision == null)
                return false;
            if (_headRevision.ItemID != _item.ItemID)
                return false;

            ItemRevisionEntity query = ItemRevisionEntity.Create(_item.Connection);
            query.ParentRevisionID = _headRevision.RevisionID;
            List<ItemRevisionEntity> revs = query.FindAll("ParentRevisionID");
            return (revs.Count == 0);
        }

        public Dictionary<string, object> GetParameters()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["ItemID"] = _item.ItemID;
            // This is the HeadRevisionID stored on the item, not the ID of the revision passed in,
            // and it may be null.
            parameters["HeadRevisionID"] = _item.HeadRevisionID;
            return parameters;
        }
    }
}
