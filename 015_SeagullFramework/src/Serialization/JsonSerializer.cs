using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Seagull.Framework.Serialization
{
    public class JsonSerializer
    {
        /// <summary>
        /// Generate JSON Stream from an object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="rootName">Sometimes, JSON need root name</param>
        /// <param name="encoding">Input encoding</param>
        /// <returns></returns>
        public static string ToString(object obj, string rootName = null, Encoding encoding = null)
        {
            // The encoding both defaults to UTF-8 and must match the serializer's UTF-8 output for
            // the bytes to decode correctly.
            if (encoding == null)
                encoding = Encoding.UTF8;
            // obj must not be null, since its runtime type picks the contract; rootName replaces
            // the default root element name.
            DataContractJsonSerializer serializer = ((rootName == null) ? new DataContractJsonSerializer(obj.GetType()) : new DataContractJsonSerializer(obj.GetType(), rootName));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                byte[] buffer = stream.ToArray();
                return encoding.GetString(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Generate object from a JSON string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString"></param>
        /// <param name="encoding">Input encoding</param>
        /// <returns></returns>
        public static T FromString<T>(string jsonString, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream stream = new MemoryStream(encoding.GetBytes(jsonString)))
                    return (T)serializer.ReadObject(stream);
            }
            catch
            {
                // Any parse or type error yields default(T), so callers cannot tell bad input from
                // a null or zero result.
                return default(T);
            }
        }
    }
}
