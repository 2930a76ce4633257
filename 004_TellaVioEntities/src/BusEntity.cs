using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// Base of every stored entity: its key and who changed it last, and when. ID is null until the
    /// row has been inserted.
    /// </summary>
    public class BusEntity
    {
        public long? ID { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public string LastModifiedBy { get; set; }
    }
}
