/*
 * Writes and reads an object's public properties as XML by reflection, limited to properties
 * declared in type T or in classes derived from it down to the object's runtime type. Each public
 * method first checks that the object is a T and otherwise does nothing.
 * GetPropertiesDeclaredSince gathers the eligible properties, and TryGetXmlElementName or
 * TryGetXmlAttributeName decides whether each one maps to a child element or an attribute, and
 * under what name. Writing skips null values, values equal to a DefaultValueAttribute and
 * properties whose public ShouldSerialize method returns false. Element values pass through
 * Serializer, while attribute values are turned into invariant-culture text and parsed back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Seagull.Framework.Serialization
{
    public static class SerializerEx
    {
        #region Serialization

        /// <summary>
        /// Writes each element-mapped property as a child element, in the order
        /// GetPropertiesDeclaredSince returns, so properties declared in T come before those added
        /// by subclasses.
        /// </summary>
        public static void WriteAllXmlElementPropertiesDeclaredSince<T>(XmlWriter writer, Object serializingObject)
        {
            Type baseType = typeof(T);
            // Besides skipping foreign objects, this check guarantees the runtime type derives
            // from T, which GetBaseTypes needs in order to stop.
            if (!baseType.IsInstanceOfType(serializingObject))
            {
                return;
            }

            foreach (PropertyInfo property in GetPropertiesDeclaredSince<T>(serializingObject.GetType()))
            {
                object value = property.GetValue(serializingObject, null);
                if (value != null)
                {
                    string elementName;
                    if (TryGetXmlElementName(property, out elementName) &&
                        !IsDefaultValue(property, value) &&
                        ShouldSerializeProperty(serializingObject, property.Name))
                    {
                        Serializer.WriteObject(writer, value, elementName);
                    }
                }
            }
        }

        /// <summary>
        /// Handles only the element the reader is on: it sets the property whose element name
        /// equals reader.Name and returns true, or returns false when the object is not a T, no
        /// property matches, or reading or setting throws.
        /// </summary>
        public static bool ReadOneXmlElementPropertyDeclaredSince<T>(XmlReader reader, Object deserializingObject)
        {
            Type baseType = typeof(T);
            if (!baseType.IsInstanceOfType(deserializingObject))
            {
                return false;
            }

            foreach (PropertyInfo property in GetPropertiesDeclaredSince<T>(deserializingObject.GetType()))
            {
                string elementName;
                // Names are compared case-sensitively, and the first matching property in
                // declaration order wins.
                if (TryGetXmlElementName(property, out elementName) &&
                    elementName == reader.Name)
                {
                    try
                    {
                        property.SetValue(deserializingObject, Serializer.ReadObject(reader, Serializer.GetXmlSerializer(property.PropertyType, elementName)), null);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// XmlWriter accepts attributes only before the current element's content, so this must run
        /// before any child elements are written.
        /// </summary>
        public static void WriteAllXmlAttributePropertiesDeclaredSince<T>(XmlWriter writer, Object serializingObject)
        {
            Type baseType = typeof(T);
            if (!baseType.IsInstanceOfType(serializingObject))
            {
                return;
            }

            foreach (PropertyInfo property in GetPropertiesDeclaredSince<T>(serializingObject.GetType()))
            {
                object value = property.GetValue(serializingObject, null);
                if (value != null)
                {
                    string attributeName;
                    if (TryGetXmlAttributeName(property, out attributeName) &&
                        !IsDefaultValue(property, value) &&
                        ShouldSerializeProperty(serializingObject, property.Name))
                    {
                        // The round-trip "O" format keeps the DateTimeKind, and the reader parses
                        // it back with DateTimeStyles.RoundtripKind.
                        if (value is DateTime)
                        {
                            writer.WriteAttributeString(attributeName, ((DateTime)value).ToString("O"));
                        }
                        else
                        {
                            // Invariant culture makes 1.5 come out as "1.5" whatever the current
                            // culture is.
                            writer.WriteAttributeString(attributeName, Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
        }
        #endregion

        #region Deserializaiton

        /// <summary>
        /// Sets each attribute-mapped property from the same-named attribute on the current
        /// element; each property has its own try, so a bad value skips only that property.
        /// </summary>
        public static void ReadAllXmlAttributePropertiesDeclaredSince<T>(XmlReader reader, Object deserializingObject)
        {
            Type baseType = typeof(T);
            if (!baseType.IsInstanceOfType(deserializingObject))
            {
                return;
            }

            foreach (PropertyInfo property in GetPropertiesDeclaredSince<T>(deserializingObject.GetType()))
            {
                string attributeName;
                if (TryGetXmlAttributeName(property, out attributeName))
                {
                    try
                    {
                        // GetAttribute gives null when the attribute is absent, and the ToString
                        // or conversion calls below then throw, so the catch leaves the property
                        // unchanged.
                        Object attributeValue = reader.GetAttribute(attributeName);
                        if (property.PropertyType.IsEnum)
                        {
                            foreach (Object enumValue in Enum.GetValues(property.PropertyType))
                            {
                                // Enum values are matched by member name; text that matches no
                                // member stays a string, SetValue then throws, and the property
                                // keeps its value.
                                if (enumValue.ToString() == attributeValue.ToString())
                                {
                                    attributeValue = enumValue;
                                    break;
                                }
                            }
                        }
                        else if (property.PropertyType == typeof(DateTime))
                        {
                            attributeValue = DateTime.Parse(attributeValue.ToString(),
                                                            CultureInfo.InvariantCulture,
                                                            DateTimeStyles.RoundtripKind);
                        }
                        else if (Nullable.GetUnderlyingType(property.PropertyType) != null ||
                                 property.PropertyType == typeof(Guid) ||
                                 property.PropertyType == typeof(TimeSpan))
                        {
                            // These types go through a TypeConverter because Convert.ChangeType
                            // works only with IConvertible types.
                            attributeValue = TypeDescriptor.GetConverter(property.PropertyType)
                                .ConvertFromString(null, CultureInfo.InvariantCulture, attributeValue.ToString());
                        }
                        else
                        {
                            // Handles string and the IConvertible primitives, e.g. "42" becomes
                            // int 42.
                            attributeValue = Convert.ChangeType(attributeValue, property.PropertyType, CultureInfo.InvariantCulture);
                        }

                        // A null here, such as a missing attribute on a string property, leaves
                        // the current value in place.
                        if (attributeValue != null)
                        {
                            property.SetValue(deserializingObject, attributeValue, null);
                        }
                    }
                    catch
                    {
                        // Ignore errors
                    }
                }
            }
        }
        
        #endregion

        #region Helper Methods

        /// <summary>
        /// T must be a class whose BaseType is not null, and type must be T or derive from it.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetPropertiesDeclaredSince<T>(Type type)
        {
            Type baseType = typeof(T);

            // Any name already public on T's base class is excluded, even when T or a subclass
            // redeclares it.
            PropertyInfo[] baseTypeProperties = baseType.BaseType.GetProperties(
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty);

            List<PropertyInfo> properties = new List<PropertyInfo>();

            // GetBaseTypes yields runtime type up to T, so reversing it visits T first and the
            // most derived class last.
            foreach (Type t in GetBaseTypes(type, baseType).Reverse())
            {
                PropertyInfo[] declaredProperties = t.GetProperties(
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.DeclaredOnly);

                foreach (PropertyInfo declaredProperty in declaredProperties)
                {
                    if (baseTypeProperties.FirstOrDefault(excludedProperty => excludedProperty.Name == declaredProperty.Name) == null)
                    {
                        // A redeclared name replaces the earlier entry in its original slot; if T
                        // declares A and B and a subclass redeclares A with new, the result is the
                        // subclass's A followed by B.
                        int propertyIndex = properties.FindIndex(property => property.Name == declaredProperty.Name);
                        if (propertyIndex == -1)
                        {
                            properties.Add(declaredProperty);
                        }
                        else
                        {
                            properties[propertyIndex] = declaredProperty;
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// For C derived from B derived from A, GetBaseTypes(C, A) yields C, B, A.
        /// </summary>
        private static IEnumerable<Type> GetBaseTypes(Type fromType, Type toType)
        {
            while (fromType != toType)
            {
                yield return fromType;
                fromType = fromType.BaseType;
            }
            yield return toType;
        }

        /// <summary>
        /// A property maps to an element unless it has XmlAttribute, XmlArray or XmlIgnore, so
        /// properties without any XML attribute count as elements.
        /// </summary>
        private static bool TryGetXmlElementName(PropertyInfo property, out string xmlElementName)
        {
            xmlElementName = null;

            // must not have any known serialiation attributes.
            var attributes = new Type[] { typeof(XmlAttributeAttribute), typeof(XmlArrayAttribute), typeof(XmlIgnoreAttribute) };
            foreach (var attribute in attributes)
            {
                if (property.GetCustomAttributes(attribute, false).Length > 0)
                {
                    return false;
                }
            }

            // Only the first XmlElementAttribute counts, and its ElementName is used only when it
            // is not blank; e.g. [XmlElement("Size")] on Width yields "Size".
            xmlElementName = property.Name;
            object[] attributesChecked = property.GetCustomAttributes(typeof(XmlElementAttribute), false);
            if (attributesChecked.Length > 0)
            {
                var elementAttribute = attributesChecked[0] as XmlElementAttribute;
                if (!string.IsNullOrWhiteSpace(elementAttribute.ElementName))
                {
                    xmlElementName = elementAttribute.ElementName;
                }
            }

            return true;
        }

        /// <summary>
        /// Only properties marked with XmlAttribute map to attributes, named by the property unless
        /// AttributeName is not blank.
        /// </summary>
        private static bool TryGetXmlAttributeName(PropertyInfo property, out string xmlAttributeName)
        {
            xmlAttributeName = null;

            object[] attributesChecked = property.GetCustomAttributes(typeof(XmlAttributeAttribute), false);
            if (attributesChecked.Length == 0)
            {
                return false;
            }

            xmlAttributeName = property.Name;
            var attributeAttribute = attributesChecked[0] as XmlAttributeAttribute;
            if (!string.IsNullOrWhiteSpace(attributeAttribute.AttributeName))
            {
                xmlAttributeName = attributeAttribute.AttributeName;
            }

            return true;
        }

        private static bool IsDefaultValue(PropertyInfo property, Object propertyValue)
        {
            object[] attributesChecked = property.GetCustomAttributes(typeof(DefaultValueAttribute), false);
            if (attributesChecked.Length > 0)
            {
                var defaultAttribute = attributesChecked[0] as DefaultValueAttribute;
                // object.Equals also compares the boxed types, so [DefaultValue(0)] on a double
                // property holding 0.0 does not count as default and is written.
                return object.Equals(defaultAttribute.Value, propertyValue);
            }

            return false;
        }

        /// <summary>
        /// Looks for a public instance method named "ShouldSerialize" plus the property name; when
        /// none exists, the property is written.
        /// </summary>
        private static bool ShouldSerializeProperty(Object serializingObject, string propertyName)
        {
            try
            {
                MethodInfo methodInfo = serializingObject.GetType().GetMethod("ShouldSerialize" + propertyName,
                    BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public);

                if (methodInfo != null)
                {
                    return (bool)methodInfo.Invoke(serializingObject, null);
                }
            }
            catch
            {
                // Any failure to find, invoke or cast the method's result to bool also counts as
                // true, so the property is written.
                return true;
            }

            return true;
        }

        #endregion
    }
}
