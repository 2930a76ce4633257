using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ss = Seagull.Services.SecuritySettings.Contracts;


namespace Seagull.Services.SecuritySettings.Client
{
    // This Object stands in for the SecuritySettings Client when in Rimage
    // Mode (Persistent Write)
    // This class implements the same interface that the actual Security settings
    //   service proxy implements.  This way the code can use one or the other.

    public class RimageSecuritySettings : ss.ISecuritySettings
    {
        // Constructor
        public RimageSecuritySettings()
        {
        }

        // Activation

        // Can the service even be called.
        public bool CanCommunicateWithService()
        {
            // Reports the service as unreachable, since no service is used in this mode.
            return false;
        }

        // Database Feature.  Two methods here.  
        public void SetDatabaseConfiguredState()
        {
        }

        public void ClearAllCaches()
        {
        }

        // Only used for Rimage Support.
        public bool GetEncryptLabelFormats()
        {
            return false;
        }

        public ss.EncryptionKey GetActiveFormatEncryptionKey()
        {
            // Throws because no key exists in this mode; callers should rely on
            // GetEncryptLabelFormats returning false first.
            throw new System.Exception();
        }

        public ReadOnlyCollection<ss.EncryptionKey> GetFormatEncryptionKeys()
        {
            return new List<ss.EncryptionKey>().AsReadOnly();
        }

        public void RefreshDynamicPermissions(bool force = true)
        {
        }

        public void RefreshEditionInformation()
        {
        }

        // Allow login override during dongle failure.
        public bool AllowLoginOverride()
        {
            return false;
        }

        // service can report if security is enabled.
        public bool IsSecurityEnabled()
        {
            // Security reads as disabled, which puts the context into bypass unless diagnostic
            // mode is on.
            return false;
        }

        // This send does not need to be acknowledged back.
        public void LogPermissionCheck(string loggedInUser, List<ss.LogEventBunch> events)
        {
            // Does nothing in Rimage Mode
        }


        // Check Permissions.
        public ss.SecurityResult PermissionCheck(ss.SecurityQuery query)
        {
            // Auto allow all of the permissions.
            ss.SecurityResult rslt = new ss.SecurityResult();
            rslt.allowed = new List<ss.SecurityPermission>();
            rslt.digitalSignature = new List<ss.SecurityPermission>();
            rslt.denied = new List<ss.SecurityPermission>();

            // Every requested permission is granted, with nothing denied and no signature needed.
            rslt.allowed.AddRange(query.requested);
            // The caller's file queries come back unchanged, so their allowed masks are whatever
            // the caller already set.
            rslt.fileSecurity = query.fileSecurity;
            rslt.canOverride = false;

            return rslt;
        }


        public bool SystemDatabaseConfigured()
        {
            return false;
        }

        public bool SystemDatabaseCanConnect(out string errorMessage)
        {
            errorMessage = null;
            return false;

        }



        public int GetLastLibFileStateLastUpdate()
        {
            // The smallest possible value, so any comparison against a real update stamp treats
            // this as never updated.
            return int.MinValue;
        }

        public string GetSecurityXmlDocument()
        {
            // A null document makes the context constructor skip parsing and stay out of
            // diagnostic mode.
            return null;
        }

        public void WriteUpdatedSecurityXmlDocument(string oldXml, string xmlString)
        {
        }

        /// <summary>
        /// Sends a file name to the Service to see if it is a LOCAL
        ///   security file or not.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsLocalSecurityFile(string file)
        {
            // Throws because there is no service to decide which files are local.
            throw new System.Exception();
        }

        public Seagull.Services.SecuritySettings.Contracts.SecurityPermissionCollection GetCurrentUserEffectivePermissions()
        {
            return new Seagull.Services.SecuritySettings.Contracts.SecurityPermissionCollection();
        }

        public Seagull.Services.SecuritySettings.Contracts.SecurityPermissionCollection GetAllPermissionsForApplication(ss.SecurityApplication application, bool omitHidden=true, bool includeDynamic = true)
        {
            return new Seagull.Services.SecuritySettings.Contracts.SecurityPermissionCollection();
        }

        public ss.SecurityPermissionDictionary GetDynamicPermissionTextForApplications()
        {
            return new ss.SecurityPermissionDictionary();
        }
    }
}
