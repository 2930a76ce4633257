/*
 * Lists the kinds of refresh change, with None explicitly zero as the default.
 */
namespace Seagull.Librarian.Refresh
{
    public enum ChangeType
    {
        None = 0,
        Added,
        Modified,
        Removed
    }
}
