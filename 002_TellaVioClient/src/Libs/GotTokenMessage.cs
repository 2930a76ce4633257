/*
 * Immutable message that carries one token string, set through its constructor.
 */
namespace TellaVio.Client.Libs
{
    public class GotTokenMessage
    {
        public string Token { get;}
        public GotTokenMessage(string token)
        {
            Token = token;
        }
    }
}
