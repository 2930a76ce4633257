using System;
using System.Collections.Generic;

namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// One sighting of a tag by a reader or gateway. Received is the local time the observation was
    /// made; CustomFields carries reader-specific values (for example Impinj doppler and phase),
    /// named by CustomFieldsType.
    /// </summary>
    public class TagObservation
    {
        public TagObservation()
        {
        }

        public TagObservation(string tagId)
        {
            TagID = tagId;
        }

        public string TagID { get; set; }
        public long? ReaderID { get; set; }
        public int AntennaID { get; set; }
        public int RSSI { get; set; }
        public string Direction { get; set; }
        public DateTimeOffset Received { get; set; } = DateTimeOffset.Now;
        public Dictionary<string, object> CustomFields { get; set; } = new Dictionary<string, object>();
        public string CustomFieldsType { get; set; }
        public long? CompanyID { get; set; }
        public string PositionReportingMode { get; set; }
        public string PositionType { get; set; }
        public int SequenceNumber { get; set; }
        public string NearestFixed { get; set; }
        public string ValleVikType { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public int? Z { get; set; }

        /// <summary>
        /// True when the observation names a nearest fixed tag.
        /// </summary>
        public bool NearestFixedSet()
        {
            return !string.IsNullOrEmpty(NearestFixed);
        }
    }
}
