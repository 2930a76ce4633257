namespace TellaVio.Repository
{
    /// <summary>
    /// The action names an audit row records for a change.
    /// </summary>
    public class AuditingActivity
    {
        public const string Add = "Add";
        public const string Edit = "Edit";
        public const string Delete = "Delete";
    }
}
