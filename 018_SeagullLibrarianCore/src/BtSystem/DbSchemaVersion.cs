using System;
using System.Data;
using System.Data.Common;
using Seagull.Librarian.Core.Properties;

namespace Seagull.BtSystem.Support
{
	/// <summary>
	/// The schema version of the vault database, as the stored procedure SpGetLibVersion reports
	/// it (sql/vault-schema.sql).
	/// </summary>
	public static class DbSchemaVersion
	{
		/// <summary>
		/// The schema version this library is written for.
		/// </summary>
		public const int ExpectedVersion = 1;

		/// <summary>
		/// Throws DbSchemaVersionException when the database reports another schema version. A
		/// database without SpGetLibVersion reports none; the librarian schema check that follows
		/// the version test rejects it.
		/// </summary>
		public static void TestVersion(DbConnection connection)
		{
			object result;
			using (DbCommand cm = connection.CreateCommand())
			{
				cm.CommandText = "SpGetLibVersion";
				cm.CommandType = CommandType.StoredProcedure;
				try
				{
					result = cm.ExecuteScalar();
				}
				catch (DbException)
				{
					return;
				}
			}

			int actualVersion = (result == null || result is DBNull) ? 0 : Convert.ToInt32(result);
			if (actualVersion != ExpectedVersion)
			{
				throw new DbSchemaVersionException(Resources.ErrorDbSchemaMismatch, ExpectedVersion, actualVersion);
			}
		}
	}

	/// <summary>
	/// The vault database has another schema version than the library expects. A version of 0
	/// means the version is not known.
	/// </summary>
	public class DbSchemaVersionException : Exception
	{
		public DbSchemaVersionException(string message, int expectedVersion, int actualVersion)
			: base(message)
		{
			ExpectedVersion = expectedVersion;
			ActualVersion = actualVersion;
		}

		public int ExpectedVersion { get; private set; }

		public int ActualVersion { get; private set; }
	}
}
