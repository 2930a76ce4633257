using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// One add/edit/delete (ChangeEvent) of a record, kept so changes can be synced.
    /// </summary>
    public class ConfigurationChange : BusEntity
    {
        public string ModifiedTable { get; set; }
        public string ChangeEvent { get; set; }
        public long RecordID { get; set; }
        public string MadeBy { get; set; }
        public DateTimeOffset Created { get; set; }
    }
}
