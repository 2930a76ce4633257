using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace Seagull.Wpf.Mvvm.CaliburnUtilities
{
    /// <summary>
    /// Makes Caliburn.Micro's IoC ready for a library's dialogs: a container with the window manager, the
    /// event aggregator and the view models of each assembly named.
    /// </summary>
    public static class BootStrapperManager
    {
        private static readonly object Sync = new object();
        private static readonly HashSet<string> RegisteredAssemblies = new HashSet<string>();
        private static SimpleContainer _container;

        /// <param name="useInternalBootstrapper">Point IoC at this container even when the host application
        /// has set up its own.</param>
        /// <param name="assemblyName">Simple name of the loaded assembly whose view models are registered.</param>
        public static void InitializeBootstrapper(bool useInternalBootstrapper, string assemblyName)
        {
            lock (Sync)
            {
                if (_container == null)
                {
                    _container = new SimpleContainer();
                    _container.RegisterSingleton(typeof(IWindowManager), null, typeof(WindowManager));
                    _container.RegisterSingleton(typeof(IEventAggregator), null, typeof(EventAggregator));
                }

                if (useInternalBootstrapper || !HostHasContainer())
                {
                    IoC.GetInstance = _container.GetInstance;
                    IoC.GetAllInstances = type => _container.GetAllInstances(type, null);
                    IoC.BuildUp = _container.BuildUp;
                }

                if (!RegisteredAssemblies.Add(assemblyName))
                {
                    return;
                }

                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                if (assembly == null)
                {
                    return;
                }

                foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel")
                                                                    && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    _container.RegisterPerRequest(type, null, type);
                }
            }
        }

        // IoC's default delegates throw until an application's bootstrapper replaces them.
        private static bool HostHasContainer()
        {
            try
            {
                IoC.GetInstance(typeof(IWindowManager), null);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
