/*
 * Carries only the id of a reader that was deleted.
 */
namespace TellaVio.Web.Libs.Messages;

public class ReaderDeletedMessage
{
    public ReaderDeletedMessage(long readerId)
    {
        ReaderId = readerId;
    }

    public long ReaderId { get; }
}
