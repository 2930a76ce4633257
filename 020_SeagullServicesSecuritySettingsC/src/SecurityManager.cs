using System;
using System.Collections.Generic;
using System.ServiceModel;


using Seagull.Framework;
using ss = Seagull.Services.SecuritySettings.Contracts;
using System.Collections.ObjectModel;


namespace Seagull.Services.SecuritySettings.Client
{
    // Adds In extra context functionality.
    internal class SecurityManagerWindowTrackingNotifier : Seagull.Framework.ParentWindowTrackingNotifier
    {
        /// <summary>
        /// Routes the framework's parent window notifications to the manager so service prompts can
        /// be parented to the active window.
        /// </summary>
        public override void Set(IntPtr HWND)
        {
            SecurityManager.Instance.AddParentWindowToStack(HWND);
        }
        public override void UnSet(IntPtr HWND)
        {
            SecurityManager.Instance.RemoveParentWindow(HWND);

        }
    }




    /// <summary>
    /// ServiceProxyBase derived class that knows the communication protocol with the service.
    /// 
    /// This class is a WCF service proxy supplied as a WCF service endpoint.   
    /// </summary>
    public class SecuritySettingsServiceProxy : ServiceProxyBase<ss.ISecuritySettings>
    {
        // really the client.
        private InstanceContext _instanceContext;

        public SecuritySettingsServiceProxy(string serviceEndpointUri) : base(serviceEndpointUri)
        {
            // The proxy itself serves as the instance context for the channel.
            _instanceContext = new InstanceContext(this);
        }

        // Each proxy method will wrap the call to the service.
        //   Keep the method names the same between this class an the contract.


        // Activation

        // Can the service even be called.
        public bool CanCommunicateWithService()
        {
            return Channel.CanCommunicateWithService();
        }

        // Database Feature.  Two methods here.  
        public void SetDatabaseConfiguredState()
        {
            Channel.SetDatabaseConfiguredState();
        }

        public void ClearAllCaches()
        {
            Channel.ClearAllCaches();
        }

        // Only used for Rimage Support.
        public bool GetEncryptLabelFormats()
        {
            return Channel.GetEncryptLabelFormats();
        }

        public ss.EncryptionKey GetActiveFormatEncryptionKey()
        {
            return Channel.GetActiveFormatEncryptionKey();
        }

        public ReadOnlyCollection<ss.EncryptionKey> GetFormatEncryptionKeys()
        {
            return Channel.GetFormatEncryptionKeys();
        }

        public void RefreshDynamicPermissions(bool force = true)
        {
            Channel.RefreshDynamicPermissions(force);
        }

        public void RefreshEditionInformation()
        {
            Channel.RefreshEditionInformation();
        }

        // Allow login override during dongle failure.
        public bool AllowLoginOverride()
        {
            return Channel.AllowLoginOverride();
        }

        // service can report if security is enabled.
        public bool IsSecurityEnabled()
        {
            return Channel.IsSecurityEnabled();
        }

        // This send does not need to be acknowledged back.
        public void LogPermissionCheck(string loggedInUser, List<ss.LogEventBunch> events)
        {
            Channel.LogPermissionCheck(loggedInUser, events);
        }


        // Check Permissions.
        public ss.SecurityResult PermissionCheck(ss.SecurityQuery query)
        {
            try
            {
                // Any communication or service failure is reported as a null result rather than an
                // exception, so callers must handle null.
                return Channel.PermissionCheck(query);
            }
            catch (System.Exception)
            {
                return null;
            }
        }


        // Check if the Security File needs to be updated.
        public int GetLastLibFileStateLastUpdate()
        {
            return Channel.GetLastLibFileStateLastUpdate();
        }

        public bool SystemDatabaseConfigured()
        {
            return Channel.SystemDatabaseConfigured();
        }

        public bool SystemDatabaseCanConnect(out string errorMessage)
        {
            return Channel.SystemDatabaseCanConnect(out errorMessage);
        }

        public string GetSecurityXmlDocument()
        {
            return Channel.GetSecurityXmlDocument();
        }

        public void WriteUpdatedSecurityXmlDocument(string oldXml, string xmlString)
        {
            Channel.WriteUpdatedSecurityXmlDocument(oldXml, xmlString);
        }

        /// <summary>
        /// Sends a file name to the Service to see if it is a LOCAL
        ///   security file or not.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsLocalSecurityFile(string file)
        {
            return Channel.IsLocalSecurityFile(file);
        }

        //  Effective Permissions support
        public ss.SecurityPermissionCollection GetCurrentUserEffectivePermissions()
        {
            return Channel.GetCurrentUserEffectivePermissions();
        }

        //  Long names support
        /// <summary>
        /// Returns All permissions known to the system for the given Application user portion.  This
        /// is used for displaying the tree control.  The include dynamic flag can be used to say if
        /// you want to include the dynamic permissions or not.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="omitHidden"></param>
        /// <param name="includeDynamic"></param>
        /// <returns></returns>
        public ss.SecurityPermissionCollection GetAllPermissionsForApplication(ss.SecurityApplication application, bool omitHidden=true, bool includeDynamic=true)
        {
            return Channel.GetAllPermissionsForApplication(application, omitHidden, includeDynamic);
        }

        public ss.SecurityPermissionDictionary GetDynamicPermissionTextForApplications()
        {
            return Channel.GetDynamicPermissionTextForApplications();
        }
    }
}
