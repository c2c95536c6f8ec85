/*
 * Generic helpers that read XML into objects with XmlSerializer, building a new serializer on each
 * call. The XML's root element must match T's mapping, or Deserialize throws
 * InvalidOperationException.
 */
using System.IO;
using System.Xml.Serialization;

namespace BelleLia.Helper
{
    internal class XMLConverter
    {
        /// <summary>
        /// DeSerialize From Stream
        /// </summary>
        public static T DeserializeFromStream<T>(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }

        /// <summary>
        /// DeSerialize object from xml string
        /// </summary>
        public static T DeserializeFromString<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            // A null string makes the StringReader constructor throw ArgumentNullException.
            return (T)serializer.Deserialize(new StringReader(xml));
        }
    }
}
