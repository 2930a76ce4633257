using System;
using System.Xml;

namespace Seagull.Framework.Extensions {
    /// <summary>
    /// Extension methods for performing actions on an XmlDocument
    /// </summary>
    public static class XmlDocumentExtensions {
        /// <summary>
        /// Visit every XmlNode and run the given action
        /// </summary>
        /// <param name="xmlDocument">Document to iterate on</param>
        /// <param name="onVisitNode">Action to run on each node visited</param>
        public static void IterateThroughAllNodes(this XmlDocument xmlDocument, Action<XmlNode> onVisitNode) {
            // Null inputs are ignored silently rather than thrown on.
            if (xmlDocument == null) { return; }
            if (onVisitNode == null) { return; }
            // Starts at the document's children, so the XmlDocument itself is never passed to
            // onVisitNode. Attributes are not in ChildNodes and are never visited.
            foreach(XmlNode node in xmlDocument.ChildNodes) { DoIterateNode(node, onVisitNode); }
        }

        /// <summary>
        /// Depth-first, pre-order: a node is visited before its children. Deep nesting recurses
        /// once per level and can overflow the stack.
        /// </summary>
        private static void DoIterateNode(XmlNode xmlNode, Action<XmlNode> onVisitNode) {
            onVisitNode(xmlNode);
            // Changing a node's children inside onVisitNode changes the live ChildNodes list being
            // enumerated.
            foreach (XmlNode node in xmlNode.ChildNodes) { DoIterateNode(node, onVisitNode); }
        }
    }
}
