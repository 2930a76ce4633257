// Stand-in for a ValleVik gateway (a device that is not here): a TCP peer on loopback that speaks the
// CR/LF line protocol ValleVikGatewayBase (003_TellaVioDevices) expects: the GET_GATEWAY_SN / MODEL /
// POSITION_REPORT_MODE handshake, "@<handle> Queued" then "@<handle> <reply>" for each command, and
// the unsolicited S/M/A/R/U/F/* lines it is told to send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ValleVikGatewayStandIn
{
    public class GatewayPeer : IDisposable
    {
        /// <summary>Serial number sent in the handshake; null answers GET_GATEWAY_SN as an older gateway does.</summary>
        public string Serial { get; set; } = "FF0001";
        public string Model { get; set; } = "VG100-1";
        public string Firmware { get; set; } = "1.016";
        public string PositionReportMode { get; set; } = "EXACT";
        /// <summary>Tags that answer; a tag command for any other tag gets "Timeout". Empty: every tag answers.</summary>
        public HashSet<string> Tags { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Unsolicited lines sent every RepeatSeconds (if above 0) to each client whose handshake is done.</summary>
        public List<string> Lines { get; } = new List<string>();
        public int RepeatSeconds { get; set; }
        /// <summary>An empty line is sent this often, so the driver's 120 s silence check never fires.</summary>
        public int KeepaliveSeconds { get; set; } = 60;
        public int Port { get; private set; }
        public event Action<string> Log;

        private readonly int _requestedPort;
        private TcpListener _listener;
        private volatile bool _stopped;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly object _state = new object();
        private int _nextHandle;
        private readonly Dictionary<string, string> _thresholds = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _positions = new Dictionary<string, string>();
        private readonly Dictionary<string, List<KeyValuePair<DateTime, string>>> _alarms = new Dictionary<string, List<KeyValuePair<DateTime, string>>>();
        private string _reportInterval = "3600";
        private string _networkCalibration = "0 1";
        private string _security = "OFF";

        public GatewayPeer(int port)
        {
            _requestedPort = port;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _requestedPort);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(TimerLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _stopped = true;
            try { _listener?.Stop(); } catch { }
            lock (_sessions)
            {
                foreach (var s in _sessions) s.Close();
                _sessions.Clear();
            }
        }

        public void Dispose() => Stop();

        /// <summary>Sends one unsolicited line to every connected client; an alarm line is also kept for ALARMS.</summary>
        public void Send(string line)
        {
            RecordAlarm(line);
            Session[] sessions;
            lock (_sessions) sessions = _sessions.ToArray();
            foreach (var s in sessions) s.WriteLine(line);
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                var session = new Session(this, client);
                lock (_sessions) _sessions.Add(session);
                Log?.Invoke("client connected from " + client.Client.RemoteEndPoint);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        private void TimerLoop()
        {
            var lastKeepalive = DateTime.Now;
            var lastRepeat = DateTime.Now;
            while (!_stopped)
            {
                Thread.Sleep(200);
                Session[] sessions;
                lock (_sessions) sessions = _sessions.Where(s => s.HandshakeDone).ToArray();
                if (KeepaliveSeconds > 0 && (DateTime.Now - lastKeepalive).TotalSeconds >= KeepaliveSeconds)
                {
                    lastKeepalive = DateTime.Now;
                    foreach (var s in sessions) s.WriteLine(string.Empty);
                }
                if (RepeatSeconds > 0 && (DateTime.Now - lastRepeat).TotalSeconds >= RepeatSeconds)
                {
                    lastRepeat = DateTime.Now;
                    foreach (var line in Lines) { RecordAlarm(line); foreach (var s in sessions) s.WriteLine(line); }
                }
            }
        }

        private void Removed(Session s)
        {
            lock (_sessions) _sessions.Remove(s);
            Log?.Invoke("client disconnected");
        }

        /// <summary>"A" payload: tag at 8, then type (2), level (4), duration (4) and actual (8) from 20.</summary>
        private void RecordAlarm(string line)
        {
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || parts[0] != "A" || (parts[1].Length != 44 && parts[1].Length != 48)) return;
            lock (_state)
            {
                var tag = parts[1].Substring(8, 6);
                if (!_alarms.TryGetValue(tag, out var list)) _alarms[tag] = list = new List<KeyValuePair<DateTime, string>>();
                list.Add(new KeyValuePair<DateTime, string>(DateTime.Now, parts[1].Substring(20, 18)));
            }
        }

        /// <summary>Replies to one command after "@handle Queued"; each string is one "@handle ..." line.</summary>
        internal List<string> Execute(string[] w)
        {
            var cmd = w[0].ToUpperInvariant();
            string tag = w.Length > 1 ? w[1] : null;
            bool tagCommand = cmd is "TSET" or "TGET" or "ALARMS" or "CLEAR" or "FIXED_RELAY" or "ACCEL_SENSOR" or "GET_POSITION"
                or "SET_POSITION" or "SET_BOX" or "SET_DWELL_TIME" or "ALGORITHM" or "RSSI_TEST" or "BUZZ" or "RESET_TAG" or "FN_REPORT";
            if (tagCommand && Tags.Count > 0 && !Tags.Contains(tag)) return new List<string> { "Timeout" };
            lock (_state)
            {
                switch (cmd)
                {
                    case "TSET": _thresholds[tag + " " + w[2]] = w[3] + " " + w[4]; return Ok();
                    case "TGET": return new List<string> { "Result " + (_thresholds.TryGetValue(tag + " " + w[2], out var t) ? t : "0000 0000") };
                    case "ALARMS":
                        var replies = new List<string>();
                        if (_alarms.TryGetValue(tag, out var list))
                        {
                            foreach (var a in list)
                            {
                                int ticks = (int)((DateTime.Now - a.Key).TotalSeconds / 8);
                                replies.Add("Result " + SwapBytes(ticks.ToString("X8")) + a.Value);
                            }
                        }
                        replies.Add("Complete");
                        return replies;
                    case "CLEAR": _alarms.Remove(tag); return Ok();
                    case "GET_POSITION": return new List<string> { "Result " + (_positions.TryGetValue(tag, out var p) ? p : "0 0 0 U") };
                    case "SET_POSITION": _positions[tag] = string.Join(" ", w.Skip(2)); return Ok();
                    case "SECURITY": _security = string.Join(" ", w.Skip(1)); return Ok();
                    case "SET_REPORT_INT": _reportInterval = w[1]; return Ok();
                    case "GET_REPORT_INT": return new List<string> { "Result " + _reportInterval };
                    case "SET_NW_CAL": _networkCalibration = w[1] + " " + w[2]; return Ok();
                    case "GET_NW_CAL": return new List<string> { "Result " + _networkCalibration };
                    case "MODEL": return new List<string> { Model + " Firmware " + Firmware };
                    case "POLL": return new List<string> { "Complete" };
                    case "FIXED_RELAY": case "ACCEL_SENSOR": case "SET_BOX": case "SET_DWELL_TIME": case "ALGORITHM":
                    case "RSSI_TEST": case "BUZZ": case "RESET_TAG": case "FN_REPORT": case "SHUTDOWN": case "RESUME":
                    case "RESET_NW": case "F_INIT": case "F_SEND": case "F_ROLLOVER":
                        return Ok();
                }
            }
            return null;
        }

        private static List<string> Ok() => new List<string> { "OK" };

        internal int NextHandle()
        {
            lock (_state)
            {
                _nextHandle = _nextHandle % 98 + 1;   // 1..98; 99 is the handshake's serial reply
                return _nextHandle;
            }
        }

        private static string SwapBytes(string hex) => hex.Substring(6, 2) + hex.Substring(4, 2) + hex.Substring(2, 2) + hex.Substring(0, 2);

        private class Session
        {
            private readonly GatewayPeer _peer;
            private readonly TcpClient _client;
            private readonly NetworkStream _stream;
            private readonly object _writeLock = new object();
            public volatile bool HandshakeDone;
            private bool _serialAsked;

            public Session(GatewayPeer peer, TcpClient client)
            {
                _peer = peer;
                _client = client;
                _stream = client.GetStream();
            }

            public void WriteLine(string line)
            {
                var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
                lock (_writeLock)
                {
                    try { _stream.Write(bytes, 0, bytes.Length); } catch { }
                }
            }

            public void Close()
            {
                try { _client.Close(); } catch { }
            }

            public void Run()
            {
                var line = new StringBuilder();
                var buffer = new byte[1024];
                try
                {
                    int n;
                    while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            char c = (char)buffer[i];
                            if (c == '\r' || c == '\n')
                            {
                                if (line.Length > 0) Handle(line.ToString().Trim());
                                line.Clear();
                            }
                            else line.Append(c);
                        }
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                finally
                {
                    Close();
                    _peer.Removed(this);
                }
            }

            private void Handle(string command)
            {
                _peer.Log?.Invoke("<- " + (command.StartsWith("REFLASH ") ? "REFLASH ****" : command));
                var w = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) return;
                var cmd = w[0].ToUpperInvariant();

                // Handshake: plain lines, no handle, until the position report mode is known.
                if (!HandshakeDone)
                {
                    if (cmd == "GET_GATEWAY_SN")
                    {
                        _serialAsked = true;
                        WriteLine(_peer.Serial == null ? "ERR - Unrecognized command GET_GATEWAY_SN" : "@99 " + _peer.Serial);
                        return;
                    }
                    if (cmd == "MODEL" && _serialAsked)
                    {
                        WriteLine(_peer.Model + " Firmware " + _peer.Firmware);
                        if (double.Parse(_peer.Firmware, System.Globalization.CultureInfo.InvariantCulture) < 1.016) Handshaken();
                        return;
                    }
                    if (cmd == "POSITION_REPORT_MODE")
                    {
                        WriteLine("Result " + _peer.PositionReportMode);
                        Handshaken();
                        return;
                    }
                }

                // Reflash mode is refused: a stand-in has no firmware to write.
                if (cmd == "REFLASH" || cmd.StartsWith(">"))
                {
                    WriteLine(":ERR reflash not supported by the stand-in");
                    return;
                }

                List<string> replies;
                try { replies = _peer.Execute(w); }
                catch (IndexOutOfRangeException) { WriteLine("ERR - Syntax error " + command); return; }
                catch (ArgumentOutOfRangeException) { WriteLine("ERR - Syntax error " + command); return; }
                if (replies == null)
                {
                    WriteLine("ERR - Unrecognized command " + command);
                    return;
                }

                int handle = _peer.NextHandle();
                WriteLine("@" + handle + " Queued");
                foreach (var r in replies) WriteLine("@" + handle + " " + r);
            }

            private void Handshaken()
            {
                HandshakeDone = true;
                _peer.Log?.Invoke("handshake done");
            }
        }
    }
}
