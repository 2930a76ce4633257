/*
 * Carries only the id of a reader that was updated.
 */
namespace TellaVio.Web.Libs.Messages;

public class ReaderUpdatedMessage
{
    public ReaderUpdatedMessage(long readerId)
    {
        ReaderId = readerId;
    }

    public long ReaderId { get; }
}
