/*
 * Implements the line client over a raw TCP socket. Connect starts an asynchronous connect whose
 * callback signals a reset event, and if that signal comes within six seconds a background thread
 * starts polling the socket. The thread splits incoming bytes into lines and raises LineRead for
 * each one. It stops when Disconnect sets the stop flag, when a later Connect replaces _client, or
 * when an exception ends the loop. An exception, including one thrown after 120 seconds without
 * data, raises InfoMessage and then Disconnected. WriteLine sends text ending in CR LF on the
 * current connection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace TellaVio.Devices.Libs
{
    public class ValleVikSocketClient : IVTagClient
    {
        /// <summary>
        /// Trace output in this class is written only when the DRIVER_TRACE switch is enabled in
        /// configuration.
        /// </summary>
        private static BooleanSwitch driver_trace = new BooleanSwitch("DRIVER_TRACE", "Driver trace switch");

        bool _bStopRequested;
        ManualResetEvent _attachedOK;
        TcpClient _client;
        StringBuilder _partial_line;
        DateTime _last_good_read;

        public event LineReadDelegate LineRead; 
        public event EventHandler Disconnected;
        public event EventHandler<string> InfoMessage;

        public ValleVikSocketClient()
        {
            _attachedOK = new ManualResetEvent(false);
            
        }

        public bool Connect(string hostname, int port, string username, string password)
        {

                _client = new TcpClient();
                // Clears any signal left from an earlier attempt so the wait below succeeds only
                // for this connect.
                _attachedOK.Reset();
                _client.BeginConnect(hostname, port, new AsyncCallback(HandleConnect), _client);

                // HandleConnect sets the event only after EndConnect succeeds, so a refused or
                // failed connect also returns false, but only after the full 6000 ms wait.
                bool bResult = _attachedOK.WaitOne(6000, false);

                if (bResult)
                {
                    Thread t = new Thread(new ThreadStart(RunClient));
                    t.IsBackground = true;
                    t.Start();
                }

                return bResult;


        }

        void RunClient()
        {
            _bStopRequested = false;
            // The local copy lets the loop notice that a newer Connect has swapped in another
            // TcpClient, and exit.
            TcpClient client = _client;
            _partial_line = new StringBuilder();
            _last_good_read = DateTime.Now;

            Trace.WriteLineIf(driver_trace.Enabled, "VALLEVIK Client Handler Starting");

            try
            {

                while (!_bStopRequested && _client == client)
                {
                    if (client.Available > 0)
                    {
                        byte[] b = new byte[client.Available];
                        client.GetStream().Read(b, 0, b.Length);
                        _last_good_read = DateTime.Now;
                        handleBuffer(b);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    // Only received bytes refresh _last_good_read, so a link that stays quiet for
                    // more than 120 seconds is treated as lost and leaves the loop through the
                    // catch block.
                    if (DateTime.Now.Subtract(_last_good_read).TotalSeconds > 2 * 60)
                        throw new Exception("Gateway has been silent for 120 seconds");
                }

                

            }
            catch (Exception ex)
            {
                string message = "VALLEVIK Client Handler Got Exception: " + ex.Message;
                if (InfoMessage != null)
                    InfoMessage(this, message);
                if (Disconnected != null)
                    Disconnected(this, new EventArgs());
                
            }
            finally
            {
                // Uses close_client only while this thread still owns _client. Otherwise a newer
                // connection has replaced it, so only the local socket is closed and the new one
                // is left intact.
                if (_client == client)
                    close_client();
                else
                    client.Close();
            }

        }

        void close_client()
        {
            try
            {
                _client.Close();
                _client = null;

            }
            catch
            {
                
            }
        }

        
        /// <summary>
        /// Treats each byte as one character and turns CR into LF. For example, the bytes "ab\r\n"
        /// raise LineRead("ab") and then LineRead(""). Text after the last line end stays in
        /// _partial_line and is joined with the next buffer.
        /// </summary>
        void handleBuffer(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; ++i)
            {
                char c = (char)buffer[i];
                if (c == '\r')
                    c = '\n';

                if (c == '\n')
                {
                    // end of line or message
                    if (LineRead != null)
                        LineRead(_partial_line.ToString());

                    _partial_line.Clear();
                }
                else
                {
                    _partial_line.Append(c);
                }
            }


        }


        /// <summary>
        /// Only sets the flag; the polling thread sees it on its next pass, at most about 100 ms
        /// later, and closes the socket itself.
        /// </summary>
        public void Disconnect()
        {
            _bStopRequested = true;
        }

        public void WriteLine(string line)
        {
            // Appends CR LF and flushes at once, so the whole line is pushed to the socket in this
            // call.
            StreamWriter writer = new StreamWriter(_client.GetStream());
            writer.Write(line);
            writer.Write("\r\n");
            writer.Flush();
            
        }

        /// <summary>
        /// Runs when the connect attempt completes. A failure is only traced and leaves the event
        /// unset, so Connect times out.
        /// </summary>
        void HandleConnect(IAsyncResult ar)
        {
            
            TcpClient client = (TcpClient)ar.AsyncState;


            try
            {
                client.EndConnect(ar);
                _attachedOK.Set();
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(driver_trace.Enabled, ex.ToString());
            }

        }
    }
}
