/*
 * Holds named values in a plain Dictionary and exposes them through a string indexer and as
 * dynamic members, so d.Foo = 1 and d["Foo"] reach the same entry. Reads and writes share the one
 * unsynchronized dictionary, and its keys are offered as the dynamic member names.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Seagull.Framework.Collections
{
    public class DynamicDictionary : DynamicObject
    {
        Dictionary<string, object> _dictionary = new Dictionary<string, object>();

        public DynamicDictionary() : base()
        {
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        [XmlIgnore]
        public object this[string variable]
        {
            // Throws KeyNotFoundException for a missing name, unlike dynamic member access.
            get { return _dictionary[variable]; }
            set { _dictionary[variable] = value; }
        }

        internal Dictionary<string, object> Dictionary
        {
            get {
                return _dictionary;
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _dictionary.Keys;
        }

        public bool Contains(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// Uses the indexer rather than Dictionary.Add, so adding an existing key replaces its
        /// value instead of throwing.
        /// </summary>
        public void Add(string key, object value)
        {
            _dictionary[key] = value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            object value = GetDefault(binder.ReturnType);
            _dictionary.TryGetValue(binder.Name, out value);
            result = value;

            // Always reports success, so reading an absent dynamic member never raises the
            // binder's missing-member error.
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _dictionary[binder.Name] = value;
            return true;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Each entry becomes one SerializationInfo value named by its key.
            foreach(var kvp in _dictionary) {
                info.AddValue(kvp.Key, kvp.Value);
            }
        }

        private object GetDefault(Type type)
        {
            if(type.IsValueType) {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
