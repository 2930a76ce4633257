/*
 * Tests the vault core without a database. It checks the SQL text and parameters SqlBuilder
 * produces for select, insert, update, delete and orphan cleanup, the purge order of entity types,
 * path parsing, workflow state masks, the binding of transaction rows, in-memory integrity checks,
 * and an add refused by a security service the test starts itself. Each SQL test builds a builder
 * from an entity or its type info and attaches the builder's parameters to a SqlCommand holding
 * the generated text, so both can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Seagull.Librarian.Core;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Diagnostics;
using Seagull.Services.SecuritySettings.Client;
using SecuritySettingsService;
using Xunit;

namespace Seagull.Librarian.Core.Tests
{
    /// <summary>The SQL the vault's SQL Server provider sends for each entity operation.</summary>
    public class SqlTests
    {
        private static SqlCommand Command(SqlBuilder b, string text)
        {
            var cm = new SqlCommand(text);
            b.AddParameters(cm);
            return cm;
        }

        private static SqlCommand Select(VaultEntityInfo info, PropertyInfo field, params object[] values)
        {
            // As VaultConnection.FillDataTable does for FindAll/Find.
            SqlBuilder b = VaultProvider.CreateSqlBuilder(info);
            // One list of values per field. WhereFields takes the same keys, so each field given
            // values becomes a WHERE condition.
            b.FieldValues = new Dictionary<PropertyInfo, IList<object>> { { field, values.ToList() } };
            b.WhereFields = b.FieldValues.Keys;
            return Command(b, b.GetSelectQuery());
        }

        [Fact]
        public void FindSelectsMappedColumnsByParameter()
        {
            VaultEntityInfo info = VaultEntity.GetEntityInfo(typeof(ItemEntity));
            SqlCommand cm = Select(info, info.FieldsByName["NodeID"], 7);
            // The key column comes first, then the other columns in name order, and rows are
            // ordered by the key.
            Assert.Equal("SELECT [ItemID], [CreatedDateTime], [HeadRevisionID], [LastTransactionID], [NodeID], [StateID] FROM [LibItems] WHERE [NodeID] = @p0 ORDER BY [ItemID]", cm.CommandText);
            Assert.Equal(7, cm.Parameters["@p0"].Value);
            Assert.Equal(DbType.Int32, cm.Parameters["@p0"].DbType);
        }

        [Fact]
        public void NullAndBatchValuesMatch()
        {
            // The first revision of an item is looked up with ParentRevisionID null (SaveDraft);
            // batch lookups pass several values, some of them null.
            VaultEntityInfo info = VaultEntity.GetEntityInfo(typeof(ItemRevisionEntity));
            PropertyInfo parent = info.FieldsByName["ParentRevisionID"];
            // A single null becomes IS NULL with no parameter, since = NULL never matches in SQL.
            Assert.EndsWith("FROM [LibItemRevisions] WHERE [ParentRevisionID] IS NULL ORDER BY [RevisionID]", Select(info, parent, new object[] { null }).CommandText);
            // For values 1, null and 3, the two non-null values go into IN (@p0, @p1) and the null
            // is ORed in as IS NULL, giving two parameters.
            SqlCommand batch = Select(info, parent, 1, null, 3);
            Assert.EndsWith("WHERE ([ParentRevisionID] IN (@p0, @p1) OR [ParentRevisionID] IS NULL) ORDER BY [RevisionID]", batch.CommandText);
            Assert.Equal(2, batch.Parameters.Count);
        }

        [Fact]
        public void SaveInsertsNewAndUpdatesStoredEntities()
        {
            FileNodeEntity node = FileNodeEntity.Create(null);
            node.Name = "Labels";
            node.LockUserID = null;
            SqlBuilder b = VaultProvider.CreateSqlBuilder(node);
            // A node with no ID gives an INSERT over every column but the key, followed by SELECT
            // SCOPE_IDENTITY() to return the new key.
            SqlCommand insert = Command(b, b.GetInsertQuery());
            Assert.Equal("INSERT INTO [LibFileNodes] ([IsDeleted], [IsDirectory], [IsVisible], [LockUserID], [Name], [ParentID], [Permissions]) " +
                         "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6); SELECT SCOPE_IDENTITY()", insert.CommandText);
            // A null LockUserID is sent as DBNull.Value.
            Assert.Equal(DBNull.Value, insert.Parameters["@p3"].Value);
            Assert.Equal("Labels", insert.Parameters["@p4"].Value);
            Assert.Equal(int.MinValue, insert.Parameters["@p5"].Value); // a top-level node has no parent

            // With ID set, the builder writes an UPDATE instead. The seven columns take @p0 to
            // @p6, and the key comes last as @p7 with value 12.
            node.ID = 12;
            b = VaultProvider.CreateSqlBuilder(node);
            SqlCommand update = Command(b, b.GetUpdateQuery());
            Assert.StartsWith("UPDATE [LibFileNodes] SET [IsDeleted] = @p0, [IsDirectory] = @p1", update.CommandText);
            Assert.EndsWith(" WHERE [NodeID] = @p7", update.CommandText);
            Assert.Equal(12, update.Parameters["@p7"].Value);

            ItemBlobEntity blob = ItemBlobEntity.Create(null);
            b = VaultProvider.CreateSqlBuilder(blob);
            // Blob data is typed Binary.
            Assert.Equal(DbType.Binary, Command(b, b.GetInsertQuery()).Parameters["@p0"].DbType);
        }

        [Fact]
        public void DeleteAndOrphanCleanup()
        {
            ItemTransactionEntity transaction = ItemTransactionEntity.Create(null);
            transaction.ID = 5;
            // SelectForWhere names the field the DELETE filters on. Its parameter carries the ID,
            // 5.
            transaction.SelectForWhere("TransactionID");
            SqlBuilder b = VaultProvider.CreateSqlBuilder(transaction);
            SqlCommand delete = Command(b, b.GetDeleteQuery());
            Assert.Equal("DELETE FROM [LibItemTransactions] WHERE [TransactionID] = @p0", delete.CommandText);
            Assert.Equal(5, delete.Parameters["@p0"].Value);

            VaultEntityInfo revisions = VaultEntity.GetEntityInfo(typeof(ItemRevisionEntity));
            b = VaultProvider.CreateSqlBuilder(VaultEntity.GetEntityInfo(typeof(ItemBlobEntity)));
            // Deletes the blobs that no revision points to through BlobID, using a correlated NOT
            // EXISTS.
            Assert.Equal("DELETE FROM [LibItemBlobs] WHERE NOT EXISTS (SELECT 1 FROM [LibItemRevisions] WHERE [LibItemRevisions].[BlobID] = [LibItemBlobs].[BlobID])",
                b.GetDeleteOrphansQuery(revisions.FieldsByName["BlobID"]));
        }

        [Fact]
        public void PurgeOrderPutsReferencedTablesFirst()
        {
            // Each assertion checks that a referenced type comes before a type that refers to it,
            // such as ItemBlobEntity before ItemRevisionEntity, whose BlobID points at it.
            List<Type> order = EntityJanitor.TypesByDependency.ToList();
            Assert.True(order.IndexOf(typeof(FileNodeEntity)) < order.IndexOf(typeof(ItemEntity)));
            Assert.True(order.IndexOf(typeof(ItemEntity)) < order.IndexOf(typeof(ItemRevisionEntity)));
            Assert.True(order.IndexOf(typeof(ItemBlobEntity)) < order.IndexOf(typeof(ItemRevisionEntity)));
            Assert.True(order.IndexOf(typeof(ItemRevisionEntity)) < order.IndexOf(typeof(ItemTransactionEntity)));
            Assert.True(order.IndexOf(typeof(ActionEntity)) < order.IndexOf(typeof(ItemTransactionEntity)));
        }
    }

    /// <summary>Vault paths and the path options of VString.</summary>
    public class PathTests
    {
        [Fact]
        public void VStringReadsItemAndOption()
        {
            // The backslash becomes a slash in Item, and the ?r suffix sets the Revision option
            // with its number.
            var revision = new VString(@"lib://Labels\Shipping.btw?r3");
            Assert.Equal("lib://Labels/Shipping.btw", revision.Item);
            Assert.Equal(VString.VStringOptionType.Revision, revision.OptionType);
            Assert.Equal(3, revision.Revision);
            var transaction = new VString("lib://Labels/Shipping.btw?t12");
            Assert.Equal(VString.VStringOptionType.Transaction, transaction.OptionType);
            Assert.Equal(12, transaction.Transaction);
            // A trailing slash marks a directory and is dropped from Item, but the bare root keeps
            // its slashes.
            var folder = new VString("lib://Labels/");
            Assert.Equal("lib://Labels", folder.Item);
            Assert.Equal(VString.VStringItemType.Directory, folder.ItemType);
            Assert.Equal("lib://", new VString("lib://").Item);
        }

        [Fact]
        public void NodeStringBuildsSegments()
        {
            // ".." removes B, leaving the two segments A and C.
            var node = new NodeString("lib://A/B/../C");
            Assert.Equal(2, node.Segments);
            Assert.Equal("C", node.LastSegment);
            node.Add("d.btw");
            Assert.Equal("lib://A/C/d.btw", node.Path);
            Assert.True(node.IsChildOf(new NodeString("lib://a")));
            Assert.False(node.IsChildOf(new NodeString("lib://A/B")));
            // Remove takes off the last segment and returns it.
            Assert.Equal("d.btw", node.Remove());
            Assert.Equal("lib://A", Vault.GetParentPath(node.Path));
            // The root has no parent, whatever its casing.
            Assert.Null(Vault.GetParentPath("LIB://"));
            Assert.True(new NodeString("lib://").IsRoot());
        }

        [Fact]
        public void InvalidPathsAreRejected()
        {
            var ex = Assert.Throws<VaultException>(() => new NodeString("C:/Labels/a.btw"));
            Assert.Equal(VaultException.Code.InvalidPath, ex.ExceptionCode);
            Assert.Equal(VaultException.Code.InvalidPath, Assert.Throws<VaultException>(() => new NodeString("lib://A//b").Segments).ExceptionCode);
            Assert.Equal(VaultException.Code.InvalidPath, Assert.Throws<VaultException>(() => new VString(null)).ExceptionCode);
        }
    }

    /// <summary>Workflow state masks, and the change records the watcher reads.</summary>
    public class WorkflowTests
    {
        [Fact]
        public void StateBitsCoverAllEnumerations()
        {
            // Bit n is 1 shifted left by n, so 0 gives 1 and 31 gives 0x80000000.
            Assert.Equal(1UL, WorkflowSupport.GetEnumerationBit(0));
            Assert.Equal(0x80000000UL, WorkflowSupport.GetEnumerationBit(31));
            // A mask stored as long (LibFileStates.AllowedPreviousStates) decodes to the same states.
            ulong mask = WorkflowSupport.GetEnumerationBit(2) | WorkflowSupport.GetEnumerationBit(31);
            // The cast through long keeps the bit pattern, so states 2 and 31 are found again in
            // the stored value.
            ulong stored = (ulong)(long)mask;
            Assert.Equal(new[] { 2, 31 }, Enumerable.Range(0, 32).Where(v => (stored & WorkflowSupport.GetEnumerationBit(v)) != 0));
        }

        [Fact]
        public void RemappedStatesFollowTheirNewIds()
        {
            var state = new FileState("Released", 4, true, true, false, false, new[] { 1, 2 });
            // The map from old to new ids turns 2 into 5 and leaves 1 alone, since 1 has no entry.
            state.UpdateAllowedPreviousStates(new Dictionary<int, int> { { 2, 5 } });
            Assert.Equal(new[] { 1, 5 }, state.AllowedPreviousStates);
        }

        [Fact]
        public void EqualStatesAreOneSetEntry()
        {
            var released = new FileState("Released", 4, true, true, false, false, new[] { 1 });
            var same = new FileState("Released", 4, true, true, false, false, new[] { 1 });
            // Two states built from equal arguments must compare and hash as equal, so the set
            // keeps one.
            Assert.Single(new HashSet<FileState> { released, same });
        }

        [Fact]
        public void TransactionRowsBindToChanges()
        {
            var table = new DataTable();
            foreach (string column in new[] { "TransactionID", "TransactionTimeLocal", "TransactionDateTime", "ActionCode", "Comment", "ComputerName", "Path", "UserName", "WorkflowStateName" })
                table.Columns.Add(column, typeof(object));
            DateTime utc = new DateTime(2024, 5, 1, 10, 0, 0);
            // The local ticks are two hours ahead of the UTC ticks, so the bound time has a +2 h
            // offset and the same UTC instant. A null WorkflowStateName becomes an empty string.
            table.Rows.Add(7L, utc.AddHours(2).Ticks, utc.Ticks, "CHKI", "fixed", "PC1", "lib://A/b.btw", "ann", DBNull.Value);
            // Binding must go on past an unknown action code and DBNull fields. The code maps to
            // the enum's default value.
            table.Rows.Add(8L, 0L, 0L, "XXXX", DBNull.Value, DBNull.Value, "lib://A/c.btw", DBNull.Value, DBNull.Value);

            VaultTransactionCollection changes = VaultTransactionCollection.Bind(table);
            Assert.Equal(2, changes.Count);
            Assert.Equal(7, changes[0].TransactionID);
            Assert.Equal(TransactionType.CheckIn, changes[0].TypeOfTransaction);
            Assert.Equal(TimeSpan.FromHours(2), changes[0].TransactionTime.Offset);
            Assert.Equal(utc, changes[0].TransactionTime.UtcDateTime);
            Assert.Equal("", changes[0].WorkflowStateName);
            Assert.Equal(default(TransactionType), changes[1].TypeOfTransaction);
        }
    }

    /// <summary>The integrity checks that need no database, over entities held in memory.</summary>
    public class DiagnosticsTests
    {
        /// <summary>
        /// Sets only the flags and lock user that the node checks read.
        /// </summary>
        private static FileNodeEntity Node(bool visible, bool deleted, int? lockUser)
        {
            FileNodeEntity node = FileNodeEntity.Create(null);
            node.IsVisible = visible;
            node.IsDeleted = deleted;
            node.LockUserID = lockUser;
            return node;
        }

        [Fact]
        public void NodeLockAndVisibilityRules()
        {
            // A deleted node must hold no lock. A hidden node must hold no lock, while a visible
            // one may. A node may not be both hidden and deleted.
            Assert.True(new FileNodeUnlockedIfDeleted(Node(true, true, null)).Run());
            Assert.False(new FileNodeUnlockedIfDeleted(Node(true, true, 3)).Run());
            Assert.True(new FileNodeUnlockedIfHidden(Node(true, false, 3)).Run());
            Assert.False(new FileNodeUnlockedIfHidden(Node(false, false, 3)).Run());
            Assert.False(new FileNodeVisibleOrNotDeleted(Node(false, true, null)).Run());
            // GetParameters exposes the values the check read, such as lock user 3.
            Assert.Equal(3, new FileNodeUnlockedIfHidden(Node(false, false, 3)).GetParameters()["LockUserID"]);
        }

        [Fact]
        public void ItemChecksRejectMismatchedHistory()
        {
            ItemEntity item = ItemEntity.Create(null);
            item.ItemID = 1;
            item.NodeID = 10;
            item.StateID = 2;

            ItemRevisionEntity head = ItemRevisionEntity.Create(null);
            head.ItemID = 1;
            head.RevisionNumber = 1;
            // Revision 1 needs no parent, so it passes; revision 2 without a parent fails.
            Assert.True(new ItemHasValidRevisionSequence(item, head).Run());
            head.RevisionNumber = 2; // a second revision without a parent
            Assert.False(new ItemHasValidRevisionSequence(item, head).Run());
            // A missing head revision fails, and so does one that belongs to another item.
            Assert.False(new ItemHasValidHeadRevision(item, null).Run());
            head.ItemID = 9;
            Assert.False(new ItemHasValidHeadRevision(item, head).Run());

            ItemTransactionEntity last = ItemTransactionEntity.Create(null);
            last.ItemID = 1;
            last.NodeID = 11; // the item moved without its last change saying so
            last.StateID = 2;
            // The item's NodeID 10 and the last change's 11 differ, so the check fails even though
            // ItemID and StateID match.
            Assert.False(new ItemHasValidLastTransaction(item, last).Run());
        }
    }

    /// <summary>A refused add, with the security settings stand-in on 127.0.0.1:5154 (App.config) and no vault database.</summary>
    public class SecurityTests
    {
        [Fact]
        public void RefusedAddReportsTheRefusal()
        {
            string file = Path.Combine(Path.GetTempPath(), "security-" + Guid.NewGuid().ToString("N") + ".xml");
            // Every account is allowed Librarian_Run but has only List rights on every path, so
            // adding a file is refused.
            File.WriteAllText(file, @"<Security Mode=""Normal"" Enabled=""true"" AllowLoginOverride=""false"">
  <Account Name=""*"" Allow=""Librarian_Run"" />
  <Path Path=""*"" Account=""*"" Rights=""List"" />
</Security>");
            // Started before the vault call so SecurityContext can reach it. The finally block
            // closes the host and deletes the file.
            ServiceHost host = Program.Start(new SecuritySettingsStandIn(file), 5154);
            try
            {
                UseNoSddl();
                // A new file (with no database it does not exist) in a folder the user may only list.
                VaultItem properties;
                // The vault call must throw VaultSecurityException with PermissionDenied.
                var ex = Assert.Throws<VaultSecurityException>(() => Vault.Put("lib://Labels/new.btw", new VaultItem { Comment = "new" }, PutFlags.None, null, out properties, true));
                Assert.Equal(VaultException.Code.PermissionDenied, ex.ExceptionCode);
                Assert.StartsWith("Access denied for user '", ex.Message);
                Assert.Contains("at file system path lib://Labels:", ex.Message);
                Assert.Contains("are both needed; at least one is denied.", ex.Message);
            }
            finally
            {
                host.Close();
                File.Delete(file);
            }
        }

        // Apart, so SecurityContext (which asks the service when it starts) starts after the service.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UseNoSddl()
        {
            // SDDL is set to a delegate that ignores its argument.
            SecurityContext.SDDL = queries => { };
        }
    }
}
