namespace Seagull.Services.SecuritySettings.Contracts.Properties {
    /// <summary>
    ///   A strongly-typed resource class over Resources.resx: the application and permission
    ///   display names that SecurityPermissions builds its name tables from.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Seagull.Services.SecuritySettings.Contracts.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>Looks up a localized string similar to 'Administer Cloud Storage'.</summary>
        internal static string AdminConsole_AdministerCloudStorage {
            get { return ResourceManager.GetString("AdminConsole_AdministerCloudStorage", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Administer Integrations'.</summary>
        internal static string AdminConsole_AdministerIntegrations {
            get { return ResourceManager.GetString("AdminConsole_AdministerIntegrations", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Administer Security'.</summary>
        internal static string AdminConsole_AdministerSecurity {
            get { return ResourceManager.GetString("AdminConsole_AdministerSecurity", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Administer System Database'.</summary>
        internal static string AdminConsole_AdministerSystemDb {
            get { return ResourceManager.GetString("AdminConsole_AdministerSystemDb", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Database Setup'.</summary>
        internal static string BarTender_ModifyDatabaseSetup {
            get { return ResourceManager.GetString("BarTender_ModifyDatabaseSetup", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Global Data Fields'.</summary>
        internal static string BarTender_ModifyGlobalDataFields {
            get { return ResourceManager.GetString("BarTender_ModifyGlobalDataFields", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Label Design'.</summary>
        internal static string BarTender_ModifyLabelDesign {
            get { return ResourceManager.GetString("BarTender_ModifyLabelDesign", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Page Setup'.</summary>
        internal static string BarTender_ModifyPageSetup {
            get { return ResourceManager.GetString("BarTender_ModifyPageSetup", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Print Dialog Options'.</summary>
        internal static string BarTender_ModifyPrintDialogOptions {
            get { return ResourceManager.GetString("BarTender_ModifyPrintDialogOptions", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Print Published Label Formats'.</summary>
        internal static string BarTender_PrintPublishedLabelFormats {
            get { return ResourceManager.GetString("BarTender_PrintPublishedLabelFormats", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Print Unpublished Label Formats'.</summary>
        internal static string BarTender_PrintUnpublishedLabelFormats {
            get { return ResourceManager.GetString("BarTender_PrintUnpublishedLabelFormats", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run XML Scripts'.</summary>
        internal static string BarTender_RunBtXMLScript {
            get { return ResourceManager.GetString("BarTender_RunBtXMLScript", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run Published Process Files'.</summary>
        internal static string BarTender_RunPublishedProcessFiles {
            get { return ResourceManager.GetString("BarTender_RunPublishedProcessFiles", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run Unpublished Process Files'.</summary>
        internal static string BarTender_RunUnpublishedProcessFiles {
            get { return ResourceManager.GetString("BarTender_RunUnpublishedProcessFiles", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Save Format'.</summary>
        internal static string BarTender_SaveFormat {
            get { return ResourceManager.GetString("BarTender_SaveFormat", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Save Format As'.</summary>
        internal static string BarTender_SaveFormatAs {
            get { return ResourceManager.GetString("BarTender_SaveFormatAs", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Set Label Format Passwords'.</summary>
        internal static string BarTender_SetLabelFormatPasswords {
            get { return ResourceManager.GetString("BarTender_SetLabelFormatPasswords", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'File States'.</summary>
        internal static string FileStates {
            get { return ResourceManager.GetString("FileStates", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Edit Comments'.</summary>
        internal static string Librarian_EditComments {
            get { return ResourceManager.GetString("Librarian_EditComments", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Edit Files'.</summary>
        internal static string Librarian_EditFiles {
            get { return ResourceManager.GetString("Librarian_EditFiles", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Edit'.</summary>
        internal static string Librarian_FileSystemPermission_Edit {
            get { return ResourceManager.GetString("Librarian_FileSystemPermission_Edit", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Full Control'.</summary>
        internal static string Librarian_FileSystemPermission_Full {
            get { return ResourceManager.GetString("Librarian_FileSystemPermission_Full", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'List'.</summary>
        internal static string Librarian_FileSystemPermission_List {
            get { return ResourceManager.GetString("Librarian_FileSystemPermission_List", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Open'.</summary>
        internal static string Librarian_FileSystemPermission_Open {
            get { return ResourceManager.GetString("Librarian_FileSystemPermission_Open", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Owner'.</summary>
        internal static string Librarian_FileSystemPermission_Owner {
            get { return ResourceManager.GetString("Librarian_FileSystemPermission_Owner", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Full File Control'.</summary>
        internal static string Librarian_FullFileControl {
            get { return ResourceManager.GetString("Librarian_FullFileControl", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Open Published Files'.</summary>
        internal static string Librarian_OpenPublishedFiles {
            get { return ResourceManager.GetString("Librarian_OpenPublishedFiles", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Exit Full Screen'.</summary>
        internal static string PrintStation_ExitFullScreen {
            get { return ResourceManager.GetString("PrintStation_ExitFullScreen", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Inventory Items'.</summary>
        internal static string PrinterMaestro_ModifyInventoryItems {
            get { return ResourceManager.GetString("PrinterMaestro_ModifyInventoryItems", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Item Usage in Printer'.</summary>
        internal static string PrinterMaestro_ModifyItemUsageinPrinter {
            get { return ResourceManager.GetString("PrinterMaestro_ModifyItemUsageinPrinter", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Store Room Stock Levels'.</summary>
        internal static string PrinterMaestro_ModifyStoreRoomStockLevels {
            get { return ResourceManager.GetString("PrinterMaestro_ModifyStoreRoomStockLevels", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Activation Wizard'.</summary>
        internal static string _ActivationWizard {
            get { return ResourceManager.GetString("_ActivationWizard", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Administration Console'.</summary>
        internal static string _AdminConsole {
            get { return ResourceManager.GetString("_AdminConsole", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Administer'.</summary>
        internal static string _Administer {
            get { return ResourceManager.GetString("_Administer", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Designer'.</summary>
        internal static string _BarTender {
            get { return ResourceManager.GetString("_BarTender", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Data Builder'.</summary>
        internal static string _DataBuilder {
            get { return ResourceManager.GetString("_DataBuilder", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Export View'.</summary>
        internal static string _ExportView {
            get { return ResourceManager.GetString("_ExportView", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'History Explorer'.</summary>
        internal static string _HistoryExplorer {
            get { return ResourceManager.GetString("_HistoryExplorer", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Integration Builder'.</summary>
        internal static string _IntegrationBuilder {
            get { return ResourceManager.GetString("_IntegrationBuilder", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'License Server'.</summary>
        internal static string _LicenseServer {
            get { return ResourceManager.GetString("_LicenseServer", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Modify Task Lists'.</summary>
        internal static string _ModifyTaskLists {
            get { return ResourceManager.GetString("_ModifyTaskLists", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Printer Maestro'.</summary>
        internal static string _PrinterMaestro {
            get { return ResourceManager.GetString("_PrinterMaestro", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Process Builder'.</summary>
        internal static string _ProcessBuilder {
            get { return ResourceManager.GetString("_ProcessBuilder", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Reprint'.</summary>
        internal static string _Reprint {
            get { return ResourceManager.GetString("_Reprint", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Reprint Console'.</summary>
        internal static string _ReprintConsole {
            get { return ResourceManager.GetString("_ReprintConsole", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run'.</summary>
        internal static string _Run {
            get { return ResourceManager.GetString("_Run", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run Published Task Lists'.</summary>
        internal static string _RunPublishedTaskLists {
            get { return ResourceManager.GetString("_RunPublishedTaskLists", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run Task Lists on Production Server'.</summary>
        internal static string _RunTaskListsOnProductionServer {
            get { return ResourceManager.GetString("_RunTaskListsOnProductionServer", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'Run Unpublished Task Lists'.</summary>
        internal static string _RunUnpublishedTaskLists {
            get { return ResourceManager.GetString("_RunUnpublishedTaskLists", resourceCulture); }
        }
        /// <summary>Looks up a localized string similar to 'System Database Setup'.</summary>
        internal static string _SystemDatabaseSetup {
            get { return ResourceManager.GetString("_SystemDatabaseSetup", resourceCulture); }
        }
    }
}
