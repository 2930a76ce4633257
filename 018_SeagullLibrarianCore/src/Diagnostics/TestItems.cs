/*
 * Batch diagnostic that loads every item on the base class's connection and runs five checks on
 * each through RunTest: node location, head revision, revision sequence, last transaction and
 * transaction sequence. The head revision and the last transaction are each fetched once per item
 * and shared by the two checks that need them.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
    class TestItems : BatchTest
    {
        protected override void OnRun()
        {
            ItemEntity query = ItemEntity.Create(_cn);
            List<ItemEntity> items = query.FindAll();
            foreach (ItemEntity item in items)
            {
                ItemHasLocation hasLocationTest = new ItemHasLocation(item);
                RunTest(hasLocationTest);

                ItemRevisionEntity headRevision = null;
                // Without a HeadRevisionID the head stays null, and both revision checks then
                // report failure rather than being skipped.
                if (item.HeadRevisionID != null)
                {
                    headRevision = ItemRevisionEntity.FindByID(_cn, item.HeadRevisionID.Value);
                }
                ItemHasValidHeadRevision validHeadTest = new ItemHasValidHeadRevision(item, headRevision);
                RunTest(validHeadTest);

                ItemHasValidRevisionSequence validRevisionSequenceTest = new ItemHasValidRevisionSequence(item, headRevision);
                RunTest(validRevisionSequenceTest);

                // A null LastTransactionID likewise leaves the transaction null, which fails both
                // transaction checks.
                ItemTransactionEntity lastTransaction = null;
                if (item.LastTransactionID != null)
                {
                    lastTransaction = ItemTransactionEntity.FindByID(_cn, item.LastTransactionID.Value);
                }
                ItemHasValidLastTransaction validTransactionTest = new ItemHasValidLastTransaction(item, lastTransaction);
                RunTest(validTransactionTest);

                ItemHasValidTransactionSequence validTransactionSequenceTest = new ItemHasValidTransactionSequence(item, lastTransaction);
                RunTest(validTransactionSequenceTest);
            }
        }
    }
}
