/*
 * Declares a Dictionary-backed dictionary with the XML root name SerializableDictionary; all
 * behaviour comes from GenericSerializableDictionary.
 */
using Seagull.Framework.Serialization;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seagull.Framework.Serialization
{
    [Serializable]
    [XmlRoot("SerializableDictionary")]
    public class SerializableDictionary<TKey, TValue>
        : GenericSerializableDictionary
          <Dictionary<TKey, TValue>, TKey, TValue>
    { }
}
