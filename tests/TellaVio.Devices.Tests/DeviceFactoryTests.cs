/*
 * Checks that DeviceFactory.CreateReader picks the driver class from the reader's model string and
 * throws for models it does not know. It also checks that drivers report a failed connection
 * through their Connected event, with a reason text. The assembly attribute turns off parallel
 * test runs for the whole test assembly, so tests in separate classes, such as the gateway tests
 * on a fixed port, do not run at the same time.
 */
using System;
using TellaVio.Devices;
using TellaVio.Devices.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaVio.Devices.Tests
{
    public class DeviceFactoryTests
    {
        [Theory]
        [InlineData("Alien 9640", typeof(Alien))]
        [InlineData("Alien", typeof(Alien))]
        [InlineData("JalreVex VG100-1", typeof(ValleVikGateway))]
        [InlineData("Simulated JalreVex VG100-1", typeof(SimulatedValleVikGateway))]
        [InlineData("LLRP", typeof(LLRP))]
        [InlineData("Impinj Octane", typeof(Impinj))]
        [InlineData("JalreVex BLE", typeof(BLE_Gateway))]
        public void CreateReader_PicksTheDriverByModel(string model, Type driver)
        {
            var reader = DeviceFactory.CreateReader(new Reader { ID = 1, Name = "r-" + model, ReaderModel = model, IpAddress = "127.0.0.1" });
            Assert.IsType(driver, reader);
        }

        [Theory]
        [InlineData("alien")]
        [InlineData(null)]
        public void CreateReader_UnknownModelThrows(string model)
        {
            // Assert.Throws needs exactly Exception, not a subclass. Since "Alien" works above,
            // the failing "alien" case shows that model matching is case-sensitive.
            Assert.Throws<Exception>(() => DeviceFactory.CreateReader(new Reader { ID = 1, ReaderModel = model }));
        }

        /// <summary>No reader answers on loopback: each driver reports the failure through Connected.</summary>
        [Theory]
        [InlineData("Alien", "Timeout")]
        [InlineData("LLRP", "Error in reader Open")]
        [InlineData("Impinj Octane", "Failed to connect")]
        public void Connect_WithNoReaderReportsFailure(string model, string reason)
        {
            // Binding port 0 and stopping again gives a port number with nothing listening on it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            string closedPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();

            var reader = DeviceFactory.CreateReader(new Reader { ID = 2, Name = "down-" + model, ReaderModel = model, IpAddress = "127.0.0.1", Port = closedPort });
            var done = new System.Threading.ManualResetEventSlim();
            bool ok = true;
            string why = null;
            // The handler is attached before Connect so the result can't be missed. The event may
            // fire on another thread, hence the wait handle.
            reader.Connected += (d, success, r) => { ok = success; why = r; done.Set(); };
            reader.Connect();

            // The 15 s bound keeps a driver that never raises Connected from hanging the test.
            Assert.True(done.Wait(15000));
            Assert.False(ok);
            Assert.Contains(reason, why);
        }

        /// <summary>An Alien on the network has "Network" in Port, the value StartAutoMode matches.</summary>
        [Fact]
        public void Connect_AlienOnTheNetworkPort_TriesTheReader()
        {
            // Port holds DeviceAttachmentPort.Network rather than a number. The Timeout reason
            // expected below matches the closed-port Alien case.
            var reader = DeviceFactory.CreateReader(new Reader { ID = 3, Name = "net-alien", ReaderModel = "Alien", IpAddress = "127.0.0.1", Port = DeviceAttachmentPort.Network });
            var done = new System.Threading.ManualResetEventSlim();
            string why = null;
            reader.Connected += (d, success, r) => { why = r; done.Set(); };
            reader.Connect();

            Assert.True(done.Wait(15000));
            Assert.Equal("Timeout", why);
        }
    }
}
