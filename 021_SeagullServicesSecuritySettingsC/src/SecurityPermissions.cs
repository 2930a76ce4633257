/*
 * Keeps static lookup tables for security settings: display names for applications, permissions
 * and file system permissions, a graph of which permissions directly imply which, and a list of
 * permissions meant to stay out of user-facing lists. The static constructor builds the
 * implication graph and hidden list once, then calls RefreshNames to fill the three name tables;
 * RefreshNames can be called again later. A SecurityPermission value packs its application in the
 * high 16 bits and a per-application index in the low 16. The Get* helpers split and rebuild that
 * value and turn the index into one bit of a uint mask, which GetDefaultApplicationPermissions
 * uses to build each application's starting mask.
 */
using System;
using System.Collections.Generic;
using Seagull.Services.SecuritySettings.Contracts.Properties;

namespace Seagull.Services.SecuritySettings.Contracts
{
    public static class SecurityPermissions
    {
        /// <summary>
        /// Fills ApplicationNames by indexer assignment, so a repeat call from RefreshNames
        /// replaces existing values instead of throwing on duplicate keys, and keys added by other
        /// code are left alone.
        /// </summary>
        private static void InitializeApplicationNames()
        {
            // Product Applications
            ApplicationNames[SecurityApplication.ActivationWizard] = Resources._ActivationWizard;
            ApplicationNames[SecurityApplication.BarTender] = Resources._BarTender;
            ApplicationNames[SecurityApplication.IntegrationBuilder] = Resources._IntegrationBuilder;
            ApplicationNames[SecurityApplication.HistoryExplorer] = Resources._HistoryExplorer;
            ApplicationNames[SecurityApplication.LicenseServer] = Resources._LicenseServer;
            ApplicationNames[SecurityApplication.PrinterMaestro] = Resources._PrinterMaestro;
            ApplicationNames[SecurityApplication.ReprintConsole] = Resources._ReprintConsole;
            ApplicationNames[SecurityApplication.SystemDatabaseSetup] = Resources._SystemDatabaseSetup;
            ApplicationNames[SecurityApplication.ProcessBuilder] = Resources._ProcessBuilder;
            // Librarian, Print Station and BarTender Print Portal use fixed literals rather than
            // Resources, so RefreshNames reassigns the same text for them whatever the resources
            // hold.
            ApplicationNames[SecurityApplication.Librarian] = "Librarian";
            // Librarian_FileStates gets a composite name: the literal prefix "Librarian: "
            // followed by the FileStates resource string.
            ApplicationNames[SecurityApplication.Librarian_FileStates] = "Librarian: " + Resources.FileStates;
            ApplicationNames[SecurityApplication.PrintStation] = "Print Station";
            ApplicationNames[SecurityApplication.BarTenderPrintPortal] = "BarTender Print Portal";
            ApplicationNames[SecurityApplication.AdminConsole] = Resources._AdminConsole;
            ApplicationNames[SecurityApplication.DataBuilder] = Resources._DataBuilder;
        }

        /// <summary>
        /// Maps each permission to its display text. Most applications reuse the shared _Run and
        /// _Administer strings, so the Run text is identical for every application; pair it with
        /// ApplicationName(SecurityPermission) to tell them apart. A permission with no entry here
        /// falls through to DynamicPermissionNames in PermissionName.
        /// </summary>
        private static void InitializePermissionNames()
        {
            // Activation Wizard
            PermissionNames[SecurityPermission.ActivationWizard_Run] = Resources._Run;
            PermissionNames[SecurityPermission.ActivationWizard_Administer] = Resources._Administer;

            // AdminConsole
            PermissionNames[SecurityPermission.AdminConsole_Run] = Resources._Run;
            // The four AdminConsole administer permissions have their own resource strings, unlike
            // the shared _Administer text the other applications use.
            PermissionNames[SecurityPermission.AdminConsole_AdministerSecurity] = Resources.AdminConsole_AdministerSecurity;
            PermissionNames[SecurityPermission.AdminConsole_AdministerSystemDb] = Resources.AdminConsole_AdministerSystemDb;
            PermissionNames[SecurityPermission.AdminConsole_AdministerIntegrations] = Resources.AdminConsole_AdministerIntegrations;
            PermissionNames[SecurityPermission.AdminConsole_AdministerCloudStorage] = Resources.AdminConsole_AdministerCloudStorage;

            // BarTender
            PermissionNames[SecurityPermission.BarTender_Run] = Resources._Run;
            PermissionNames[SecurityPermission.BarTender_Administer] = Resources._Administer;
            PermissionNames[SecurityPermission.BarTender_ModifyDatabaseSetup] = Resources.BarTender_ModifyDatabaseSetup;
            PermissionNames[SecurityPermission.BarTender_ModifyLabelDesign] = Resources.BarTender_ModifyLabelDesign;
            PermissionNames[SecurityPermission.BarTender_ModifyPageSetup] = Resources.BarTender_ModifyPageSetup;
            PermissionNames[SecurityPermission.BarTender_ModifyPrintDialogOptions] = Resources.BarTender_ModifyPrintDialogOptions;
            PermissionNames[SecurityPermission.BarTender_RunPublishedProcessFiles] = Resources.BarTender_RunPublishedProcessFiles;
            PermissionNames[SecurityPermission.BarTender_RunUnpublishedProcessFiles] = Resources.BarTender_RunUnpublishedProcessFiles;
            PermissionNames[SecurityPermission.BarTender_PrintPublishedLabelFormats] = Resources.BarTender_PrintPublishedLabelFormats;
            PermissionNames[SecurityPermission.BarTender_PrintUnpublishedLabelFormats] = Resources.BarTender_PrintUnpublishedLabelFormats;
            // The enum member RunXMLScript reads its text from the resource named
            // BarTender_RunBtXMLScript; the two names differ, so search for both when renaming
            // either.
            PermissionNames[SecurityPermission.BarTender_RunXMLScript] = Resources.BarTender_RunBtXMLScript;
            PermissionNames[SecurityPermission.BarTender_SaveFormat] = Resources.BarTender_SaveFormat;
            PermissionNames[SecurityPermission.BarTender_SaveFormatAs] = Resources.BarTender_SaveFormatAs;
            PermissionNames[SecurityPermission.BarTender_SetLabelFormatPasswords] = Resources.BarTender_SetLabelFormatPasswords;
            PermissionNames[SecurityPermission.BarTender_ModifyGlobalDataFields] = Resources.BarTender_ModifyGlobalDataFields;

            // Integration Builder
            PermissionNames[SecurityPermission.IntegrationBuilder_Run] = Resources._Run;
            PermissionNames[SecurityPermission.IntegrationBuilder_Administer] = Resources._Administer;
            PermissionNames[SecurityPermission.IntegrationBuilder_ModifyTaskLists] = Resources._ModifyTaskLists;
            PermissionNames[SecurityPermission.IntegrationBuilder_RunPublishedTaskLists] = Resources._RunPublishedTaskLists;
            PermissionNames[SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists] = Resources._RunUnpublishedTaskLists;
            PermissionNames[SecurityPermission.IntegrationBuilder_RunTaskListsOnProductionServer] = Resources._RunTaskListsOnProductionServer;

            // History Explorer
            PermissionNames[SecurityPermission.HistoryExplorer_Run] = Resources._Run;
            PermissionNames[SecurityPermission.HistoryExplorer_Administer] = Resources._Administer;
            // _ExportView is shared with ReprintConsole and _Reprint with ReprintConsole and
            // PrinterMaestro, so editing one of these resources changes the text for every
            // application that uses it.
            PermissionNames[SecurityPermission.HistoryExplorer_ExportView] = Resources._ExportView;
            PermissionNames[SecurityPermission.HistoryExplorer_Reprint] = Resources._Reprint;

            // PrinterMaestro
            PermissionNames[SecurityPermission.PrinterMaestro_Run] = Resources._Run;
            PermissionNames[SecurityPermission.PrinterMaestro_Administer] = Resources._Administer;
            PermissionNames[SecurityPermission.PrinterMaestro_ModifyInventoryItems] = Resources.PrinterMaestro_ModifyInventoryItems;
            PermissionNames[SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter] = Resources.PrinterMaestro_ModifyItemUsageinPrinter;
            PermissionNames[SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels] = Resources.PrinterMaestro_ModifyStoreRoomStockLevels;
            PermissionNames[SecurityPermission.PrinterMaestro_Reprint] = Resources._Reprint;

            // ReprintConsole
            PermissionNames[SecurityPermission.ReprintConsole_Run] = Resources._Run;
            PermissionNames[SecurityPermission.ReprintConsole_Administer] = Resources._Administer;
            PermissionNames[SecurityPermission.ReprintConsole_ExportView] = Resources._ExportView;
            PermissionNames[SecurityPermission.ReprintConsole_Reprint] = Resources._Reprint;

            // System Database Setup
            PermissionNames[SecurityPermission.SystemDatabaseSetup_Run] = Resources._Run;
            PermissionNames[SecurityPermission.SystemDatabaseSetup_Administer] = Resources._Administer;

            // Process Builder
            PermissionNames[SecurityPermission.ProcessBuilder_Run] = Resources._Run;
            PermissionNames[SecurityPermission.ProcessBuilder_Administer] = Resources._Administer;

            // Librarian
            PermissionNames[SecurityPermission.Librarian_Run] = Resources._Run;
            PermissionNames[SecurityPermission.Librarian_Administer] = Resources._Administer;
            PermissionNames[SecurityPermission.Librarian_EditComments] = Resources.Librarian_EditComments;
            PermissionNames[SecurityPermission.Librarian_EditFiles] = Resources.Librarian_EditFiles;
            PermissionNames[SecurityPermission.Librarian_FullFileControl] = Resources.Librarian_FullFileControl;
            PermissionNames[SecurityPermission.Librarian_OpenPublishedFiles] = Resources.Librarian_OpenPublishedFiles;

            // Print Station
            PermissionNames[SecurityPermission.PrintStation_Run] = Resources._Run;
            PermissionNames[SecurityPermission.PrintStation_Administer] = Resources._Administer;
            PermissionNames[SecurityPermission.PrintStation_ExitFullScreen] = Resources.PrintStation_ExitFullScreen;

            // BarTender Print Portal
            PermissionNames[SecurityPermission.BarTenderPrintPortal_Run] = Resources._Run;
            PermissionNames[SecurityPermission.BarTenderPrintPortal_Administer] = Resources._Administer;

            // DataBuilder
            PermissionNames[SecurityPermission.DataBuilder_Run] = Resources._Run;
            PermissionNames[SecurityPermission.DataBuilder_Administer] = Resources._Administer;
        }

        /// <summary>
        /// Builds the direct implication edges: each key maps to the permissions it directly
        /// implies. BarTender, History Explorer, PrinterMaestro, Librarian and Print Station follow
        /// Run → intermediate permissions → Administer. Only direct edges are stored, so code
        /// needing the full set must walk the graph. Permissions that are never keys, such as the
        /// AdminConsole administer permissions and every ProcessBuilder and DataBuilder permission,
        /// have no entry, and TryGetValue on them misses.
        /// </summary>
        private static void InitializeImpliedPermissions()
        {
            // Activation Wizard
            ImpliedPermissions[SecurityPermission.ActivationWizard_Run]
                = new[] { SecurityPermission.ActivationWizard_Administer };

            // AdminConsole
            ImpliedPermissions[SecurityPermission.AdminConsole_Run] =
                new[]
                    {
                        SecurityPermission.AdminConsole_AdministerSecurity,
                        SecurityPermission.AdminConsole_AdministerSystemDb,
                        SecurityPermission.AdminConsole_AdministerIntegrations,
                        SecurityPermission.AdminConsole_AdministerCloudStorage
                    };

            // BarTender
            ImpliedPermissions[SecurityPermission.BarTender_ModifyDatabaseSetup]
                = new[] { SecurityPermission.BarTender_Administer };
            // This entry and its neighbours give each BarTender intermediate permission the same
            // single edge, to BarTender_Administer.
            ImpliedPermissions[SecurityPermission.BarTender_ModifyLabelDesign]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_SetLabelFormatPasswords]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_ModifyGlobalDataFields]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_ModifyPageSetup]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_ModifyPrintDialogOptions]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_RunPublishedProcessFiles]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_RunUnpublishedProcessFiles]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_PrintPublishedLabelFormats]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_PrintUnpublishedLabelFormats]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_RunXMLScript]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_SaveFormat]
                = new[] { SecurityPermission.BarTender_Administer };
            ImpliedPermissions[SecurityPermission.BarTender_SaveFormatAs]
                = new[] { SecurityPermission.BarTender_Administer };
            // BarTender_Run reaches BarTender_Administer in two steps, through any one of these
            // thirteen permissions. Administer itself is not a key, so a walk ends there.
            ImpliedPermissions[SecurityPermission.BarTender_Run] =
                new[]
                    {
                        SecurityPermission.BarTender_ModifyDatabaseSetup,
                        SecurityPermission.BarTender_ModifyLabelDesign,
                        SecurityPermission.BarTender_SetLabelFormatPasswords,
                        SecurityPermission.BarTender_ModifyGlobalDataFields,
                        SecurityPermission.BarTender_ModifyPageSetup,
                        SecurityPermission.BarTender_ModifyPrintDialogOptions,
                        SecurityPermission.BarTender_RunPublishedProcessFiles,
                        SecurityPermission.BarTender_RunUnpublishedProcessFiles,
                        SecurityPermission.BarTender_PrintPublishedLabelFormats,
                        SecurityPermission.BarTender_PrintUnpublishedLabelFormats,
                        SecurityPermission.BarTender_RunXMLScript,
                        SecurityPermission.BarTender_SaveFormat,
                        SecurityPermission.BarTender_SaveFormatAs,
                    };




            // Integration Builder
            ImpliedPermissions[SecurityPermission.IntegrationBuilder_Run] =
                new[]
                    {
                        SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists,
                        SecurityPermission.IntegrationBuilder_RunPublishedTaskLists,
                        SecurityPermission.IntegrationBuilder_RunTaskListsOnProductionServer
                    };

            // History Explorer
            ImpliedPermissions[SecurityPermission.HistoryExplorer_Reprint]
                = new[] { SecurityPermission.HistoryExplorer_Administer };
            ImpliedPermissions[SecurityPermission.HistoryExplorer_ExportView]
                = new[] { SecurityPermission.HistoryExplorer_Administer };
            // HistoryExplorer_Run → {Reprint, ExportView}, and each of those →
            // HistoryExplorer_Administer, so the indirect set for Run is {Reprint, ExportView,
            // Administer}.
            ImpliedPermissions[SecurityPermission.HistoryExplorer_Run] =
                new[]
                    {
                        SecurityPermission.HistoryExplorer_Reprint,
                        SecurityPermission.HistoryExplorer_ExportView,
                    };

            // PrinterMaestro
            ImpliedPermissions[SecurityPermission.PrinterMaestro_ModifyInventoryItems]
                = new[] { SecurityPermission.PrinterMaestro_Administer };
            ImpliedPermissions[SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter]
                = new[] { SecurityPermission.PrinterMaestro_Administer };
            ImpliedPermissions[SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels]
                = new[] { SecurityPermission.PrinterMaestro_Administer };
            ImpliedPermissions[SecurityPermission.PrinterMaestro_Reprint]
                = new[] { SecurityPermission.PrinterMaestro_Administer };
            // Same two-level shape as History Explorer: Run → the four intermediates →
            // PrinterMaestro_Administer.
            ImpliedPermissions[SecurityPermission.PrinterMaestro_Run] =
                new[]
                    {
                        SecurityPermission.PrinterMaestro_ModifyInventoryItems,
                        SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter,
                        SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels,
                        SecurityPermission.PrinterMaestro_Reprint,
                    };

            // ReprintConsole
            ImpliedPermissions[SecurityPermission.ReprintConsole_Run] =
                new[]
                    {
                        SecurityPermission.ReprintConsole_Reprint,
                        SecurityPermission.ReprintConsole_ExportView,
                    };

            // System Database Setup
            ImpliedPermissions[SecurityPermission.SystemDatabaseSetup_Run]
                = new[] { SecurityPermission.SystemDatabaseSetup_Administer };

            // Librarian
            ImpliedPermissions[SecurityPermission.Librarian_EditComments]
                = new[] { SecurityPermission.Librarian_Administer };
            ImpliedPermissions[SecurityPermission.Librarian_FullFileControl]
                = new[] { SecurityPermission.Librarian_Administer };
            // Librarian edges form a chain three steps deep: OpenPublishedFiles → EditFiles →
            // FullFileControl → Administer. EditComments goes straight to Administer.
            ImpliedPermissions[SecurityPermission.Librarian_EditFiles]
                = new[] { SecurityPermission.Librarian_FullFileControl };
            ImpliedPermissions[SecurityPermission.Librarian_OpenPublishedFiles]
                = new[] { SecurityPermission.Librarian_EditFiles };
            // Librarian_Run lists all four intermediates directly, even though EditFiles and
            // FullFileControl are also reachable through OpenPublishedFiles, so a walker must
            // tolerate reaching the same node twice. The indirect set for Run is those four plus
            // Librarian_Administer.
            ImpliedPermissions[SecurityPermission.Librarian_Run] =
                new[]
                    {
                        SecurityPermission.Librarian_EditComments,
                        SecurityPermission.Librarian_EditFiles,
                        SecurityPermission.Librarian_FullFileControl,
                        SecurityPermission.Librarian_OpenPublishedFiles,
                    };

            // Print Station
            ImpliedPermissions[SecurityPermission.PrintStation_ExitFullScreen]
                = new[] { SecurityPermission.PrintStation_Administer };
            // Print Station is a straight chain: Run → ExitFullScreen → Administer.
            ImpliedPermissions[SecurityPermission.PrintStation_Run]
                = new[] { SecurityPermission.PrintStation_ExitFullScreen };

            // BarTender Print Portal
            ImpliedPermissions[SecurityPermission.BarTenderPrintPortal_Run]
                = new[] { SecurityPermission.BarTenderPrintPortal_Administer };
        }

        /// <summary>
        /// Records five permissions for callers to leave out of user-facing lists. Nothing in this
        /// class filters on it: these permissions keep their names in PermissionNames, and
        /// IntegrationBuilder_ModifyTaskLists is still set by GetDefaultApplicationPermissions.
        /// </summary>
        private static void InitializeHiddenPermissions()
        {
            // DataBuilder_Administer is hidden while DataBuilder_Run is not. Apart from
            // IntegrationBuilder_ModifyTaskLists, every entry here is an Administer permission.
            HiddenPermissions = new[]
                {
                    SecurityPermission.IntegrationBuilder_ModifyTaskLists,
                    SecurityPermission.IntegrationBuilder_Administer,
                    SecurityPermission.ReprintConsole_Administer,
                    SecurityPermission.ProcessBuilder_Administer,

                    // DataBuilder
                    SecurityPermission.DataBuilder_Administer,
                };
        }

        /// <summary>
        /// Fills the five file system permission names from Librarian-prefixed resources, again by
        /// indexer, so RefreshNames can repeat it without duplicate-key errors.
        /// </summary>
        private static void InitializeFileSystemPermissionNames()
        {
            FileSystemPermissionNames[FileSystemPermission.Owner] = Resources.Librarian_FileSystemPermission_Owner;
            FileSystemPermissionNames[FileSystemPermission.Full] = Resources.Librarian_FileSystemPermission_Full;
            FileSystemPermissionNames[FileSystemPermission.Edit] = Resources.Librarian_FileSystemPermission_Edit;
            FileSystemPermissionNames[FileSystemPermission.Open] = Resources.Librarian_FileSystemPermission_Open;
            FileSystemPermissionNames[FileSystemPermission.List] = Resources.Librarian_FileSystemPermission_List;
        }

        /// <summary>
        ///     The names for each security application, which can be defined by other code.
        ///     Initialized by the InitializeApplicationNames static constructor.
        /// </summary>
        public static Dictionary<SecurityApplication, string> ApplicationNames = new Dictionary<SecurityApplication, string>();

        /// <summary>
        ///     The names for each existing permission.
        ///     Initialized by the InitializePermissionNames static constructor.
        /// </summary>
        public static Dictionary<SecurityPermission, string> PermissionNames = new Dictionary<SecurityPermission, string>();

        /// <summary>
        /// Second-chance name table: PermissionName consults it only when PermissionNames yields
        /// null or empty for a permission. RefreshNames never touches it, so entries placed here by
        /// other code persist across refreshes.
        /// </summary>
        public static SecurityPermissionDictionary DynamicPermissionNames = new SecurityPermissionDictionary();

        /// <summary>
        ///     The names for each existing file system permission.
        ///     Initialized by the InitializeFileSystemPermissionNames static constructor
        /// </summary>
        public static Dictionary<FileSystemPermission, string> FileSystemPermissionNames =
            new Dictionary<FileSystemPermission, string>();

        /// <summary>
        ///     The permissions implied directly by each permission. (Note: permissions implied indirectly are
        ///     not included-for example, if A implies B, and B implies C, then the set of permissions directly
        ///     implied by A is {B}, but the set of permissions implied indirectly is {B, C}).
        ///
        ///     Initialized by the InitializeImpliedPermissions static constructor.
        ///
        ///     Note: The values in this dictionary are exclusive of the name permissions for an application.
        ///     If one of these values equals zero, then the permssion is not implied by another permission.
        /// </summary>
        public static Dictionary<SecurityPermission, SecurityPermission[]> ImpliedPermissions =
            new Dictionary<SecurityPermission, SecurityPermission[]>();

        /// <summary>
        ///     The list of permissions not visible to end users.
        ///     e.g. with Integration Builder, although two hidden levels of granular permissions exist
        ///     between Administer and Modify and Run and they work in code. In the UI, however, we don't
        ///     want to display the extra levels.  The extra levels only act as off-ramps to provider more
        ///     flexible management of permissions in the future. For now end users shouldn't have to know
        ///     about them.
        /// </summary>
        public static IEnumerable<SecurityPermission> HiddenPermissions;

        /// <summary>
        ///     Initializes the Application and Permission names.
        /// </summary>
        static SecurityPermissions()
        {
            // Static field initializers run before this body in C#, so every dictionary already
            // exists when these Initialize methods index into it. The implication graph and hidden
            // list are built only here.
            InitializeImpliedPermissions();
            InitializeHiddenPermissions();
            // Names go through RefreshNames rather than being set inline, so the same code can
            // rebuild them later.
            RefreshNames();
        }

        /// <summary>
        /// Reassigns every name entry this class defines without clearing the dictionaries. Keys
        /// added by other code survive, and a changed resource value replaces the old text on the
        /// next call.
        /// </summary>
        public static void RefreshNames()
        {
            InitializeApplicationNames();
            InitializePermissionNames();
            InitializeFileSystemPermissionNames();
        }

        /// <summary>
        ///     Returns a permission name for a given permission.
        /// </summary>
        /// <param name="permission">The permission whose name to retrieve.</param>
        /// <returns>The permission name for the permission.</returns>
        public static string PermissionName(SecurityPermission permission)
        {
            string permissionName;

            // TryGetValue leaves null on a miss, so an unknown permission and one whose resource
            // string is empty both reach the fallback below.
            PermissionNames.TryGetValue(permission, out permissionName);

            if (String.IsNullOrEmpty(permissionName))
            {
                // Whatever DynamicPermissionNames leaves in permissionName is returned unchanged,
                // so when neither table has text the caller gets no usable name.
                DynamicPermissionNames.TryGetValue(permission, out permissionName);
            }

            return permissionName;
        }

        public static string ApplicationName(SecurityApplication permission)
        {
            string applicationName;
            // Returns null for an application with no entry, since Dictionary.TryGetValue sets the
            // out value to its default on a miss.
            ApplicationNames.TryGetValue(permission, out applicationName);
            return applicationName;
        }

        public static string ApplicationName(SecurityPermission permission)
        {
            string applicationName;
            // The application comes from the high 16 bits of the permission; for example, a value
            // of 0x00030002 looks up application 3. There is no check that the permission itself
            // is defined.
            ApplicationNames.TryGetValue(GetSecurityApplication(permission), out applicationName);
            return applicationName;
        }


        /// <summary>
        /// Unlike the other name lookups, this returns string.Empty, not null, for an unknown file
        /// system permission.
        /// </summary>
        public static string FileSystemPermissionName(FileSystemPermission permission)
        {
            string permissionName = string.Empty;
            // On a miss TryGetValue overwrites permissionName with null, so the explicit return
            // below is what produces the empty string.
            if (FileSystemPermissionNames.TryGetValue(permission, out permissionName))
            {
                return permissionName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Splits a SecurityPermission value: the high half names the application, and the low half
        /// is the permission's index within it.
        /// </summary>
        internal static class SecurityMask
        {
            public static readonly uint Application = 0xFFFF0000;
            public static readonly uint Permission = 0x0000FFFF;
        }

        /// <summary>
        /// Only the low-16-bit index is used, so permissions of different applications map to the
        /// same bit positions; a mask only means something together with its application. For
        /// example, index 3 gives 1u &lt;&lt; 3 = 8.
        /// </summary>
        public static uint GetPermissionBit(SecurityPermission permission)
        {
            // C# masks a uint shift count to its low five bits, so indexes must stay below 32 to
            // give distinct bits; index 33 would give the same bit as index 1.
            return 1u << (int)GetPermissionIndex(permission);
        }

        public static SecurityApplication GetSecurityApplication(SecurityPermission permission)
        {
            // Shifts away the low 16 bits: 0x00050004 yields application 5.
            return (SecurityApplication)((uint)permission >> 16);
        }

        public static uint GetPermissionIndex(SecurityPermission permission)
        {
            // Keeps the low 16 bits: 0x00050004 yields index 4.
            return ((uint)permission) & SecurityMask.Permission;
        }

        /// <summary>
        /// Inverse of GetSecurityApplication and GetPermissionIndex: application 5 with id 4 gives
        /// 0x00050004.
        /// </summary>
        public static SecurityPermission GetSecurityPermission(SecurityApplication application, uint id)
        {
            // Bits of id above the low 16 are dropped, so id 0x10004 builds the same permission as
            // id 4.
            return (SecurityPermission)(((int)application << 16) | (int)(id & SecurityMask.Permission));
        }

        /// <summary>
        /// Builds the mask of permissions an application starts with, one GetPermissionBit per
        /// listed permission; the order of the OR steps does not affect the result. No case sets
        /// any *_Administer bit.
        /// </summary>
        public static uint GetDefaultApplicationPermissions(SecurityApplication application)
        {
            // Applications without a case, such as AdminConsole and Librarian_FileStates, fall
            // through the switch and keep this 0.
            uint permissions = 0;

            switch (application)
            {
                case SecurityApplication.ActivationWizard:
                    permissions |= GetPermissionBit(SecurityPermission.ActivationWizard_Run);
                    break;

                // Every BarTender permission named in this file except BarTender_Administer,
                // fourteen bits in all.
                case SecurityApplication.BarTender:
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_ModifyDatabaseSetup);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_ModifyLabelDesign);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_SetLabelFormatPasswords);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_ModifyGlobalDataFields);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_ModifyPageSetup);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_ModifyPrintDialogOptions);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_PrintUnpublishedLabelFormats);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_RunXMLScript);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_SaveFormat);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_SaveFormatAs);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_Run);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_RunUnpublishedProcessFiles);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_PrintPublishedLabelFormats);
                    permissions |= GetPermissionBit(SecurityPermission.BarTender_RunPublishedProcessFiles);
                    break;

                // IntegrationBuilder_ModifyTaskLists is granted here even though it is in
                // HiddenPermissions and has no edge in ImpliedPermissions.
                case SecurityApplication.IntegrationBuilder:
                    permissions |= GetPermissionBit(SecurityPermission.IntegrationBuilder_Run);
                    permissions |= GetPermissionBit(SecurityPermission.IntegrationBuilder_ModifyTaskLists);
                    permissions |= GetPermissionBit(SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists);
                    permissions |= GetPermissionBit(SecurityPermission.IntegrationBuilder_RunPublishedTaskLists);
                    permissions |= GetPermissionBit(SecurityPermission.IntegrationBuilder_RunTaskListsOnProductionServer);

                    break;

                // All HistoryExplorer permissions except Administer; PrinterMaestro and
                // ReprintConsole below follow the same rule.
                case SecurityApplication.HistoryExplorer:
                    permissions |= GetPermissionBit(SecurityPermission.HistoryExplorer_Reprint);
                    permissions |= GetPermissionBit(SecurityPermission.HistoryExplorer_Run);
                    permissions |= GetPermissionBit(SecurityPermission.HistoryExplorer_ExportView);
                    break;

                case SecurityApplication.PrinterMaestro:
                    permissions |= GetPermissionBit(SecurityPermission.PrinterMaestro_ModifyInventoryItems);
                    permissions |= GetPermissionBit(SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter);
                    permissions |= GetPermissionBit(SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels);
                    permissions |= GetPermissionBit(SecurityPermission.PrinterMaestro_Reprint);
                    permissions |= GetPermissionBit(SecurityPermission.PrinterMaestro_Run);
                    break;

                case SecurityApplication.ReprintConsole:
                    permissions |= GetPermissionBit(SecurityPermission.ReprintConsole_Reprint);
                    permissions |= GetPermissionBit(SecurityPermission.ReprintConsole_Run);
                    permissions |= GetPermissionBit(SecurityPermission.ReprintConsole_ExportView);
                    break;

                case SecurityApplication.SystemDatabaseSetup:
                    permissions |= GetPermissionBit(SecurityPermission.SystemDatabaseSetup_Run);
                    break;

                case SecurityApplication.ProcessBuilder:
                    permissions |= GetPermissionBit(SecurityPermission.ProcessBuilder_Run);
                    break;

                // All Librarian permissions except Administer, so every node of its implication
                // chain except the last is set.
                case SecurityApplication.Librarian:
                    permissions |= GetPermissionBit(SecurityPermission.Librarian_Run);
                    permissions |= GetPermissionBit(SecurityPermission.Librarian_EditComments);
                    permissions |= GetPermissionBit(SecurityPermission.Librarian_EditFiles);
                    permissions |= GetPermissionBit(SecurityPermission.Librarian_FullFileControl);
                    permissions |= GetPermissionBit(SecurityPermission.Librarian_OpenPublishedFiles);
                    break;

                // Run and ExitFullScreen, the first two links of the Print Station chain, without
                // its Administer end.
                case SecurityApplication.PrintStation:
                    permissions |= GetPermissionBit(SecurityPermission.PrintStation_Run);
                    permissions |= GetPermissionBit(SecurityPermission.PrintStation_ExitFullScreen);
                    break;

                case SecurityApplication.BarTenderPrintPortal:
                    permissions |= GetPermissionBit(SecurityPermission.BarTenderPrintPortal_Run);
                    break;


                case SecurityApplication.DataBuilder:
                    permissions |= GetPermissionBit(SecurityPermission.DataBuilder_Run);
                    break;
            }

            // A result of 0 means the application had no case in the switch.
            return permissions;
        }
    }
}
