/*
 * Lists the ways to handle a deleted file, with Cancel as -1.
 */
namespace Seagull.Librarian
{
    public enum FileDeletedResult
    {
        Cancel = -1,
        UndeleteAndSave = 0,
        SaveAs = 1,
    }
}
