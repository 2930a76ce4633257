/*
 * Serves as a local HTTP API for the service tests and records every request. A background loop
 * accepts connections and hands each one to its own task. Handle logs the request before calling
 * Respond, so Respond can inspect earlier requests through Find. The answer is sent as JSON, and a
 * null answer or an exception in Respond gives an empty body.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TellaVio.AlarmMonitoringService.Tests
{
    /// <summary>
    /// Stands in for the web server's API on 127.0.0.1: records every request the 002 clients send
    /// and answers through Respond (an object is sent as JSON; null gives an empty 200).
    /// </summary>
    public class FakeWebServer : IDisposable
    {
        public class Request
        {
            public string Method, Path, Body;
            public Dictionary<string, string> Query;
            /// <summary>
            /// Used when Wait prints the request log after a timeout.
            /// </summary>
            public override string ToString() => $"{Method} {Path}?{string.Join("&", Query.Select(q => q.Key + "=" + q.Value))} {Body}";
        }

        private readonly HttpListener listener = new HttpListener();
        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();
        public Func<Request, object> Respond { get; set; } = r => null;
        public string Url { get; }

        public FakeWebServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Binding to port 0 lets the system choose a free port, which is then released and
            // reused for the HTTP listener.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            // HttpListener prefixes must end with '/'.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, which ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                // Each request gets its own task, so a slow Respond does not block accepting the
                // next one.
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = new Request
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath,
                Query = context.Request.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => context.Request.QueryString[k]),
                Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
            };
            // Logged before Respond runs, so a route that searches the log also sees requests that
            // arrived before this one.
            Requests.Enqueue(request);
            object answer;
            try { answer = Respond(request); }
            catch (Exception e) { answer = null; Console.WriteLine("FakeWebServer: " + e); }
            var bytes = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can index and enumerate it while requests keep
        /// arriving.
        /// </summary>
        public List<Request> Find(string method, string path) => Requests.Where(r => r.Method == method && r.Path == path).ToList();

        public void Dispose() => listener.Close();
    }
}
