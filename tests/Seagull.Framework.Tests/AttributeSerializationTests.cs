/*
 * Round-trips a Job holding a Guid, a TimeSpan and a nullable int through SerializerEx. The write
 * helper puts the XML-attribute properties onto a Job element that the test opens and closes
 * itself. The read helper then fills a fresh Job from that element. Each property is compared, so
 * a type the helpers cannot format or parse shows up as a mismatch.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using Xunit;

namespace Seagull.Framework.Tests
{
    public class AttributeSerializationTests
    {
        public class Job
        {
            [XmlAttribute] public Guid Id { get; set; }
            [XmlAttribute] public TimeSpan Delay { get; set; }
            [XmlAttribute] public int? Copies { get; set; }
        }

        [Fact]
        public void SerializerEx_GuidTimeSpanAndNullableAttributesRoundTrip()
        {
            var written = new Job { Id = Guid.NewGuid(), Delay = TimeSpan.FromMinutes(90), Copies = 3 };
            var text = new StringWriter();
            // Disposing the writer flushes it, so text.ToString() below sees the whole element.
            using (var writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Job");
                SerializerEx.WriteAllXmlAttributePropertiesDeclaredSince<Job>(writer, written);
                writer.WriteEndElement();
            }

            var read = new Job();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // MoveToContent skips the XML declaration the writer emitted and leaves the reader
                // on the Job element, where the attributes are read.
                reader.MoveToContent();
                SerializerEx.ReadAllXmlAttributePropertiesDeclaredSince<Job>(reader, read);
            }

            Assert.Equal(written.Id, read.Id);
            Assert.Equal(written.Delay, read.Delay);
            Assert.Equal(written.Copies, read.Copies);
        }
    }
}
