/*
 * Identifies shortcut buttons; Docs is the only value defined here.
 */
namespace Seagull.Librarian
{
	public enum ShortcutButton
	{
		Docs = 0
	}
}
