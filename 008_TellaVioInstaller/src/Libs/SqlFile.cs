/*
 * Pairs a script's text with its version so that ArrayList.Sort orders scripts by ascending
 * version; comparing with a non-SqlFile counts as equal.
 */
using System;

namespace TellaVio.Installer.Libs
{
	public class SqlFile : IComparable
	{
		public string SQL;
		public double Version;

		public SqlFile(string sql, double version)
		{
			this.SQL		= sql;
			this.Version	= version;
		}

		public int CompareTo(object obj)
		{
			SqlFile comparedFile = obj as SqlFile;
			if (comparedFile != null)
				return this.Version.CompareTo(comparedFile.Version);
			return 0;
		}
	}
}
