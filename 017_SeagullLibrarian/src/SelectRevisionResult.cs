/*
 * Lists the results of choosing a revision, with Cancel as -1.
 */
namespace Seagull.Librarian
{
    public enum SelectRevisionResult
    {
        Cancel = -1,
        Latest = 0,
        Published = 1,
    }
}
