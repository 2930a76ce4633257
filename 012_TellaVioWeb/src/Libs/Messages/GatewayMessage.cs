/*
 * Pairs a raw gateway payload string with the id of the company it belongs to.
 */
namespace TellaVio.Web.Libs.Messages;

public class GatewayMessage
{
    public GatewayMessage(long companyID, string payload)
    {
        CompanyID = companyID;
        Payload = payload;
    }

    public long CompanyID { get; }

    public string Payload { get; }
}
