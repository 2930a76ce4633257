// Stand-in for the Alien reader SDK (nsAlienRFID2), which is not served: a networked reader spoken to
// as text. Each command goes out as one CR/LF line ("get Name", "set Name = Value", or a raw command);
// each reply is the text the reader sends up to a NUL byte. Text that arrives while no command waits
// (serial-mode notifications) is raised as MessageReceived.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace nsAlienRFID2
{
    public abstract class CBaseReader
    {
        public delegate void MessageReceivedEventHandler(string data);

        public event MessageReceivedEventHandler MessageReceived;

        protected void OnMessageReceived(string data)
        {
            MessageReceived?.Invoke(data);
        }
    }

    public class clsReader : CBaseReader
    {
        private string _ip;
        private int _port;
        private TcpClient _client;
        private NetworkStream _stream;
        private readonly object _commandLock = new object();
        private readonly AutoResetEvent _replyReady = new AutoResetEvent(false);
        private volatile bool _awaitingReply;
        private string _reply;
        private int _replyTimeoutMs = 60000;

        /// <summary>Connect timeout in milliseconds.</summary>
        public int ConnectionTime { get; set; } = 3000;

        public string IPAddress
        {
            get { return _ip; }
        }

        public void InitOnNetwork(string ipAddress, int port)
        {
            _ip = ipAddress;
            _port = port;
        }

        /// <summary>Opens the TCP connection; returns "Connected" or the reason it failed.</summary>
        public string Connect()
        {
            var client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(_ip, _port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ConnectionTime) || !client.Connected)
                {
                    client.Close();
                    return "Timeout connecting to " + _ip + ":" + _port;
                }
                client.EndConnect(ar);
            }
            catch (Exception e)
            {
                client.Close();
                return "Error: " + e.Message;
            }

            _client = client;
            _stream = client.GetStream();
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
            return "Connected";
        }

        /// <summary>Sends the user name and the password; the reader's answer to the password decides.</summary>
        public bool Login(string username, string password)
        {
            SendReceive(username ?? string.Empty, false);
            string answer = SendReceive(password ?? string.Empty, false);
            return answer.IndexOf("Error", StringComparison.OrdinalIgnoreCase) < 0
                && answer.IndexOf("Invalid", StringComparison.OrdinalIgnoreCase) < 0;
        }

        public void Disconnect()
        {
            try { _client?.Close(); } catch { }
            _client = null;
            _stream = null;
        }

        /// <summary>Sends one command line and returns the reader's reply (text up to NUL, trimmed).</summary>
        public string SendReceive(string command, bool addCommandPrefix)
        {
            if (_stream == null)
            {
                throw new InvalidOperationException("Reader not connected");
            }

            lock (_commandLock)
            {
                _reply = null;
                _replyReady.Reset();
                _awaitingReply = true;
                byte[] bytes = Encoding.ASCII.GetBytes((addCommandPrefix ? "\x01" : string.Empty) + command + "\r\n");
                _stream.Write(bytes, 0, bytes.Length);
                bool answered = _replyReady.WaitOne(_replyTimeoutMs);
                _awaitingReply = false;
                if (!answered)
                {
                    throw new TimeoutException("No reply from reader to " + command);
                }
                return _reply;
            }
        }

        private void ReadLoop()
        {
            var message = new StringBuilder();
            var buffer = new byte[4096];
            try
            {
                NetworkStream stream = _stream;
                int n;
                while (stream != null && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            message.Append((char)buffer[i]);
                            continue;
                        }
                        string text = message.ToString().Trim();
                        message.Clear();
                        if (_awaitingReply && _reply == null)
                        {
                            _reply = text;
                            _replyReady.Set();
                        }
                        else
                        {
                            OnMessageReceived(text);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private string Get(string name)
        {
            string reply = SendReceive("get " + name, false);
            int eq = reply.IndexOf('=');
            return (eq >= 0 ? reply.Substring(eq + 1) : reply).Trim();
        }

        private void Set(string name, string value)
        {
            string reply = SendReceive("set " + name + " = " + value, false);
            if (reply.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new InvalidOperationException(reply);
            }
        }

        public void AutoModeReset() { SendReceive("AutoModeReset", false); }
        public void ClearTagList() { SendReceive("ClearTagList", false); }

        public int MaxAntenna { get { return Convert.ToInt32(Get("MaxAntenna")); } }
        public string TagList { get { return SendReceive("get TagList", false); } }

        public string AntennaSequence { get { return Get("AntennaSequence"); } set { Set("AntennaSequence", value); } }
        public string AcquireMode { get { return Get("AcquireMode"); } set { Set("AcquireMode", value); } }
        public string AutoAction { get { return Get("AutoAction"); } set { Set("AutoAction", value); } }
        public string AutoMode { get { return Get("AutoMode"); } set { Set("AutoMode", value); } }
        public string NetworkTimeout
        {
            get { return Get("NetworkTimeout"); }
            set { Set("NetworkTimeout", value); _replyTimeoutMs = Convert.ToInt32(value); }
        }
        public string NotifyAddress { get { return Get("NotifyAddress"); } set { Set("NotifyAddress", value); } }
        public string NotifyFormat { get { return Get("NotifyFormat"); } set { Set("NotifyFormat", value); } }
        public string NotifyHeader { get { return Get("NotifyHeader"); } set { Set("NotifyHeader", value); } }
        public string NotifyMode { get { return Get("NotifyMode"); } set { Set("NotifyMode", value); } }
        public string NotifyTime { get { return Get("NotifyTime"); } set { Set("NotifyTime", value); } }
        public string NotifyTrigger { get { return Get("NotifyTrigger"); } set { Set("NotifyTrigger", value); } }
        public string TagListFormat { get { return Get("TagListFormat"); } set { Set("TagListFormat", value); } }
        public int RFAttenuation { get { return Convert.ToInt32(Get("RFAttenuation")); } set { Set("RFAttenuation", value.ToString()); } }
        public int RFLevel { get { return Convert.ToInt32(Get("RFLevel")); } set { Set("RFLevel", value.ToString()); } }
    }
}
