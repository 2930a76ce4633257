/*
 * Runs an HTTP listener on a free loopback port, chosen at construction, and serves requests on a
 * background loop until disposed. Each request is read in full, added to Requests under a lock,
 * and answered with the status and body that the Respond delegate returns. Tests replace Respond
 * before making calls. Take turns the recorded requests into text and clears them, so each check
 * sees only the traffic since the last one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TellaVio.Client.Tests
{
    /// <summary>A small HTTP listener on 127.0.0.1 that records each request and answers as Respond says.</summary>
    public sealed class FakeWebServer : IDisposable
    {
        public record Request(string Method, string Url, string Auth, string Body)
        {
            /// <summary>
            /// The trailing space is trimmed, so a GET with an empty body reads "GET
            /// /api/Asset/Test" and does not end in a space.
            /// </summary>
            public override string ToString() => $"{Method} {Url} {Body}".TrimEnd();
        }

        private readonly HttpListener listener = new HttpListener();
        public readonly List<Request> Requests = new List<Request>();
        public string BaseUrl { get; }
        public Func<Request, (int status, string body)> Respond = r => (200, "");

        public FakeWebServer()
        {
            // Binding port 0 lets the OS pick a free port. The probe is stopped at once so
            // HttpListener can take that same port for BaseUrl.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and returning here is
                // what ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var request = new Request(context.Request.HttpMethod, context.Request.RawUrl, context.Request.Headers["Authorization"], body);
                // This loop runs on a pool thread while the test reads the list, so it takes the
                // same lock as Take.
                lock (Requests) Requests.Add(request);
                var (status, reply) = Respond(request);
                context.Response.StatusCode = status;
                var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        /// <summary>The requests so far as "METHOD url body", emptied for the next check.</summary>
        public string[] Take()
        {
            lock (Requests)
            {
                var list = Requests.ConvertAll(r => r.ToString()).ToArray();
                Requests.Clear();
                return list;
            }
        }

        public void Dispose() => listener.Close();
    }
}
