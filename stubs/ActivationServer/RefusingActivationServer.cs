// Stand-in for the activation server (an outside host) that Seagull.License.ActivationClient calls under
// /Activation/api/... It listens on 127.0.0.1 only and refuses every request with 403 Forbidden: no key,
// body or path is ever accepted. It keeps what it received so a caller can see what was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ActivationServer
{
    public sealed class ReceivedRequest
    {
        public string Method { get; set; }
        public string PathAndQuery { get; set; }
        public string Body { get; set; }
    }

    public sealed class RefusingActivationServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<ReceivedRequest> _requests = new List<ReceivedRequest>();
        private readonly Thread _thread;

        public RefusingActivationServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "RefusingActivationServer" };
            _thread.Start();
        }

        /// <summary>Base address, e.g. http://127.0.0.1:40123 (what the client's Server1 setting holds).</summary>
        public string Url { get; }

        public IList<ReceivedRequest> Requests
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                lock (_requests)
                    _requests.Add(new ReceivedRequest { Method = context.Request.HttpMethod, PathAndQuery = context.Request.Url.PathAndQuery, Body = body });

                byte[] answer = Encoding.UTF8.GetBytes("Activation refused.");
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
