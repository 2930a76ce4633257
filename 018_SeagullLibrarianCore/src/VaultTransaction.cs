using System;
using System.Data;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// use this class in UI
	/// </summary>
	public class VaultTransaction
	{
		public VaultTransaction()
		{
		}

		private long _transactionID;
		private DateTimeOffset _transactionTime;
		private string _path;
		private TransactionType _transactionType;
		private string _comment;
		private string _workflowStateName;
		private string _userName;
		private string _computerName;


		public long TransactionID
		{
			get { return _transactionID; }
			set { _transactionID = value; }
		}


		public DateTimeOffset TransactionTime
		{
			get { return _transactionTime; }
			set { _transactionTime = value; }
		}


		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}


		public TransactionType TypeOfTransaction
		{
			get { return _transactionType; }
			set { _transactionType = value; }
		}


		public string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}


		public string WorkflowStateName
		{
			get { return _workflowStateName; }
			set { _workflowStateName = value; }
		}


		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}


		public string ComputerName
		{
			get { return _computerName; }
			set { _computerName = value; }
		}

		public static VaultTransaction CreateVaultTransactionFromDataRow(DataRow row)
		{
			VaultTransaction t = new VaultTransaction();

			long transactionID = 0;
			// A row whose TransactionID is null or not a number leaves the ID at 0 instead of
			// throwing.
			long.TryParse(row["TransactionID"].ToString(), out transactionID);
			t.TransactionID = transactionID;

			/* Both Local time and UTC time are stored in the database as Int64 ticks, we need both
			   so we can convert to DateTimeOffset, which has timezone offset information stored in
			   a TimeSpan object. Neither time can do a valid conversion individually. */
			long ticksLocal = 0;
			long ticksUTC = 0;
			long.TryParse(row["TransactionTimeLocal"].ToString(), out ticksLocal);
			long.TryParse(row["TransactionDateTime"].ToString(), out ticksUTC);
			// Example: local ticks 2 hours ahead of UTC ticks give a value at local time with an
			// offset of +02:00.
			t.TransactionTime = GetDateTimeOffset(ticksLocal, ticksUTC);

			// An action code not listed here leaves TypeOfTransaction at its default enum value.
			switch (row["ActionCode"].ToString())
			{
				case "CHKI":
					t.TypeOfTransaction = TransactionType.CheckIn;
					break;
				case "CHKO":
					t.TypeOfTransaction = TransactionType.CheckOut;
					break;
				case "REVE":
					t.TypeOfTransaction = TransactionType.Revert;
					break;
				case "COMM":
					t.TypeOfTransaction = TransactionType.AddComment;
					break;
				case "ADDE":
					t.TypeOfTransaction = TransactionType.Add;
					break;
				case "DELE":
					t.TypeOfTransaction = TransactionType.Delete;
					break;
				case "RENA":
					t.TypeOfTransaction = TransactionType.Rename;
					break;
				case "UNDE":
					t.TypeOfTransaction = TransactionType.Undelete;
					break;
				case "ROLL":
					t.TypeOfTransaction = TransactionType.Rollback;
					break;
				case "STAT":
					t.TypeOfTransaction = TransactionType.ChangeState;
					break;
			}

			// A DBNull column becomes an empty string through ToString, never null.
			t.Comment = row["Comment"].ToString();
			t.ComputerName = row["ComputerName"].ToString();
			t.Path = row["Path"].ToString();
			t.UserName = row["UserName"].ToString();
			t.WorkflowStateName = row["WorkflowStateName"].ToString();
			return t;
		}

		/// <summary>
		/// Gets a DateTimeOffset value from the stored ticks
		/// </summary>
		/// <param name="ticksLocalTime">The ticksLocalTime can't be created successfully individually. Only the delta between local and UTC time can be stored and used in the UTC time time stamp to represent the local time
		/// </param>
		/// <param name="ticksUTCTime">The ticksUTCTime can't be created successfully individually, it requires time offset information such as local time or the delta between local and UTC
		/// </param>
		/// <returns></returns>
		internal static DateTimeOffset GetDateTimeOffset(long ticksLocalTime, long ticksUTCTime)
		{
			//try/catch statement to protect against bad dates/times
			try
			{
				// The offset is local minus UTC, so zones west of UTC give a negative delta and a
				// negative offset.
				long delta = ticksLocalTime - ticksUTCTime;
				TimeSpan d = TimeSpan.FromTicks(delta);
				// Seconds of the delta are dropped; DateTimeOffset throws for an offset beyond 14
				// hours or for ticks out of range, which lands in the catch.
				DateTimeOffset t = new DateTimeOffset(ticksLocalTime, new TimeSpan(d.Hours, d.Minutes, 0));
				DateTime x = new DateTime(ticksUTCTime);
				return t;
			}
			catch (Exception)
			{
				// Fallback reads the UTC ticks as a time with zero offset.
				return new DateTimeOffset(ticksUTCTime, new TimeSpan(0, 0, 0));
			}
		}
	}
}
