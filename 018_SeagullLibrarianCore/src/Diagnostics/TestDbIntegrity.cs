using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.Diagnostics
{
	/// <summary>
	/// Integrity test class to diagnose problems that may/do exist in the Seagull Vault databases.
	/// Can be used to detect internal inconsistencies.
	/// </summary>
	internal class TestDbIntegrity : BatchTest
	{
		#region Constructor
		public TestDbIntegrity(Seagull.Librarian.Core.DataAccess.VaultConnection cn)
		{
			this._cn = cn;
		}

		/// <summary>
		/// Run the batch of integrity tests
		/// </summary>
		protected override void OnRun()
		{
			List<BatchTest> tests = new List<BatchTest>();
			// Every other BatchTest in the first module is run; each must have a public
			// parameterless constructor.
			Module main = Assembly.GetExecutingAssembly().GetModules()[0];
			Type[] allTypes = main.FindTypes(Module.FilterTypeName, "*");
			foreach (Type t in allTypes)
			{
				if (t.IsSubclassOf(typeof(BatchTest)) && t != typeof(TestDbIntegrity))
				{
					// The connection is set after construction, so a test must not use it in its
					// constructor.
					BatchTest bt = Activator.CreateInstance(t) as BatchTest;
					bt.Connection = _cn;
					tests.Add(bt);
				}
			}

			foreach (BatchTest bt in tests)
			{
				RunTest(bt);
			}
		}
		#endregion
	}
}
