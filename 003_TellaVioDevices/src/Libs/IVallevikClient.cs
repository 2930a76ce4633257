/*
 * Abstracts a line-oriented text link to a gateway: connect with host, port and credentials, write
 * lines, and receive incoming lines, disconnection and info messages as events.
 */
using System;

namespace TellaVio.Devices.Libs
{
    public delegate void ValleVikGatewayDisconnectedDelegate();
    public delegate void LineReadDelegate(string line);
    public interface IVTagClient
    {
        bool Connect(string ipAddress, int port, string username, string password);
        void Disconnect();

        event LineReadDelegate LineRead;
        event EventHandler Disconnected;
        event EventHandler<string> InfoMessage;

        void WriteLine(string line);
       

        
       
        
    }
}
