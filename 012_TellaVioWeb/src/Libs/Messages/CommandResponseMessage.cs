/*
 * Holds the command id, status and text of a response to a command.
 */
namespace TellaVio.Web.Libs.Messages;

public class CommandResponseMessage
{
    public string CommandID { get; set; }
    public string Status { get; set; }
    public string Msg { get; set; }
}
