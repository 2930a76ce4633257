using System;
using System.Xml;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Support functions to find or create and empty <Application/> and <Location/> element.
    /// </summary>
    internal class XmlSupport
    {
        #region Strings class
        /// <summary>
        /// A collection of syntax strings.
        /// </summary>
        public class XmlStrings
        {
            public const string ElementLocationSetup = @"LocationSetup";
            public const string ElementApplication = @"Application";
            public const string ElementLocation = @"Location";
            public const string AttributeVersion = @"Version";
            public const string AttributeName = @"Name";
            public const string AttributeValue = @"Value";
            
            public const string ElementApplicationSettings = @"ApplicationSettings";
            public const string ElementSettings = @"Settings";
            public const string ElementData = @"Data";

            public const string AttributeApplication = @"Application";
            public const string AttributeType = @"Type";
            public const string AttributeSize = @"Size";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create a new application element, if needed.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static XmlElement GetApplicationElement(string name, XmlNode parent, bool create)
        {
            return GetNamedElement(XmlStrings.ElementApplication, name, parent, create);
        }

        /// <summary>
        /// Create a new location element, if needed.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static XmlElement GetLocationElement(string name, XmlNode parent, bool create)
        {
            return GetNamedElement(XmlStrings.ElementLocation, name, parent, create);
        }

        /// <summary>
        /// Create a new named element, if needed.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        private static XmlElement GetNamedElement(string element, string name, XmlNode parent,  bool create)
        {
            XmlElement namedNode = null;
            // New elements must be created by the parent's owning document before they can be
            // appended to it.
            XmlDocument owner = parent.OwnerDocument;
            
            // Search for the element name.
            foreach (XmlNode node in parent.ChildNodes)
            {
                // A match needs both the element name and a Name attribute equal to the given
                // name. The name test ignores case under the current culture, and the first match
                // wins.
                if ( node.Name == element )
                {
                    if ( node.Attributes[XmlStrings.AttributeName].Value.Equals( name, StringComparison.CurrentCultureIgnoreCase ))
                    {
                        namedNode = node as XmlElement;
                        break;
                    }
                }
            }

            // If we still don't have it, create it.
            if (namedNode == null)
            {
                // When create is false and nothing matches, the caller gets null.
                if (create)
                {
                    namedNode = owner.CreateElement(element);
                    
                    // The Name attribute is set so that later lookups with the same name find this
                    // element instead of creating another.
                    namedNode.SetAttribute(XmlStrings.AttributeName, name);

                    parent.AppendChild(namedNode);
                }
            }

            return namedNode;
        }
        #endregion
    }
}
