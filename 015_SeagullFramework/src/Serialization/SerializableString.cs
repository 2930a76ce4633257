using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace Seagull.Framework.Serialization
{
    /// <summary>
    /// Serialized with character entities if any invalid XML chars are found
    /// </summary>
    [Serializable] // Serializable attribute required for objects containing SerializableString to be serializable by the XmlSerializer class.
    public class SerializableString : IXmlSerializable
    {
        private string _value;

        #region Public Methods

        public SerializableString()
        {
            _value = null;
        }

        public SerializableString(string str)
        {
            _value = str;
        }

        /// <summary>
        /// Throws when the value is null, as after the parameterless constructor.
        /// </summary>
        public int Length
        {
            get { return _value.Length; }
        }

        public override string ToString()
        {
            return _value;
        }

        /// <summary>
        /// Compares the value with obj's ToString, so a plain string with the same text counts as
        /// equal; throws when either side is null.
        /// </summary>
        public override bool Equals(Object obj)
        {
            return _value.Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Keeps the inner XML as-is when it is well-formed; otherwise strips CDATA markers and decodes the entities.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // ReadXml and WriteXml only round-trip when the reader keeps every whitespace
            // character and does not normalize line endings, so an XmlTextReader is switched to
            // raw mode here and restored in the finally block.
            var xmlTextReader = reader as XmlTextReader;

            bool xmlTextReader_Normalization = false;
            WhitespaceHandling xmlTextReader_WhitespaceHandling = WhitespaceHandling.All;
            if (xmlTextReader != null)
            {
                xmlTextReader_Normalization = xmlTextReader.Normalization;
                xmlTextReader_WhitespaceHandling = xmlTextReader.WhitespaceHandling;

                xmlTextReader.Normalization = false;
                xmlTextReader.WhitespaceHandling = WhitespaceHandling.All;
            }

            // The inner XML is read once and advances the reader past this element, so both
            // branches below work on this same string.
            string readInnerXml = reader.ReadInnerXml();
            try
            {
                // Parsing is only a test: content that loads as a document is kept exactly as
                // written, markup included.
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(readInnerXml);
                _value = readInnerXml;
            }
            catch
            {
                // Content that does not parse loses its CDATA markers, keeping the text inside,
                // before entities are decoded.
                readInnerXml = Regex.Replace(readInnerXml, @"<!\[CDATA\[(?<text>(?>[^]]+|](?!]>))*)]]>", "$1");
                // The explicit replace turns the "&#x0;" text that WriteXml emits for a null
                // character back into that character.
                _value = HttpUtility.HtmlDecode(readInnerXml).Replace("&#x0;", "\0");
            }
            finally
            {
                if (xmlTextReader != null)
                {
                    xmlTextReader.Normalization = xmlTextReader_Normalization;
                    xmlTextReader.WhitespaceHandling = xmlTextReader_WhitespaceHandling;
                }
            }
        }

        /// <summary>
        /// Well-formed XML values are written raw. If the value contains invalid XML characters, they are encoded
        /// as character entities and the escaped value is written raw.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // A null value is written as an empty element, so reading it back gives "", not null.
            if (String.IsNullOrEmpty(_value))
            {
                writer.WriteString("");
                return;
            }

            try
            {
                // Values with an XML declaration or DOCTYPE skip the raw path and fall through to
                // per-character escaping.
                if (!Regex.IsMatch(_value, @"(<\?xml.+?\?>|<!DOCTYPE.+?>)", RegexOptions.Compiled))
                {
                    var xmlDoc = new XmlDocument();
                    // Setting InnerXml throws for anything that is not well-formed, which sends
                    // the value to the encoding loop below.
                    xmlDoc.InnerXml = _value;
                    writer.WriteRaw(_value);
                    return;
                }
            }
            catch
            {
            }


            // http://msdn.microsoft.com/en-us/library/aa758253.aspx
            bool needToEncode = false;
            var sb = new StringBuilder();

            for (int i = 0; i < _value.Length; i++)
            {
                char currentChar = _value[i];
                char nextChar = ((i + 1) < _value.Length) ? _value[i + 1] : '\0';

                // IsXmlSurrogatePair takes the low surrogate first, so a high/low pair is copied
                // unchanged and both chars are consumed.
                if (XmlConvert.IsXmlSurrogatePair(nextChar, currentChar))
                {
                    sb.Append(currentChar);
                    sb.Append(nextChar);
                    i++;
                }
                else if (XmlConvert.IsXmlChar(currentChar))
                {
                    // Valid chars are escaped for markup, so "<" becomes "&lt;" in the raw output.
                    sb.Append(SecurityElement.Escape(currentChar.ToString()));
                }
                else
                {
                    needToEncode = true;
                    // An invalid char becomes a hex entity, e.g. char 0x1 gives "&#x1;".
                    sb.AppendFormat("&#x{0:X};", (int)currentChar);
                }
            }

            // The escaped buffer is used only when some char had to be encoded; otherwise
            // WriteString escapes the value itself.
            if (needToEncode)
            {
                writer.WriteRaw(sb.ToString());
            }
            else
            {
                writer.WriteString(_value);
            }
        }

        #endregion

        #region Implicit operators

        public static implicit operator string(SerializableString str)
        {
            // Null maps to null in both directions, so the conversions never throw on null.
            return str == null ? null : str._value;
        }

        public static implicit operator SerializableString(string str)
        {
            return str == null ? null : new SerializableString(str);
        }

        #endregion
    }


    public static class SerializableStringExtension
    {
        /// <summary>
        /// Turns a SerializableString into a plain string; any other object is returned unchanged.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object ToNonSerializableStringObject(this Object obj)
        {
            var str = obj as SerializableString;
            return (str == null) ? obj : str.ToString();
        }
    }
}
