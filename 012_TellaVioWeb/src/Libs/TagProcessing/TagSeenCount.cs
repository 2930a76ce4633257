using System;

namespace TellaVio.Web.Libs.TagProcessing
{
    /// <summary>
    /// TagProcess stores persistent state to redis. However serialization is fragile and moving
    /// functions or changing member names interferes with the ability to deserialize old stored versions.
    /// Therefore all member names are marked with attributes so the wire format never changes going forward. Another
    /// service uses the same wire format and this keeps the two in sync.
    /// </summary>
    [System.Serializable]
    public class TagSeenCount
    {
        [System.Runtime.Serialization.DataMember(Name = "TID")]
        public string TagID { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "CID")]
        public long CompanyID { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "LV")]
        public string LastValue { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "LSV")]
        public string LastSaveValue { get; set; }

        /*
         * JSON.NET requires the data members to have distinct names. The other service's expected name
         * for this value was "Count", hence the shortened data member name.
         */
        [System.Runtime.Serialization.DataMember(Name = "C")]
        public int Count { get; set; } = 1;  //was the count of the last x values

        /// <summary>
        /// Reads the four colon-separated parts written by ToString: value, count, last-save ticks
        /// and last-seen ticks. Any other part count throws, so a LastValue that contains ':'
        /// cannot round-trip. Non-numeric parts throw FormatException.
        /// </summary>
        public static TagSeenCount Parse(string tagId, string fromStr)
        {
            //We stored something like this.. LastValue + ":" + Count + ":" + LastSaveTime.Ticks + ":" + LastSeen.Ticks
            var splitString = fromStr.Split(":");

            if (splitString.Length != 4)
            {
                throw new Exception("BatchTagMovementCount.Parse: Could not parse string " + fromStr);
            }

            var Count = Convert.ToInt32(splitString[1]);
            var lastSaveTimeTicks = Convert.ToInt64(splitString[2]);
            var lastSeenTicks = Convert.ToInt64(splitString[3]);

            var LastSaveTime = new DateTime(lastSaveTimeTicks);
            var LastSeen = new DateTime(lastSeenTicks);

            var stats = new TagSeenCount()
            {
                LastValue = splitString[0],
                Count = Count,
                LastSaveTime = LastSaveTime,
                LastSeen = LastSeen,
                TagID = tagId
            };

            return stats;
        }

        [System.Runtime.Serialization.DataMember(Name = "T1")]
        public DateTime LastSaveTime { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "T2")]
        public DateTime LastSeen { get; set; }


        public TagSeenCount(string tagId, long companyId)
        {
            TagID = tagId;
            CompanyID = companyId;
            LastSaveTime = DateTime.Now.AddYears(-1);  //So we'll trigger immediate save.
            LastSeen = DateTime.Now;
        }

        public TagSeenCount()
        {
        }

        /// <summary>
        /// Ticks keep full precision but lose DateTimeKind, so parsed times come back as
        /// Unspecified.
        /// </summary>
        public override string ToString()
        {
            return LastValue + ":" + Count + ":" + LastSaveTime.Ticks + ":" + LastSeen.Ticks;
        }
    }
}
