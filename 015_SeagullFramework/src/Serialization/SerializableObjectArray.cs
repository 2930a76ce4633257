/*
 * Wraps an object array so XmlSerializer can carry it. The array is binary-serialized and written
 * as base64 text content of the element, and ReadXml reads it back the same way. Implicit
 * conversions let the class stand in for object[] in either direction.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Seagull.Framework.Serialization
{
	[Serializable]
	public class SerializableObjectArray : IXmlSerializable
	{
		public object[] Objects { get; set; }

		public int Length
		{
			get
			{
				if (Objects != null)
					return Objects.Length;

				return 0;
			}
		}

		/// <summary>
		/// Throws when Objects is null, unlike Length, which reports 0.
		/// </summary>
		public object this[int i]
		{
			get
			{
				return Objects[i];
			}
			set
			{
				Objects[i] = value;
			}
		}

		public static implicit operator SerializableObjectArray(object[] objects)
		{
			return new SerializableObjectArray
				{
					Objects = objects
				};
		}

		/// <summary>
		/// A null wrapper converts to a null array.
		/// </summary>
		public static implicit operator object[](SerializableObjectArray serializableObjectArray)
		{
			if (serializableObjectArray != null)
				return serializableObjectArray.Objects;

			return null;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void WriteXml(XmlWriter writer)
		{
			// A null array leaves the element empty, which ReadXml treats as no data, leaving
			// Objects unassigned.
			if (Objects == null)
				return;

			var binaryFormatter = new BinaryFormatter();
			using (var mstream = new System.IO.MemoryStream())
			{
				binaryFormatter.Serialize(mstream, Objects);
				mstream.Flush();
				var serializedData = mstream.GetBuffer();

				writer.WriteBase64(serializedData, 0, serializedData.Length);
			}
		}


		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			reader.ReadStartElement();
			var base64 = reader.ReadContentAsString();
			reader.ReadEndElement();

			byte[] serializedData = Convert.FromBase64String(base64);
			var mstream = new MemoryStream(serializedData);
			var binaryFormatter = new BinaryFormatter();
			// Data that does not deserialize to an object[] leaves Objects null.
			this.Objects = binaryFormatter.Deserialize(mstream) as object[];
		}
	}
}
