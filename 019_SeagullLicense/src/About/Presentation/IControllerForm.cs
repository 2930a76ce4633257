using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace Seagull.License.About.Presentation
{
    /// <summary>
    /// Get the Form object Associated with Implemented Class.
    /// Set or Get Implemented Form Property.
    /// </summary>
    public interface IControllerForm
    {
        #region Methods

        /// <summary>
        /// This call will update the implemented Form's properties from the given collection.
        /// </summary>
        void SetProperty(PropertyCollection propertyCollection);

        /// <summary>
        /// This call will update an implemented Forms Property to the value given and based on the form name.
        /// </summary>
        void SetProperty(string name, object value);

        #endregion Methods

        #region Properties

        /// <summary>
        /// Return the Current Form Object associated with Implemented Class.
        /// Should be used to set the "parent.owner" or anything else about the form.
        /// </summary>
        Form Form { get; }

        #endregion Properties
    }
}
