// Strongly typed access to Properties/Resources.resx (written by hand in the form the resource designer generates).
namespace Seagull.Librarian.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Seagull.Librarian.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string _ArrangeIconsBy { get { return ResourceManager.GetString("_ArrangeIconsBy", resourceCulture); } }
        internal static string _AsWebPage { get { return ResourceManager.GetString("_AsWebPage", resourceCulture); } }
        internal static string _AutoArrange { get { return ResourceManager.GetString("_AutoArrange", resourceCulture); } }
        internal static string _Details { get { return ResourceManager.GetString("_Details", resourceCulture); } }
        internal static string _Folder { get { return ResourceManager.GetString("_Folder", resourceCulture); } }
        internal static string _Icons { get { return ResourceManager.GetString("_Icons", resourceCulture); } }
        internal static string _List { get { return ResourceManager.GetString("_List", resourceCulture); } }
        internal static string _Name { get { return ResourceManager.GetString("_Name", resourceCulture); } }
        internal static string _New { get { return ResourceManager.GetString("_New", resourceCulture); } }
        internal static string _Paste { get { return ResourceManager.GetString("_Paste", resourceCulture); } }
        internal static string _PasteShortcut { get { return ResourceManager.GetString("_PasteShortcut", resourceCulture); } }
        internal static string _PropertiesStr { get { return ResourceManager.GetString("_PropertiesStr", resourceCulture); } }
        internal static string _Refresh { get { return ResourceManager.GetString("_Refresh", resourceCulture); } }
        internal static string _ShortCut { get { return ResourceManager.GetString("_ShortCut", resourceCulture); } }
        internal static string _ShowInGroups { get { return ResourceManager.GetString("_ShowInGroups", resourceCulture); } }
        internal static string _Size { get { return ResourceManager.GetString("_Size", resourceCulture); } }
        internal static string _Thumbnails { get { return ResourceManager.GetString("_Thumbnails", resourceCulture); } }
        internal static string _Tiles { get { return ResourceManager.GetString("_Tiles", resourceCulture); } }
        internal static string _Type { get { return ResourceManager.GetString("_Type", resourceCulture); } }
        internal static string _View { get { return ResourceManager.GetString("_View", resourceCulture); } }
        internal static string allFileFilter { get { return ResourceManager.GetString("allFileFilter", resourceCulture); } }
        internal static string backString { get { return ResourceManager.GetString("backString", resourceCulture); } }
        internal static string browseForFolder_Title { get { return ResourceManager.GetString("browseForFolder_Title", resourceCulture); } }
        internal static string confirmDeleteFilePrompt { get { return ResourceManager.GetString("confirmDeleteFilePrompt", resourceCulture); } }
        internal static string confirmDeleteFileTitle { get { return ResourceManager.GetString("confirmDeleteFileTitle", resourceCulture); } }
        internal static string confirmDeleteFolderPrompt { get { return ResourceManager.GetString("confirmDeleteFolderPrompt", resourceCulture); } }
        internal static string confirmDeleteFolderTitle { get { return ResourceManager.GetString("confirmDeleteFolderTitle", resourceCulture); } }
        internal static string confirmDeleteItemsPrompt { get { return ResourceManager.GetString("confirmDeleteItemsPrompt", resourceCulture); } }
        internal static string confirmDeleteItemsTitle { get { return ResourceManager.GetString("confirmDeleteItemsTitle", resourceCulture); } }
        internal static Bitmap Copy { get { return (Bitmap)ResourceManager.GetObject("Copy", resourceCulture); } }
        internal static string createdString { get { return ResourceManager.GetString("createdString", resourceCulture); } }
        internal static string createFileCaption { get { return ResourceManager.GetString("createFileCaption", resourceCulture); } }
        internal static Bitmap Cut { get { return (Bitmap)ResourceManager.GetObject("Cut", resourceCulture); } }
        internal static string databaseError { get { return ResourceManager.GetString("databaseError", resourceCulture); } }
        internal static string dateModifiedString { get { return ResourceManager.GetString("dateModifiedString", resourceCulture); } }
        internal static string dbConnectFailed { get { return ResourceManager.GetString("dbConnectFailed", resourceCulture); } }
        internal static string dbNotConfigured { get { return ResourceManager.GetString("dbNotConfigured", resourceCulture); } }
        internal static string dbVersionMismatch { get { return ResourceManager.GetString("dbVersionMismatch", resourceCulture); } }
        internal static string defaultCommentDeleteFile { get { return ResourceManager.GetString("defaultCommentDeleteFile", resourceCulture); } }
        internal static string defaultCommentDeleteFolder { get { return ResourceManager.GetString("defaultCommentDeleteFolder", resourceCulture); } }
        internal static Bitmap Delete { get { return (Bitmap)ResourceManager.GetObject("Delete", resourceCulture); } }
        internal static string denyChangeStateMessage { get { return ResourceManager.GetString("denyChangeStateMessage", resourceCulture); } }
        internal static string denyMessage { get { return ResourceManager.GetString("denyMessage", resourceCulture); } }
        internal static string denyMultiplePermissions { get { return ResourceManager.GetString("denyMultiplePermissions", resourceCulture); } }
        internal static Icon Details { get { return (Icon)ResourceManager.GetObject("Details", resourceCulture); } }
        internal static string directoryExistsError { get { return ResourceManager.GetString("directoryExistsError", resourceCulture); } }
        internal static string directoryNameExists { get { return ResourceManager.GetString("directoryNameExists", resourceCulture); } }
        internal static Bitmap document { get { return (Bitmap)ResourceManager.GetObject("document", resourceCulture); } }
        internal static string fileDoesNotExist { get { return ResourceManager.GetString("fileDoesNotExist", resourceCulture); } }
        internal static string fileExistsError { get { return ResourceManager.GetString("fileExistsError", resourceCulture); } }
        internal static string fileLockedError { get { return ResourceManager.GetString("fileLockedError", resourceCulture); } }
        internal static string fileNameExists { get { return ResourceManager.GetString("fileNameExists", resourceCulture); } }
        internal static string fileNameExistsDeleted { get { return ResourceManager.GetString("fileNameExistsDeleted", resourceCulture); } }
        internal static string fileReplacePrompt { get { return ResourceManager.GetString("fileReplacePrompt", resourceCulture); } }
        internal static string forward_string { get { return ResourceManager.GetString("forward_string", resourceCulture); } }
        internal static Bitmap GoToParentFolder { get { return (Bitmap)ResourceManager.GetObject("GoToParentFolder", resourceCulture); } }
        internal static string history_button_tooltip { get { return ResourceManager.GetString("history_button_tooltip", resourceCulture); } }
        internal static string illegalOperationOnSpecialFolder { get { return ResourceManager.GetString("illegalOperationOnSpecialFolder", resourceCulture); } }
        internal static string invalidCharacterWarning { get { return ResourceManager.GetString("invalidCharacterWarning", resourceCulture); } }
        internal static string invalidFileName { get { return ResourceManager.GetString("invalidFileName", resourceCulture); } }
        internal static Icon Layout { get { return (Icon)ResourceManager.GetObject("Layout", resourceCulture); } }
        internal static Icon Librarian { get { return (Icon)ResourceManager.GetObject("Librarian", resourceCulture); } }
        internal static string locationSetup { get { return ResourceManager.GetString("locationSetup", resourceCulture); } }
        internal static Bitmap NavBack { get { return (Bitmap)ResourceManager.GetObject("NavBack", resourceCulture); } }
        internal static Bitmap NavForward { get { return (Bitmap)ResourceManager.GetObject("NavForward", resourceCulture); } }
        internal static Icon Navigation { get { return (Icon)ResourceManager.GetObject("Navigation", resourceCulture); } }
        internal static Bitmap NewFolder { get { return (Bitmap)ResourceManager.GetObject("NewFolder", resourceCulture); } }
        internal static string newFolderName { get { return ResourceManager.GetString("newFolderName", resourceCulture); } }
        internal static string open { get { return ResourceManager.GetString("open", resourceCulture); } }
        internal static string openDialogTitle { get { return ResourceManager.GetString("openDialogTitle", resourceCulture); } }
        internal static string operationFailed { get { return ResourceManager.GetString("operationFailed", resourceCulture); } }
        internal static Bitmap Paste { get { return (Bitmap)ResourceManager.GetObject("Paste", resourceCulture); } }
        internal static string pathDoesNotExist { get { return ResourceManager.GetString("pathDoesNotExist", resourceCulture); } }
        internal static string pictures { get { return ResourceManager.GetString("pictures", resourceCulture); } }
        internal static Icon Preview { get { return (Icon)ResourceManager.GetObject("Preview", resourceCulture); } }
        internal static Bitmap Properties { get { return (Bitmap)ResourceManager.GetObject("Properties", resourceCulture); } }
        internal static Bitmap Repeat { get { return (Bitmap)ResourceManager.GetObject("Repeat", resourceCulture); } }
        internal static string save { get { return ResourceManager.GetString("save", resourceCulture); } }
        internal static string saveAs { get { return ResourceManager.GetString("saveAs", resourceCulture); } }
        internal static string saveDialogTitle { get { return ResourceManager.GetString("saveDialogTitle", resourceCulture); } }
        internal static string stateInUseError { get { return ResourceManager.GetString("stateInUseError", resourceCulture); } }
        internal static Bitmap ThumbnailView { get { return (Bitmap)ResourceManager.GetObject("ThumbnailView", resourceCulture); } }
        internal static string tooLongFileName { get { return ResourceManager.GetString("tooLongFileName", resourceCulture); } }
        internal static string upgradeNeededDatabase { get { return ResourceManager.GetString("upgradeNeededDatabase", resourceCulture); } }
        internal static string vaultOverwritePrompt { get { return ResourceManager.GetString("vaultOverwritePrompt", resourceCulture); } }
        internal static string xmlInvalidError { get { return ResourceManager.GetString("xmlInvalidError", resourceCulture); } }
    }
}
