using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A request to print a label for the record RecordID of table TableName (Asset, Location or Employee).
    /// </summary>
    public class PrintJob : TenantBusEntity
    {
        public long RecordID { get; set; }
        public string TableName { get; set; }
        public long TemplateID { get; set; }
        public string GeneratedRfid { get; set; }
        public bool? Completed { get; set; } = false;
        public string Message { get; set; }
        public string UseWithService { get; set; }
        public DateTimeOffset? Created { get; set; }
    }
}
