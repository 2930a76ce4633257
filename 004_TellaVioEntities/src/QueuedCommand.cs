using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A command waiting to be sent to a V-Tag through its gateway (ReaderID).
    /// </summary>
    public class QueuedCommand : TenantBusEntity
    {
        public string ValleVikID { get; set; }
        public string CommandType { get; set; }
        public string CommandText { get; set; }
        public string Status { get; set; }
        public int? RetryCount { get; set; }
        public DateTimeOffset? LastAttempt { get; set; }
        public DateTimeOffset? Created { get; set; }
        public string Reason { get; set; }
        public long? ReaderID { get; set; }
        public string AmsName { get; set; }

        /// <summary>
        /// One line describing the command, for logs.
        /// </summary>
        public string PrintOut()
        {
            return $"ID:{ID},ValleVikID:{ValleVikID},CommandType:{CommandType},CommandText:{CommandText},Status:{Status},RetryCount:{RetryCount},ReaderID:{ReaderID}";
        }
    }
}
