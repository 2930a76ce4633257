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
    public class TagMovementCount
    {
        /// <summary>
        /// The DataMember Name strings are the stored format. Properties can be renamed freely, but
        /// changing a Name string stops older stored records from deserializing.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "TID")]
        public string TID { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "CID")]
        public long CID { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "LFX")]
        public string LFX { get; set; } //LatestLocationFix in chars. Was PreviousLocationFixHex

        [System.Runtime.Serialization.DataMember(Name = "LFXC")]
        public int LFXC { get; set; } //Count of that latest XFix. In serialized form was Count

        [System.Runtime.Serialization.DataMember(Name = "LLH")]
        public string LLH { get; set; } //LatestLocationHex PreviousLocationHex

        [System.Runtime.Serialization.DataMember(Name = "LLHID")]
        public long? LLHID { get; set; } //LatestLocationHexId PreviousLocationHexId - For cacheing

        /// <summary>
        /// Defaults to one year ago, so a new record looks long past its last movement.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "LMR")]
        public DateTime LMR { get; set; } = DateTime.Now.AddYears(-1); //LastMovementRecord 


        public TagMovementCount(string tagId, long companyId)
        {
            TID = tagId;
            CID = companyId;
        }

        /// <summary>
        /// A parameterless constructor lets a serializer create the object before it sets the
        /// properties.
        /// </summary>
        public TagMovementCount()
        {
        }
    }
}
