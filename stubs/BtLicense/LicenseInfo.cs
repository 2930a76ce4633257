// Stand-in for the licence store (native code behind the BtLicense assembly, not in the tree; 016's
// LicenseKeyManaged is its managed edge and cannot be built). There is no store here to read, so every
// Refresh finds the installation not activated: no setting, date or key changes that.
// It returns Seagull.License's own BtEditionLevel, so Seagull.License.csproj compiles this file in.
using Seagull.License;
using Seagull.License.Properties;

namespace BtLicense
{
    public static class BarTenderLicenseInfo
    {
        static BarTenderLicenseInfo()
        {
            Refresh();
        }

        public static bool IsActivated { get; private set; }

        public static BtEditionLevel EditionLevel { get; private set; }

        public static string EditionString { get; private set; }

        public static bool IsOEMEdition { get; private set; }

        public static bool IsAutomationEditionOrBetter
        {
            get { return IsActivated && EditionLevel >= BtEditionLevel.AutomationEdition; }
        }

        /// <summary>
        /// Re-reads the licence. With no store present the installation is not activated, its edition is
        /// unknown and it is no OEM edition.
        /// </summary>
        public static void Refresh()
        {
            IsActivated = false;
            EditionLevel = BtEditionLevel.UnknownEdition;
            IsOEMEdition = false;
            EditionString = GetEditionLevelString(EditionLevel);
        }

        /// <summary>Display name of an edition level, e.g. "Automation Edition".</summary>
        public static string GetEditionLevelString(BtEditionLevel level)
        {
            string name;
            switch (level)
            {
                case BtEditionLevel.FreeEdition: name = Resources.BtEdition_Free; break;
                case BtEditionLevel.StarterEdition: name = Resources.BtEdition_Starter; break;
                case BtEditionLevel.ProfessionalEdition: name = Resources.BtEdition_Pro; break;
                case BtEditionLevel.AutomationEdition: name = Resources.BtEdition_Automation; break;
                case BtEditionLevel.EnterpriseEdition: name = Resources.BtEdition_Enterprise; break;
                default: return Resources.BtEdition_Unknown;
            }
            return string.Format(Resources.BtEdition_FullNameFormatter, name);
        }
    }
}
