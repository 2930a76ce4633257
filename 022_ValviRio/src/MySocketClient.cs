/*
 * Wraps a TcpClient that connects asynchronously, waits up to six seconds for the connect
 * callback, then polls the socket on a background thread and raises DataRead with each chunk of
 * bytes that arrives. HandleConnect signals the ManualResetEvent that Connect blocks on, and the
 * reader thread starts only when that signal comes in time. The reader loop ends when Disconnect
 * sets the stop flag, when a later Connect replaces _client, or on any exception, including more
 * than 30 seconds without data; exceptions raise InfoMessage and then Disconnected. WriteLine and
 * Write use the current client's stream, so they need a successful Connect first.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ValviRio
{
    public class MySocketClient
    {
        public event EventHandler<byte[]> DataRead;
        public event EventHandler Disconnected;
        public event EventHandler<string> InfoMessage;

        private bool _bStopRequested;
        private ManualResetEvent _attachedOK;
        private TcpClient _client;
        private StringBuilder _partial_line;
        private DateTime _last_good_read;

		Logger<MySocketClient> Logger { get; }
		public bool DebugMode { get; }

		public MySocketClient(bool debugMode)
        {
            Logger = new Logger<MySocketClient>(debugMode);
            _attachedOK = new ManualResetEvent(false);
			DebugMode = debugMode;
        }

        public bool Connect(string hostname, int port)
        {
            _client = new TcpClient();
            this.Logger.Write("Connect 1", "Connect");
            // Reset before starting the connect so a signal left from an earlier connection cannot
            // make WaitOne return true at once.
            _attachedOK.Reset();
            this.Logger.Write("Connect 2", "Connect");
            var ar = _client.BeginConnect(hostname, port, HandleConnect, _client);

            this.Logger.Write("Connect 3 post begin connect", "Connect");
            // A refused or failed connect never sets the event, so Connect still waits the full
            // 6000 ms before returning false.
            var success = _attachedOK.WaitOne(6000, false); // six seconds
            this.Logger.Write("Connect 3 success=" + success, "Connect");
            if (success)
            {
                var thr = new Thread(RunClient);
                thr.IsBackground = true;
                thr.Start();
            }

            return success;
        }

        private void RunClient()
        {
            _bStopRequested = false;
            _partial_line = new StringBuilder();
            _last_good_read = DateTime.Now;
            // Keeps this thread's own client so the loop can see that a later Connect swapped
            // _client and stop without touching the new connection.
            var client = _client;
            try
            {
                while (!_bStopRequested && ReferenceEquals(client, _client))
                {
                    if (client.Available > 0)
                    {
                        var buffer = new byte[client.Available];
                        client.GetStream().Read(buffer, 0, buffer.Length);
                        _last_good_read = DateTime.Now;
                        handleBuffer(buffer);
                    }
                    else
                    {
                        // When idle, incoming data is picked up up to about one second late, and
                        // each pass also checks the timeout.
                        Thread.Sleep(1000);
                    }

                    var timeSinceLastContact = DateTime.Now.Subtract(_last_good_read).TotalSeconds;
                    // With the last read 31 seconds ago, 31 > 30 throws, and the catch turns it
                    // into InfoMessage plus Disconnected.
                    if (timeSinceLastContact > 30)
                    {
                        throw new Exception("Light Stack has timed out.");
                    }
                }
            }
            catch (Exception e)
            {
                _bStopRequested = true;
                var errorMessage = "VALLEVIK Client Handler Got Exception: " + e.Message;
                InfoMessage?.Invoke(this, errorMessage);
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                this.Logger.Write("Closing Client.", "RunClient");
                // Only the thread that still owns the current client closes it through
                // close_client, which also nulls _client; a replaced client is just closed.
                if (ReferenceEquals(client, _client))
                {
                    close_client();
                }
                else
                {
                    try { client.Close(); } catch (Exception) { }
                }
            }
        }


        private void close_client()
        {
            try
            {
                _client.Close(); _client = null;
            }
            catch (Exception) { }
        }


        private void handleBuffer(byte[] buffer)
        {
            DataRead?.Invoke(this, buffer);
        }

        public void Disconnect()
        {
            // Only sets the flag; the reader thread sees it on its next pass, up to about a second
            // later, and closes the client in its finally block.
            _bStopRequested = true;
        }



        public void WriteLine(string line)
        {
            // The writer is flushed but not disposed, since disposing it would also close the
            // network stream; the line is sent with a CRLF ending.
            var writer = new StreamWriter(_client.GetStream());
            writer.Write(line);
            writer.Write("\r\n");
            writer.Flush();
        }


        public void Write(byte[] bytes)
        {
            var writer = _client.GetStream();
            writer.Write(bytes, 0, bytes.Length);
        }

        private void HandleConnect(IAsyncResult ar)
        {
            var client = (TcpClient)ar.AsyncState;

            try
            {
                // EndConnect throws when the connect failed; that is swallowed, so the event stays
                // unset and Connect times out.
                client.EndConnect(ar);
                Logger.Write("HandleConnect.Set", "HandleConnect");
                _attachedOK.Set();
            }
            catch (Exception) { }
        }
    }
}
