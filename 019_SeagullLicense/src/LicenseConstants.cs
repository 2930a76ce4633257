namespace Seagull.License
{
    public enum MaestroFeature
    {
        PrinterManagement,
        NetworkPrinterView,
        EventSetup,
        Inventory,
        SystemDatabase
    }

    #region SecurityFeature
    public enum SecurityFeature
    {
        ConfigAndEnforcement,
        Logging,
        DigitalSignatures,
        Encryption,
    }
    #endregion SecurityFeature

    #region FeatureId
    public enum FeatureId
    {
        // Special case, marks a feature that is not a trial feature.
        NotTrialFeature = -1,

        //NO LongerApplicable Souite v5 license features
        Scripting = 0,
        Automation = 1,
        CommandLine = 2,
        PasswordProtection = 3,
        PrinterCodeTemplates = 4,
        EncodeRFIDTags = 5,
        ActiveXEnterprise = 6,
        MeasuringDevices = 7,
        EmbeddedRevisionLog = 8,
        EncodeMagneticStripe = 9,
        EncodeSamrtCards = 10,
        PrinterCodeTemplateMerge = 11,

        //Suite v9 these features are no longer use controlled by a tier.
        GlobalDataField = 12,
        UseDatabases = 13,
        Database = 13,//Deprecated
        TableDataInTableObject = 14,
        CreateElectronicDocuments = 15,
        DataEntryForms = 16,         
        DocumentActions = 17,
        DocumentControl = 18,
        ControlLevelActions = 19,
        FormLevelActions = 20,

        //Suite v10 these features are not use controlled by a tier.
        DocumentEncryption = 1000,
        ElectronicRecordsAndSignatures = 1001,
        PrinterFailover = 1002,
        UseOutputVerifiers = 1003,
        UserAndGroupPermissions = 1004,
    }
    #endregion FeatureId

    /// <summary>
    /// The licence's own enums, as ILicense and PKCLicenseInfo name them.
    /// </summary>
    public static class LicenseConstants
    {
        public enum ActivationState
        {
            NotActivated,
            Activated
        }

        /// <summary>Numbered like BtEdition; PKCLicenseInfo.Edition holds one of these as a number.</summary>
        public enum Edition
        {
            Unknown = 0,
            Free = 1,
            Starter = 2,
            Professional = 3,
            Automation = 4,
            Enterprise = 5
        }

        public enum LanguageTier
        {
            International
        }

        public enum LicensedRegion
        {
            Unknown,
            All
        }

        public enum KeyState
        {
            Invalid,
            Valid
        }
    }
}
