/*
 * Lists item kinds in a refresh; Directory is zero, the default.
 */
namespace Seagull.Librarian.Refresh
{
    public enum ItemType
    {
        Directory = 0,
        File,
        Transaction
    }
}
