/*
 * Reads tuning integers from a fixed HKLM key, using an OptionName member's name as the registry
 * value name, then clamps the result into optional bounds and can log what was read and what is
 * used.
 */
using Microsoft.Win32;
using Seagull.Framework.Logging;

namespace Seagull.Framework.Utility
{
    public static class DiagnosticOptions
    {
        private static Log _log = new Log();

        public enum OptionName
        {
            ActiveDirCacheUpdateIntervalInMinutes,
            ActiveDirCacheItemExpireTimeInMinutes,
            ActiveDirCacheItemRemoveTimeInMinutes,
            ActiveDirCacheItemInUseTimeInMinutes,
            GroupMembershipRelationCacheInMinutes,
        };

        // values in registry will expect (root) {Registry.LocalMachine path}
        public const string RegKeyPath = @"SOFTWARE\Seagull Scientific\Common\Preferences"; 

        public static int GetIntValue(OptionName name, int defaultValue, int? minValue = null, int? maxValue = null, bool writeToLog = false)
        {
            object val = null;
            string nameString = name.ToString();
            try
            {
                // A missing key makes OpenSubKey return null, so GetValue throws and the empty
                // catch leaves defaultValue in place.
                using (var diagnosticOptionsKey = Registry.LocalMachine.OpenSubKey(RegKeyPath))
                {
                    val = diagnosticOptionsKey.GetValue(nameString);                    
                }
            }
            catch { } //Eat this exception. We'll provide a default value

            int rVal = defaultValue;

            if (val != null)
            {
                // Values of other kinds, such as strings, also keep defaultValue.
                if (val is uint || val is int)
                {
                    rVal = (int)val;
                }
            }
  
            // Clamping applies to the default as well; with min 5 and max 60, a stored 100 becomes
            // 60 and a stored 0 becomes 5.
            if (minValue != null && rVal < minValue.Value)
            {
                rVal = minValue.Value;
            }

            if (maxValue != null && rVal > maxValue.Value)
            {
                rVal = maxValue.Value;
            }
           
            // Logging happens only when a value was actually found in the registry.
            if (writeToLog && val != null)
            {
                _log.Info(" {0}, read: {1}, use: {2}", nameString, val.ToString(), rVal);
            }
            return rVal;
        }
    }
}
