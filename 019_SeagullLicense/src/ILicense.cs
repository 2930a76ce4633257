using System;
using Seagull.License;

namespace Seagull.License
{
    /// <remarks>
    /// This collection of enums is used in conjunction with elements of <see cref="LicenseConstants"/> to generate an array that maps BarTender licensing features
    /// to the specific <see cref="LicenseConstants.Edition"/> that introduced that feature.
    /// </remarks>
    public enum BtEditionLevel
    {
        UnknownEdition = -1,
        FreeEdition = 200,
        StarterEdition = 210,
        ProfessionalEdition = 400,
        AutomationEdition = 600,
        EnterpriseEdition = 800,

    }

    /// <summary>
    /// These are the BarTender Editions this software was built to work with.
    /// </summary>
    public enum BtEdition
    {
        UnknownEdition = 0,
        FreeEdition = 1,
        StarterEdition = 2,
        ProfessionalEdition = 3,
        AutomationEdition = 4,
        EnterpriseEdition = 5
    }
    
    public interface ILicense
    {
        LicenseConstants.ActivationState ActivationState { get; }
        Int32 GracePeriodDaysRemaining { get; }
        bool HasEnteredGracePeriod { get; }

        LicenseConstants.Edition Edition { get; }
        String EditionString { get; }

        DateTime? MaintenanceExpirationDate { get; }
        DateTime? LicenseExpirationDate { get; }

        LicenseConstants.LanguageTier LanguageTier { get; }
        LicenseConstants.LicensedRegion LicensedRegion { get; }
        Int32 LicensedPrinters { get; }

        LicenseConstants.KeyState KeyState { get; }

        bool IsValid { get; }
        bool IsNotForResale { get; }
        bool IsNodeLockedLicense { get; }
        bool IsActivationRequired { get; }

        string SerialNumber { get; }
        string TrialNumber { get; }
        string SuiteVersion { get; }
        string SuiteBuild { get; }
    }
}
