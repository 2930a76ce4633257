namespace Seagull.Framework.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Seagull.Framework.Properties;
    using Seagull.Framework.Serialization;

    [Serializable]
    [XmlRoot("Variables")]
    public class DynamicConcurrentDictionary : DynamicObject, IXmlSerializable
    {
        ConcurrentDictionary<string, object> _concurrentDictionary = new ConcurrentDictionary<string, object>();

        public DynamicConcurrentDictionary() : base()
        {
        }

        public DynamicConcurrentDictionary(string variableTagName)
        {
            VariableTagName = variableTagName;
        }


        public int Count
        {
            get { return _concurrentDictionary.Count; }
        }

        [XmlIgnore]
        string _variableTagName = "Variable";

        [XmlIgnore]
        public string VariableTagName
        {
            get {
                return _variableTagName;
            }
            set {
                _variableTagName = value;
            }
        }

        [XmlIgnore]
        public virtual object this[string variableName]
        {
            get {
                object value = null;
                if(!TryGetValue(variableName, out value))
                    return null;
                return value;
            }
            set {
                _concurrentDictionary[variableName] = value;
            }
        }

        public ConcurrentDictionary<string, object> Dictionary
        {
            get {
                return _concurrentDictionary;
            }
        }
  
        public void Serialize(XmlWriter writer)
        {
            Serializer.WriteObject(writer, this);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _concurrentDictionary.Keys;
        }

        public bool Contains(string variable)
        {
            return _concurrentDictionary.ContainsKey(variable);
        }

        public void MergeFrom(DynamicConcurrentDictionary from)
        {
            var kvps = from._concurrentDictionary.ToArray();
            foreach(var item in kvps)
            {
                try {
                    _concurrentDictionary[item.Key] = item.Value;
                }
                catch {
                }
            }
        }

        public void MergeFrom(DynamicConcurrentDictionary from, DynamicConcurrentDictionary compareWith)
        {
            var kvps = from._concurrentDictionary.ToArray();
            foreach(var item in kvps)
            {
                try {
                    if(!object.Equals(compareWith[item.Key], item.Value))
                        _concurrentDictionary[item.Key] = item.Value;
                }
                catch {
                }
            }
        }

        public void Clear()
        {
            _concurrentDictionary.Clear();
        }

        public void Add(string key, object value)
        {
            _concurrentDictionary[key] = value;
        }

        public bool Remove(string key)
        {
            object value;
            return _concurrentDictionary.TryRemove(key, out value);
        }

        public static bool HasUnresolvedVariables(string text)
        {
            if(string.IsNullOrEmpty(text))
                return false;

            var input = text.Replace("%%", ""); // remove escaped % / literal value
            var re = new System.Text.RegularExpressions.Regex("%.+%");

            return re.IsMatch(input);
        }

        public static bool StartWithUnresolvedVariable(string text)
        {
            if(string.IsNullOrEmpty(text))
                return false;

            var m = System.Text.RegularExpressions.Regex.Match(text.Trim(), @"^%([^%]+)%");
            if(!m.Success)
                return false;

            if(string.IsNullOrWhiteSpace(m.Groups[1].Value))
                return false;

            return true;
        }

        public virtual bool TryGetValue(string variableName, out object value)
        {
            // check to see if we have already updated this variable with a value
            if(_concurrentDictionary.TryGetValue(variableName, out value)) {
                value = value.ToNonSerializableStringObject();
                return true;
            }

            // check to see if it's an environment variable
            var envValue = Environment.GetEnvironmentVariable(variableName);
            if(envValue != null) {
                value = envValue;
                return true;
            }

            // it's an unknown variable that will eventually be resolved at runtime.
            value = null;
            return false;
        }

        public string GetStringValue(string key)
        {
            var v = this[key];
            if(v == null)
                return null;

            return ConvertToMessageString(v);
        }

        public static string ConvertToMessageString(object value)
        {
            if(value == null)
                return string.Empty;

            string s = string.Empty;
            StringBuilder b = new StringBuilder();
            var type = value.GetType();

            // list type
            if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var ilist = (value as ICollection);
                if (ilist != null) {
                    foreach (var v in ilist) {
                        if (v != null)
                        {
                            b.AppendLine(v.ToString());
                            b.AppendLine();
                        }
                    }
                    s = b.ToString();
                }
            }
            // byte arrays
            else if(type == typeof(byte[])) {
                b.AppendFormat("[");
                int length = (value as byte[]).Length;
                int maxPrint = Math.Min(20, length);
                for(int i = 0; i < maxPrint; ++i) {
                    if(i > 0)
                        b.Append(',');
                    b.AppendFormat("0x{0:X}", (value as byte[])[i]);
                }
                b.AppendFormat("{0}]", length > maxPrint ? "..." : string.Empty);
                s = b.ToString();
            }
            // object arrays
            else if(type == typeof(object[])) {
                b.AppendFormat("[");
                var array = (value as object[]);
                int length = array.Length;
                int maxPrint = Math.Min(20, length);
                for(int i = 0; i < maxPrint; ++i) {
                    if(i > 0)
                        b.Append(",");

                    if(array[i] == null)
                        b.Append(string.Empty);
                    else if(array[i] is object[]) {
                        if ((array[i] as object[]).Length > 0)
                            b.Append("[...]");
                        else
                            b.Append("[]");
                    } 
                    else
                        b.Append(ConvertToMessageString(array[i]));
                }

                b.AppendFormat("{0}]", length > maxPrint ? "..." : string.Empty);
                s = b.ToString();
            }
            else if(value is Boolean) {
                s = value.ToString().ToLower();
            }
            else if(value is DateTime) {
                var d = (DateTime)value;
                s = d.ToLocalTime().ToString();
            }
            else {
                s = value.ToString();
            }

            return s;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if(!TryGetValue(binder.Name, out result))
            {
                // Important! default implementation will throw exception for missing variable. 
                // This modification will return default of the specified type
                result = GetDefault(binder.ReturnType);
            }

            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _concurrentDictionary[binder.Name] = value;
            return true;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach(var kvp in _concurrentDictionary) {
                info.AddValue(kvp.Key, kvp.Value);
            }
        }

        protected object GetDefault(Type type)
        {
            if(type.IsValueType) {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            if(_concurrentDictionary.Count == 0)
            {
                return;
            }

            foreach (var item in _concurrentDictionary.OrderBy(x => x.Key))
            {
                if (item.Value != null)
                {
                    writer.WriteStartElement(this.VariableTagName);
                    writer.WriteAttributeString("Name", item.Key);

                    var type = item.Value.GetType();

                    if (type == typeof(string))
                    {
                        // System.String type handling
                        writer.WriteAttributeString("Type", typeof(string).FullName);
                        Serializer.WriteObject(writer, new SerializableString(item.Value as string), "Value");
                    }
                    else
                    {
                        if (type != null)
                            writer.WriteAttributeString("Type", type.FullName);

                        Serializer.WriteObject(writer, item.Value, "Value");
                    }

                    writer.WriteEndElement();
                }
                else if(ShouldSerialize_NullValueItems()) {
                    writer.WriteStartElement(this.VariableTagName);
                    writer.WriteAttributeString("Name", item.Key);
                    writer.WriteEndElement();
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            if(reader.IsEmptyElement) { // early exit on an empty element list
                reader.Read();
                return;
            }

            reader.Read();
            while(!reader.EOF) {
                if(reader.IsStartElement()) {
                    // get the column info from the element attributes
                    var itemName = reader.GetAttribute("Name");
                    if(itemName == null)
                        itemName = string.Empty;

                    var typeName = reader.GetAttribute("Type");
                    if(typeName == null)
                        typeName = string.Empty;

                    // this lack of a type info is an indication of an null _concurrentDictionary item value which explains
                    // the lack of a type info. However, it relies on the _concurrentDictionary being written with empty elements (like
                    // the way WriteXml does by default)
                    if(ShouldSerialize_NullValueItems() && string.IsNullOrEmpty(typeName)) {
                        _concurrentDictionary[itemName] = null;
                        reader.ReadOuterXml();
                    }
                    // otherwise, read in the item
                    else {
                        reader.ReadStartElement();

                        if(string.IsNullOrEmpty(typeName)) {
                            reader.ReadOuterXml();

                            // no type specified, can't reconstitute. 
                            var value = string.Format(Resources.Msg_DictionaryItemTypeNotSpecified, itemName);
                            throw new InvalidOperationException(value);
                        }
                        else {
                            AddDeserializeItem(itemName, typeName, reader);
                        }

                        // sometimes the reader doesn't consume the end element tag (in error conditions)
                        if(!reader.IsEmptyElement)
                            reader.ReadEndElement();
                    }
                }
                else {
                    // we didn't see our start element;  could a UTF BOM be screwing thing up?
                    reader.Read();
                    return;
                }
            }
        }

        public void CopyFrom(DynamicConcurrentDictionary source)
        {
            foreach(var item in source.Dictionary)
            {
                _concurrentDictionary[item.Key] = item.Value;
            }
        }

        public void CopyFrom(Dictionary<string, object> source)
        {
            foreach (var item in source)
            {
                _concurrentDictionary[item.Key] = item.Value;
            }
        }

        public static T FromXML<T>(string xml) where T : new()
        {
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentException("The xml string must not be empty or null.");

            return Serializer.FromString<T>(xml);
        }

        public virtual string ToXML()
        {
            return Serializer.ToString((object)this);
        }

        // attempts to add an item to the _concurrentDictionary of a given declared type. This helper function is used to restore the _concurrentDictionary
        // when being deserialized by the WCF deserilization of the ReadXml function. WCF deserialization doesn't easily know the actual types of the passed objects
        // so we use the type information within the _concurrentDictionary to resolve the actual types passed.
        private bool AddDeserializeItem(string itemName, string typeName, XmlReader reader)
        {
            bool throwOnError = false;

            // lookup the contained type info
            var type = Type.GetType(typeName, throwOnError);
            if(type == null)
                type = FindType(typeName);

            if(type != null) {
                // populate the _concurrentDictionary with the deserilized object
                object value;
                if(type == typeof(string)) {
                    value = DeserializeItem(typeof(SerializableString), reader).ToString();
                }
                else {
                    value = DeserializeItem(type, reader);
                }
                _concurrentDictionary[itemName] = value;
                return true;
            }
            else {
                // time to do our best effort at the value without the type info
                // Note: it's possible that an error could be effectively read

                // reading in the entire value as a string, ignoring all the child tags.
                var strValue = reader.ReadInnerXml();

                // format this in a special way to indicate error
                var errorMsg = string.Format(Resources.Msg_VariableDictionaryFieldReadValueError, 
                    string.Format(Resources.Msg_DictionaryItemTypeNotFound, typeName, strValue));

                _concurrentDictionary[itemName] = errorMsg;

                return false;
            }
        }

        // Deserialization helper function
        private object DeserializeItem(Type type, XmlReader reader)
        {
            var method = typeof(Serializer).GetMethod("ReadObjectRoot");
            var generic = method.MakeGenericMethod(type);

            object[] parameters = new object[] { reader, "Value" };

            object value = generic.Invoke(null, parameters);

            return value;
        }

        //// find the type if it's in a loaded assembly  (as a quick alternative to LoadAssemblies()) method
        private Type FindType(string fullName)
        {
            foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                try {
                    if(a.IsDynamic)
                        continue;

                    foreach(Type t in a.GetTypes()) {
                        if(t.FullName.Equals(fullName))
                            return t;
                    }
                }
                catch { 
                    continue; // GetAssemblies() may throw for some incompatible typese
                }
            }

            return null;
        }

        // override this function in derived classes to implement an alternative write policy for null _concurrentDictionary
        // values during serilialization as an XML.  If true, null values _concurrentDictionary values will be preserved
        // for future updates, otherwise (default) they will be removed from the dictionary.
        protected virtual bool ShouldSerialize_NullValueItems()
        {
            return false;
        }
    }
}
