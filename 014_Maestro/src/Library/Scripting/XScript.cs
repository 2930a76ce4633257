/*
 * Builds an XML document in memory and keeps it as a byte array for transport. BeginScript opens a
 * writer over a memory stream and writes the root element with a version attribute. The element
 * and attribute helpers then write inside it, and EndScript closes the root and captures the bytes
 * into Script. The write helpers work only between BeginScript and EndScript.
 */
using System.IO;
using System.Xml;

namespace Maestro.Library.Scripting
{
    /// <summary>
    /// Xml script used to transport print job data.
    /// </summary>
    public class XScript
    {
        private byte[] _script;

        /// <summary>
        /// These exist only while a script is being built; EndScript sets both back to null.
        /// </summary>
        private MemoryStream _stream;
        private XmlWriter _writer;

        /// <summary>
        /// Creates an XScript object that can be used to create a script.
        /// </summary>
        public XScript()
        {
        }

        /// <summary>
        /// Uses an existing script.
        /// </summary>
        public XScript(byte[] script)
        {
            _script = script;
        }

        public byte[] Script
        {
            get
            {
                return _script;
            }
            set
            {
                _script = value;
            }
        }

        public void BeginScript(string rootElement, string version)
        {
            _stream = new MemoryStream();

            _writer = System.Xml.XmlWriter.Create(_stream);

            _writer.WriteStartDocument();

            _writer.WriteStartElement(rootElement);
            _writer.WriteAttributeString("version", version);
        }

        public void EndScript()
        {
            _writer.WriteEndElement();
            _writer.WriteEndDocument();

            _writer.Flush();    //Close() does not occur consistently before reading _stream so flush.
            _writer = null;

            _stream.Close();
            // MemoryStream.ToArray still returns the contents after Close, so the bytes are read
            // here after the stream is closed.
            _script = _stream.ToArray();
            _stream = null;
        }

        public void WriteStartElement(string command)
        {
            _writer.WriteStartElement(command);
        }

        /// <summary>
        /// The command argument is ignored; the innermost open element is closed.
        /// </summary>
        public void WriteEndElement(string command)
        {
            _writer.WriteEndElement();
        }

        public void WriteAttribute(string attribute, string value)
        {
            _writer.WriteAttributeString(attribute, value);
        }

        public void WriteData(string data)
        {
            _writer.WriteString(data);
        }

        public void WriteElement(string command)
        {
            _writer.WriteElementString(command, "");
        }

        public void WriteElement(string command, string data)
        {
            _writer.WriteElementString(command, data);
        }


    }
}
