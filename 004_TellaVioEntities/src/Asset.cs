/*
 * Describes one tracked asset as a flat record: identity and RFID tag, check-in and disposal
 * state, maintenance dates, the custom field slots, V-Tag position and box, GPS fix, battery, and
 * keys to its location, reader, alerting action and file. Every date is a DateTimeOffset, so times
 * keep their offset. Every value-type field is nullable, so unknown values stay null rather than
 * becoming 0 or false. The class only holds data, and no field is computed here.
 */
using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// Text1-20, Date1-5 and ListValue1-5 are the custom fields; CustomField names their labels. LocationName comes from the v_asset view.
    /// </summary>
    public class Asset : TenantBusEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string RfidTag { get; set; }
        public string AssetType { get; set; }
        public string DepartmentCode { get; set; }
        public int? MaxUnseenTime { get; set; }
        public bool? UnseenNotified { get; set; }
        public string LastObservedLocation { get; set; }
        public DateTimeOffset? LastObservedTime { get; set; }
        public string CheckinStatus { get; set; }
        public string CheckedOutTo { get; set; }
        public string AdditionalInformation { get; set; }
        public string DisposalStatus { get; set; }
        public string DisposalMethod { get; set; }
        public DateTimeOffset? DisposalDate { get; set; }
        public string DisposalDestination { get; set; }
        public DateTimeOffset? MaintenanceStartDate { get; set; }
        public DateTimeOffset? MaintenanceSingleDate { get; set; }
        public DateTimeOffset? NextMaintenance { get; set; }
        public DateTimeOffset? LastMaintenance { get; set; }
        /// <summary>
        /// Date1-5, ListValue1-5 and Text1-20 keep the same names and types in Audit, so an audit
        /// copy can take them field by field.
        /// </summary>
        public DateTimeOffset? Date1 { get; set; }
        public DateTimeOffset? Date2 { get; set; }
        public DateTimeOffset? Date3 { get; set; }
        public DateTimeOffset? Date4 { get; set; }
        public DateTimeOffset? Date5 { get; set; }
        public string ListValue1 { get; set; }
        public string ListValue2 { get; set; }
        public string ListValue3 { get; set; }
        public string ListValue4 { get; set; }
        public string ListValue5 { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public string Text5 { get; set; }
        public string Text6 { get; set; }
        public string Text7 { get; set; }
        public string Text8 { get; set; }
        public string Text9 { get; set; }
        public string Text10 { get; set; }
        public string Text11 { get; set; }
        public string Text12 { get; set; }
        public string Text13 { get; set; }
        public string Text14 { get; set; }
        public string Text15 { get; set; }
        public string Text16 { get; set; }
        public string Text17 { get; set; }
        public string Text18 { get; set; }
        public string Text19 { get; set; }
        public string Text20 { get; set; }
        public string MaintenanceMethod { get; set; }
        /// <summary>
        /// AssetParentID and AssetChildCount are separate fields. Nothing here keeps the count in
        /// step with the assets that name this one as their parent.
        /// </summary>
        public long? AssetParentID { get; set; }
        public int? AssetChildCount { get; set; }
        public int? MaintenanceIntervalMonths { get; set; }
        public string ValleVikGpsDeviceID { get; set; }
        public string ValleVikGpsAppKey { get; set; }
        public bool? DeviceRegistered { get; set; }
        /// <summary>
        /// ValleVikX and ValleVikY are doubles but ValleVikZ is an int. This is the same split as
        /// X, Y and Z in FixedValleVik and TagObservation, so values copy across without
        /// conversion.
        /// </summary>
        public string ValleVikID { get; set; }
        public double? ValleVikX { get; set; }
        public double? ValleVikY { get; set; }
        public int? ValleVikZ { get; set; }
        public string ValleVikPositionType { get; set; }
        public string ValleVikAccelSensor { get; set; }
        /// <summary>
        /// The box fields give a rectangle as X, Y, width and height, and each of them is nullable
        /// on its own.
        /// </summary>
        public double? ValleVikBoxX { get; set; }
        public double? ValleVikBoxY { get; set; }
        public double? ValleVikBoxWidth { get; set; }
        public double? ValleVikBoxHeight { get; set; }
        public string ValleVikAlgorithmType { get; set; }
        public DateTimeOffset? ValleVikLastSeen { get; set; }
        public DateTimeOffset? ValleVikLastMoved { get; set; }
        public double? BatteryLevel { get; set; }
        /// <summary>
        /// A string, like TagObservation.NearestFixed, rather than a numeric key.
        /// </summary>
        public string NearestFixed { get; set; }
        /// <summary>
        /// Latitude and Longitude are doubles, kept alongside the satellite count, fix time,
        /// accuracy and missed-fix count.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public int? NumberOfSatellites { get; set; }
        public DateTimeOffset? LastGpsFix { get; set; }
        public string ValleVikType { get; set; }
        public double? GpsAccuracy { get; set; }
        public string ParentValleVik { get; set; }
        public int? MissedSatelliteFixes { get; set; }
        /// <summary>
        /// The ID fields from here down are all nullable, so an asset can exist with no location,
        /// reader, alerting action or file.
        /// </summary>
        public long? LocationID { get; set; }
        public string LocationName { get; set; }
        public long? SensorReadingHistoryID { get; set; }
        public long? AlertingActionID { get; set; }
        public long? SensorStatsHistoryID { get; set; }
        public long? ReaderID { get; set; }
        public long? FileDataID { get; set; }
        public DateTimeOffset? LastInventoried { get; set; }
    }
}
