using System.Data;
using Seagull.License;

namespace Seagull.License.About.Controller
{
    /// <summary>
    /// Interface to be implemented by the data collectors of each product's About box.
    /// </summary>
    public interface ICollector
    {
        #region Properties

        /// <summary>
        /// This object will collect product name, version, license from an Application/Form
        /// and store it in an object and this property is used to share data between form/application.
        /// </summary>
        PropertyCollection CollectData();

        /// <summary>
        /// The path to the application configuration file.
        /// </summary>
        string SettingsFilePath { get; set; }

        /// <summary>
        /// A licenseing object for Bartender license.
        /// </summary>
        ILicense License { get; set; }

        /// <summary>
        /// Controls whether the short edition name is shown on the form.
        /// </summary>
        bool ShowShortEditionName { get; set; }

        #endregion Properties
    }
}
