using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace Seagull.Framework.Extensions
{
    /// <summary>
    /// Extension methods for XmlNode to access value.
    /// </summary>
    public static class XmlNodeExtensions
    {
        public static String ValueString(this XmlNode node)
        {
            // For elements and documents the value comes from the first child, so <a>5</a> gives
            // "5", but <a><b/>5</a> gives null.
            if (node.NodeType == XmlNodeType.Element || node.NodeType == XmlNodeType.Document)
                node = node.FirstChild;

            if (node == null) return null;

            return node.Value;
        }

        /// <summary>
        /// Return the value of this XmlNode. 
        /// Must be an Element type.
        /// </summary>
        /// <typeparam name="T">Return type of node value.</typeparam>
        /// <param name="node">An XML node.</param>
        /// <param name="languageID">Culture ID to use while converting the node value. Usually "en-US", but should be in the form of "zh-CN".</param>
        /// <returns>Value of the xml node.</returns>
        public static T GetValue<T>(this XmlNode node, string languageID = "en-US")
        {
            var culture = CultureInfo.GetCultureInfoByIetfLanguageTag(languageID);
            // A missing value passes null, which ChangeType rejects for value types such as int.
            return (T)Convert.ChangeType(node.ValueString(), typeof(T), culture);
        }

        public static T GetAttributeValue<T>(this XmlNode node, string attributeName, string languageID = "en-US")
        {
            var culture = CultureInfo.GetCultureInfoByIetfLanguageTag(languageID);
            // Throws if Attributes is null, as it is for non-element nodes.
            var attrNode = node.Attributes.GetNamedItem(attributeName);
            // Attribute nodes are neither elements nor documents, so ValueString returns their own
            // value.
            return (T)Convert.ChangeType(attrNode != null ? attrNode.ValueString() : null, typeof(T), culture);
        }

        public static bool HasAttribute(this XmlNode node, string attributeName)
        {
            return node.Attributes.GetNamedItem(attributeName) != null;
        }
    }
}
