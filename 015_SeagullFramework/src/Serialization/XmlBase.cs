/*
 * Converts objects of type T to and from XML with XmlSerializer, building a new serializer on
 * every call. Serialization can produce a string through an indented XmlWriter with a chosen
 * encoding, or write directly to a caller's stream.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;

namespace Seagull.Framework.Serialization
{
    public class XmlBase<T>
    {
        public static T Deserialize(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (TextReader reader = new StringReader(xml))
            {
                T obj = (T)serializer.Deserialize(reader);
                return obj;
            }
        }

        public static T Deserialize(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The stream is read from its current position and is not disposed here.
            T obj = (T)serializer.Deserialize(stream);
            return obj;
        }

        /// <summary>
        /// Serialize object and return string
        /// </summary>
        /// <param name="objectT">object T</param>
        /// <param name="encoding">encoding</param>
        /// <param name="suppressNamespaces">if true, do not serialize any namespaces, even standard ones (used for SOAP/WCF communicationg)</param>
        /// <returns></returns>
        public static string Serialize(T objectT, Encoding encoding = null, bool suppressNamespaces = true)
        {
            // Seagull internally always use UTF-8 encoding with bomEncoding false !!
            if(encoding == null) {
                // False omits the byte-order mark, so the returned string does not begin with one.
                encoding = new UTF8Encoding(false);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));

            XmlWriterSettings xmlSettings = new XmlWriterSettings();           
            xmlSettings.Encoding = encoding;
            xmlSettings.Indent = true;
            // Newlines inside text are written as character references, keeping them apart from
            // indentation line breaks.
            xmlSettings.NewLineHandling = NewLineHandling.Entitize;

            using (MemoryStream memStream = new MemoryStream()) {
                using (XmlWriter xmlWriter = XmlTextWriter.Create(memStream, xmlSettings)) {

                    var ns = new XmlSerializerNamespaces();
                    if (suppressNamespaces) {
                        // Mapping the empty prefix to the empty namespace keeps the default xsi
                        // and xsd declarations off the root element.
                        ns.Add(String.Empty, String.Empty);
                    }
                    serializer.Serialize(xmlWriter, objectT, ns);
                    // Decoding with the writer's encoding keeps the text consistent with the
                    // encoding named in the XML declaration.
                    return encoding.GetString(memStream.ToArray());
                }
            }
        }

        public static void Serialize(T objectT, Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var ns = new XmlSerializerNamespaces();
            // Here namespaces are always suppressed, and the stream is left for the caller to
            // close.
            ns.Add(String.Empty, String.Empty);
            serializer.Serialize(stream, objectT, ns);
        }
    }
}
