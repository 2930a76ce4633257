/*
 * Holds shared names for the installer: message keys, product, site and certificate names, token
 * type labels, and the installer's own directory and its parent. The two directories are filled by
 * the static constructor the first time the class is used.
 */
using System.IO;
using System.Reflection;

namespace TellaVio.Installer.Libs
{
    public class Constants
    {
        /// <summary>
        /// Message identifiers; each value is the same text as its constant name.
        /// </summary>
        public const string MSGNEXTCLICKED	        = "MSGNEXTCLICKED";
        public const string MSGPREVIOUSCLICKED      = "MSGPREVIOUSCLICKED";
        public const string MSGOPENURLCLICKED       = "MSGOPENURLCLICKED";
        public const string MSGSHOWERROR            = "MSGSHOWERROR";
        public const string MSGINSTALLWEBSERVER     = "MSGINSTALLWEBSERVER";
        public const string MSGINSTALLAMS           = "MSGINSTALLAMS";
        public const string MSGINSTALLPRINTSERVER   = "MSGINSTALLPRINTSERVER";
        public const string MSGINSTALLDATABASETABLES   = "MSGINSTALLDATABASETABLES";
        public const string MSGINSTALLOPTIONS       = "MSGINSTALLOPTIONS";
        public const string MSGBASESERVICEURL   = "MSGBASESERVICEURL";
        public const string MSGENCRYPTSERVICES   = "MSGENCRYPTSERVICES";
        public const string MSGCONNECTIVITYOPTIONS  = "MSGCONNECTIVITYOPTIONS";

        /// <summary>
        /// Mutable static fields; they hold empty strings only until the static constructor runs.
        /// </summary>
        public static string APPDIR                    = "";
        public static string APPPARENTDIR              = "";
        public static string TELLAVIOSITE          = "TellaVio";
        public static string JALREVEXCERTIFICATENAME = "JalreVex Technologies";
        public static string APPNAMERADS            = "TellaVio! RADS";
        public static string APPNAMESYNC            = "TellaVio! Handheld Sync";
        public static string APPNAMEAMS             = "Alarm Monitoring Service";
        /// <summary>
        /// File name of the root certificate: the default certificate name plus ".cer".
        /// </summary>
        public const string ROOTCERTNAME                = "JalreVex Technologies.cer";
        public const string TOKENTYPEJWT                = "JWT";
        public const string TOKENTYPEOPAQUE             = "Opaque";
        
        static Constants() 
        {
            APPDIR = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // One level above the assembly folder; CertificateHelper also looks for root .cer
            // files here.
            APPPARENTDIR = Directory.GetParent(APPDIR).FullName;
        }

    }

}
