/*
 * Pairs an ipAddress string with the OperationResult of the request.
 */
namespace GatewayConfigShared.Entities
{
    public class IpAddressResult
    {
        public string ipAddress;
        public OperationResult operationResult;
    }
}
