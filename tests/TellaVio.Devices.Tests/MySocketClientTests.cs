/*
 * Checks MySocketClient against a plain TcpListener on a free loopback port. Data the peer writes
 * arrives through DataRead, WriteLine and Write reach the peer in order, and Connect returns false
 * once nothing listens on the port.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ValviRio;
using Xunit;

namespace TellaVio.Devices.Tests
{
    public class MySocketClientTests
    {
        [Fact]
        public void Connect_ExchangesDataWithPeer_AndFailsWithoutOne()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new MySocketClient(true);
            var chunks = new BlockingCollection<string>();
            client.DataRead += (s, bytes) => chunks.Add(Encoding.ASCII.GetString(bytes));
            try
            {
                // Connect succeeds before AcceptTcpClient because the listener queues the pending
                // connection.
                Assert.True(client.Connect("127.0.0.1", port));
                using var peer = listener.AcceptTcpClient();
                var stream = peer.GetStream();
                stream.Write(Encoding.ASCII.GetBytes("LIGHT 1"));
                Assert.True(chunks.TryTake(out var chunk, 5000));
                Assert.Equal("LIGHT 1", chunk);

                client.WriteLine("STATUS");
                client.Write(new byte[] { 0x41, 0x42 });
                // WriteLine's text is read up to its line end, which leaves the two raw bytes 0x41
                // 0x42, "AB" in ASCII, for ReadBlock.
                var reader = new StreamReader(stream, Encoding.ASCII);
                Assert.Equal("STATUS", reader.ReadLine());
                var two = new char[2];
                reader.ReadBlock(two, 0, 2);
                Assert.Equal("AB", new string(two));
            }
            finally
            {
                client.Disconnect();
                listener.Stop();
            }
            // The listener has been stopped by now, so the same port refuses the connection.
            Assert.False(new MySocketClient(false).Connect("127.0.0.1", port));
        }
    }
}
