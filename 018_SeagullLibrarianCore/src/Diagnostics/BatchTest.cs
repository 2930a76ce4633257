using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	/// <summary>
	/// Batch test objects allow you to group other tests within a single 
	/// ITestable object and add recursive funcionality.
	/// </summary>
	internal abstract class BatchTest : ITestable
	{
		#region Members
		protected Seagull.Librarian.Core.DataAccess.VaultConnection _cn;

		/// <summary>
		/// Base functionality to maintain the number of tests that the 
		/// TestDbIntegrity class uses to determine the validity of a vault
		/// </summary>
		private List<ITestable> _failed = new List<ITestable>();
		#endregion

		#region Constructor

		/// <summary>
		/// Subclasses run their tests here through RunTest, which fills Failed.
		/// </summary>
		protected abstract void OnRun();
		#endregion

		#region Properties

		public Seagull.Librarian.Core.DataAccess.VaultConnection Connection
		{
			get { return _cn; }
			set { _cn = value; }
		}

		public List<ITestable> Failed { get { return _failed; } }
		#endregion

		#region Methods
		/// <summary>
		/// A failed batch adds its leaf failures, so Failed holds only single tests.
		/// </summary>
		protected void RunTest(ITestable test)
		{
			//Add recursion ability for batch tests and singular tests
			if (!test.Run())
			{
				//Downcast to BatchTest
				BatchTest bt = test as BatchTest;
				/* If the batch test exists failed batch tests recursively
				   and add them to our own failure list. Or we have a singular
				   test that failed and we will add it to the failure list.
				*/
				if (bt == null)
					_failed.Add(test);
				else
					_failed.AddRange(bt.Failed);
			}
		}
		#endregion

		#region ITestable Members

		/// <summary>
		/// Failures are never cleared, so running the same object twice keeps the earlier failures.
		/// </summary>
		public bool Run()
		{
			OnRun();
			return _failed.Count == 0;
		}

		/// <summary>
		/// Have no parameters.
		/// </summary>
		public Dictionary<string, object> GetParameters()
		{
			// Returns null, not an empty dictionary.
			return null;
		}
		#endregion
	}
}
