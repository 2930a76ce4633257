using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// AssetName and AssetDescription are read from the joined asset, not stored with the row.
    /// </summary>
    public class MaintenanceHistory : TenantBusEntity
    {
        public DateTimeOffset? WhenPerformed { get; set; }
        public string ActionPerformed { get; set; }
        public string Notes { get; set; }
        public string PerformedBy { get; set; }
        public long AssetID { get; set; }
        public bool? RegularMaintenance { get; set; }
        public string AssetName { get; set; }
        public string AssetDescription { get; set; }
    }
}
