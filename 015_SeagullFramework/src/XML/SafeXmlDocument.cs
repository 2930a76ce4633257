/*
 * XmlDocument subclass that nulls XmlResolver at construction so external resources aren't
 * resolved; Create returns one.
 */
using System.Xml;

namespace Seagull.Framework.XML
{
    public class SafeXmlDocument : XmlDocument
    {
        public SafeXmlDocument()
        {
            this.XmlResolver = null;
        }

        public static XmlDocument Create()
        {
            return new Seagull.Framework.XML.SafeXmlDocument();
        }
    }
}
