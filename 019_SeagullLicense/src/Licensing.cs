namespace Seagull.License
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using BtLicense;
    using Edition;
    using Security;
    using Seagull.Framework.AppManager;
    using Properties;

    public static class Licensing
    {        
        #region Private Member Variables
        
        /// <summary>
        /// Each entry gives the minimum edition, as a number, needed for the feature, plus its
        /// display name and descriptions. Ids with no entry are treated as available to every
        /// activated edition.
        /// </summary>
        private static readonly Dictionary<FeatureId, FeatureInfo> TrialFeaturesMap =
            new Dictionary<FeatureId, FeatureInfo>
                {
                    {
                        FeatureId.MeasuringDevices, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition,
                                                        Resources.IDS_FEATURE_MEASURING_DEVICES, 
                                                        Resources.IDS_FEATURE_DESC_MEASURING_DEVICES,
                                                        Resources.IDS_FEATURE_LONG_DESC_MEASURING_DEVICES, true)
                        },
                    {
                        FeatureId.EmbeddedRevisionLog, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_EMBEDDED_REVISION_LOG,
                                                        Resources.IDS_FEATURE_DESC_EMBEDDED_REVISION_LOG, 
                                                        Resources.IDS_FEATURE_LONG_DESC_EMBEDDED_REVISION_LOG, true)
                        },
                    {
                        FeatureId.CreateElectronicDocuments, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_ELECTRONIC_DOCUMENTS,
                                                        Resources.IDS_FEATURE_DESC_ELECTRONIC_DOCUMENTS, 
                                                        Resources.IDS_FEATURE_LONG_DESC_ELECTRONIC_DOCUMENTS, false)
                        },
                    {
                        FeatureId.DataEntryForms, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_DATA_ENTRY_FORMS,
                                                        Resources.IDS_FEATURE_DESC_DATA_ENTRY_FORMS, 
                                                        Resources.IDS_FEATURE_LONG_DESC_DATA_ENTRY_FORMS, true)
                        },
                    {
                        FeatureId.PasswordProtection, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition,
                                                        Resources.IDS_FEATURE_PASSWORD, 
                                                        Resources.IDS_FEATURE_DESC_PASSWORD,
                                                        Resources.IDS_FEATURE_LONG_DESC_PASSWORD, true)
                        },
                    {
                        FeatureId.GlobalDataField, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition,
                                                        Resources.IDS_FEATURE_GLOBAL_DATA_FIELD, 
                                                        Resources.IDS_FEATURE_DESC_GLOBAL_DATA_FIELD,
                                                        Resources.IDS_FEATURE_LONG_DESC_GLOBAL_DATA_FIELD, true)
                        },
                    {
                        FeatureId.EncodeMagneticStripe, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition,
                                                        Resources.IDS_FEATURE_MAGNETIC_STRIPE, 
                                                        Resources.IDS_FEATURE_DESC_MAGNETIC_STRIPE,
                                                        Resources.IDS_FEATURE_LONG_DESC_MAGNETIC_STRIPE, false)
                        },
                    {
                        FeatureId.EncodeRFIDTags, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_RFID, 
                                                        Resources.IDS_FEATURE_DESC_RFID, 
                                                        Resources.IDS_FEATURE_DESC_RFID, false)
                        },
                    {
                        FeatureId.Scripting, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition,
                                                        Resources.IDS_FEATURE_SCRIPTING, 
                                                        Resources.IDS_FEATURE_DESC_SCRIPTING,
                                                        Resources.IDS_FEATURE_LONG_DESC_SCRIPTING, true)
                        },
                    {
                        FeatureId.EncodeSamrtCards, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition,
                                                        Resources.IDS_FEATURE_SMARTCARD_ENCODER,
                                                        Resources.IDS_FEATURE_DESC_SMARTCARD_ENCODER,
                                                        Resources.IDS_FEATURE_LONG_DESC_SMARTCARD_ENCODER, false)
                        },
                    {
                        FeatureId.UseDatabases, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_DATABASE,
                                                        Resources.IDS_FEATURE_DESC_DATABASE, 
                                                        Resources.IDS_FEATURE_LONG_DESC_DATABASE, true)
                        },
                    {
                        FeatureId.UserAndGroupPermissions, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_USER_AND_GROUP_PERMISSIONS,
                                                        Resources.IDS_FEATURE_DESC_USER_AND_GROUP_PERMISSIONS, 
                                                        Resources.IDS_FEATURE_LONG_DESC_USER_AND_GROUP_PERMISSIONS, false)
                        },
                    {
                        FeatureId.TableDataInTableObject, new FeatureInfo(
                                                        (int) BtEditionLevel.ProfessionalEdition, 
                                                        Resources.IDS_FEATURE_TABLE_DATA_IN_TABLE_OBJECT,
                                                        Resources.IDS_FEATURE_DESC_TABLE_DATA_IN_TABLE_OBJECT, 
                                                        Resources.IDS_FEATURE_LONG_DESC_TABLE_DATA_IN_TABLE_OBJECT, true)
                        },
                    {
                        FeatureId.ActiveXEnterprise, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition,
                                                        Resources.IDS_FEATURE_ACTIVEX_ENTERPRISE, 
                                                        Resources.IDS_FEATURE_DESC_ACTIVEX_ENTERPRISE,
                                                        Resources.IDS_FEATURE_LONG_DESC_ACTIVEX_ENTERPRISE, true)
                        },
                    {
                        FeatureId.ControlLevelActions, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition, 
                                                        Resources.IDS_FEATURE_CONTROL_LEVEL_ACTIONS,
                                                        Resources.IDS_FEATURE_DESC_CONTROL_LEVEL_ACTIONS, 
                                                        Resources.IDS_FEATURE_LONG_DESC_CONTROL_LEVEL_ACTIONS, false)
                        },
                    {
                        FeatureId.FormLevelActions, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition,
                                                        Resources.IDS_FEATURE_FORM_LEVEL_ACTIONS, 
                                                        Resources.IDS_FEATURE_DESC_FORM_LEVEL_ACTIONS,
                                                        Resources.IDS_FEATURE_LONG_DESC_FORM_LEVEL_ACTIONS, false)
                        },
                    {
                        FeatureId.Automation, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition,
                                                        Resources.IDS_FEATURE_AUTOMATION, 
                                                        Resources.IDS_FEATURE_DESC_AUTOMATION,
                                                        Resources.IDS_FEATURE_LONG_DESC_AUTOMATION, true)
                        },
                    {
                        FeatureId.CommandLine, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition, 
                                                        Resources.IDS_FEATURE_COMMAND_LINE,
                                                        Resources.IDS_FEATURE_DESC_COMMAND_LINE, 
                                                        Resources.IDS_FEATURE_LONG_DESC_COMMAND_LINE, true)
                        },
                    {
                        FeatureId.DocumentActions, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition, 
                                                        Resources.IDS_FEATURE_DOCUMENT_ACTION,
                                                        Resources.IDS_FEATURE_DESC_DOCUMENT_ACTION, 
                                                        Resources.IDS_FEATURE_LONG_DESC_DOCUMENT_ACTION, false)
                        },
                    {
                        FeatureId.PrinterCodeTemplateMerge, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition, string.Empty, 
                                                        string.Empty, string.Empty, true)
                        },
                    {
                        FeatureId.PrinterCodeTemplates, new FeatureInfo(
                                                        (int) BtEditionLevel.AutomationEdition,
                                                        Resources.IDS_FEATURE_PRINTER_CODE_TEMPLATE, 
                                                        Resources.IDS_FEATURE_DESC_PRINTER_CODE_TEMPLATE,
                                                        Resources.IDS_FEATURE_LONG_DESC_PRINTER_CODE_TEMPLATE, true)
                        },
                    {
                        FeatureId.DocumentControl, new FeatureInfo(
                                                        (int) BtEditionLevel.EnterpriseEdition, 
                                                        Resources.IDS_FEATURE_DOCUMENT_CONTROL,
                                                        Resources.IDS_FEATURE_DESC_DOCUMENT_CONTROL, 
                                                        Resources.IDS_FEATURE_LONG_DESC_DOCUMENT_CONTROL, false)
                        },
                    {
                        FeatureId.ElectronicRecordsAndSignatures, new FeatureInfo(
                                                        (int) BtEditionLevel.EnterpriseEdition, 
                                                        Resources.IDS_FEATURE_ELECTRONIC_RECORDS_AND_SIGNATURES,
                                                        Resources.IDS_FEATURE_DESC_ELECTRONIC_RECORDS_AND_SIGNATURES, 
                                                        Resources.IDS_FEATURE_LONG_DESC_ELECTRONIC_RECORDS_AND_SIGNATURES, false)
                        },
                    {
                        FeatureId.DocumentEncryption, new FeatureInfo(
                                                        (int) BtEditionLevel.EnterpriseEdition, 
                                                        Resources.IDS_FEATURE_DOCUMENT_ENCRYPTION,
                                                        Resources.IDS_FEATURE_DESC_DOCUMENT_ENCRYPTION, 
                                                        Resources.IDS_FEATURE_LONG_DESC_DOCUMENT_ENCRYPTION, true)
                        },
                    {
                        FeatureId.PrinterFailover, new FeatureInfo(
                                                        (int) BtEditionLevel.EnterpriseEdition, 
                                                        Resources.IDS_FEATURE_PRINTER_FAILOVER,
                                                        Resources.IDS_FEATURE_DESC_PRINTER_FAILOVER, 
                                                        Resources.IDS_FEATURE_LONG_DESC_PRINTER_FAILOVER, false)
                        },
                        {
                        FeatureId.UseOutputVerifiers, new FeatureInfo(
                                                        (int) BtEditionLevel.EnterpriseEdition, 
                                                        Resources.IDS_FEATURE_USE_OUTPUT_VERIFIERS,
                                                        Resources.IDS_FEATURE_DESC_USE_OUTPUT_VERIFIERS, 
                                                        Resources.IDS_FEATURE_LONG_DESC_USE_OUTPUT_VERIFIERS, false)
                        }
                };
        #endregion

        static Licensing()
        {          
            // Reading the licence in the static constructor means the first touch of any Licensing
            // member synchronises with the licence store before the lookup tables are used.
            Refresh();
        }
        /// <summary>
        /// The BarTenderEditions enum identifies the various bit patterns for the binary system of flags 
        /// needed to be passed as the HighestEdition and LowestEdition in the application installation data.
        /// 
        /// The format of the EditionLevel string is "FrE,StE,ProE,AutE,EntE"
        /// Each position holds a bit which is either 1 or 0.
        /// "00000" represents no editions installed that the application can run under.
        /// "11111" represents that all editions are possible and the application must itself check the edition running.
        /// "01100" represents that only Starter and Professional Editions are possible and nothing else.
        /// 
        /// This does not mean that the user CANNOT upgrade to an Automation Edition of BarTender, it merely states
        /// that the installed software that needs the license information cannot possibly run on Automation Edition 
        /// and the Lowest Edition that the software can run is Starter Edition.
        /// 
        /// Professional Edition can run under Automation Edition.
        /// 
        /// </summary>
        #region BarTender EditionLevels
        [Flags]
        public enum BarTenderEditions
        {
            None = 0, // No Edition Speicified
            /// <summary>
            /// The two reserved bits sit below FreeEdition and are not part of Any.
            /// </summary>
            Reserved1 = 1,
            Reserved2 = 2,            
            FreeEdition = 4,
            StarterEdition = 8,
            ProfessionalEdition = 16,
            AutomationEdition = 32,
            EnterpriseEdition = 64,
            /// <summary>
            /// Any is the sum 4 + 8 + 16 + 32 + 64 = 124, so it covers the five real editions and
            /// leaves out both reserved bits.
            /// </summary>
            Any = 124,
        };
        #endregion

        #region Public Static Members

        /// <summary>
        /// Authoritative information about licensed Edition. This is a value,
        /// which will be updated in Refresh(). Thus, client code can use it
        /// outside using(...)
        /// </summary>
        public static BtEditionLevel EditionLevel
        {
            // This reads BarTenderLicenseInfo on every access and holds no copy, so it reflects
            // the last Refresh.
            get { return BarTenderLicenseInfo.EditionLevel; }
        }

        /// <summary>
        /// Sync with SLM to determine the current license
        /// </summary>
        public static void Refresh()
        {
            BarTenderLicenseInfo.Refresh();
        }

        /// <summary>
        /// Returns whether or not the requested SecurityFeature is licensed under the
        /// current edition of BarTender and which SubFeatures, if any, are licensed as well
        /// </summary>
        /// <param name="requestedFeature">
        /// A member of the Feature enumeration.
        /// </param>
        /// <returns>True if the feature is licensed, false otherwise</returns>
        public static bool IsFeatureLicensed(SecurityFeature requestedFeature)
        {
            // An unactivated licence denies every feature, whatever edition value is stored.
            if (!BarTenderLicenseInfo.IsActivated)
            {
                return false;
            }

            switch (requestedFeature)
            {
                case SecurityFeature.ConfigAndEnforcement:
                case SecurityFeature.Logging:
                case SecurityFeature.DigitalSignatures:
                case SecurityFeature.Encryption:
                    // Starter is the lowest edition that passes; Free does not.
                    return (Int32)EditionLevel >= (Int32)BtEditionLevel.StarterEdition; // must be either starter, pro, auto or enterprise
                // Any SecurityFeature not listed above is refused rather than allowed.
                default: // has to be a Feature defined, but we missed it.
                    return false;
            }
        }

        /// <summary>
        /// Returns whether or not the requested Maestro feature is licensed under the current edition of
        /// BarTender.
        /// </summary>
        /// <param name="requestedFeature">A MaestroFeature enumeration member</param>
        /// <returns>True if the Maestro sub feature is licensed, false otherwise</returns>
        public static bool IsFeatureLicensed(MaestroFeature requestedFeature)
        {
            // Activation is checked first here too, so the edition test below applies only to an
            // activated licence.
            if (!BarTenderLicenseInfo.IsActivated)
            {
                return false;
            }

            switch (requestedFeature)
            {
                case MaestroFeature.PrinterManagement:
                case MaestroFeature.NetworkPrinterView:
                case MaestroFeature.EventSetup:
                case MaestroFeature.Inventory:
                case MaestroFeature.SystemDatabase:
                    // Only an exact match with Enterprise passes; no lower edition qualifies for
                    // these Maestro features.
                    return (EditionLevel == BtEditionLevel.EnterpriseEdition);
                // Unlisted Maestro features are refused.
                default: // has to be a mis-defined Feature.
                    return false;
            }
        }

        /// <summary>
        /// Used by Config to determine if the edition of BarTender currently
        /// affected supports any security features
        /// </summary>
        /// <returns>True if sure is possible regardless of subfeatures, false otherwise</returns>
        public static bool EditionSupportsSecurity()
        {
            // The comparison is strict, so Professional itself does not support security; only
            // editions numbered above it do.
            return (Int32)EditionLevel > (Int32)BtEditionLevel.ProfessionalEdition;
        }

        /// <summary>
        /// Returns whether or not the requested feature is licensed under the
        /// current edition of BarTender. 
        /// Separated for better readability.
        /// </summary>
        /// <param name="featureId">
        /// A member of the SubFeature enumeration.
        /// </param>
        /// <returns>True if the feature is licensed, false otherwise</returns>
        public static bool IsFeatureLicensed(FeatureId featureId)
        {
            // Without activation even features that are missing from the map are refused, which
            // differs from the "not listed means licensed" rule below.
            if (!BarTenderLicenseInfo.IsActivated)
            {
                return false;
            }
            // most requirements are **Professional** and up
            // here, enterprise always wins. In all other cases exludes Starter and Free

            FeatureInfo info;
            // Enterprise or higher grants everything without a lookup. Below that, a feature with
            // no entry in TrialFeaturesMap counts as licensed, and a listed one needs the numeric
            // edition to reach its Level. Adding an id to the map therefore restricts it; leaving
            // it out keeps it open to every activated edition.
            return (BarTenderLicenseInfo.EditionLevel >= BtEditionLevel.EnterpriseEdition ||
                    !TrialFeaturesMap.TryGetValue(featureId, out info) ||
                     (int)BarTenderLicenseInfo.EditionLevel >= info.Level);
        }

        /// <summary>
        /// This method compiles a FeatureInfo list for "document features"
        /// the subset corresponds to "database-driven features"
        /// that should be stupped when running in trial mode
        /// </summary>
        /// <param name="featureList">The custom list of features according to some criterion</param>
        /// <param name="documentFeatureInfoList">L1: reurn value</param>
        public static void CompileFeatureInfoList(List<FeatureId> featureList,
            out List<FeatureInfo> documentFeatureInfoList, out List<FeatureInfo> administrationConsoleFeatureInfoList)
        {
            documentFeatureInfoList = new List<FeatureInfo>();
            administrationConsoleFeatureInfoList = new List<FeatureInfo>();

            // Duplicate or unknown ids in the input are tolerated. Unknown ids produce nothing,
            // and repeated ones are collapsed after the loop.
            foreach (FeatureId id in featureList)
            {
                FeatureInfo info;
                if (TrialFeaturesMap.TryGetValue(id, out info))
                {
                    if (IsAdministrationConsoleFeature(id))
                    {
                        administrationConsoleFeatureInfoList.Add(info);
                    }
                    else
                    {
                        documentFeatureInfoList.Add(info);
                    }
                }
            }

            // Ids that are not in the map were dropped above. Distinct then removes duplicates
            // using FeatureInfo's own equality, and the result is sorted by Name. The entry for
            // PrinterCodeTemplateMerge has an empty Name, so it sorts first when present.
            documentFeatureInfoList = documentFeatureInfoList.Distinct().OrderBy(x => x.Name).ToList();
            administrationConsoleFeatureInfoList = administrationConsoleFeatureInfoList.Distinct().OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        ///  This method compiles a FeatureInfo list for everything else
        /// </summary>
        /// <param name="featureList"></param>
        /// <returns></returns>
        public static List<FeatureInfo> CompileFeatureInfoList(List<FeatureId> featureList)
        {
            var infos = new List<FeatureInfo>();

            foreach (FeatureId id in featureList)
            {
                FeatureInfo info;
                if (TrialFeaturesMap.TryGetValue(id, out info))
                {
                    infos.Add(info);
                }
            }
            // The output holds the same filtering, de-duplication and Name ordering as the
            // two-list overload, without the admin/document split.
            return infos.Distinct().OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Helper to be used in code. Not used anywhere in this class. The client decides.
        /// Tries to find an entry in a ic dictionary.
        /// </summary>
        /// <param name="featureId">Key</param>
        /// <param name="info">value <= L</param>
        /// <returns></returns>
        public static bool LookupFeature(FeatureId featureId, out FeatureInfo info)
        {
            // This returns false and a null info for ids with no map entry; callers must not treat
            // that as "unlicensed", since IsFeatureLicensed treats those ids as licensed.
            return TrialFeaturesMap.TryGetValue(featureId, out info);
        }
        #endregion

        /// <summary>
        /// Presents an Unlicensed Feature dialog and returns true if that feature is
        /// licensed
        /// </summary>
        /// <param name="id">Feature Id</param>
        /// <param name="buttons">What buttons you want</param>
        /// <param name="useInternalBoostrapper">do not use it</param>
        /// <param name="parentHWND">The parent window handle</param>
        /// <returns></returns>
        public static bool ShowUnlicensedFeatureWarning(FeatureId id, ButtonType buttons = ButtonType.ContinueCancel, 
            bool useInternalBoostrapper = false, IntPtr parantHWND = new IntPtr())
        {
            // When the feature is licensed, no dialog is shown and the result is always true.
            if (!IsFeatureLicensed(id))
            {
                ButtonType result =
                    UnlicensedFeatureWarningViewModel.ShowDialog(parantHWND, id, BarTenderLicenseInfo.EditionString, null, buttons, useInternalBoostrapper);

                // Any result other than Cancel or No counts as consent to continue, including
                // buttons added later to ButtonType.
                return !(result == ButtonType.Cancel || result == ButtonType.No);
            }

            return true;
        }

        public static bool ShowEditionRequirementDialog(List<FeatureId> featureIdList, 
                                                        ButtonType buttons,
                                                        ref bool stopUsingUnlicensedDocumentFeatures,
                                                        ref bool stopUsingUnlicensedAdministrationFeatures,
                                                        bool useInternalBoostrapper = false,
                                                        IntPtr parantHWND = new IntPtr(), bool isPrinting = false)
        {
            // The licence is re-read before the dialog so the edition level and edition string
            // passed to it are current.
            Refresh();
            List<FeatureInfo> administrationConsoleFeatureInfoList;
            List<FeatureInfo> documentFeatureInfoList;
            CompileFeatureInfoList(featureIdList, out documentFeatureInfoList, out administrationConsoleFeatureInfoList);

            EditionRequirementsViewModel vm = null;
            EditionRequirementsViewModel emptyvm = null; // supresses warning
            if (isPrinting)
            {
                // The extra view model is built only when printing. Otherwise null is passed and
                // the dialog uses its own.
                emptyvm = new EditionRequirementsViewModel(isPrinting);
            }

            // A null result leaves both ref flags exactly as the caller passed them and returns
            // false. They are overwritten only when a view model comes back.
            if ((vm = EditionRequirementsViewModel.ShowDialog(useInternalBoostrapper,
                                                              parantHWND,
                                                              (int)BarTenderLicenseInfo.EditionLevel,
                                                              BarTenderLicenseInfo.EditionString,
                                                              documentFeatureInfoList,
                                                              administrationConsoleFeatureInfoList,
                                                              buttons, emptyvm)) != null)
            {
                // Both flags are copied from the dialog result, so the caller learns separately
                // whether to stop using admin-console features and document features.
                stopUsingUnlicensedAdministrationFeatures = vm.StopUsingUnlicensedAdminConsoleFeatures;
                stopUsingUnlicensedDocumentFeatures = vm.StopUsingUnlicensedDocumentFeatures;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Presents an Unlicensed Reprint Edition dialog and returns true if BarTender
        /// is Automation Edition or better.
        /// </summary>
        public static bool ShowReprintEditionRequirement(ButtonType buttons = ButtonType.ContinueCancel,
            bool useInternalBoostrapper = false, IntPtr parantHWND = new IntPtr())
        {
            // Automation-or-better skips the dialog entirely and always proceeds.
            if (BarTenderLicenseInfo.IsAutomationEditionOrBetter)
            {
                return true;
            }

            ButtonType result =
                ReprintEditionRequirementViewModel.ShowDialog(parantHWND, null, buttons, useInternalBoostrapper);

            // As with the feature warning, only Cancel and No stop the reprint.
            return !(result == ButtonType.Cancel || result == ButtonType.No);
        }

        #region private Member Functions
        /// <summary>
        /// This function returns the visibility enum value of the current
        /// appName under the current BarTenderLicenseInfo license.
        /// </summary>
        /// <param name="appName">Program name, only 32 bit chars accepted</param>
        /// <returns></returns>
        public static ApplicationVisiblity GetApplicationVisibility(string appName = "")
        {
            // A null or empty name falls back to the running program's name.
            if (string.IsNullOrEmpty(appName))
            {
                // From here on the name is compared by exact, case-sensitive string match against
                // file names such as "BarTend.exe".
                appName = ApplicationName.CurrentApplicationName;
            }
            return GetApplicationVisibility(appName, BarTenderLicenseInfo.EditionLevel);
        }

        /// <summary>
        /// Returns the minimum BarTenderEdition required whichis passed as the
        /// lowest edition required when building the installer because we need to 
        /// put it inside applications that are licensed, so these HAVE to be licensed
        /// no matter what.
        /// </summary>
        /// <param name="appName"> Program path, only 32 bit chars accepted</param>
        /// <returns></returns>
        public static BtEditionLevel GetApplicationLicensedEdition(string appName = "")
        {
            // As above, a null or empty name means the current program.
            if (string.IsNullOrEmpty(appName))
            {
                appName = ApplicationName.CurrentApplicationName;
            }
            // determine feature in BarTend difefrent programs appName correspond to different programs
            switch (appName)
            {
                case "DataBuilder.exe":
                case "PrintStation.exe":
                    return BtEditionLevel.ProfessionalEdition;
                case "ProcessBuilder.exe":
                case "IntegrationBuilder.exe":
                case "ReprintConsole.exe":
                    return BtEditionLevel.AutomationEdition;
                case "Librarian.exe":
                case "Maestro.exe":
                    return BtEditionLevel.EnterpriseEdition;
                default:
                    // Any program not listed needs only the Free edition.
                    return BtEditionLevel.FreeEdition;
            }
        }

        /// <summary>
        /// This is used to activate BarTender if necessary, there are cased when we want
        /// to start BarTender if its in unlicensed mode.
        /// 
        /// This is always called from applications for which their BarTender licensed edition is known.
        /// </summary>
        public static void ActivateBarTenderIfNecessary()
        {
            BarTenderLicenseInfo.Refresh();
            if (BarTenderLicenseInfo.IsActivated)
            {
                return;
            }

            // If the wizard is not installed, no activation is attempted, and the re-check below
            // exits the process unless the licence became active by other means.
            if (ApplicationName.IsInstalled("ActivationWizard.exe"))
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(ApplicationName.GetExecutablePath("ActivationWizard.exe"));
                // The wait is capped at 300000 ms, which is five minutes. If the wizard is still
                // open after that, the code goes on and re-checks the licence anyway.
                process.WaitForExit(300000);
            }

            BarTenderLicenseInfo.Refresh();

            if (!BarTenderLicenseInfo.IsActivated)
            {
                // Exit code -1 ends the whole process, so the caller never sees a return when
                // activation fails.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Here we verify if the calling application is allowed to run under the current license
        /// for the current status of the installation.
        /// 
        /// This is always called from applicaitons for which their BarTender licensed edition is known.
        /// </summary>
        public static void VerifyIfLicensedEdition() 
        {
            BarTenderLicenseInfo.Refresh();
            ApplicationVisiblity visiblity = GetApplicationVisibility();
            // The edition is refreshed first, so a licence activated since start-up is seen here
            // and the dialog is skipped.
            if (visiblity == ApplicationVisiblity.Visible)
            {
                return;
            }

            // Determine the appropriate BarTend Edition required for this application
            var btLevel = GetApplicationLicensedEdition();
            // The required edition comes from the current program name, not from the visibility
            // result. Both switches must list the same program names or the message and the
            // decision disagree.
            var requiredBtEdition = BarTenderLicenseInfo.GetEditionLevelString(btLevel);

            string featureOrAppended = Edition.OemData.Instance.ApplicationName;
            string currentAppName = ApplicationName.CurrentApplicationName;
            // DocumentModificationsAllowed is the only non-Visible state that lets the program
            // keep running, and it decides both the header and the exit below.
            bool buildDocumentLevelLicensing = (visiblity == ApplicationVisiblity.DocumentModificationsAllowed);
            var vm = new UnlicensedFeatureWarningViewModel {Buttons = ButtonType.ContinueCancel};

            vm.Feature = featureOrAppended;
            vm.RequiredEdition = requiredBtEdition; // it never changes in the method
            vm.Description = GetApplicationDescription(currentAppName);
            StringBuilder strbldr = new StringBuilder();

            // ok button cannot run under unlicensed mode
            if (Framework.AppManager.ApplicationName.CurrentApplicationName.Equals("Maestro.exe"))
            {
                strbldr.AppendFormat(Properties.Resources.UnlicensedFeatureWarning_RequiresEdition, featureOrAppended, requiredBtEdition);
                vm.Buttons = ButtonType.Cancel; //Disable OK button
            }

            else // it can run under trial mode
            {
                strbldr.AppendFormat(Properties.Resources.UnlicensedFeatureWarning_RequiresEditionOrBetter, featureOrAppended, requiredBtEdition);
            }

            // The header text is set only for programs that will be closed. Document-level
            // programs show the dialog without it.
            if (!buildDocumentLevelLicensing)
            {
                vm.Header = strbldr.ToString();
            }

            // The help link is suppressed for these three programs only; every other program shows
            // it.
            bool showHelp = !(currentAppName == "IntegrationBuilder.exe" || currentAppName == "ProcessBuilder.exe" || currentAppName == "AdminConsole.exe");

            ButtonType result = UnlicensedFeatureWarningViewModel.ShowDialog(vm, showHelp);

            // A program that is not allowed document-level modifications always exits after the
            // dialog, whatever button was pressed. A document-level program exits only on Cancel;
            // any other result lets it run on.
            if (!buildDocumentLevelLicensing || result == ButtonType.Cancel)
            {
                Environment.Exit(-1);
            }
        }

        // method doc same as above
        private static ApplicationVisiblity GetApplicationVisibility(string appName, BtEditionLevel levelToTest)
        {
            // Any edition whose numeric value is below 200 (Free) hides every program, including
            // those the switch below would mark Visible for all editions.
            if ((int)levelToTest < 200)
            {
                return ApplicationVisiblity.Hidden;
            }
            // Each case returns Visible at or above the program's edition and a fallback below it.
            // Librarian and the Automation/Professional programs fall back to
            // DocumentModificationsAllowed, while Maestro falls back to Hidden.
            switch (appName)
            {
                // Enterprise Edition or better
                case "Librarian.exe":
                    return ((int)levelToTest >= (int)BtEditionLevel.EnterpriseEdition) ? ApplicationVisiblity.Visible : ApplicationVisiblity.DocumentModificationsAllowed;
                case "Maestro.exe":
                    return ((int)levelToTest >= (int)BtEditionLevel.EnterpriseEdition) ? ApplicationVisiblity.Visible : ApplicationVisiblity.Hidden;

                // Automation Edition or better
                case "IntegrationBuilder.exe":
                case "ProcessBuilder.exe":
                case "ReprintConsole.exe":
                    return ((int)levelToTest >= (int)BtEditionLevel.AutomationEdition) ? ApplicationVisiblity.Visible : ApplicationVisiblity.DocumentModificationsAllowed;

                // Professional or better, but will runs well under Standard too
                case "DataBuilder.exe":
                case "PrintStation.exe":
                    return ((int)levelToTest >= (int)BtEditionLevel.ProfessionalEdition) ? ApplicationVisiblity.Visible : ApplicationVisiblity.DocumentModificationsAllowed;

                // All Editions and free
                case "SystemDatabaseWizard.exe":
                case "AdminConsole.exe":
                case "BarTend.exe":
                case "HistoryExplorer.exe":
                    return ApplicationVisiblity.Visible;
                default:
                    // Programs that are not named are hidden for every edition that passes the
                    // threshold.
                    return ApplicationVisiblity.Hidden;
            }
        }

        /// <summary>
        /// returns the application description base on the license BarTender level. Feature Name is appended
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        private static string GetApplicationDescription(string appName)
        {
            // An empty string is returned for every program without a specific description,
            // including any name not listed.
            const string defaultValue = "";
            switch (appName)
            {
                case "Maestro.exe":
                    return defaultValue;
                case "Librarian.exe":
                    return Properties.Resources.IDS_FEATURE_LONG_DESC_DOCUMENT_CONTROL;
                case "IntegrationBuilder.exe":
                case "ProcessBuilder.exe":
                case "AdminConsole.exe":
                    return defaultValue;
                case "SystemDatabaseWizard.exe":
                    return Resources.IDS_FEATURE_DESC_DATABASE;
                case "HistoryExplorer.exe":
                case "ReprintConsole.exe":
                case "DataBuilder.exe":
                case "PrintStation.exe":
                    return defaultValue;
                case "BarTend.exe":
                default:
                    return defaultValue;
            }
        }
        
        internal static bool IsAdministrationConsoleFeature(FeatureId id)
        {
            // The split rests only on the numeric value of the enum member. Ids at 1000 or above
            // are administration-console features and the rest are document features, so a new
            // FeatureId must be numbered on the correct side.
            return (int) id >= 1000;
        }
        #endregion
    }
}
