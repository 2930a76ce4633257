using System.Xml;
using System.Xml.Linq;

namespace Seagull.Services.SecuritySettings.Client
{
    /// <summary>
    /// The security XML document the service hands out (GetSecurityXmlDocument). Its root element
    /// is &lt;Security&gt;, whose Mode attribute ("Normal" or "Diagnostic") the client reads.
    /// </summary>
    public class SecurityXmlDoc
    {
        public class SecurityElement
        {
            public string Mode;
        }

        public SecurityElement Security { get; private set; }

        /// <summary>
        /// Parses the document; false when it is not XML or has no &lt;Security&gt; root.
        /// </summary>
        public bool Load(string xml)
        {
            try
            {
                XElement root = XDocument.Parse(xml).Root;
                if (root == null || root.Name.LocalName != "Security")
                {
                    return false;
                }
                Security = new SecurityElement { Mode = (string)root.Attribute("Mode") };
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
