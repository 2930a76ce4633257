// Stand-in for the Impinj Octane SDK (Impinj.OctaneSdk): the settings and report types Impinj.cs uses.
using System;
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Plain data holders for reader settings, capabilities and tag reports: fields keep whatever
    /// is assigned, with no checks. AntennaConfigGroup creates ports 1 up to the given count.
    /// GetAntenna indexes by port minus one, so port 0 or a port above Length throws
    /// ArgumentOutOfRangeException from the list.
    /// </summary>
    public enum SearchMode { ReaderSelected = 0, SingleTarget = 1, DualTarget = 2 }
    public enum ReaderMode { AutoSetDenseReader = 0, MaxThroughput = 1, DenseReaderM8 = 2 }
    public enum ReportMode { WaitForQuery = 0, Individual = 1, BatchAfterStop = 2 }

    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message) { }
    }

    public class KeepaliveConfig
    {
        public bool Enabled;
        public uint PeriodInMs;
        public bool EnableLinkMonitorMode;
        public ushort LinkDownThreshold;
    }

    public class ReportConfig
    {
        public bool IncludeAntennaPortNumber, IncludePhaseAngle, IncludePeakRssi, IncludeDopplerFrequency, IncludeChannel, IncludeLastSeenTime;
        public ReportMode Mode = ReportMode.Individual;
    }

    public class AntennaConfig
    {
        public ushort PortNumber;
        public bool IsEnabled = true;
        /// <summary>NaN keeps the reader's own power.</summary>
        public double TxPowerInDbm = double.NaN;
    }

    public class AntennaConfigGroup
    {
        private readonly List<AntennaConfig> _antennas = new List<AntennaConfig>();

        public AntennaConfigGroup(int count)
        {
            for (int i = 1; i <= count; i++) _antennas.Add(new AntennaConfig { PortNumber = (ushort)i });
        }

        public int Length { get { return _antennas.Count; } }

        public AntennaConfig GetAntenna(ushort portNumber) { return _antennas[portNumber - 1]; }

        internal IEnumerable<AntennaConfig> All { get { return _antennas; } }
    }

    public class Settings
    {
        public SearchMode SearchMode = SearchMode.ReaderSelected;
        public ushort Session;
        public ReaderMode ReaderMode = ReaderMode.AutoSetDenseReader;
        public ushort TagPopulationEstimate = 32;
        public KeepaliveConfig Keepalives = new KeepaliveConfig();
        public ReportConfig Report = new ReportConfig();
        public AntennaConfigGroup Antennas;
    }

    public class TxPowerTableEntry
    {
        public ushort Index;
        public double Dbm;
    }

    public class FeatureSet
    {
        public List<TxPowerTableEntry> TxPowers = new List<TxPowerTableEntry>();
    }

    public class TagData
    {
        private readonly string _hex;
        public TagData(string hex) { _hex = hex; }
        public string ToHexString() { return _hex; }
        public override string ToString() { return _hex; }
        public override bool Equals(object obj) { return obj is TagData t && t._hex == _hex; }
        public override int GetHashCode() { return _hex.GetHashCode(); }
        public static bool operator ==(TagData a, TagData b) { return Equals(a, b); }
        public static bool operator !=(TagData a, TagData b) { return !Equals(a, b); }
    }

    public class ImpinjTimestamp
    {
        public ImpinjTimestamp(DateTimeOffset value) { LocalDateTime = value.LocalDateTime; }
        public DateTime LocalDateTime { get; }
    }

    public class Tag
    {
        public TagData Epc;
        public ushort AntennaPortNumber;
        public double PeakRssiInDbm;
        public double ChannelInMhz;
        public double PhaseAngleInRadians;
        public double RfDopplerFrequency;
        public ImpinjTimestamp LastSeenTime;
    }

    public class TagReport
    {
        public List<Tag> Tags = new List<Tag>();
    }

    public class ReaderStoppedEvent { }
}
