using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Seagull.Framework.Utility;

namespace Seagull.Framework.Encryption
{
    /// <summary>
    /// Wraps a {SecureString}-based value and exposes read/write-access to the value in plain-text while
    /// encrypting it when performing XML serialization.
    /// </summary>
    [Serializable]
    public class EncryptedString : IXmlSerializable
    {
        private static string GUID = "ENCRYPTION_KEY_PLACEHOLDER";
        private static ConcurrentDictionary<string, bool> _writeHashValueSettingDictionary = new ConcurrentDictionary<string, bool>();

        private SecureString _value = new SecureString();

        /// <summary>
        /// Initializes a new instance of <see cref="EncryptedString"/> class.
        /// </summary>
        public EncryptedString()
        {
            this.Encrypted = true;
            this.Value = string.Empty;
        }

        /// <summary>
        /// Gets or sets whether this instance is encrypted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if encrypted; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute]
        public bool Encrypted { get; set; }

        /// <summary>
        /// Accesses the secure value in plain-text.
        /// </summary>
        [XmlText]
        public string Value
        {
            internal get
            {
                var valuePtr = IntPtr.Zero;
                try
                {
                    valuePtr = Marshal.SecureStringToGlobalAllocUnicode(this._value);
                    return Marshal.PtrToStringUni(valuePtr);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                }
            }
            set
            {
                this._value.Clear();
                if (value != null)
                    foreach (var character in value.ToCharArray())
                        this._value.AppendChar(character);
            }
        }

        /// <summary>
        /// Gets the secure value.
        /// </summary>
        [XmlIgnore]
        public SecureString SecureValue
        {
            get { return this._value; }
        }

        public static void SetWriteHashValue(bool value, XmlWriter writer)
        {
            var key = "WriteHashValue" + writer.GetHashCode().ToString();
            if (value)
            {
                _writeHashValueSettingDictionary.AddOrUpdate(key, value, (keyValue, oldValue) =>
                {
                    return true;
                });
            }
            else
            {
                bool boolValue;
                _writeHashValueSettingDictionary.TryRemove(key, out boolValue);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (this.Value == null || obj == null)
                return false;

            var encrypted = obj as EncryptedString;
            if (encrypted == null)
                return false;

            return this.Value == encrypted.Value;
        }

        /// <summary>
        /// Determines whether the specified <see cref="EncryptedString" />, is equal to this instance.
        /// </summary>
        /// <param name="password">The <see cref="EncryptedString" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="EncryptedString" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(EncryptedString password)
        {
            if (this.Value == null || password == null)
                return false;

            return this.Value == password.Value;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(EncryptedString a, EncryptedString b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(EncryptedString a, EncryptedString b)
        {
            return !(a == b);
        }

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns>An <see cref="XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            var writeHashValue = false;
            var key = "WriteHashValue" + writer.GetHashCode().ToString();
            _writeHashValueSettingDictionary.TryGetValue(key, out writeHashValue);
            if (writeHashValue)
            {
                if (!string.IsNullOrEmpty(this.Value))
                    writer.WriteString(StringUtility.ComputeHash(this.Value));
            }
            else
            {
                writer.WriteAttributeString("Encrypted", this.Encrypted ? "true" : "false");
                writer.WriteString(this.Encrypted && !string.IsNullOrEmpty(this.Value)
                    ? Crypto.EncryptStringAES(this.Value, GUID) : this.Value);
            }
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            if (reader.HasAttributes)
                this.Encrypted = this.ReadBooleanAttribute(reader, "Encrypted", true);

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            var read = reader.ReadString();
            if (this.Encrypted && !string.IsNullOrEmpty(read))
            {
                this.Value = Crypto.DecryptStringAES(read, GUID);
            }
            else
            {
                this.Value = read;
            }

            reader.ReadEndElement();
        }              

        /// <summary>
        /// Reads a boolean attribute from the given <paramref name="reader">XML reader</paramref>.
        /// If the attribute cannot be parsed or is not present then <paramref name="defaultValue">the default value</paramref>
        /// is returned.
        /// </summary>
        /// <param name="reader">The xml reader.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns>The value of the attribute.</returns>
        private bool ReadBooleanAttribute(XmlReader reader, string name, bool defaultValue)
        {
            var value = defaultValue;
            var attribute = reader.GetAttribute(name);
            if (attribute != null)
                try
                {
                    value = bool.Parse(attribute);
                }
                catch
                {
                    value = defaultValue;
                }

            return value;
        }
    }
}
