/*
 * Lists drive kinds: the usual Windows drive types plus a Librarian kind.
 */
namespace Seagull.Librarian
{
	public enum SeagullDriveType
	{
		Unknown = 0,
		NoRootDirectory = 1,
		Removable = 2,
		Fixed = 3,
		Network = 4,
		CdRom = 5,
		Ram = 6,
		Librarian = 7
	}
}
