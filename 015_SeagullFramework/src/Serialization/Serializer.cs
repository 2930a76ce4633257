using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Collections;

namespace Seagull.Framework.Serialization
{
	/// <summary>
	/// A singleton of utility class to serialize and deserialize of the instance data of a type.
	/// </summary>
	public static class Serializer
	{
		/// <summary>
		/// Triggered when a serialized data has some unknown data while deserializing
		/// </summary>
		public static event EventHandler<UnknownFormatEventArgs> UnknownFormat;

		/// <summary>
		/// Serializes a instance of an object 
		/// </summary>
		/// <param name="obj">An instance to be serialized</param>
		/// <returns>An XML string</returns>
		public static string ToString(object obj)
		{
			return ToString(obj, null);
		}

		/// <summary>
		/// Serializes a instance of an object 
		/// </summary>
		/// <param name="obj">An instance to be serialized</param>
		/// <param name="rootName">The name of root element</param>
		/// <returns>An XML string</returns>
		public static string ToString(object obj, string rootName)
		{
			XmlSerializer xmlSerializer;
			Type objType = obj.GetType();
			xmlSerializer = GetXmlSerializer(objType, rootName);

			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
			xmlWriterSettings.OmitXmlDeclaration = true;
			xmlWriterSettings.Encoding = Encoding.UTF8;
			xmlWriterSettings.Indent = true;
			xmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;

			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			namespaces.Add("", "");
			
			lock (xmlSerializer)
			{
				using (StringWriter sw = new StringWriter())
				using (XmlWriter writer = XmlWriter.Create(sw, xmlWriterSettings))
				{
					xmlSerializer.Serialize(writer, obj, namespaces);
					return sw.ToString();
				}
			}
		}

		/// <summary>
		/// Serializes an instance of an object and writes it to a XmlWriter instance.
		/// </summary>
		/// <param name="writer">A text writer to which the object will be serialized</param>
		/// <param name="obj">An object to be serialized</param>
		public static void WriteObject(XmlWriter writer, object obj)
		{
			WriteObject(writer, obj, null);
		}

		/// <summary>
		/// Serializes an instance of an object and writes it to a XmlWriter instance.
		/// </summary>
		/// <param name="writer">A text writer to which the object will be serialized</param>
		/// <param name="obj">An object to be serialized</param>
		/// <param name="rootName">The name of root element</param>
		public static void WriteObject(XmlWriter writer, object obj, string rootName)
		{
			if (writer == null)
				throw new ArgumentException("The writer parameters must not be null");

			var xmlSerializer = GetXmlSerializer(obj.GetType(), rootName);

			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			namespaces.Add("", "");

			lock (xmlSerializer)
			{
				xmlSerializer.Serialize(writer, obj, namespaces);
			}
		}

		/// <summary>
		/// Descrialize the instance data of a specified type from a XmlReader instance
		/// </summary>
		/// <param name="reader">An opened XmlReader instance with data</param>
		/// <param name="serializer">A serializer to deserialize the data</param>
		/// <returns>An instance of the specified type</returns>
		public static object ReadObject(XmlReader reader, XmlSerializer serializer)
		{
			if (reader == null)
				throw new ArgumentException("The reader parameters must not be null");

			if (serializer == null)
				throw new ArgumentException("The serializer parameters must not be null");

			lock (serializer)
			{
				return serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// Descrialize the instance data of a specified type from a XmlReader instance
		/// </summary>
		/// <param name="reader">An opened XmlReader instance with data</param>
		/// <typeparam name="T">The type of instance data to deserialize</typeparam>
		/// <returns>An instance of the specified type</returns>
		public static T ReadObject<T>(XmlReader reader)
		{
			return ReadObjectRoot<T>(reader, null);
		}

		/// <summary>
		/// Descrialize the instance data of a specified type from a XmlReader instance
		/// </summary>
		/// <param name="reader">An opened XmlReader instance with data</param>
		/// <param name="rootName">The name of root element</param>
		/// <typeparam name="T">The type of instance data to deserialize</typeparam>
		/// <returns>An instance of the specified type</returns>
		public static T ReadObjectRoot<T>(XmlReader reader, string rootName)
		{
			return (T)ReadObject(reader, GetXmlSerializer(typeof(T), rootName));
		}

		/// <summary>
		/// Descrialize the instance data of a specified type from a XmlReader instance
		/// </summary>
		/// <param name="xml">An XML string with data</param>
		/// <typeparam name="T">The type of instance data to deserialize</typeparam>
		/// <returns>An instance of the specified type</returns>
		public static T FromString<T>(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				throw new ArgumentException("The xml parameters must not be empty or null");
			var xs = new XmlSerializer(typeof (T));
			string typeName = typeof (T).ToString();
			int lastDotIndex = typeName.LastIndexOf('.');
			if (lastDotIndex != -1)
			{
				typeName = typeName.Substring(lastDotIndex + 1);
			}
			xs.UnknownAttribute += (sender, e) =>
				{
					if (UnknownFormat != null)
					{
						UnknownFormat(sender, new UnknownFormatEventArgs(string.Format("{0}/{1}", typeName, e.Attr.Name)));
					}
				};
			xs.UnknownElement += (sender, e) =>
				{
					if (UnknownFormat != null)
					{
						UnknownFormat(sender, new UnknownFormatEventArgs(string.Format("{0}/{1}", typeName, e.Element.Name)));
					}
				};
			using (var sr = new StringReader(xml))
			{
				return (T) xs.Deserialize(sr);
			}
		}

		/// <summary>
		/// Find a type to deserialize from XML
		/// </summary>
		/// <param name="name">A full type name</param>
		/// <returns>A type matched</returns>
		public static Type FindType(string name)
		{
			return FindType(name, false);
		}

		/// <summary>
		/// Find a type to deserialize from XML
		/// </summary>
		/// <param name="name">A full type name</param>
		/// <param name="isFullName">Determine whether the name indicates a full name that includes the namespace</param>
		/// <returns>A type matched</returns>
		public static Type FindType(string name, bool isFullName)
		{
			Type type = Type.GetType(name);
			if (type != null)
				return type;

			if (_types == null)
			{
				lock (_lock)
				{
					if (_types == null)
					{
						_types = new Dictionary<string, Type>();
						AddAssemblyTypes(_types, Assembly.GetCallingAssembly());
						var assemblies = AppDomain.CurrentDomain.GetAssemblies();

						foreach (Assembly assembly in assemblies)
						{
							AddAssemblyTypes(_types, assembly);
						}
					}
				}
			}
			
			try
			{
				string navName = name;
				if (isFullName)
				{
					var splitted = navName.Split('.');
					navName = splitted[splitted.Length - 1];
				}

				lock (_lock)
				{
					return _types[navName];
				}
			}
			catch(Exception)
			{
				return null;
			}
		}

		public static XmlSerializer GetXmlSerializer(Type type, string rootName)
		{
			if (_serializerCache == null)
			{
				if (!string.IsNullOrEmpty(rootName))
				{
					return new XmlSerializer(type, new XmlRootAttribute(rootName));
				}
				
				return new XmlSerializer(type);
			}

			var key = new Tuple<Type, string>(type, rootName);
			XmlSerializer serializer = _serializerCache.Get(key) as XmlSerializer;

			if (serializer != null)
				return serializer;

			lock (_serializerCache)
			{
				serializer = _serializerCache.Get(key) as XmlSerializer;

				if (serializer != null)
					return serializer;

				serializer = string.IsNullOrEmpty(rootName) ? new XmlSerializer(type) : new XmlSerializer(type, new XmlRootAttribute(rootName));
				_serializerCache.Set(key, serializer);

				return serializer;
			}
		}

		public static T Clone<T>(T obj)
		{
			if (obj == null)
				return default(T);

			return FromString<T>(ToString(obj));
		}

		private static void AddAssemblyTypes(Dictionary<string, Type> typesDictionary, Assembly assembly)
		{
			if (assembly.FullName.StartsWith("Microsoft.VisualStudio.Enterprise"))
				return;


			try
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (!typesDictionary.ContainsKey(type.Name))
					{
						typesDictionary.Add(type.Name, type);
					}
				}
			}
			catch
			{
			}
		}

		private static readonly object _lock = new object();
		private static Dictionary<string, Type> _types;
		private static Cache<Tuple<Type, string>, XmlSerializer> _serializerCache = new Cache<Tuple<Type, string>, XmlSerializer>(100);
	}
}
