using System;
using System.IO;

namespace Seagull.IO
{
	/// <summary>
	/// Temporary files with random names.
	/// </summary>
	public static class TempFile
	{
		/// <summary>
		/// Creates an empty file with a random name in directory (the user's temp folder when null)
		/// with the given extension (none when null) and returns its path.
		/// </summary>
		public static string CreateRandomTempFile(string directory, string extension)
		{
			string folder = string.IsNullOrEmpty(directory) ? Path.GetTempPath() : directory;
			string name = Path.GetRandomFileName().Replace(".", string.Empty);
			if (!string.IsNullOrEmpty(extension))
			{
				name += extension.StartsWith(".") ? extension : "." + extension;
			}

			string path = Path.Combine(folder, name);
			using (new FileStream(path, FileMode.CreateNew))
			{
			}

			return path;
		}
	}
}
