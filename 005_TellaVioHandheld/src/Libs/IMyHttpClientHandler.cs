/*
 * Declares one method that returns an HttpClientHandler, so implementers choose the handler.
 */
using System.Net.Http;

namespace TellaVio.Handheld.Libs
{
    public interface IMyHttpClientHandler
    {
        HttpClientHandler GetHttpClientHandler();
    }
}
