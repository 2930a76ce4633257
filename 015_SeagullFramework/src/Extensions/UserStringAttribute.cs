using System;
using Seagull.Framework.Logging;

namespace Seagull.Framework.Extensions
{
    /// <summary>
    /// Attach additional string to by examined later wherever you want, including UI.
    /// Example:
    /// public enum StateProvice
    /// {
    ///     [UserString("Alabama State")] Alabama
    /// }
    /// </summary>
    public class UserStringAttribute : Attribute
    {
        /// <summary>
        /// Stored as given; null is not rejected.
        /// </summary>
        string _value;
        public UserStringAttribute(string value)
        {
            _value = value;
        }
        public string Value
        {
            get { return _value; }
        }
    }
}
