using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Ninject;
using Npgsql;
using TellaVio.Installer.Libs;
using TellaVio.Installer.ViewModels;
using Xunit;

namespace TellaVio.Installer.Tests
{
    /// <summary>
    /// The window mediator without its WPF dialog: keeps what it would show.
    /// </summary>
    class ShownErrors : WindowMediator
    {
        public readonly List<string> Shown = new List<string>();

        public override void ShowWindow(string caption, string warning) => Shown.Add(caption + ": " + warning);
    }

    /// <summary>
    /// Pages through the installer's screens, made by its kernel, into database tellavio_installsteptest.
    /// </summary>
    public class InstallStepTests
    {
        const string Name = "tellavio_installsteptest";

        static void Drop()
        {
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Username=postgres;Database=postgres"))
                conn.Execute($"DROP DATABASE IF EXISTS {Name} WITH (FORCE)");
        }

        /// <summary>
        /// A loopback peer answering as a PostgreSQL server that asks for the password and refuses it
        /// (the shared server trusts local connections, so it takes any password).
        /// </summary>
        static int PasswordRefusingServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new BinaryReader(stream);
                    Func<byte[]> body = () => reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32()) - 4);
                    body();
                    stream.Write(new byte[] { (byte)'R', 0, 0, 0, 8, 0, 0, 0, 3 }, 0, 9);
                    reader.ReadByte();
                    body();
                    var fields = Encoding.ASCII.GetBytes("SFATAL\0VFATAL\0C28P01\0Mpassword authentication failed for user \"postgres\"\0\0");
                    stream.WriteByte((byte)'E');
                    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(fields.Length + 4)), 0, 4);
                    stream.Write(fields, 0, fields.Length);
                }
                listener.Stop();
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public async Task InstallsTheDatabaseThenFindsItAtItsVersionAndShowsAWrongPassword()
        {
            Drop();
            var kernel = ViewModelHandler.Kernel;
            var info = kernel.Get<InstallInformation>();
            info.DatabaseServer = "127.0.0.1";
            info.DatabaseName = Name;
            info.DatabaseUsername = "postgres";
            info.DatabasePassword = "postgres";
            var shown = new ShownErrors();
            // The IIS screen's constructor lists certificates through code that needs WPF's MessageBox.
            var iisOptions = (IISOptionsViewModel)FormatterServices.GetUninitializedObject(typeof(IISOptionsViewModel));
            iisOptions.InstallInformation = info;
            var summary = kernel.Get<InstallSummaryViewModel>();
            var main = new MainViewModel(kernel.Get<AmsOptionsViewModel>(), iisOptions, summary, shown);
            try
            {
                await main.Next();
                await main.Next();
                Assert.Same(summary, main.CurrentScreen);
                Assert.Equal($"Database {Name} on 127.0.0.1: created, tables and data installed to version 1.0" + Environment.NewLine
                    + "Alarm Monitoring Service: not installed, Windows services cannot be installed on this system", summary.InstallSummary);
                using (var conn = new NpgsqlConnection($"Host=127.0.0.1;Port=5432;Username=postgres;Database={Name}"))
                    Assert.Equal("admin", conn.ExecuteScalar<string>("select username from sysuser"));

                // "Install More Features" starts over; the second install finds nothing newer to run.
                for (int i = 0; i < 3; i++) await main.Next();
                Assert.StartsWith($"Database {Name} on 127.0.0.1: already at version 1.0" + Environment.NewLine, summary.InstallSummary);
                Assert.Empty(shown.Shown);

                info.DatabasePort = PasswordRefusingServer().ToString();
                info.DatabasePassword = "wrong";
                for (int i = 0; i < 3; i++) await main.Next();
                Assert.Equal(new[] { $"Install Summary: Database {Name} on 127.0.0.1 failed: 28P01: password authentication failed for user \"postgres\"" }, shown.Shown);
            }
            finally
            {
                Drop();
            }
        }
    }
}
