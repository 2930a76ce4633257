/*
 * Numeric identifiers for the About and Splash forms, zero meaning none.
 */
namespace Seagull.License.About.Controller
{
    public enum FormIDs
    {
        None = 0,
        About = 1,
        Splash = 2
    }
}
