using System;
using System.Runtime.Remoting.Lifetime;
using System.ServiceModel;

namespace Seagull.Framework.Services.Host
{
    /// <summary>
    /// A WCF service host created inside its own application domain.
    /// </summary>
    public interface IWcfServiceHost
    {
        void CreateHost(Type serviceType, string baseAddress, string instanceName, object serviceData);
        void Open();
        void Close();
        void Abort();
    }

    /// <summary>
    /// The application domain that holds one IWcfServiceHost, as WcfServicesController drives it.
    /// </summary>
    public interface IWcfServiceHostDomain
    {
        string ServiceId { get; set; }
        CommunicationState State { get; set; }
        WcfServiceItem ServiceItem { get; set; }
        void Open();
        void Close();
        void Abort();
        void DisposeDomain();
    }

    /// <summary>
    /// A service that WcfWindowsServiceBase starts on OnStart and stops on OnStop.
    /// </summary>
    public interface IWcfWindowsService
    {
        void Start();
        void Stop();
    }

    /// <summary>
    /// Keeps the remoting lease of a cross-domain object alive until disposed.
    /// </summary>
    public class Sponsor<T> : MarshalByRefObject, ISponsor, IDisposable where T : class
    {
        private ILease _lease;

        public Sponsor(T protectedObject)
        {
            var marshalByRef = protectedObject as MarshalByRefObject;
            if (marshalByRef != null)
            {
                _lease = marshalByRef.GetLifetimeService() as ILease;
                if (_lease != null)
                    _lease.Register(this);
            }
        }

        public TimeSpan Renewal(ILease lease)
        {
            // Renewed for as long as this sponsor is registered.
            return _lease != null ? lease.InitialLeaseTime : TimeSpan.Zero;
        }

        public void Dispose()
        {
            if (_lease != null)
            {
                _lease.Unregister(this);
                _lease = null;
            }
        }

        public override object InitializeLifetimeService()
        {
            // The sponsor itself lives as long as its domain.
            return null;
        }
    }
}
