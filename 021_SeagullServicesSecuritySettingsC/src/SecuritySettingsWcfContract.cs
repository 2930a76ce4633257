#region Seagull BarTender Libraries

using Seagull.Framework;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;

#endregion Seagull BarTender Libraries

namespace Seagull.Services.SecuritySettings.Contracts {
    #region Contract IService

    /// <summary>
    /// Defines security settings service operations.
    /// </summary>
    [ServiceContract(Namespace = "Seagull.Services.SecuritySettings.Contracts", Name = "ISecuritySettings")]
    public interface ISecuritySettings {
        /// <summary>
        /// Determines if the service is alive and available or local.
        /// </summary>
        [OperationContract]
        bool CanCommunicateWithService();

        /// <summary>
        /// Set to true when the system database is configured
        /// </summary>
        [OperationContract]
        void SetDatabaseConfiguredState();

        /// <summary>
        /// Perform a clean up of all services that hold cache related objects
        /// </summary>
        [OperationContract]
        void ClearAllCaches();

        /// <summary>
        /// Gets whether or not label formats should be encrypted
        /// </summary>
        [OperationContract]
        bool GetEncryptLabelFormats();

        /// <summary>
        /// Gets the current key to use when encrypting label formats
        /// </summary>
        [OperationContract]
        EncryptionKey GetActiveFormatEncryptionKey();

        /// <summary>
        /// Gets the keys used when encrypting label formats
        /// </summary>
        [OperationContract]
        ReadOnlyCollection<EncryptionKey> GetFormatEncryptionKeys();

        /// <summary>
        /// Refresh the dynamic permissions held within the Service
        /// </summary>
        [OperationContract]
        void RefreshDynamicPermissions(bool force = true);

        /// <summary>
        /// Refresh the edition information held within the Service
        /// </summary>
        [OperationContract]
        void RefreshEditionInformation();

        //////////////
        // Properties
        //////////////

        /// <summary>
        /// Returns whether or not login credentials can be overridden on a per transaction basis.
        /// </summary>
        /// <returns>True if the current BarTender login credentials can be overridden</returns>
        [OperationContract]
        bool AllowLoginOverride();

        /// <summary>
        /// Runs a procedure to determine whether or not security is enabled.
        /// </summary>
        /// <returns>True if security is enabled, else false</returns>
        [OperationContract]
        bool IsSecurityEnabled();

        ////////////////////////////////
        // Logging Methods and Functions
        ////////////////////////////////

        /// <summary>
        /// Logs a permission check that was performed.
        /// </summary>
        /// <param name="loggedInUser">The currently logged in user name</param>
        /// <param name="events">LogEventBunch to be logged</param>
        [OperationContract]
        void LogPermissionCheck(string loggedInUser, List<LogEventBunch> events);

        /// <summary>
        /// Determines whether or not the currently logged on user has the permission specified.
        /// </summary>
        /// <param name="query">The query object the details what what permission check should occur for the behaviour</param>
        /// <returns>Instructing callers how to behave</returns>
        [OperationContract]
        SecurityResult PermissionCheck(SecurityQuery query);

        /////////////////
        // Library Forms
        /////////////////

        /// <summary>
        /// Retrieves the last update of the local user security XML file
        /// </summary>
        [OperationContract]
        int GetLastLibFileStateLastUpdate();

        /////////////////////////////////////////////
        // Database Setup - MUST HAVE NO ADMIN RIGHTS
        /////////////////////////////////////////////

        /// <summary>
        /// Determines if the system database has been configured
        /// </summary>
        [OperationContract]
        bool SystemDatabaseConfigured();

        /// <summary>
        /// Determines if the system database can be connected to
        /// </summary>
        [OperationContract]
        bool SystemDatabaseCanConnect(out string errorMessage);

        ///////////////////////////////////////////////////////////////////////////////
        // BarTender.Common does not have admin access, the following functions are
        // used by the librarian app and the security editor to deal with admin access
        ///////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets the current security XML document.
        /// </summary>
        [OperationContract]
        string GetSecurityXmlDocument();

        /// <summary>
        /// Saves the updated security XML document.
        /// </summary>
        [OperationContract]
        void WriteUpdatedSecurityXmlDocument(string oldXml, string doc);

        /// <summary>
        /// Determines whether or not we have a local security file on this computer.
        /// </summary>
        /// <param name="file">The security file to check</param>
        [OperationContract]
        bool IsLocalSecurityFile(string file);

        /// <summary>
        ///  Gets the effective permissions for the current user
        /// </summary>
        /// <returns>The effective permissions</returns>
        [OperationContract]
        SecurityPermissionCollection GetCurrentUserEffectivePermissions();

        /// <summary>
        /// Returns a list of all permissions for the specified application.
        /// </summary>
        /// <param name="omitHidden">Whether or not to return hidden permissions</param>
        /// <param name="includeDynamic">Whether or not to include what we know about the dynamic permissions</param>
        [OperationContract]
        SecurityPermissionCollection GetAllPermissionsForApplication(SecurityApplication application, bool omitHidden = true, bool includeDynamic = true);

        /// <summary>
        /// Retrieves dynamic permission text for all applications
        /// </summary>
        /// <returns>A dictionary mapping applications to dynamic permissions</returns>
        [OperationContract]
        SecurityPermissionDictionary GetDynamicPermissionTextForApplications();
    }

    #endregion Contract IService

    #region SecurityApplication class

    /// <summary>
    /// Each value is shifted left 16 bits to form the namespace of its SecurityPermission members,
    /// so values must stay unique and must not be renumbered once permissions are stored or
    /// compared by number. For example, Librarian = 10 gives the namespace 0x000A0000.
    /// </summary>
    public enum SecurityApplication {
        // BarTender Administration tools
        ActivationWizard = 1,
        /// <summary>
        /// Since 2 &lt;&lt; 16 = 0x00020000, every BarTender permission lies between 0x00020000 and
        /// 0x0002FFFF.
        /// </summary>
        BarTender = 2,
        /// <summary>
        /// IntegrationBuilder permissions use namespace 0x00030000.
        /// </summary>
        IntegrationBuilder = 3,
        /// <summary>
        /// HistoryExplorer permissions use namespace 0x00040000.
        /// </summary>
        HistoryExplorer = 4,
        /// <summary>
        /// No SecurityPermission member uses this namespace.
        /// </summary>
        LicenseServer = 5,
        /// <summary>
        /// PrinterMaestro permissions use namespace 0x00060000.
        /// </summary>
        PrinterMaestro = 6,
        /// <summary>
        /// ReprintConsole permissions use namespace 0x00070000.
        /// </summary>
        ReprintConsole = 7,
        /// <summary>
        /// SystemDatabaseSetup permissions use namespace 0x00080000.
        /// </summary>
        SystemDatabaseSetup = 8,
        /// <summary>
        /// ProcessBuilder permissions use namespace 0x00090000.
        /// </summary>
        ProcessBuilder = 9,
        /// <summary>
        /// Librarian permissions use namespace 0x000A0000.
        /// </summary>
        Librarian = 10,
        /// <summary>
        /// No SecurityPermission member uses this namespace.
        /// </summary>
        Librarian_FileStates = 11,

        // BarTender.BarTender.PrintPortal
        PrintStation = 12,
        /// <summary>
        /// BarTenderPrintPortal permissions use namespace 0x000D0000.
        /// </summary>
        BarTenderPrintPortal = 13,
        /// <summary>
        /// AdminConsole permissions use namespace 0x000E0000.
        /// </summary>
        AdminConsole = 14,
        /// <summary>
        /// The highest namespace used so far; a new application would take 16.
        /// </summary>
        DataBuilder = 15,

        // Second names the Librarian parts use for applications above; each stands for the same
        // application, so no namespace is shared between two applications.
        LibrarianFileStates = Librarian_FileStates,
        SeagullVault_Seagull = Librarian_FileStates,
        Vault = Librarian,
        BitStream = BarTender
    };

    #endregion SecurityApplication class

    #region Security Event

    /// <summary>
    /// The log event of this particular event
    /// </summary>
    public enum SecurityEvent {
        /// <summary>
        /// Allowed is 0, so a default-initialized SecurityEvent reads as Allowed.
        /// </summary>
        Allowed = 0,
        /// <summary>
        /// The numeric values are part of the contract, so keep them fixed if events are logged or
        /// sent by number.
        /// </summary>
        Denied = 1,
        AttemptFailed = 2,
        Canceled = 3
    }

    #endregion Security Event

    #region SecurityPermission class

    /// <summary>
    /// Defines all the security permissions.
    ///
    /// If you ^ (xor) together a permission namespace shifted left by 16 bits
    /// with an integer, the resulting number indicates the permission with the
    /// given int code.
    ///
    /// You should *never* xor two namespaces together.
    /// </summary>
    public enum SecurityPermission {
        /// <summary>
        /// NONE is used when "none" is specified as
        /// the permission in the security xml document.
        /// </summary>
        NoPermission = 0,

        /// <summary>
        /// Activation wizard administration interface
        /// </summary>
        ActivationWizard_Administer = (((int)SecurityApplication.ActivationWizard) << 16) ^ 0x00,

        /// <summary>
        /// Can run the activation wizard
        /// </summary>
        ActivationWizard_Run = (((int)SecurityApplication.ActivationWizard) << 16) ^ 0x01,

        // Start of BarTender Permissions ==============================================

        /// <summary>
        /// Administer the core BarTender program.
        /// </summary>
        BarTender_Administer = (((int)SecurityApplication.BarTender) << 16) ^ 0x00,

        /// <summary>
        /// Run print files with data from xml scripts.
        /// </summary>
        BarTender_RunXMLScript = (((int)SecurityApplication.BarTender) << 16) ^ 0x01,

        /// <summary>
        /// Save label formats to their originating location.
        /// </summary>
        BarTender_SaveFormat = (((int)SecurityApplication.BarTender) << 16) ^ 0x02,

        /// <summary>
        /// Print label formats that have not been name locked (opened and checked in via libairan).
        /// </summary>
        BarTender_PrintUnpublishedLabelFormats = (((int)SecurityApplication.BarTender) << 16) ^ 0x03,

        /// <summary>
        /// Modify the label design.
        /// </summary>
        BarTender_ModifyLabelDesign = (((int)SecurityApplication.BarTender) << 16) ^ 0x04,

        /// <summary>
        ///  Modify and save the PrintOptions (which set the global default PrintOptions for all users)
        /// </summary>
        BarTender_ModifyPrintDialogOptions = (((int)SecurityApplication.BarTender) << 16) ^ 0x05,

        /// <summary>
        /// Modify the page settings.
        /// </summary>
        BarTender_ModifyPageSetup = (((int)SecurityApplication.BarTender) << 16) ^ 0x06,

        /// <summary>
        /// Modify database settings for label formats with databases.
        /// </summary>
        BarTender_ModifyDatabaseSetup = (((int)SecurityApplication.BarTender) << 16) ^ 0x07,

        /// <summary>
        /// Set passwords for enterprise label formats parameterized in label printing and process files.
        /// </summary>
        BarTender_SetLabelFormatPasswords = (((int)SecurityApplication.BarTender) << 16) ^ 0x08,

        /// <summary>
        /// Run any type of label format regardless whether it is published or not
        /// </summary>
        BarTender_Run = (((int)SecurityApplication.BarTender) << 16) ^ 0x09,

        /// <summary>
        /// Run label formats that have not been name locked in process files.
        /// </summary>
        BarTender_RunUnpublishedProcessFiles = (((int)SecurityApplication.BarTender) << 16) ^ 0x0A,

        /// <summary>
        /// Run label formats in printing, only label formats that are name locked (opened and checked in) will print.
        /// </summary>
        BarTender_PrintPublishedLabelFormats = (((int)SecurityApplication.BarTender) << 16) ^ 0x0B,

        /// <summary>
        /// Code 0x0C in the BarTender namespace: (2 &lt;&lt; 16) ^ 0x0C = 0x0002000C.
        /// </summary>
        BarTender_SaveFormatAs = (((int)SecurityApplication.BarTender) << 16) ^ 0x0C,

        /// <summary>
        ///  Run label formats that have been name locked in process files,
        ///  this will also allow running process files that have been name locked.
        /// </summary>
        BarTender_RunPublishedProcessFiles = (((int)SecurityApplication.BarTender) << 16) ^ 0x0D,

        /// <summary>
        /// Some features of the BarTender Editor are enabled or disabled when they .btln file is accessed.
        /// When the global settings are modified (i.e. Help | Options), these permissions have to be modified while the .btln file is closed.
        /// Until we have a better solution this is the workaround.  
        /// </summary>
        BarTender_ModifyGlobalDataFields = (((int)SecurityApplication.BarTender) << 16) ^ 0x0E,
        // End of BarTender Permissions ================================================

        // Start of IntegrationBuilder Permissions ======================================

        /// <summary>
        /// Administer the IntegrationBuilder.  Functions as Run as it is not possible to administer without running.
        /// </summary>
        IntegrationBuilder_Administer = (((int)SecurityApplication.IntegrationBuilder) << 16) ^ 0x00,

        /// <summary>
        /// Run IntegrationBuilder with the ability to open task lists but not save them.
        /// </summary>
        IntegrationBuilder_Run = (((int)SecurityApplication.IntegrationBuilder) << 16) ^ 0x01,

        /// <summary>
        /// Run IntegrationBuilder with the ability to open and save task lists, but the cannot
        /// be executed via EPS or Execute Process File.
        /// </summary>
        IntegrationBuilder_ModifyTaskLists = (((int)SecurityApplication.IntegrationBuilder) << 16) ^ 0x02,

        /// <summary>
        /// Run unpublished task lists in IntegrationBuilder.  This permissions only applies to 
        /// task lists that are open and saved within IB.
        /// </summary>
        IntegrationBuilder_RunUnpublishedTaskLists = (((int)SecurityApplication.IntegrationBuilder) << 16) ^ 0x03,

        /// <summary>
        /// Run published task lists in IntegrationBuilder.  This permissions only applies to 
        /// task lists that are open and saved within IB.
        /// </summary>
        IntegrationBuilder_RunPublishedTaskLists = (((int)SecurityApplication.IntegrationBuilder) << 16) ^ 0x04,

        /// <summary>
        /// Run task list published either within IB or outside of the the file path when execution
        /// is done externally.
        /// </summary>
        IntegrationBuilder_RunTaskListsOnProductionServer = (((int)SecurityApplication.IntegrationBuilder) << 16) ^ 0x05,
        // End of IntegrationBuilder Permissions ========================================

        // Start of HistoryExplorer Permissions =========================================
        HistoryExplorer_Administer = (((int)SecurityApplication.HistoryExplorer) << 16) ^ 0x00,

        /// <summary>
        /// Run is code 0x01 in every namespace that has one, except AdminConsole. Administer is
        /// always 0x00 where it exists.
        /// </summary>
        HistoryExplorer_Run = (((int)SecurityApplication.HistoryExplorer) << 16) ^ 0x01,

        /// <summary>
        /// HistoryExplorer and ReprintConsole use the same codes 0x02 for Reprint and 0x03 for
        /// ExportView. Only the namespace tells them apart: 0x00040002 vs 0x00070002.
        /// </summary>
        HistoryExplorer_Reprint = (((int)SecurityApplication.HistoryExplorer) << 16) ^ 0x02,

        /// <summary>
        /// (4 &lt;&lt; 16) ^ 0x03 = 0x00040003.
        /// </summary>
        HistoryExplorer_ExportView = (((int)SecurityApplication.HistoryExplorer) << 16) ^ 0x03,
        // End of HistoryExplorer Permissions ===========================================

        // Start of PrinterMaestro Permissions ======================================
        PrinterMaestro_Administer = (((int)SecurityApplication.PrinterMaestro) << 16) ^ 0x00,

        /// <summary>
        /// Application 5 (LicenseServer) has no permissions here, so there is no 0x0005xxxx value.
        /// </summary>
        PrinterMaestro_Run = (((int)SecurityApplication.PrinterMaestro) << 16) ^ 0x01,

        /// <summary>
        /// Code 0x02 is PrinterMaestro_Reprint: (6 &lt;&lt; 16) ^ 0x02 = 0x00060002.
        /// </summary>
        PrinterMaestro_Reprint = (((int)SecurityApplication.PrinterMaestro) << 16) ^ 0x02,

        /// <summary>
        /// Inventory codes continue upward from 0x03 in namespace 0x00060000.
        /// </summary>
        PrinterMaestro_ModifyInventoryItems = (((int)SecurityApplication.PrinterMaestro) << 16) ^ 0x03,

        /// <summary>
        /// (6 &lt;&lt; 16) ^ 0x04 = 0x00060004.
        /// </summary>
        PrinterMaestro_ModifyStoreRoomStockLevels = (((int)SecurityApplication.PrinterMaestro) << 16) ^ 0x04,

        /// <summary>
        /// The member name is used as it stands. Renaming it would change any text that stores the
        /// permission by name.
        /// </summary>
        PrinterMaestro_ModifyItemUsageinPrinter = (((int)SecurityApplication.PrinterMaestro) << 16) ^ 0x05,
        // End of PrinterMaestro Permissions ========================================

        // Start of ReprintConsole Permissions ======================================
        ReprintConsole_Administer = (((int)SecurityApplication.ReprintConsole) << 16) ^ 0x00,

        /// <summary>
        /// (7 &lt;&lt; 16) ^ 0x01 = 0x00070001.
        /// </summary>
        ReprintConsole_Run = (((int)SecurityApplication.ReprintConsole) << 16) ^ 0x01,

        /// <summary>
        /// This is the same low code as PrinterMaestro_Reprint and HistoryExplorer_Reprint, but it
        /// is a distinct permission.
        /// </summary>
        ReprintConsole_Reprint = (((int)SecurityApplication.ReprintConsole) << 16) ^ 0x02,

        /// <summary>
        /// (7 &lt;&lt; 16) ^ 0x03 = 0x00070003.
        /// </summary>
        ReprintConsole_ExportView = (((int)SecurityApplication.ReprintConsole) << 16) ^ 0x03,
        // End of ReprintConsole Permissions ========================================

        // Start of SystemDatabaseSetup Permissions =================================
        SystemDatabaseSetup_Administer = (((int)SecurityApplication.SystemDatabaseSetup) << 16) ^ 0x00,

        /// <summary>
        /// (8 &lt;&lt; 16) ^ 0x01 = 0x00080001.
        /// </summary>
        SystemDatabaseSetup_Run = (((int)SecurityApplication.SystemDatabaseSetup) << 16) ^ 0x01,
        // End of SystemDatabaseSetup Permissions ===================================

        // Start of ProcessBuilder Permissions ======================================
        ProcessBuilder_Administer = (((int)SecurityApplication.ProcessBuilder) << 16) ^ 0x00,

        /// <summary>
        /// (9 &lt;&lt; 16) ^ 0x01 = 0x00090001.
        /// </summary>
        ProcessBuilder_Run = (((int)SecurityApplication.ProcessBuilder) << 16) ^ 0x01,
        // End of ProcessBuilder Permissions ========================================

        // Start of Librarian Permissions ==========================================
        Librarian_Administer = (((int)SecurityApplication.Librarian) << 16) ^ 0x00,

        /// <summary>
        /// (10 &lt;&lt; 16) ^ 0x01 = 0x000A0001.
        /// </summary>
        Librarian_Run = (((int)SecurityApplication.Librarian) << 16) ^ 0x01,

        /// <summary>
        /// Librarian codes 0x02 to 0x05 follow in namespace 0x000A0000.
        /// </summary>
        Librarian_EditComments = (((int)SecurityApplication.Librarian) << 16) ^ 0x02,

        /// <summary>
        /// (10 &lt;&lt; 16) ^ 0x03 = 0x000A0003.
        /// </summary>
        Librarian_EditFiles = (((int)SecurityApplication.Librarian) << 16) ^ 0x03,

        /// <summary>
        /// (10 &lt;&lt; 16) ^ 0x04 = 0x000A0004.
        /// </summary>
        Librarian_FullFileControl = (((int)SecurityApplication.Librarian) << 16) ^ 0x04,

        /// <summary>
        /// (10 &lt;&lt; 16) ^ 0x05 = 0x000A0005. Application 11 (Librarian_FileStates) has no
        /// permissions in this enum.
        /// </summary>
        Librarian_OpenPublishedFiles = (((int)SecurityApplication.Librarian) << 16) ^ 0x05,

        // Second names the Librarian parts use for the Librarian permissions above.
        None = NoPermission,
        Admin = Librarian_Administer,
        VaultAdministrate = Librarian_Administer,
        VaultAdministrator = Librarian_Administer,
        VaultRun = Librarian_Run,
        VaultUser = Librarian_Run,
        VaultRead = Librarian_Run,
        VaultCreateView = Librarian_Run,
        BitStreamIntegration = Librarian_Run,
        FileEditComment = Librarian_EditComments,
        FileRevise = Librarian_EditFiles,
        VaultChange = Librarian_EditFiles,
        VaultFileEdit = Librarian_EditFiles,
        VaultFileEditDraft = Librarian_EditFiles,
        VaultFileUndeleteDraft = Librarian_EditFiles,
        Modify = Librarian_EditFiles,
        Write = Librarian_EditFiles,
        Workflow_ModifyFiles = Librarian_EditFiles,
        LibrarianFileOpenLocal = Librarian_EditFiles,
        FileEditLocation = Librarian_FullFileControl,
        File_Remove = Librarian_FullFileControl,
        FileManageSecurity = Librarian_FullFileControl,
        FileAccess = Librarian_FullFileControl,
        FileSkipCheckIfFileExists = Librarian_FullFileControl,
        VaultPublish = Librarian_FullFileControl,
        LibrarianFileOpenPublished = Librarian_OpenPublishedFiles,
        Workflow_OpenPublished = Librarian_OpenPublishedFiles,
        VaultFileOpenLatest = Librarian_OpenPublishedFiles,
        // End of Librarian Permissions ============================================

        // Start of PrintStation Permissions ========================================
        PrintStation_Administer = (((int)SecurityApplication.PrintStation) << 16) ^ 0x00,
        /// <summary>
        /// Unlike most applications, PrintStation has no blank line between its members; the codes
        /// still run 0x00, 0x01, 0x02 under namespace 12 &lt;&lt; 16 = 0x000C0000.
        /// </summary>
        PrintStation_Run = (((int)SecurityApplication.PrintStation) << 16) ^ 0x01,
        /// <summary>
        /// (12 &lt;&lt; 16) ^ 0x02 = 0x000C0002.
        /// </summary>
        PrintStation_ExitFullScreen = (((int)SecurityApplication.PrintStation) << 16) ^ 0x02,
        // End of PrintStation Permissions ==========================================

        // Start of BarTenderPrintPortal Permissions ================================
        BarTenderPrintPortal_Administer = (((int)SecurityApplication.BarTenderPrintPortal) << 16) ^ 0x00,
        /// <summary>
        /// (13 &lt;&lt; 16) ^ 0x01 = 0x000D0001.
        /// </summary>
        BarTenderPrintPortal_Run = (((int)SecurityApplication.BarTenderPrintPortal) << 16) ^ 0x01,
        // End of BarTenderPrintPortal Permissions ==================================

        // Start of AdminConsole Permissions =========================================
        AdminConsole_Run = (((int)SecurityApplication.AdminConsole) << 16) ^ 0x00,
        /// <summary>
        /// AdminConsole has no Administer member. Code 0x00 belongs to AdminConsole_Run, so the
        /// security codes here start at 0x01.
        /// </summary>
        AdminConsole_AdministerSecurity = (((int)SecurityApplication.AdminConsole) << 16) ^ 0x01,
        /// <summary>
        /// (14 &lt;&lt; 16) ^ 0x02 = 0x000E0002.
        /// </summary>
        AdminConsole_AdministerSystemDb = (((int)SecurityApplication.AdminConsole) << 16) ^ 0x02,
        /// <summary>
        /// Codes must stay below 0x10000 so the XOR only touches the low 16 bits and never changes
        /// the application namespace.
        /// </summary>
        AdminConsole_AdministerCloudStorage = (((int)SecurityApplication.AdminConsole) << 16) ^ 0x03,
        /// <summary>
        /// A new AdminConsole permission takes the next free code, 0x05, within namespace
        /// 0x000E0000.
        /// </summary>
        AdminConsole_AdministerIntegrations = (((int)SecurityApplication.AdminConsole) << 16) ^ 0x04,
        // End of AdminConsole Permissions===========================================

        // Start of DataBuilder Permissions =========================================
        DataBuilder_Administer = (((int)SecurityApplication.DataBuilder) << 16) ^ 0x00,
        /// <summary>
        /// DataBuilder = 15, so this is (15 &lt;&lt; 16) ^ 0x01 = 0x000F0001. An application
        /// numbered 32768 or higher would shift into the sign bit of the int.
        /// </summary>
        DataBuilder_Run = (((int)SecurityApplication.DataBuilder) << 16) ^ 0x01,
        // End of DataBuilder Permissions ===========================================
    }

    #endregion SecurityPermission class
}
