/*
 * Wraps an XmlNode for typed reading. Values and attributes are converted through extension
 * methods that always receive the culture name "en-US", and any failure is logged and then
 * rethrown. Child lookups by XPath name or by index return null instead of throwing. Implicit
 * conversions let a wrapper be used directly as an XmlNode, int, bool or string.
 */
using System.Xml;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using System;

namespace Seagull.Framework.XML
{
    public class XmlNodeWrapper
    {
        #region Member Variables

        private static readonly Log _log = new Log();

        public XmlNode XmlNode { get; private set; }
        #endregion

        #region Constructor
        
        public XmlNodeWrapper(XmlNode node)
        {
            XmlNode = node;
        }

        #endregion

        #region Public
        
        public string ValueString
        {
            get {
                try
                {
                    return XmlNode.ValueString();
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to read node value. Details: {0}", ex.Message);
                    // A bare throw rethrows the original exception with its stack trace, after the
                    // failure has been logged.
                    throw;
                }
            }
        }

        public T GetValue<T>()
        {
            try
            {
                // Every typed read passes the same culture name, so results do not depend on the
                // calling thread's culture.
                return XmlNode.GetValue<T>("en-US");
            }
            catch (Exception ex)
            {
                _log.Error("Failed to read node value as '{0}'. Details: {1}", typeof(T).ToString(), ex.Message);
                throw;
            }
        }

        public T GetAttributeValue<T>(string attributeName)
        {
            try
            {
                return XmlNode.GetAttributeValue<T>(attributeName, "en-US");
            }
            catch (Exception ex)
            {
                _log.Error("Failed to read attribute {0} as '{1}'. Details: {2}", attributeName, typeof(T).ToString(), ex.Message);
                throw;
            }
        }

        public bool HasChild(string childTagName)
        {
            // The name is evaluated as an XPath expression relative to this node. A plain tag name
            // matches direct children only.
            return XmlNode.SelectSingleNode(childTagName) != null;
        }

        public static XmlNodeWrapper Parse(string xmlString)
        {
            var doc = SafeXmlDocument.Create();

            // Malformed XML makes LoadXml throw; the exception is not caught here.
            doc.LoadXml(xmlString);

            // "//." matches every node, including the document node itself, and SelectSingleNode
            // returns the first in document order. The wrapper therefore holds the document, and
            // child lookups start with the root element's name.
            var node = doc.SelectSingleNode("//.");

            if (node == null)
            {
                return null;
            }

            return new XmlNodeWrapper(node);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Implements indexer over 'XmlNodeWrapper' class. 
        /// It will try to find a chile node with 'childTagName'.
        /// If not result returns 'null'.
        /// </summary>
        /// <param name="childTagName">Child tag name to look for.</param>
        /// <returns>'XmlNodeWrapper'</returns>
        public XmlNodeWrapper this[string childTagName]
        {
            get
            {
                // Returns null when nothing matches; an invalid XPath expression throws.
                var node = XmlNode.SelectSingleNode(childTagName);

                if (node == null)
                {
                    return null;
                }

                return new XmlNodeWrapper(node);
            }
        }

        /// <summary>
        /// Implements indexer over 'XmlNodeWrapper' class. 
        /// It will try to find a child node at 'childIndex'.
        /// If not result returns 'null'.
        /// </summary>
        /// <param name="childIndex">Index of the child node to look for.</param>
        /// <returns>'XmlNodeWrapper'</returns>
        public XmlNodeWrapper this[int childIndex]
        {
            get
            {
                // ChildNodes counts text, whitespace and comment nodes too, so index 0 need not be
                // an element. An index past the end yields null here.
                var node = XmlNode.ChildNodes[childIndex];

                if (node == null)
                {
                    return null;
                }

                return new XmlNodeWrapper(node);
            }
        }
        
        #endregion

        #region Implicit Convertions

        public static implicit operator XmlNode(XmlNodeWrapper node)
        {
            return node.XmlNode;
        }

        public static implicit operator int(XmlNodeWrapper node)
        {
            // The int and bool conversions go through GetValue, so a value that cannot be
            // converted is logged and the exception reaches the code doing the assignment.
            return node.GetValue<int>();
        }

        public static implicit operator bool(XmlNodeWrapper node)
        {
            return node.GetValue<bool>();
        }

        public static implicit operator string(XmlNodeWrapper node)
        {
            return node.ValueString;
        }
        #endregion
    }
}
