namespace TellaVio.Plugin
{
    /// <summary>
    /// An action a plug-in assembly adds to alerting actions (AlertingAction.PluginActions). It is
    /// handed the tag observation or alarm indication that raised the alert.
    /// </summary>
    public interface ICustomAction
    {
        string Name { get; }

        void DoAction(object obj);
    }
}
