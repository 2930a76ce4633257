/*
 * Declares two string getters, one for a version number and one for a build number.
 */
namespace TellaVio.Handheld.Libs
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();

        string GetBuildNumber();
    }
}
