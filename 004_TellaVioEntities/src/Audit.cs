/*
 * Records one audited action as a flat row: when it happened, who did it, what the action was, and
 * the record type and record it touched. These are followed by the asset's identifying fields and
 * its custom field slots. Those asset fields carry the same names and types as in Asset, which
 * lets them be filled name by name.
 */
using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// One audited change to a record; the asset fields hold a copy of the asset as it was written.
    /// </summary>
    public class Audit : TenantBusEntity
    {
        /// <summary>
        /// Not nullable, unlike LastObservedTime below, so every audit row has a time, which is
        /// DateTimeOffset.MinValue if it is never set.
        /// </summary>
        public DateTimeOffset EventTime { get; set; }
        public string Username { get; set; }
        public string Action { get; set; }
        public string RecordType { get; set; }
        /// <summary>
        /// A string here, while ConfigurationChange and PrintJob hold RecordID as a long, so a
        /// numeric ID has to be turned into text before it is stored here.
        /// </summary>
        public string RecordID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string RfidTag { get; set; }
        public string ValleVikID { get; set; }
        public string ValleVikGpsDeviceID { get; set; }
        public string AssetType { get; set; }
        public string DepartmentCode { get; set; }
        public string LastObservedLocation { get; set; }
        public DateTimeOffset? LastObservedTime { get; set; }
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
    }
}
