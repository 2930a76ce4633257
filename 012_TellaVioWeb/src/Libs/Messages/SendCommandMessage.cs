/*
 * Carries a command for one reader: the reader id, a command id, and the raw payload string to
 * send.
 */
namespace TellaVio.Web.Libs.Messages;

public class SendCommandMessage
{
    public SendCommandMessage(long readerID, string commandID, string payload)
    {
        ReaderID = readerID;
        CommandID = commandID;
        Payload = payload;
    }

    public long ReaderID { get; }

    public string CommandID { get; }

    public string Payload { get; }
}
