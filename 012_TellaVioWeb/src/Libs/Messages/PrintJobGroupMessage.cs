/*
 * Wraps a PrintJobGroup so it can be passed around as a single message object.
 */
using TellaVio.Entities.Libs.Printing;

namespace TellaVio.Web.Libs.Messages;

public class PrintJobGroupMessage
{
    public PrintJobGroupMessage(PrintJobGroup printJobGroup)
    {
        PrintJobGroup = printJobGroup;
    }

    public PrintJobGroup PrintJobGroup { get; }
}
