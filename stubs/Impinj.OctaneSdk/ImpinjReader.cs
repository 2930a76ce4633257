// Stand-in for the Impinj Octane SDK (Impinj.OctaneSdk): ImpinjReader over the LLRP stand-in. Connect
// opens the LLRP connection; ApplySettings installs one ROSpec (all antennas, one report per tag) and
// the antennas' transmit power; Start/Stop start and stop it; tag reports, keepalives and a lost link
// become the SDK's events. Phase, Doppler and channel come in Impinj's own LLRP extensions, which the
// stand-in does not decode (they stay 0).
using System;
using System.Collections.Generic;
using System.Linq;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Impinj.OctaneSdk
{
    public delegate void TagsReportedHandler(ImpinjReader reader, TagReport report);
    public delegate void ConnectionLostHandler(ImpinjReader reader);
    public delegate void KeepaliveHandler(ImpinjReader reader);
    public delegate void ReaderStoppedHandler(ImpinjReader reader, ReaderStoppedEvent e);

    public class ImpinjReader
    {
        private const int TIMEOUT_MS = 5000;
        private const uint RO_SPEC_ID = 14150;

        public event TagsReportedHandler TagsReported;
        public event ConnectionLostHandler ConnectionLost;
        public event KeepaliveHandler KeepaliveReceived;
        public event ReaderStoppedHandler ReaderStopped;

        private LLRPClient _llrp;
        private MSG_GET_READER_CAPABILITIES_RESPONSE _capabilities;

        public bool IsConnected
        {
            get { return _llrp != null && _llrp.IsConnected; }
        }

        public void Connect(string address)
        {
            var llrp = new LLRPClient();
            ENUM_ConnectionAttemptStatusType status;
            if (!llrp.Open(address, TIMEOUT_MS, out status))
            {
                throw new OctaneSdkException("Failed to connect to reader " + address + ": " + status.ToString().Replace("_", " "));
            }
            llrp.OnKeepAlive += m =>
            {
                MSG_ERROR_MESSAGE err;
                llrp.KEEPALIVE_ACK(new MSG_KEEPALIVE_ACK(), out err, TIMEOUT_MS);
                KeepaliveReceived?.Invoke(this);
            };
            llrp.OnConnectionLost += () => ConnectionLost?.Invoke(this);
            llrp.OnRoAccessReportReceived += OnReport;
            _llrp = llrp;

            MSG_ERROR_MESSAGE e;
            _capabilities = Check(_llrp.GET_READER_CAPABILITIES(new MSG_GET_READER_CAPABILITIES(), out e, TIMEOUT_MS), e, "GET_READER_CAPABILITIES");
            MSG_ENABLE_EVENTS_AND_REPORTS enable = new MSG_ENABLE_EVENTS_AND_REPORTS();
            _llrp.ENABLE_EVENTS_AND_REPORTS(enable, out e, TIMEOUT_MS);
        }

        public void Disconnect()
        {
            _llrp?.Close();
            _llrp = null;
        }

        public Settings QueryDefaultSettings()
        {
            Connected();
            int antennas = _capabilities.GeneralDeviceCapabilities != null ? _capabilities.GeneralDeviceCapabilities.MaxNumberOfAntennaSupported : 0;
            return new Settings { Antennas = new AntennaConfigGroup(antennas) };
        }

        public FeatureSet QueryFeatureSet()
        {
            Connected();
            var features = new FeatureSet();
            var table = _capabilities.RegulatoryCapabilities?.UHFBandCapabilities?.TransmitPowerLevelTableEntry ?? new PARAM_TransmitPowerLevelTableEntry[0];
            foreach (var entry in table)
            {
                // LLRP gives transmit power in hundredths of a dBm.
                features.TxPowers.Add(new TxPowerTableEntry { Index = entry.Index, Dbm = entry.TransmitPowerValue / 100.0 });
            }
            return features;
        }

        public void ApplySettings(Settings settings)
        {
            Connected();
            MSG_ERROR_MESSAGE err;
            Check(_llrp.DELETE_ROSPEC(new MSG_DELETE_ROSPEC { ROSpecID = 0 }, out err, TIMEOUT_MS), err, "DELETE_ROSPEC");

            var ai = new PARAM_AISpec
            {
                AntennaIDs = new UInt16Array(),
                AISpecStopTrigger = new PARAM_AISpecStopTrigger { AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Null },
                InventoryParameterSpec = new[] { new PARAM_InventoryParameterSpec { InventoryParameterSpecID = 1, ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2 } },
            };
            foreach (var a in settings.Antennas.All.Where(a => a.IsEnabled)) ai.AntennaIDs.Add(a.PortNumber);
            var spec = new PARAM_ROSpec
            {
                ROSpecID = RO_SPEC_ID,
                CurrentState = ENUM_ROSpecState.Disabled,
                ROBoundarySpec = new PARAM_ROBoundarySpec
                {
                    ROSpecStartTrigger = new PARAM_ROSpecStartTrigger { ROSpecStartTriggerType = ENUM_ROSpecStartTriggerType.Null },
                    ROSpecStopTrigger = new PARAM_ROSpecStopTrigger { ROSpecStopTriggerType = ENUM_ROSpecStopTriggerType.Null },
                },
                SpecParameter = new UNION_SpecParameter { ai },
                ROReportSpec = new PARAM_ROReportSpec
                {
                    ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_AISpec,
                    N = (ushort)(settings.Report.Mode == ReportMode.Individual ? 1 : 0),
                    TagReportContentSelector = new PARAM_TagReportContentSelector
                    {
                        EnableAntennaID = settings.Report.IncludeAntennaPortNumber,
                        EnablePeakRSSI = settings.Report.IncludePeakRssi,
                        EnableChannelIndex = settings.Report.IncludeChannel,
                        EnableLastSeenTimestamp = settings.Report.IncludeLastSeenTime,
                    },
                },
            };
            Check(_llrp.ADD_ROSPEC(new MSG_ADD_ROSPEC { ROSpec = spec }, out err, TIMEOUT_MS), err, "ADD_ROSPEC");
            Check(_llrp.ENABLE_ROSPEC(new MSG_ENABLE_ROSPEC { ROSpecID = RO_SPEC_ID }, out err, TIMEOUT_MS), err, "ENABLE_ROSPEC");

            var table = QueryFeatureSet().TxPowers;
            var powered = settings.Antennas.All.Where(a => !double.IsNaN(a.TxPowerInDbm) && table.Count > 0).ToList();
            if (powered.Count > 0)
            {
                var config = new MSG_SET_READER_CONFIG
                {
                    AntennaConfiguration = powered.Select(a => new PARAM_AntennaConfiguration
                    {
                        AntennaID = a.PortNumber,
                        RFTransmitter = new PARAM_RFTransmitter { TransmitPower = table.OrderBy(t => Math.Abs(t.Dbm - a.TxPowerInDbm)).First().Index },
                    }).ToArray(),
                };
                Check(_llrp.SET_READER_CONFIG(config, out err, TIMEOUT_MS), err, "SET_READER_CONFIG");
            }
        }

        public void Start()
        {
            Connected();
            MSG_ERROR_MESSAGE err;
            Check(_llrp.START_ROSPEC(new MSG_START_ROSPEC { ROSpecID = RO_SPEC_ID }, out err, TIMEOUT_MS), err, "START_ROSPEC");
        }

        public void Stop()
        {
            Connected();
            MSG_ERROR_MESSAGE err;
            Check(_llrp.STOP_ROSPEC(new MSG_STOP_ROSPEC { ROSpecID = RO_SPEC_ID }, out err, TIMEOUT_MS), err, "STOP_ROSPEC");
            ReaderStopped?.Invoke(this, new ReaderStoppedEvent());
        }

        private void OnReport(MSG_RO_ACCESS_REPORT msg)
        {
            var report = new TagReport();
            foreach (var data in msg.TagReportData ?? new PARAM_TagReportData[0])
            {
                if (data.EPCParameter.Count == 0) continue;
                var epc = data.EPCParameter[0] is PARAM_EPC_96 e96 ? e96.EPC : ((PARAM_EPCData)data.EPCParameter[0]).EPC;
                // LastSeenTime is the host clock when the report arrives in this stub, not the
                // reader's own last-seen timestamp that the SDK reports, even when
                // IncludeLastSeenTime asked the reader for it; data with no EPC parameter is
                // dropped.
                report.Tags.Add(new Tag
                {
                    Epc = new TagData(epc.ToHexString()),
                    AntennaPortNumber = data.AntennaID != null ? data.AntennaID.AntennaID : (ushort)0,
                    PeakRssiInDbm = data.PeakRSSI != null ? data.PeakRSSI.PeakRSSI : 0,
                    LastSeenTime = new ImpinjTimestamp(DateTimeOffset.Now),
                });
            }
            if (report.Tags.Count > 0) TagsReported?.Invoke(this, report);
        }

        private void Connected()
        {
            if (!IsConnected) throw new OctaneSdkException("Reader not connected");
        }

        /// <summary>
        /// Only a missing response counts as failure in this stub, so a reply whose LLRPStatus
        /// reports an error is returned as if it succeeded; the SDK throws OctaneSdkException when
        /// the reader answers with an error status.
        /// </summary>
        private static T Check<T>(T response, MSG_ERROR_MESSAGE err, string what) where T : class
        {
            if (response != null) return response;
            throw new OctaneSdkException(what + " failed: " + (err != null ? err.ToString() : "no response"));
        }
    }
}
