// Stand-in for the Alien reader SDK (nsAlienRFID2): CAlienServer receives the notifications a reader
// pushes to this host (one TCP connection per push, messages separated by NUL or ended by the close);
// clsReaderMonitor hears reader heartbeats (UDP datagrams) and reports each new reader address.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace nsAlienRFID2
{
    public class CAlienServer
    {
        public delegate void ServerMessageReceivedEventHandler(string msg);
        public delegate void ServerListeningStartedEventHandler();
        public delegate void ServerConnectionEventHandler(string id);

        public event ServerMessageReceivedEventHandler ServerMessageReceived;
        public event ServerListeningStartedEventHandler ServerListeningStarted;
        public event ServerConnectionEventHandler ServerConnectionEstablished;
        public event ServerConnectionEventHandler ServerConnectionEnded;

        private readonly int _port;
        private TcpListener _listener;

        public CAlienServer(int port)
        {
            _port = port;
        }

        /// <summary>This host's IPv4 addresses (System.Net.IPAddress), loopback included.</summary>
        public ArrayList IPAddresses
        {
            get
            {
                var list = new ArrayList();
                list.Add(System.Net.IPAddress.Loopback);
                try
                {
                    foreach (var a in Dns.GetHostAddresses(Dns.GetHostName()))
                    {
                        if (a.AddressFamily == AddressFamily.InterNetwork && !list.Contains(a)) list.Add(a);
                    }
                }
                catch (SocketException) { }
                return list;
            }
        }

        public void StartListening()
        {
            _listener = new TcpListener(System.Net.IPAddress.Any, _port);
            _listener.Start();
            ServerListeningStarted?.Invoke();
            Thread t = new Thread(AcceptLoop);
            t.IsBackground = true;
            t.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            string id = client.Client.RemoteEndPoint.ToString();
            ServerConnectionEstablished?.Invoke(id);
            var message = new StringBuilder();
            var buffer = new byte[4096];
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            if (buffer[i] == 0) { Raise(message); }
                            else { message.Append((char)buffer[i]); }
                        }
                    }
                }
            }
            catch (Exception) { }
            Raise(message);
            ServerConnectionEnded?.Invoke(id);
        }

        private void Raise(StringBuilder message)
        {
            string text = message.ToString().Trim();
            message.Clear();
            if (text.Length > 0) ServerMessageReceived?.Invoke(text);
        }
    }

    public interface IReaderInfo
    {
        string IPAddress { get; }
        string Heartbeat { get; }
    }

    public class clsReaderMonitor
    {
        public delegate void ReaderAddedOnNetworkEventHandler(IReaderInfo data);

        public event ReaderAddedOnNetworkEventHandler ReaderAddedOnNetwork;

        /// <summary>UDP port the readers' heartbeats arrive on.</summary>
        public const int HEARTBEAT_PORT = 3988;

        private readonly HashSet<string> _known = new HashSet<string>();
        private UdpClient _udp;

        public void ClearAllReaders()
        {
            lock (_known) _known.Clear();
        }

        public void StartListening()
        {
            _udp = new UdpClient(HEARTBEAT_PORT);
            _udp.EnableBroadcast = true;
            Thread t = new Thread(Listen);
            t.IsBackground = true;
            t.Start();
        }

        public void StopListening()
        {
            try { _udp?.Close(); } catch { }
            _udp = null;
        }

        private void Listen()
        {
            UdpClient udp = _udp;
            var from = new IPEndPoint(System.Net.IPAddress.Any, 0);
            try
            {
                while (true)
                {
                    byte[] data = udp.Receive(ref from);
                    string address = from.Address.ToString();
                    bool added;
                    lock (_known) added = _known.Add(address);
                    if (added) ReaderAddedOnNetwork?.Invoke(new ReaderInfo(address, Encoding.ASCII.GetString(data)));
                }
            }
            catch (Exception) { }
        }

        private class ReaderInfo : IReaderInfo
        {
            public ReaderInfo(string ip, string heartbeat) { IPAddress = ip; Heartbeat = heartbeat; }
            public string IPAddress { get; }
            public string Heartbeat { get; }
        }
    }
}
