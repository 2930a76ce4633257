/*
 * Wraps an Impinj Octane SDK reader behind IReader and IDevice, with its settings taken from the
 * reader record's pipe-delimited DeviceSettings string. The constructor reads those settings, and
 * Connect applies search mode, keepalives, report fields, reader mode and transmit power, then
 * raises Connected. Each tag report becomes TagObservations carrying Doppler, phase and a smoothed
 * phase velocity. Reads given a direction go to TagDirectionalityProcessor, whose event re-raises
 * them through NewTags; the rest are deduplicated with TagUtils.TagRecentlySeen and raised
 * together as one array. A 100 ms timer started by StartAutoMode tears the connection down once
 * the reader reports itself unconnected, and Disconnect detaches handlers, stops reader and
 * processor and raises Disconnected.
 */
using TellaVio.Devices.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Impinj.OctaneSdk;
using System.Threading;
using System.Runtime.InteropServices;
using System.Timers;
using TellaVio.Entities;
using Dapper;
using TellaVio.Entities.Libs;
using TellaVio.Devices.Libs;
using System.ComponentModel.Design;


namespace TellaVio.Devices
{
    /// <summary>
    /// Holds one SDK reader per reader record; the record's settings are read once, in the
    /// constructor.
    /// </summary>
    public class Impinj : IReader, IDevice
    {
        private Entities.Reader _reader_record;

        private static BooleanSwitch driver_trace = new BooleanSwitch("DRIVER_TRACE", "Driver trace switch");

        private ImpinjReader _reader;

        private TagDirectionalityProcessor tagDirectionalityProcessor;

        /// <summary>
        /// Smoothing state for EstimateVelocity, kept across reports and shared by every tag and
        /// antenna; it is never reset.
        /// </summary>
        private double filteredVelocity;

        private int _minRSSI = -60;

        private const double SPEED_OF_LIGHT = 299792458;

        private string  _tagProcessMode;

        private bool _filterTagsNoDirectionality = false;

        private string _readerMode = READERMODEVALNORMAL;

        private string _readerSearchMode = READERSEARCHMODEVALSINGLE;

        public const string TAGPROCESSMODE_BATCH = "Batch";

        public const string TAGPROCESSMODE_SINGLE = "Single";

        public const string DOPPLERFIELD = "Doppler";

        public const string PHASEFIELD = "Phase";

        public const string PHASEVELOCITYFIELD = "Phase Velocity";

        private const string TAGTIMEOUTNAME = "Tag Timeout(s)";

        private const string TAGTIMEOUTFIELD = "TagTimeout";

        private const string READERMODENAME = "Reader Mode";

        private const string READERMODEFIELD = "ReaderMode";

        private const string READERPOWERNAME = "Reader Power(1-100)";

        private const string READERPOWERFIELD = "ReaderPower";

        private const string READERMINRSSINAME = "Dir Min RSSI(-20 to -97)";

        private const string READERMINRSSIFIELD = "DirectionMinRSSI";

        private const string READERMODEVALNORMAL = "NORMAL";

        private const string READERMODEVALDOPPLER = "DOPPLER";

        private const string READERMODEVALPHASE = "PHASE";

        private const string READERSEARCHMODENAME = "Search Mode";

        private const string READERSEARCHMODEFIELD = "ReaderSearchMode";

        private const string READERSEARCHMODEVALSINGLE = "SINGLE";

        private const string READERSEARCHMODEVALDUAL = "DUAL";

        public const string TAG_PROCESS_MODE_NAME = "Tag Process Mode";

        public const string TAG_PROCESS_MODE_FIELDNAME = "TagProcessMode";

        private const string FILTER_NO_DIRECTION_NAME = "Filter No Direction";

        private const string FILTER_NO_DIRECTION_FIELD = "FilterNoDirection";

        /// <summary>
        /// Window passed to TagUtils.TagRecentlySeen for reads without a direction; batch mode
        /// replaces it with 10.
        /// </summary>
        private long timeoutInSeconds = 60;

        private System.Timers.Timer timer = new System.Timers.Timer();


        public Impinj(Entities.Reader readerRecord )
        {
            tagDirectionalityProcessor = new TagDirectionalityProcessor();

            tagDirectionalityProcessor.TagObservationEvent += TagDirectionalityProcessor_TagObservationEvent;

            if (String.IsNullOrWhiteSpace(_tagProcessMode))
            {
                _tagProcessMode = TAGPROCESSMODE_SINGLE;
            }

            // Must be assigned before any retrieveProperty call, because extractField reads
            // DeviceSettings from this record.
            _reader_record = readerRecord;
            _reader = new ImpinjReader();

            // A missing or non-numeric setting leaves TryParse false, so the default of 60 is
            // restored.
            if (!long.TryParse(retrieveProperty(TAGTIMEOUTNAME), out timeoutInSeconds))
            {
                timeoutInSeconds = 60;
            }

            if (!Int32.TryParse(retrieveProperty(READERMINRSSINAME), out _minRSSI))
            {
                _minRSSI = -60;
            }

            // These can be null when the key is absent: Connect treats a null search mode as
            // SINGLE, and a null reader mode matches neither DOPPLER nor PHASE, so no direction is
            // computed.
            _readerMode = retrieveProperty(READERMODENAME);
            _readerSearchMode = retrieveProperty(READERSEARCHMODENAME);
            _tagProcessMode = retrieveProperty(TAG_PROCESS_MODE_NAME);

            // ProcessBatchMode has only a getter, so the constructor is the one place it can be
            // set.
            ProcessBatchMode = _tagProcessMode == TAGPROCESSMODE_BATCH ? true : false;

            // Filter if no direction
            var s = retrieveProperty(FILTER_NO_DIRECTION_NAME);
            // Only the exact, case-sensitive value "Yes" turns the filter on.
            _filterTagsNoDirectionality = s == "Yes" ? true : false;

            timer.Interval = 100;
            timer.Elapsed += timer_Elapsed;

            // In batch mode a configured Tag Timeout is overridden with 10 seconds.
            if (ProcessBatchMode)
            {
                timeoutInSeconds = 10;
            }
        }

        /// <summary>
        /// Each directional observation from the processor is raised as a single-element array.
        /// </summary>
        private void TagDirectionalityProcessor_TagObservationEvent(object sender, Entities.Libs.TagObservation to)
        {
            
            if (NewTags != null) NewTags(this, new[] { to });

        }

        /// <summary>
        /// The reader is started only if already connected, but the timer is enabled either way, so
        /// an unconnected reader is torn down on the first tick.
        /// </summary>
        public void StartAutoMode()
        {

            if (_reader.IsConnected)
                _reader.Start();

            timer.Enabled = true;

            tagDirectionalityProcessor.Start();
        }

        /// <summary>
        /// Leaves the directionality processor running; only Disconnect stops it.
        /// </summary>
        public void StopAutoMode()
        {
            if (_reader.IsConnected)
                _reader.Stop();

            timer.Enabled = false;
        }

        /// <summary>
        /// Fires every 100 ms on a thread-pool thread and only checks the connection; tag data
        /// arrives through TagsReported.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_reader == null)
                return;

            if (!_reader.IsConnected)
            {
                HandleImpinjError("LLRP reader not connected");

                return;
            }
        }

        /// <summary>
        /// Disables the timer before Disconnect, which disables it again and raises Disconnected.
        /// </summary>
        private void HandleImpinjError(String errorMsg)
        {
            timer.Enabled = false;
            Disconnect();
        }
        public event NewTagsDelegate NewTags;
        #region IReader Methods
        public String[] GetTagList(int iAntenna)
        {
            throw new NotImplementedException();
        }

        public int GetAttenuationPercent(int iAntenna)
        {
            throw new NotImplementedException();
        }

        public void SetAttenuationPercent(int iAntenna, int iPercent)
        {
            throw new NotImplementedException();
        }

        public int GetNumAntennas()
        {
            throw new NotImplementedException();
        }

        public string Name { get { return _reader_record.Name; } }


        /// <summary>
        /// ID is nullable on the record; .Value throws InvalidOperationException when it is null.
        /// </summary>
        public long ID { get { return _reader_record.ID.Value; } }

        public string Description { get { return _reader_record.ReaderModel; } }
        public bool ProcessBatchMode { get; }

        private String get_IP_Address()
        {

            return _reader_record.IpAddress;
        }

        public void Connect()
        {
            // Connected is raised after the try block in every case, with false and the exception
            // message when any step fails.
            bool fok = false;
            String strMsg = string.Empty;

            try
            {
                // Handlers are attached on every Connect and detached in Disconnect, so Connect
                // and Disconnect calls need to alternate or handlers run more than once.
                _reader.TagsReported +=_reader_TagsReported;
                _reader.ConnectionLost += _reader_ConnectionLost;
                _reader.KeepaliveReceived += _reader_KeepaliveReceived;
                _reader.ReaderStopped += _reader_ReaderStopped;

                _reader.Connect(get_IP_Address());

                Settings settings = _reader.QueryDefaultSettings();

                // SINGLE or missing gives SingleTarget on session 1; DUAL keeps the SDK defaults
                // unless PHASE mode overrides them below.
                if (_readerSearchMode == null || _readerSearchMode.ToUpper() == READERSEARCHMODEVALSINGLE)
                {
                    settings.SearchMode = SearchMode.SingleTarget;
                    settings.Session = 1;
                }

                // With link monitoring, five missed 5000 ms keepalives mark the link down, which
                // raises ConnectionLost and so Disconnect.
                settings.Keepalives.Enabled = true;
                settings.Keepalives.PeriodInMs = 5000;
                settings.Keepalives.EnableLinkMonitorMode = true;
                settings.Keepalives.LinkDownThreshold = 5;


                // Phase, Doppler, channel and last-seen time are all read by _reader_TagsReported
                // and EstimateVelocity, so these report fields must stay on.
                settings.Report.IncludeAntennaPortNumber = true;
                settings.Report.IncludePhaseAngle = true;
                settings.Report.IncludePeakRssi = true;

                settings.Report.IncludeDopplerFrequency = true;
                settings.Report.IncludeChannel = true;
                settings.Report.IncludeLastSeenTime = true;

                if (_readerMode == READERMODEVALDOPPLER)
                {
                    settings.ReaderMode = ReaderMode.DenseReaderM8;

                } else if (_readerMode == READERMODEVALPHASE)
                {

                    // PHASE mode forces DualTarget on session 2 whatever Search Mode says, and
                    // individual reporting.
                    settings.ReaderMode = ReaderMode.MaxThroughput;

                    settings.SearchMode = SearchMode.DualTarget;
                    settings.Session = 2;

                    settings.TagPopulationEstimate = 32;

                    settings.Report.Mode = ReportMode.Individual;

                }

                _reader.ApplySettings(settings);

                // Set power
                var power = retrieveProperty(READERPOWERNAME);
                // Power is only changed when the setting is present; a non-numeric value falls
                // back to 100.
                if (power != null && power.Length > 0)
                {
                    int p;
                    if (!Int32.TryParse(power, out p))
                    {
                        p = 100;
                    }
                    List<TxPowerTableEntry> txTable = _reader.QueryFeatureSet().TxPowers;
                    // The 1-100 value is scaled to a table index, e.g. 81 entries and p=50 give
                    // 0.81*50=40.5, ceiling 41; p=100 gives 81, clamped to 80, the last entry.
                    double partial = (double)((txTable.Count) / 100.0);

                    int index = Convert.ToInt32(Math.Ceiling(p * partial));
                    if (index >= txTable.Count)
                        index = txTable.Count - 1;


                    double power_dBm = txTable[index].Dbm;
                    // Antenna numbers start at 1, and the settings are applied again after each
                    // antenna's power is set.
                    for (UInt16 i = 1; i <= settings.Antennas.Length; i++)
                    {
                        settings.Antennas.GetAntenna(i).TxPowerInDbm = power_dBm;
                        _reader.ApplySettings(settings);
                    }

                }

                fok = true;
            }
            catch (Exception e)
            {

                fok = false;
                strMsg = e.Message;
            }

            if (Connected != null) Connected(this, fok, strMsg);

        }


        private void _reader_ReaderStopped(ImpinjReader reader, ReaderStoppedEvent e)

        {
            
        }

        private void _reader_KeepaliveReceived(ImpinjReader reader)
        {

        }

        /// <summary>
        /// Disconnect also stops the processor and raises Disconnected.
        /// </summary>
        private void _reader_ConnectionLost(ImpinjReader reader)
        {
            
            Disconnect();

        }
        private void _reader_TagsReported(ImpinjReader reader, TagReport report)
        {

            // lastTag pairs each read with the previous read in the same report; the first read
            // has none, so EstimateVelocity returns the earlier filtered value.
            List<TagObservation> observations = new List<TagObservation>();
            Tag lastTag = null;

            for (int i = 0; i < report.Tags.Count; i++)
            {
                Tag tag = report.Tags[i];
                var epc = tag.Epc.ToHexString();

                TagObservation to = new TagObservation(epc);

                to.AntennaID = tag.AntennaPortNumber;
                to.ReaderID = _reader_record.ID.Value;
                // The cast truncates toward zero, e.g. -55.7 dBm becomes -55.
                to.RSSI = (int)tag.PeakRssiInDbm;
                to.CustomFieldsType = _reader_record.ReaderModel;

                // Doppler data
                double doppler = tag.RfDopplerFrequency;
                // Phase data
                double phase = tag.PhaseAngleInRadians;
                // estimate velocity based on phase angles
                double phaseVelocity = EstimateVelocity(tag, lastTag);
                // Updated before any continue below, so a read that is filtered out still serves
                // as the predecessor of the next one.
                lastTag = tag;

                to.CustomFields.Add(DOPPLERFIELD, doppler);
                to.CustomFields.Add(PHASEFIELD, phase);
                to.CustomFields.Add(PHASEVELOCITYFIELD, phaseVelocity);


                // determine direction
                switch (_readerMode)
                {
                    // Doppler above 1 Hz means In and below -1 Hz means Out; values in between
                    // leave Direction unchanged.
                    case READERMODEVALDOPPLER:
                        // In both directional modes a weak read is dropped entirely, not just left
                        // without a direction.
                        if (to.RSSI < _minRSSI)
                            continue;

                        if (doppler > 1.0)
                        {
                            to.Direction = "In";
                        }
                        else if (doppler < -1.0)
                        {
                            to.Direction = "Out";
                        }
                        break;

                    // phaseVelocity is the smoothed value, so it can carry over from earlier reads
                    // of other tags.
                    case READERMODEVALPHASE:
                        if (to.RSSI < _minRSSI)
                            continue;

                        // Phase velocity within ±0.5 m/s sets no direction.
                        if (phaseVelocity > 0.5)
                        {
                            to.Direction = "In";
                        }
                        else if (phaseVelocity < -0.5)
                        {
                            to.Direction = "Out";
                        }
                        break;


                    // NORMAL or unrecognised modes apply no RSSI cut and set no direction.
                    default:

                        break;
                }

                // Don't add the tag if filtering tags without direction and no direction was obtained
                if (to.Direction == "None" && _filterTagsNoDirectionality)
                {
                    continue;
                }

                // Directional reads bypass the recently-seen check and reach NewTags through the
                // processor's event.
                if (to.Direction != "None")
                {
                    tagDirectionalityProcessor.AddTagRead(to);
                } else
                if (!TagUtils.TagRecentlySeen(_reader_record.ID.Value, to.AntennaID, to.TagID, timeoutInSeconds))
                {
                    // A read without a direction is reported only if the same tag was not seen on
                    // this reader and antenna within timeoutInSeconds.
                    observations.Add(to);
                }

            }

            // All remaining reads of one report are raised together, and nothing is raised when
            // none remain.
            if (NewTags != null && observations.Count > 0)
                NewTags(this, observations.ToArray());
        }

        /// <summary>
        /// Any exception during teardown is swallowed, so Disconnected is raised even when the
        /// reader fails to stop.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                timer.Enabled = false;
                _reader.TagsReported -= _reader_TagsReported;
                _reader.ConnectionLost -= _reader_ConnectionLost;
                _reader.KeepaliveReceived -= _reader_KeepaliveReceived;
                _reader.ReaderStopped -= _reader_ReaderStopped;

                if (_reader.IsConnected)
                {
                    _reader.Stop();
                    _reader.Disconnect();
                }
                tagDirectionalityProcessor.Stop();


            }
            catch (Exception e)
            {

            }

            if (Disconnected != null) Disconnected(this);
        }
        public event ConnectedDelegate Connected;
        public event DisconnectedDelegate Disconnected;



        #endregion
        #region IDevice Methods

        public void StartDeviceDiscovery()
        {
            throw new NotImplementedException();
        }

        public void StopDeviceDiscovery()
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Maps a display name to its DeviceSettings key; an unknown name returns null, and the
        /// when true guards do not change matching.
        /// </summary>
        public string retrieveProperty(string name)
        {
            switch (name)
            {
                case TAGTIMEOUTNAME when true:
                    return extractField(TAGTIMEOUTFIELD);


                case READERMODENAME when true:
                    return extractField(READERMODEFIELD);

                case READERPOWERNAME when true:
                    return extractField(READERPOWERFIELD);

                case READERMINRSSINAME when true:
                    return extractField(READERMINRSSIFIELD);

                case READERSEARCHMODENAME when true:
                    return extractField(READERSEARCHMODEFIELD);

                case TAG_PROCESS_MODE_NAME when true:
                    return extractField(TAG_PROCESS_MODE_FIELDNAME);

                case FILTER_NO_DIRECTION_NAME when true:
                    return extractField(FILTER_NO_DIRECTION_FIELD);


                default:
                    return null;
            }

        }

        /// <summary>
        /// For "ReaderMode=PHASE|ReaderPower=50", extractField("ReaderPower") returns "50"; keys
        /// match case-sensitively, the first match wins, and entries with no '=' or more than one
        /// are skipped. A null DeviceSettings is replaced on the record with an empty string.
        /// </summary>
        private string extractField(string name)
        {
            if (_reader_record.DeviceSettings == null)
                _reader_record.DeviceSettings = String.Empty;

            string[] fields = _reader_record.DeviceSettings.Split('|');
            foreach(var field in fields)
            {
                string[] p = field.Split('=');
                if (p.Length == 2)
                    if (p[0].Equals(name))
                        return p[1];
            }

            return null;

        }

        /// <summary>
        /// Derives a radial velocity in m/s from the phase change between two consecutive reads of
        /// one tag, then folds it into filteredVelocity.
        /// </summary>
        private double EstimateVelocity(Tag tag, Tag lastTag)
        {
            double velocity = 0;

            // Can only calculate if reads are on the same channel and antenna
            if (lastTag != null && tag.ChannelInMhz == lastTag.ChannelInMhz
                && tag.Epc == lastTag.Epc 
                && tag.AntennaPortNumber == lastTag.AntennaPortNumber
                && tag.PeakRssiInDbm > _minRSSI)   // Require a good solid read for this to be valid data
            {
                double lastAngle = RadToDeg(lastTag.PhaseAngleInRadians);
                double angle = RadToDeg(tag.PhaseAngleInRadians);
                var deltaAngle = angle - lastAngle;

                // DateTime ticks are 100 ns, so dividing by 10 gives microseconds.
                double tagLastSeenTime = tag.LastSeenTime.LocalDateTime.Ticks/10; // microseconds
                double lastTagLastSeenTime = lastTag.LastSeenTime.LocalDateTime.Ticks/10; // microseconds
                double deltaLastSeenTime = (tagLastSeenTime - lastTagLastSeenTime);

                // Wrap around
                while (deltaAngle < -180)
                    deltaAngle += 360;
                // Together with the loop above this keeps deltaAngle in [-180, 180], e.g. 350
                // after 10 gives 340, wrapped to -20.
                while (deltaAngle > +180)
                    deltaAngle -= 360;

                // Phase jumps over 90 degrees are ambiguous and leave velocity at 0, so the
                // filtered value is not updated.
                if (Math.Abs(deltaAngle) <= 90)
                {
                    double fSensor = tag.ChannelInMhz * 1e6;     // Converted to Hz
                    double wavelength = (SPEED_OF_LIGHT / fSensor);

                    // A 360 degree change is half a wavelength of distance because the path is
                    // round trip, and 1e6 turns microseconds into seconds. At 915 MHz the
                    // wavelength is about 0.3276 m, so 36 degrees over 10,000 µs gives
                    // 36*0.5*0.3276e6/(360*10000) ≈ 1.64 m/s.
                    velocity = (deltaAngle * 0.5 * wavelength * 1e6) / (360.0 * deltaLastSeenTime);
                }
            }

            if (velocity != 0)
            {
                // Weights the old value 60% and the new 40%, e.g. a filtered 1.0 and a new 2.0
                // give 1.4.
                filteredVelocity = ((6 * filteredVelocity) + (4 * velocity)) / 10;

                if (filteredVelocity > 0.5)
                {
                    Console.WriteLine("EPC : {0} : Velocity {1} : Toward ", tag.Epc, filteredVelocity);
                }
                else if (filteredVelocity < -0.5)
                {
                    Console.WriteLine("EPC : {0} : Velocity {1} : Away ", tag.Epc, filteredVelocity);
                }
            }

            return filteredVelocity;
        }

        private static double RadToDeg(double angle)
        {

            return angle * (180.0 / Math.PI);
        }

        #region IReaderGPO
        /// <summary>
        /// Both GPO methods leave the reader's outputs unchanged.
        /// </summary>
        public void SetGPO1(bool state, int seconds)
        {
 
        }
        public void SetGPO2(bool state, int seconds)
        {
  
        }
        #endregion
    }
}
