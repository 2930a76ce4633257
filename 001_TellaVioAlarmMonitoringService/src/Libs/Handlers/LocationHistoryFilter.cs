namespace TellaVio.AlarmMonitoringService.Libs.Handlers
{
    /// <summary>
    /// Registered by Program as a handler singleton; nothing in the service calls it yet, so it
    /// holds no members.
    /// </summary>
    public class LocationHistoryFilter
    {
    }
}
