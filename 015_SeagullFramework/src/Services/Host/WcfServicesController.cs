/*
 * Hosts a list of WCF services, each inside a host domain object created through reflection. The
 * constructor stores the bindings, instance name, service data and config parameters shared by
 * every domain, and hooks reflection-only assembly resolution. Start builds and opens one domain
 * per binding in order and keeps the opened ones in ServiceDomains. Stop closes and disposes those
 * still open, then empties the list. A failing service is reported through the callback and does
 * not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Seagull.Framework.Extensions;
using Seagull.Framework.Properties;

namespace Seagull.Framework.Services.Host
{
    public class WcfServicesController
    {
        private string _instanceName = string.Empty;
        private List<WcfServiceItem> _serviceBindings;
        private Object _serviceData;
        private Dictionary<string, string> _configParameters;

        public WcfServicesController(List<WcfServiceItem> serviceBindings,
            string instanceName, Object serviceData = null,
            Dictionary<string, string> configParameters = null)
        {
            ServiceDomains = new List<IWcfServiceHostDomain>();
            _serviceBindings = serviceBindings;
            _instanceName = instanceName;
            _serviceData = serviceData;
            _configParameters = configParameters;

            if (!String.IsNullOrWhiteSpace(instanceName)) {
                // Setting the variable for the process lets hosted service code read the instance
                // name from the environment.
                Environment.SetEnvironmentVariable("InstanceName", instanceName);
            }
            // CreateServiceHostDomain loads service assemblies reflection-only, so their
            // dependencies must be resolved through this handler.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += 
                new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
        }

        /// <summary>
        /// Holds only domains that opened successfully in Start; Stop walks and then clears it.
        /// </summary>
        public List<IWcfServiceHostDomain> ServiceDomains { get; set; }

        public void Start(Action<WcfServiceItem> startAction, Action<string> exceptionAction)
        {
            foreach (var serviceItem in _serviceBindings) {
                try {
                    if (startAction != null) {
                        // startAction runs before the domain is created, so it is called even for
                        // a service that then fails.
                        startAction(serviceItem);
                    }

                    var serviceHostDomain = CreateServiceHostDomain(serviceItem);

                    // Open precedes Add, so a domain whose Open throws, or a null domain, is never
                    // added.
                    serviceHostDomain.Open();

                    ServiceDomains.Add(serviceHostDomain);
                }
                catch (Exception ex) {
                    if (exceptionAction != null) {
                        // Without an exceptionAction the failure is ignored silently.
                        var exMessage = String.Format(Resources.Msg_ServiceHost_ServiceStartFailed, serviceItem.ServiceClassName,
                            ex.FlattenMessage());
                        exceptionAction(exMessage);
                    }
                }
            }
        }

        public void Stop(Action<WcfServiceItem> stopAction, Action<string> exceptionAction)
        {
            foreach (var serviceDoamin in ServiceDomains) {
                try {
                    // Null or not-opened domains are skipped without calling stopAction but are
                    // still removed by the Clear below.
                    if (serviceDoamin != null && serviceDoamin.State == System.ServiceModel.CommunicationState.Opened) {
                        if (stopAction != null) {
                            stopAction(serviceDoamin.ServiceItem);
                        }
                        serviceDoamin.Close();
                        serviceDoamin.DisposeDomain();
                    }
                }
                catch (Exception ex) {
                    if (exceptionAction != null) {
                        var exMessage = String.Format(Resources.Msg_ServiceHost_ServiceStopFailed, serviceDoamin.ServiceItem.ServiceDescription,
                            ex.FlattenMessage());
                        exceptionAction(exMessage);
                    }
                }
            }
            ServiceDomains.Clear();
        }

        private IWcfServiceHostDomain CreateServiceHostDomain(WcfServiceItem serviceItem)
        {
            // The assembly is loaded for inspection only; the found type is handed to the host
            // domain, not instantiated here.
            var assemblyInReflectionOnly = Assembly.ReflectionOnlyLoad(serviceItem.ServiceAssemblyName);
            // For assembly A.Services and class Orders this gives A.Services.Orders, so a class in
            // any other namespace is not found.
            var serviceTypeFullName = String.Format("{0}.{1}", serviceItem.ServiceAssemblyName, serviceItem.ServiceClassName);
            var serviceType = assemblyInReflectionOnly.GetType(serviceTypeFullName);
            if (serviceType == null) {
                throw new Exception(String.Format(Resources.Msg_ServiceHost_ServiceTypeNotFound, serviceTypeFullName));
            }
            // A fresh GUID keeps the domain name unique even when one service type is hosted
            // twice.
            var appDomainName = String.Format("{0}.{1}", serviceType.AssemblyQualifiedName, Guid.NewGuid().ToString());
            var genericType = typeof(WcfServiceHostDomain<>);
            var instanceType = genericType.MakeGenericType(serviceItem.ServiceHost ?? typeof(WcfServiceHost));
            // The arguments must match a constructor of the closed generic type; the as cast
            // yields null if the object lacks the interface.
            var serviceHostDomain = Activator.CreateInstance(instanceType, appDomainName, serviceType, 
                        serviceItem.BaseAddress, _instanceName, _serviceData,
                        _configParameters) as IWcfServiceHostDomain;
            if (serviceHostDomain != null) {
                serviceHostDomain.ServiceItem = serviceItem;
            }
            return serviceHostDomain;
        }

        static private Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Each dependency asked for during a reflection-only load is itself loaded
            // reflection-only by its full name.
            return Assembly.ReflectionOnlyLoad(args.Name);
        }

        static Seagull.Framework.Logging.Log _log = new Seagull.Framework.Logging.Log();
    }
}
