/*
 * Stores and returns the chosen reader name through the application's user settings, so the choice
 * survives restarts; any exception from saving is silently ignored.
 */
using System;
using TellaVio.RADS.Properties;

namespace TellaVio.RADS.Models
{
    public class ResourceModel : IResourceModel
    {
        public string GetSavedReaderName()
        {
            return Settings.Default.SelectedReaderName;
        }

        public void SetSavedReaderName(string value)
        {
            try
            {
                Settings.Default.SelectedReaderName = value;
                Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }
    }
}
