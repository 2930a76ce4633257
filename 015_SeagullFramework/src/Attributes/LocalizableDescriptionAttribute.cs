/*
 * Supplies a DescriptionAttribute whose text comes from a resource class on first read. The
 * description passed to the constructor is used as the resource key. The first Description call
 * replaces it with the string found through that class's static ResourceManager and Culture
 * properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Seagull.Framework.Attributes
{
    /// <summary>
    /// Attribute class to provide resources localization support.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        readonly Type _resourceType;
        /// <summary>
        /// Set on the first Description read, so the reflection lookup runs at most once per
        /// attribute instance, even when no ResourceManager is found.
        /// </summary>
        bool _isLocalized;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description">
        /// Text description
        /// </param>
        /// <param name="resourceType">
        /// Resources type
        /// </param>
        public LocalizableDescriptionAttribute(string description, Type resourceType)
            : base(description)
        {
            _resourceType = resourceType;
        }

        /// <summary>
        /// Gets the localized description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (_isLocalized == false)
                {
                    // Both properties are read by reflection, public or not. A property of another
                    // type becomes null through the as casts, and a null Culture makes GetString
                    // use the current UI culture.
                    var resourceManager = _resourceType.InvokeMember("ResourceManager", BindingFlags.Static |
                              BindingFlags.Public | BindingFlags.NonPublic |
                              BindingFlags.GetProperty, null, null, new object[0]
                              ) as ResourceManager;
                    var propCulture = _resourceType.InvokeMember("Culture", BindingFlags.Static | 
                              BindingFlags.Public | BindingFlags.NonPublic |
                              BindingFlags.GetProperty, null, null, new object[0]
                              ) as CultureInfo;
                    _isLocalized = true;
                    if (resourceManager != null)
                    {
                        DescriptionValue = resourceManager.GetString(DescriptionValue, propCulture);
                    }
                }
                return DescriptionValue;
            }
        }
    }
}
