using System;
using TellaVio.Entities;

namespace TellaVio.AlarmMonitoringService.Libs
{
    /// <summary>
    /// One queued command sent (or waiting to be sent) to a gateway. The same object is shared by
    /// every gateway a command fans out to, so Success set by one copy is seen by the others.
    /// </summary>
    public class CommandInProgress
    {
        public long CommandID { get; set; }
        public QueuedCommand QueuedCommand { get; set; }
        public DateTime TimeOfIssue { get; set; }
        public bool Success { get; set; }
    }
}
