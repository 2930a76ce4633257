/*
 * Checks, through fake ADO.NET objects that answer every scalar query from a lambda, the two
 * schema checks a vault connection relies on: the private static IsCompatibleLibrarianSchema,
 * reached through reflection, and DbSchemaVersion.TestVersion. FakeConnection hands each command
 * it creates the same answer function, and FakeCommand passes its CommandText to that function on
 * ExecuteScalar, so each test decides per query text what the database returns or throws. The
 * other data access paths throw NotSupportedException, so a check that used anything but scalar
 * queries would fail here.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Seagull.BtSystem.Support;
using Seagull.Librarian.Core.DataAccess;
using Xunit;

// Resources with images load through System.Resources.Extensions, which Mono does not load safely from parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Librarian.Core.Tests
{
    /// <summary>The schema checks a new VaultConnection makes, against a connection that answers from memory.</summary>
    public class SchemaTests
    {
        /// <summary>
        /// The tests throw this to play a database that refuses the query; the asserts show that
        /// both checks absorb it instead of letting it escape.
        /// </summary>
        private class FakeDbException : DbException { public FakeDbException() : base("Could not find stored procedure") { } }

        private class FakeCommand : DbCommand
        {
            private readonly Func<string, object> _answer;
            public FakeCommand(Func<string, object> answer) { _answer = answer; }
            /// <summary>
            /// The check sets CommandText first, so a lambda such as sql.Contains(...) can answer
            /// differently per query.
            /// </summary>
            public override object ExecuteScalar() { return _answer(CommandText); }
            public override string CommandText { get; set; }
            public override int CommandTimeout { get; set; }
            public override CommandType CommandType { get; set; }
            public override UpdateRowSource UpdatedRowSource { get; set; }
            protected override DbConnection DbConnection { get; set; }
            /// <summary>
            /// Throwing here means any attempt to add parameters fails the test.
            /// </summary>
            protected override DbParameterCollection DbParameterCollection { get { throw new NotSupportedException(); } }
            protected override DbTransaction DbTransaction { get; set; }
            public override bool DesignTimeVisible { get; set; }
            public override void Cancel() { }
            public override int ExecuteNonQuery() { throw new NotSupportedException(); }
            public override void Prepare() { }
            protected override DbParameter CreateDbParameter() { throw new NotSupportedException(); }
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { throw new NotSupportedException(); }
        }

        private class FakeConnection : DbConnection
        {
            private readonly Func<string, object> _answer;
            public FakeConnection(Func<string, object> answer) { _answer = answer; }
            /// <summary>
            /// Every command shares the connection's answer function, so one lambda covers all the
            /// queries a check makes.
            /// </summary>
            protected override DbCommand CreateDbCommand() { return new FakeCommand(_answer); }
            public override string ConnectionString { get; set; }
            public override string Database { get { return "vault"; } }
            public override string DataSource { get { return "memory"; } }
            public override string ServerVersion { get { return "0"; } }
            /// <summary>
            /// Always reports Open, and Open and Close do nothing, so a check sees a live
            /// connection without any setup.
            /// </summary>
            public override ConnectionState State { get { return ConnectionState.Open; } }
            public override void ChangeDatabase(string databaseName) { }
            public override void Close() { }
            public override void Open() { }
            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
        }

        private static bool IsCompatible(IDbConnection cn)
        {
            // GetMethod returns null if the method is renamed or stops being private static, and
            // the Invoke below then throws a NullReferenceException.
            MethodInfo check = typeof(VaultConnection).GetMethod("IsCompatibleLibrarianSchema", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)check.Invoke(null, new object[] { cn });
        }

        [Fact]
        public void LibrarianSchemaIsKnownBySpGetLibVersion()
        {
            // A scalar of 1, returned only for a query naming SpGetLibVersion, marks a Librarian
            // schema; 0 for every query does not, and a DbException from the query counts as not
            // compatible.
            Assert.True(IsCompatible(new FakeConnection(sql => sql.Contains("SpGetLibVersion") ? 1 : 0)));
            Assert.False(IsCompatible(new FakeConnection(sql => 0)));
            Assert.False(IsCompatible(new FakeConnection(sql => { throw new FakeDbException(); })));
        }

        [Fact]
        public void OtherSchemaVersionIsRejected()
        {
            // TestVersion returns quietly both when the stored version equals ExpectedVersion and
            // when the query throws a DbException; only a readable, different version such as 7
            // raises DbSchemaVersionException, which carries both numbers.
            DbSchemaVersion.TestVersion(new FakeConnection(sql => DbSchemaVersion.ExpectedVersion));
            DbSchemaVersion.TestVersion(new FakeConnection(sql => { throw new FakeDbException(); }));
            var ex = Assert.Throws<DbSchemaVersionException>(() => DbSchemaVersion.TestVersion(new FakeConnection(sql => 7)));
            Assert.Equal(7, ex.ActualVersion);
            Assert.Equal(DbSchemaVersion.ExpectedVersion, ex.ExpectedVersion);
        }
    }
}
