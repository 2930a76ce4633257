namespace Seagull.License
{
    /// <summary>How a program may run under the current licence (see Licensing.GetApplicationVisibility).</summary>
    public enum ApplicationVisiblity
    {
        Visible,
        Hidden,
        DocumentModificationsAllowed
    }
}
