using Ninject;

namespace TellaVio.Installer.Libs
{
    /// <summary>
    /// Holds the Ninject kernel the windows resolve their view models from. The install information
    /// and the window mediator are singletons, so every screen shares them; the view models are built
    /// by the kernel with their constructor dependencies.
    /// </summary>
    public static class ViewModelHandler
    {
        public static IKernel Kernel { get; } = CreateKernel();

        private static IKernel CreateKernel()
        {
            var kernel = new StandardKernel();
            kernel.Bind<InstallInformation>().ToSelf().InSingletonScope();
            kernel.Bind<WindowMediator>().ToSelf().InSingletonScope();
            return kernel;
        }
    }
}
