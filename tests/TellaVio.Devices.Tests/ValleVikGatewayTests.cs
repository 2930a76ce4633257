/*
 * Drives the ValleVikGateway driver against a GatewayPeer on port 8322 and checks the handshake,
 * command replies, alarms and the parsing of unsolicited lines. GatewayFixture creates the peer
 * once per class and shares it, so the test constructor resets its model and tag list before each
 * test. Each test builds a gateway through DeviceFactory, waits for its Connected event and
 * disconnects in finally. Replies and events arrive on driver threads and reach the test through
 * BlockingCollection waits with timeouts.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using TellaVio.Devices;
using TellaVio.Devices.Libs;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using ValleVikGatewayStandIn;
using Xunit;

namespace TellaVio.Devices.Tests
{
    /// <summary>The gateway stand-in on the driver's plain-socket port (8322), shared by the tests of this class.</summary>
    public sealed class GatewayFixture : IDisposable
    {
        /// <summary>
        /// The port is fixed and matches the Port string each gateway gets in NewGateway.
        /// </summary>
        public GatewayPeer Peer { get; } = new GatewayPeer(8322);
        public GatewayFixture() { Peer.Start(); }
        public void Dispose() { Peer.Stop(); }
    }

    public class ValleVikGatewayTests : IClassFixture<GatewayFixture>
    {
        /// <summary>
        /// The counter is static and incremented atomically, so every gateway gets its own ID and
        /// name, starting at 101.
        /// </summary>
        private static int _nextId = 100;
        private readonly GatewayPeer _peer;

        /// <summary>
        /// xUnit builds a new instance per test, so this undoes changes an earlier test made to the
        /// shared peer, such as the VG200-1 model.
        /// </summary>
        public ValleVikGatewayTests(GatewayFixture fixture)
        {
            _peer = fixture.Peer;
            _peer.Model = "VG100-1";
            _peer.Tags.Clear();
        }

        private static ValleVikGateway NewGateway()
        {
            long id = Interlocked.Increment(ref _nextId);
            return (ValleVikGateway)DeviceFactory.CreateReader(new Reader { ID = id, Name = "gw" + id, ReaderModel = "JalreVex VG100-1", IpAddress = "127.0.0.1", Port = "8322" });
        }

        private static (bool ok, string reason) Connect(ValleVikGateway gw)
        {
            var result = new BlockingCollection<(bool, string)>();
            gw.Connected += (d, ok, reason) => result.Add((ok, reason));
            gw.Connect();
            // The test fails with a message if no Connected event arrives within 15 s. The handler
            // is attached before Connect so that an early event is still caught.
            Assert.True(result.TryTake(out var r, 15000), "no Connected event");
            return r;
        }

        /// <summary>
        /// Writes the float's bytes in machine order as hex with the dashes removed. On
        /// little-endian hardware, 10.5f gives "00002841".
        /// </summary>
        private static string Hex(float f) => BitConverter.ToString(BitConverter.GetBytes(f)).Replace("-", "");

        [Fact]
        public void Handshake_CommandsAndReplies()
        {
            var gw = NewGateway();
            var replies = new BlockingCollection<(int handle, bool ok, bool final, string text)>();
            var alarms = new BlockingCollection<string>();
            gw.NewCommandResponse += (g, h, ok, final, text, fail) => replies.Add((h, ok, final, text));
            gw.NewAlarmIndication += (g, tag, seq, type, text) => alarms.Add(tag + " " + seq + " " + text);
            try
            {
                var (ok, reason) = Connect(gw);
                Assert.True(ok, reason);
                // The same serial shows up later as GatewayID on sensor readings.
                Assert.Equal("FF0001", gw.SerialNumber);
                Assert.Equal("VG100-1", gw.ValleVikModel);
                Assert.Equal("EXACT", gw.ValleVikPositionReportingMode);

                (int handle, bool ok, bool final, string text) Next(int handle)
                {
                    // Replies must come in handle order, so a reply for any other handle fails
                    // here.
                    Assert.True(replies.TryTake(out var r, 10000), "no reply");
                    Assert.Equal(handle, r.handle);
                    return r;
                }

                // A threshold is written, then read back decoded through the temperature table.
                int h = gw.set_threshold("000001", "Temperature Upper (°C)", 25.5, 64);
                // The tuple holds handle, success, final flag and text. A single-line command ends
                // with one final OK.
                Assert.Equal((h, true, true, "OK"), Next(h));
                h = gw.get_threshold("000001", "Temperature Upper (°C)");
                Assert.Equal((h, true, true, "Result|25.5°C|80.0"), Next(h));
                // An acceleration duration of 2 s is sent as 2000 / 80 + 1 = 26 counts, little endian.
                var received = new BlockingCollection<string>();
                Action<string> log = received.Add;
                _peer.Log += log;
                h = gw.set_threshold("000001", "Acceleration Upper (g)", 1.5, 2);
                Assert.Equal((h, true, true, "OK"), Next(h));
                _peer.Log -= log;
                // Only the AU line sent to the peer is checked. 1A00 is 26 written as two hex
                // bytes, low byte first.
                Assert.EndsWith(" 1A00", Assert.Single(received, l => l.StartsWith("<- TSET 000001 AU")));

                // An alarm line becomes an alarm event; "Get Alarms" replies run until "Complete".
                _peer.Send("A 00000101000001" + "0C" + "0000" + "00" + "1606" + "0500" + "16000000" + "000000");
                // The "0C" after the 14-character source field is the sequence and appears as 12
                // in the expected text. The tag ID is the last six characters of that field.
                Assert.True(alarms.TryTake(out var alarm, 10000));
                Assert.Equal("000001 12 Temperature Upper (°C) threshold exceeded. Threshold value was 25.5°C for 80.0 seconds. Actual value was 22°C", alarm);
                h = gw.get_alarms("000001");
                var first = Next(h);
                // The first Get Alarms reply is not final. The final "Complete" line closes the
                // handle.
                Assert.False(first.final);
                Assert.StartsWith("Result|", first.text);
                Assert.EndsWith("|Temperature Upper (°C)|Level=25.5°C|Duration=80.0|Actual=22°C", first.text);
                Assert.Equal((h, true, true, "Complete"), Next(h));

                // A tag that does not answer: the gateway's "Timeout" reply is a failure.
                _peer.Tags.Add("000001");
                // Only 000001 is known to the peer, so 000009 gets the gateway's Timeout, reported
                // as a failure that is still final.
                h = gw.buzz("000009");
                Assert.Equal((h, false, true, "Timeout"), Next(h));
            }
            finally
            {
                gw.Disconnect();
            }
        }

        [Fact]
        public void Handshake_RejectsAnotherModel()
        {
            _peer.Model = "VG200-1";
            var gw = NewGateway();
            var (ok, reason) = Connect(gw);
            Assert.False(ok);
            Assert.Contains("model comes in as VG200-1", reason);
            // After a rejected handshake, commands throw instead of being queued.
            Assert.Throws<Exception>(() => gw.buzz("000001"));
        }

        [Fact]
        public void UnsolicitedLines_BecomeEventsOnlyInAutoMode()
        {
            var gw = NewGateway();
            var readings = new BlockingCollection<(int seq, SensorReading r)>();
            var tags = new BlockingCollection<TagObservation>();
            var firmware = new BlockingCollection<int>();
            gw.NewSensorReading += (g, seq, r) => readings.Add((seq, r));
            gw.NewTags += (g, t) => { foreach (var o in t) tags.Add(o); };
            gw.NewFirmwareUpgradeMessage += (g, tag, seq, blocks, version) => firmware.Add(seq);
            var stats = new BlockingCollection<SensorStat>();
            gw.NewSensorStatistics += (g, seq, st) => stats.Add(st);
            try
            {
                Assert.True(Connect(gw).ok);
                // Sensor payload: source 000042, sequence, an external-ADC temperature of 25.5 °C
                // (12170 counts on an 8000 op-amp reference), one past the table's cold end (clamped to
                // -50 °C), no light, 64 acceleration counts (2 g), battery 410 counts, X, Y, Z, confidence 2.
                string Sensor(string seq) => "S 00000101000042" + seq + "0105" + "8A2F401F" + "9808E803" + "00000000" + "4000" + "9A01"
                    + Hex(10.5f) + Hex(20.25f) + "02" + "02" + "000000";
                _peer.Send(Sensor("06"));   // dropped: auto mode not started
                gw.get_model();             // returns once its "Queued" line, sent after the sensor line, is read
                gw.StartAutoMode();
                _peer.Send(Sensor("07"));
                Assert.True(readings.TryTake(out var s, 10000));
                // Sequence "07" in the line becomes 7. Because the first reading taken is 7, the
                // earlier "06" line raised no event.
                Assert.Equal(7, s.seq);
                Assert.Equal("000042", s.r.ValleVikID);
                // GatewayID equals the SerialNumber read during the handshake.
                Assert.Equal("FF0001", s.r.GatewayID);
                Assert.Equal(25.5, s.r.MaximumTemperatureDegC.Value, 2);
                Assert.Equal(-50, s.r.MinimumTemperatureDegC);
                Assert.Equal(2.0, s.r.MaximumAccelerationG.Value, 3);
                Assert.Equal(2.997, s.r.BatteryVolts.Value, 3);
                Assert.Equal((10.5, 20.25, 2), (s.r.X, s.r.Y, s.r.Z));
                Assert.Equal(("Estimated", "OFFSET"), (s.r.LocationConfidence, s.r.PositionReportingMode));

                // Position update, long form with the EXACT mode byte: NearestFixed is X and Y in hex.
                _peer.Send("U 00000101000042" + "08" + "0105" + Hex(10.5f) + Hex(20.25f) + "FF" + "02" + "BA" + "00000000");
                Assert.True(tags.TryTake(out var t, 10000));
                // 00A014 splits into 00A and 014, that is 10 and 20, the whole parts of X and Y
                // written as three hex digits each.
                Assert.Equal(("000042", 8, "EXACT", "00A014"), (t.TagID, t.SequenceNumber, t.PositionReportingMode, t.NearestFixed));
                Assert.Equal((10.5, 20.25, -1, "Estimated"), (t.X, t.Y, t.Z, t.PositionType));

                // Firmware upgrade progress: the sequence field is hex, as in the other lines.
                _peer.Send("F 00000101000042" + "1A" + "0000" + "0300" + "05" + "000000");
                Assert.True(firmware.TryTake(out var fseq, 10000));
                Assert.Equal(26, fseq);

                // Statistics: only the long form (72 characters) carries the reporting mode, at 62.
                string Stats(string tail) => "M 0000010100004209010505040000000001B4000301640000001002002A0000" + tail;
                // Both tails put BA at position 62 after "M ". The short form has only 68
                // characters there and still gives null, so the length decides, not the byte.
                _peer.Send(Stats("BA0000"));
                Assert.True(stats.TryTake(out var shortForm, 10000));
                Assert.Null(shortForm.PositionReportingMode);
                _peer.Send(Stats("BA00000000"));
                Assert.True(stats.TryTake(out var longForm, 10000));
                Assert.Equal("EXACT", longForm.PositionReportingMode);
            }
            finally
            {
                gw.Disconnect();
            }
        }
    }
}
