/*
 * Options screen for the alarm monitoring service. It exposes the InstallInformation passed to its
 * constructor, read-only, so bindings edit that object's properties rather than replacing it.
 */
using TellaVio.Installer.Libs;

namespace TellaVio.Installer.ViewModels
{
    public class AmsOptionsViewModel : ScreenViewModel
    {
        public AmsOptionsViewModel(InstallInformation installInformation)
        {
            InstallInformation = installInformation;
        }

        public override string Name { get { return "AMS Options"; } }

        public InstallInformation InstallInformation { get; }
    }

}
