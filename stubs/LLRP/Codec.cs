// Stand-in for the LLRP toolkit (Org.LLRP.LTK.LLRPV1): binary encoding of the messages LLRP.cs sends
// and decoding of the ones it reads, per LLRP 1.0.1 (big-endian; TLV parameters carry a 10-bit type
// and a length, TV parameters a 7-bit type with a fixed length).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Org.LLRP.LTK.LLRPV1
{
    /// <summary>
    /// LlrpWriter builds message bodies big-endian and remembers where each TLV starts, so End can
    /// patch its length in; Begin and End calls must therefore pair and nest. LlrpCodec.Parse turns
    /// a byte range into flat parameter views over the same array, and their Children re-parse a
    /// sub-range on demand.
    /// </summary>
    internal class LlrpWriter
    {
        private readonly MemoryStream _s = new MemoryStream();
        private readonly Stack<long> _open = new Stack<long>();

        public LlrpWriter U8(int v) { _s.WriteByte((byte)v); return this; }
        public LlrpWriter Bit(bool v) { return U8(v ? 0x80 : 0); }
        public LlrpWriter U16(int v) { U8(v >> 8); return U8(v); }
        public LlrpWriter U32(uint v) { U16((int)(v >> 16)); return U16((int)(v & 0xFFFF)); }

        /// <summary>Starts a TLV parameter; End fills in its length.</summary>
        public LlrpWriter Begin(int type) { _open.Push(_s.Position); U16(type & 0x3FF); return U16(0); }

        public LlrpWriter End()
        {
            long start = _open.Pop();
            long end = _s.Position;
            _s.Position = start + 2;
            U16((int)(end - start));
            _s.Position = end;
            return this;
        }

        public byte[] ToArray() { return _s.ToArray(); }
    }

    /// <summary>One decoded parameter: a TLV (with its body) or a TV (type 128 + code, fixed-size body).</summary>
    internal class LlrpParam
    {
        public int Type;
        public byte[] Data;
        public int Offset;
        public int Length;

        public int U8(int at) { return Data[Offset + at]; }
        public int U16(int at) { return (Data[Offset + at] << 8) | Data[Offset + at + 1]; }
        public uint U32(int at) { return ((uint)U16(at) << 16) | (uint)U16(at + 2); }
        public List<LlrpParam> Children(int at) { return LlrpCodec.Parse(Data, Offset + at, Offset + Length); }
    }

    internal static class LlrpCodec
    {
        /// <summary>Body lengths of the TV parameters a tag report can hold (type code → bytes).</summary>
        private static readonly Dictionary<int, int> TvLength = new Dictionary<int, int>
        {
            { 1, 2 }, { 2, 8 }, { 3, 8 }, { 4, 8 }, { 5, 8 }, { 6, 1 }, { 7, 2 }, { 8, 2 }, { 9, 4 },
            { 10, 2 }, { 11, 2 }, { 12, 2 }, { 13, 12 }, { 14, 2 }, { 15, 2 }, { 16, 4 },
        };

        public static List<LlrpParam> Parse(byte[] data, int from, int to)
        {
            var list = new List<LlrpParam>();
            int p = from;
            while (p < to)
            {
                if ((data[p] & 0x80) != 0)
                {
                    int code = data[p] & 0x7F;
                    int len;
                    // In this stub, an unlisted TV code, or a short or overlong TLV, ends the
                    // parse quietly and keeps what was read so far, while the toolkit knows every
                    // LLRP 1.0.1 parameter.
                    if (!TvLength.TryGetValue(code, out len)) break;
                    list.Add(new LlrpParam { Type = 128 + code, Data = data, Offset = p + 1, Length = len });
                    p += 1 + len;
                }
                else
                {
                    if (p + 4 > to) break;
                    int type = ((data[p] << 8) | data[p + 1]) & 0x3FF;
                    int len = (data[p + 2] << 8) | data[p + 3];
                    if (len < 4 || p + len > to) break;
                    list.Add(new LlrpParam { Type = type, Data = data, Offset = p + 4, Length = len - 4 });
                    p += len;
                }
            }
            return list;
        }

        /// <summary>
        /// Only the status code and description are read here; the FieldError and ParameterError
        /// sub-parameters, which the toolkit decodes, are ignored.
        /// </summary>
        public static PARAM_LLRPStatus Status(List<LlrpParam> ps)
        {
            foreach (var p in ps)
            {
                if (p.Type != 287) continue;
                int n = p.U16(2);
                return new PARAM_LLRPStatus { StatusCode = (ushort)p.U16(0), ErrorDescription = Encoding.UTF8.GetString(p.Data, p.Offset + 4, n) };
            }
            return null;
        }

        // ---- encoders (message bodies) ----

        public static byte[] Encode(MSG_ADD_ROSPEC m)
        {
            var w = new LlrpWriter();
            var r = m.ROSpec;
            w.Begin(177).U32(r.ROSpecID).U8(r.Priority).U8((int)r.CurrentState);
            w.Begin(178);
            // Only the trigger type is written, so a periodic or GPI start trigger loses its value
            // parameter, and only AISpec entries are encoded; the toolkit writes every field that
            // is set.
            w.Begin(179).U8((int)r.ROBoundarySpec.ROSpecStartTrigger.ROSpecStartTriggerType).End();
            w.Begin(182).U8((int)r.ROBoundarySpec.ROSpecStopTrigger.ROSpecStopTriggerType).U32(r.ROBoundarySpec.ROSpecStopTrigger.DurationTriggerValue).End();
            w.End();
            foreach (var spec in r.SpecParameter ?? new UNION_SpecParameter())
            {
                var ai = spec as PARAM_AISpec;
                if (ai == null) continue;
                w.Begin(183).U16(ai.AntennaIDs.Count);
                foreach (var id in ai.AntennaIDs) w.U16(id);
                w.Begin(184).U8((int)ai.AISpecStopTrigger.AISpecStopTriggerType).U32(ai.AISpecStopTrigger.DurationTrigger).End();
                foreach (var ips in ai.InventoryParameterSpec) w.Begin(186).U16(ips.InventoryParameterSpecID).U8((int)ips.ProtocolID).End();
                w.End();
            }
            if (r.ROReportSpec != null)
            {
                var s = r.ROReportSpec.TagReportContentSelector;
                w.Begin(237).U8((int)r.ROReportSpec.ROReportTrigger).U16(r.ROReportSpec.N);
                if (s != null)
                {
                    bool[] bits = { s.EnableROSpecID, s.EnableSpecIndex, s.EnableInventoryParameterSpecID, s.EnableAntennaID, s.EnableChannelIndex,
                        s.EnablePeakRSSI, s.EnableFirstSeenTimestamp, s.EnableLastSeenTimestamp, s.EnableTagSeenCount, s.EnableAccessSpecID };
                    int v = 0;
                    for (int i = 0; i < bits.Length; i++) if (bits[i]) v |= 0x8000 >> i;
                    w.Begin(238).U16(v).End();
                }
                w.End();
            }
            w.End();
            return w.ToArray();
        }

        public static byte[] Encode(MSG_SET_READER_CONFIG m)
        {
            var w = new LlrpWriter().Bit(m.ResetToFactoryDefault);
            if (m.ReaderEventNotificationSpec != null)
            {
                w.Begin(244);
                foreach (var e in m.ReaderEventNotificationSpec.EventNotificationState) w.Begin(245).U16((int)e.EventType).Bit(e.NotificationState).End();
                w.End();
            }
            foreach (var a in m.AntennaConfiguration ?? new PARAM_AntennaConfiguration[0])
            {
                w.Begin(222).U16(a.AntennaID);
                if (a.RFReceiver != null) w.Begin(223).U16(a.RFReceiver.ReceiverSensitivity).End();
                if (a.RFTransmitter != null) w.Begin(224).U16(a.RFTransmitter.HopTableID).U16(a.RFTransmitter.ChannelIndex).U16(a.RFTransmitter.TransmitPower).End();
                w.End();
            }
            foreach (var g in m.GPOWriteData ?? new PARAM_GPOWriteData[0]) w.Begin(219).U16(g.GPOPortNumber).Bit(g.GPOData).End();
            foreach (var g in m.GPIPortCurrentState ?? new PARAM_GPIPortCurrentState[0]) w.Begin(225).U16(g.GPIPortNum).Bit(g.Config).U8(g.State).End();
            return w.ToArray();
        }

        // ---- decoders ----

        public static MSG_GET_READER_CAPABILITIES_RESPONSE Capabilities(List<LlrpParam> ps)
        {
            var rsp = new MSG_GET_READER_CAPABILITIES_RESPONSE { LLRPStatus = Status(ps) };
            foreach (var p in ps)
            {
                if (p.Type == 137)
                {
                    var g = new PARAM_GeneralDeviceCapabilities
                    {
                        MaxNumberOfAntennaSupported = (ushort)p.U16(0),
                        DeviceManufacturerName = p.U32(4),
                        ModelName = p.U32(8),
                    };
                    int n = p.U16(12);
                    g.ReaderFirmwareVersion = Encoding.UTF8.GetString(p.Data, p.Offset + 14, n);
                    foreach (var c in p.Children(14 + n))
                        if (c.Type == 141) g.GPIOCapabilities = new PARAM_GPIOCapabilities { NumGPIs = (ushort)c.U16(0), NumGPOs = (ushort)c.U16(2) };
                    rsp.GeneralDeviceCapabilities = g;
                }
                else if (p.Type == 143)
                {
                    var reg = new PARAM_RegulatoryCapabilities { CountryCode = (ushort)p.U16(0), CommunicationsStandard = (ushort)p.U16(2) };
                    foreach (var c in p.Children(4))
                    {
                        if (c.Type != 144) continue;
                        var entries = new List<PARAM_TransmitPowerLevelTableEntry>();
                        foreach (var e in c.Children(0))
                            if (e.Type == 145) entries.Add(new PARAM_TransmitPowerLevelTableEntry { Index = (ushort)e.U16(0), TransmitPowerValue = (short)e.U16(2) });
                        reg.UHFBandCapabilities = new PARAM_UHFBandCapabilities { TransmitPowerLevelTableEntry = entries.ToArray() };
                    }
                    rsp.RegulatoryCapabilities = reg;
                }
            }
            return rsp;
        }

        public static MSG_GET_READER_CONFIG_RESPONSE Config(List<LlrpParam> ps)
        {
            var antennas = new List<PARAM_AntennaConfiguration>();
            foreach (var p in ps)
            {
                if (p.Type != 222) continue;
                var a = new PARAM_AntennaConfiguration { AntennaID = (ushort)p.U16(0) };
                foreach (var c in p.Children(2))
                {
                    if (c.Type == 223) a.RFReceiver = new PARAM_RFReceiver { ReceiverSensitivity = (ushort)c.U16(0) };
                    if (c.Type == 224) a.RFTransmitter = new PARAM_RFTransmitter { HopTableID = (ushort)c.U16(0), ChannelIndex = (ushort)c.U16(2), TransmitPower = (ushort)c.U16(4) };
                }
                antennas.Add(a);
            }
            return new MSG_GET_READER_CONFIG_RESPONSE { LLRPStatus = Status(ps), AntennaConfiguration = antennas.ToArray() };
        }

        /// <summary>
        /// Only GPI, ROSpec and connection-attempt events are read here; other events and the
        /// notification timestamp, which the toolkit decodes, are dropped.
        /// </summary>
        public static MSG_READER_EVENT_NOTIFICATION EventNotification(List<LlrpParam> ps)
        {
            var data = new PARAM_ReaderEventNotificationData();
            foreach (var p in ps)
            {
                if (p.Type != 246) continue;
                foreach (var c in p.Children(0))
                {
                    if (c.Type == 248) data.GPIEvent = new PARAM_GPIEvent { GPIPortNumber = (ushort)c.U16(0), GPIEvent = (c.U8(2) & 0x80) != 0 };
                    if (c.Type == 249) data.ROSpecEvent = new PARAM_ROSpecEvent { EventType = (ENUM_ROSpecEventType)c.U8(0), ROSpecID = c.U32(1) };
                    if (c.Type == 256) data.ConnectionAttemptEvent = new PARAM_ConnectionAttemptEvent { Status = (ENUM_ConnectionAttemptStatusType)c.U16(0) };
                }
            }
            return new MSG_READER_EVENT_NOTIFICATION { ReaderEventNotificationData = data };
        }

        /// <summary>
        /// Each TagReportData keeps only its EPC, antenna ID and peak RSSI; channel, timestamps,
        /// seen count and the rest, which the toolkit decodes, stay unset even when the reader
        /// sends them.
        /// </summary>
        public static MSG_RO_ACCESS_REPORT AccessReport(List<LlrpParam> ps)
        {
            var tags = new List<PARAM_TagReportData>();
            foreach (var p in ps)
            {
                if (p.Type != 240) continue;
                var t = new PARAM_TagReportData();
                foreach (var c in p.Children(0))
                {
                    if (c.Type == 241)
                    {
                        int bits = c.U16(0);
                        var epc = new PARAM_EPCData();
                        epc.EPC.Bytes = Slice(c, 2, (bits + 7) / 8);
                        t.EPCParameter.Add(epc);
                    }
                    else if (c.Type == 128 + 13)
                    {
                        var epc = new PARAM_EPC_96();
                        epc.EPC.Bytes = Slice(c, 0, 12);
                        t.EPCParameter.Add(epc);
                    }
                    else if (c.Type == 128 + 1) t.AntennaID = new PARAM_AntennaID { AntennaID = (ushort)c.U16(0) };
                    else if (c.Type == 128 + 6) t.PeakRSSI = new PARAM_PeakRSSI { PeakRSSI = (sbyte)c.U8(0) };
                }
                tags.Add(t);
            }
            return new MSG_RO_ACCESS_REPORT { TagReportData = tags.Count > 0 ? tags.ToArray() : null };
        }

        private static byte[] Slice(LlrpParam p, int at, int n)
        {
            var b = new byte[n];
            Array.Copy(p.Data, p.Offset + at, b, 0, n);
            return b;
        }
    }
}
