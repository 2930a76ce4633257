/*
 * Holds a static flag, false at start, that SetRimageMode turns on and IsRimageMode reads; nothing
 * in this class turns it back off.
 */
using System.ServiceModel;


using Seagull.Framework;
using ss = Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
    public class SecurityManagerMode
    {
        // This class is not needed on the service side.
        internal static bool rimageMode = false;

        public static void SetRimageMode()
        {
            rimageMode = true;
        }

        public static bool IsRimageMode()
        {
            return rimageMode;
        }
    }
}
