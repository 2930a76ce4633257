// Stand-in for the LLRP toolkit (Org.LLRP.LTK.LLRPV1): an LLRP client over TCP port 5084. Open connects
// and waits for the reader's ConnectionAttemptEvent; each request is sent with a fresh message ID and
// waits for the response with that ID (null on timeout; an ERROR_MESSAGE or a non-zero LLRPStatus is
// handed back through err); reports, keepalives and event notifications are raised as events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Org.LLRP.LTK.LLRPV1
{
    /// <summary>
    /// Keeps one TCP session. Open returns true only after the background ReadLoop has seen the
    /// reader's ConnectionAttemptEvent with Success. Each request registers a Pending under its ID
    /// before sending, and Dispatch on the read thread completes it, so a reply that arrives after
    /// its timeout finds no entry and is dropped. Reports, keepalives and notifications are raised
    /// on that read thread. When the loop ends it wakes a waiting Open, and it raises
    /// OnConnectionLost only if the session was still marked connected, so an explicit Close, which
    /// clears that mark first, raises nothing.
    /// </summary>
    public class LLRPClient
    {
        public const int LLRP_PORT = 5084;

        public event delegateReaderEventNotification OnReaderEventNotification;
        public event delegateRoAccessReport OnRoAccessReportReceived;
        public event delegateKeepAlive OnKeepAlive;
        /// <summary>Raised once when the reader closes the connection or it breaks.</summary>
        public event Action OnConnectionLost;

        private TcpClient _client;
        private NetworkStream _stream;
        private readonly object _writeLock = new object();
        private uint _nextId;
        private readonly Dictionary<uint, Pending> _pending = new Dictionary<uint, Pending>();
        private ENUM_ConnectionAttemptStatusType? _attempt;
        private readonly ManualResetEvent _attemptSeen = new ManualResetEvent(false);
        private volatile bool _connected;

        private class Pending
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public int Type;
            public byte[] Body;
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        public bool Open(string host, int timeoutMs, out ENUM_ConnectionAttemptStatusType status)
        {
            status = ENUM_ConnectionAttemptStatusType.Failed_Reason_Other_Than_A_Connection_Already_Exists;
            var client = new TcpClient();
            try
            {
                IAsyncResult ar = client.BeginConnect(host, LLRP_PORT, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(timeoutMs) || !client.Connected)
                {
                    client.Close();
                    return false;
                }
                client.EndConnect(ar);
            }
            catch (Exception)
            {
                client.Close();
                return false;
            }

            _client = client;
            _stream = client.GetStream();
            _attempt = null;
            _attemptSeen.Reset();
            _connected = true;
            var reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();

            if (!_attemptSeen.WaitOne(timeoutMs) || _attempt == null)
            {
                Close();
                return false;
            }
            status = _attempt.Value;
            if (status != ENUM_ConnectionAttemptStatusType.Success)
            {
                Close();
                return false;
            }
            return true;
        }

        public void Close()
        {
            _connected = false;
            try { _client?.Close(); } catch { }
            _client = null;
            _stream = null;
        }

        // ---- requests ----

        public MSG_GET_READER_CAPABILITIES_RESPONSE GET_READER_CAPABILITIES(MSG_GET_READER_CAPABILITIES msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var body = new LlrpWriter().U8((int)msg.RequestedData).ToArray();
            var ps = Transact(1, body, 11, out err, timeoutMs);
            return ps == null ? null : LlrpCodec.Capabilities(ps);
        }

        public MSG_GET_READER_CONFIG_RESPONSE GET_READER_CONFIG(MSG_GET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var body = new LlrpWriter().U16(msg.AntennaID).U8((int)msg.RequestedData).U16(msg.GPIPortNum).U16(msg.GPOPortNum).ToArray();
            var ps = Transact(2, body, 12, out err, timeoutMs);
            return ps == null ? null : LlrpCodec.Config(ps);
        }

        public MSG_SET_READER_CONFIG_RESPONSE SET_READER_CONFIG(MSG_SET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var ps = Transact(3, LlrpCodec.Encode(msg), 13, out err, timeoutMs);
            return ps == null ? null : new MSG_SET_READER_CONFIG_RESPONSE { LLRPStatus = LlrpCodec.Status(ps) };
        }

        public MSG_ADD_ROSPEC_RESPONSE ADD_ROSPEC(MSG_ADD_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var ps = Transact(20, LlrpCodec.Encode(msg), 30, out err, timeoutMs);
            return ps == null ? null : new MSG_ADD_ROSPEC_RESPONSE { LLRPStatus = LlrpCodec.Status(ps) };
        }

        public MSG_DELETE_ROSPEC_RESPONSE DELETE_ROSPEC(MSG_DELETE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var ps = Transact(21, new LlrpWriter().U32(msg.ROSpecID).ToArray(), 31, out err, timeoutMs);
            return ps == null ? null : new MSG_DELETE_ROSPEC_RESPONSE { LLRPStatus = LlrpCodec.Status(ps) };
        }

        public MSG_START_ROSPEC_RESPONSE START_ROSPEC(MSG_START_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var ps = Transact(22, new LlrpWriter().U32(msg.ROSpecID).ToArray(), 32, out err, timeoutMs);
            return ps == null ? null : new MSG_START_ROSPEC_RESPONSE { LLRPStatus = LlrpCodec.Status(ps) };
        }

        public MSG_STOP_ROSPEC_RESPONSE STOP_ROSPEC(MSG_STOP_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var ps = Transact(23, new LlrpWriter().U32(msg.ROSpecID).ToArray(), 33, out err, timeoutMs);
            return ps == null ? null : new MSG_STOP_ROSPEC_RESPONSE { LLRPStatus = LlrpCodec.Status(ps) };
        }

        public MSG_ENABLE_ROSPEC_RESPONSE ENABLE_ROSPEC(MSG_ENABLE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            var ps = Transact(24, new LlrpWriter().U32(msg.ROSpecID).ToArray(), 34, out err, timeoutMs);
            return ps == null ? null : new MSG_ENABLE_ROSPEC_RESPONSE { LLRPStatus = LlrpCodec.Status(ps) };
        }

        /// <summary>ENABLE_EVENTS_AND_REPORTS has no response; only a send failure is reported.</summary>
        public void ENABLE_EVENTS_AND_REPORTS(MSG_ENABLE_EVENTS_AND_REPORTS msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            Send(64, NextId(), new byte[0]);
        }

        public void KEEPALIVE_ACK(MSG_KEEPALIVE_ACK msg, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            Send(72, NextId(), new byte[0]);
        }

        // ---- transport ----

        private uint NextId()
        {
            lock (_pending) return ++_nextId;
        }

        private void Send(int type, uint id, byte[] body)
        {
            NetworkStream stream = _stream;
            if (stream == null) throw new InvalidOperationException("LLRP reader not connected");
            var w = new LlrpWriter().U16((1 << 10) | type).U32((uint)(10 + body.Length)).U32(id).ToArray();
            lock (_writeLock)
            {
                stream.Write(w, 0, w.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>Returns the response's parameters, or null (err set for an error reply or a failed status).</summary>
        private List<LlrpParam> Transact(int type, byte[] body, int responseType, out MSG_ERROR_MESSAGE err, int timeoutMs)
        {
            err = null;
            uint id = NextId();
            var pending = new Pending();
            lock (_pending) _pending[id] = pending;
            try
            {
                Send(type, id, body);
                if (!pending.Done.WaitOne(timeoutMs)) return null;
            }
            catch (IOException)
            {
                return null;
            }
            finally
            {
                lock (_pending) _pending.Remove(id);
            }

            var ps = LlrpCodec.Parse(pending.Body, 0, pending.Body.Length);
            var status = LlrpCodec.Status(ps);
            if (pending.Type == 100 || pending.Type != responseType || (status != null && status.StatusCode != 0))
            {
                err = new MSG_ERROR_MESSAGE { LLRPStatus = status };
                return null;
            }
            return ps;
        }

        private void ReadLoop()
        {
            NetworkStream stream = _stream;
            try
            {
                var header = new byte[10];
                while (stream != null)
                {
                    if (!ReadFully(stream, header, 10)) break;
                    int type = ((header[0] << 8) | header[1]) & 0x3FF;
                    uint length = (uint)((header[2] << 24) | (header[3] << 16) | (header[4] << 8) | header[5]);
                    uint id = (uint)((header[6] << 24) | (header[7] << 16) | (header[8] << 8) | header[9]);
                    if (length < 10) break;
                    var body = new byte[length - 10];
                    if (!ReadFully(stream, body, body.Length)) break;
                    Dispatch(type, id, body);
                }
            }
            catch (Exception)
            {
            }
            bool wasConnected = _connected;
            _connected = false;
            _attemptSeen.Set();
            if (wasConnected) OnConnectionLost?.Invoke();
        }

        private void Dispatch(int type, uint id, byte[] body)
        {
            switch (type)
            {
                case 61:
                    OnRoAccessReportReceived?.Invoke(LlrpCodec.AccessReport(LlrpCodec.Parse(body, 0, body.Length)));
                    return;
                case 62:
                    OnKeepAlive?.Invoke(new MSG_KEEPALIVE());
                    return;
                case 63:
                    var note = LlrpCodec.EventNotification(LlrpCodec.Parse(body, 0, body.Length));
                    if (note.ReaderEventNotificationData.ConnectionAttemptEvent != null)
                    {
                        _attempt = note.ReaderEventNotificationData.ConnectionAttemptEvent.Status;
                        _attemptSeen.Set();
                    }
                    OnReaderEventNotification?.Invoke(note);
                    return;
            }
            Pending pending;
            lock (_pending) _pending.TryGetValue(id, out pending);
            if (pending == null) return;
            pending.Type = type;
            pending.Body = body;
            pending.Done.Set();
        }

        private static bool ReadFully(Stream s, byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buffer, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
    }
}
