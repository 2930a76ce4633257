/*
 * Lists the ways to submit an item: as a revision, as a draft, or by prompting.
 */
namespace Seagull.Librarian
{
    public enum SubmitType
    {
        Revision = 0,
        Draft = 1,
        Prompt = 2
    }
}
