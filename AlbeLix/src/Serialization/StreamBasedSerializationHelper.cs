/*
 * Adds a Stream overload of Deserialize next to the inherited file-path one, building the
 * serializer from the caller's type.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace AlbeLix.Serialization
{
    /// <summary>
    /// This class is a helper to serialize objects and deserialize streams aimed at object storage/retrieval.
    /// </summary>
    public class StreamBasedSerializationHelper: SerializationHelper
    {
        /// <summary>
        /// Deserializes an object from a stream
        /// </summary>
        /// <param name="type">Type of object to deserialize</param>
        /// <param name="stream">Origin stream</param>
        /// <returns></returns>
        public static object Deserialize(Type type, Stream stream)
        {
            object o;
            XmlSerializer deXmlSer = new XmlSerializer(type);   // by type of object
            o = deXmlSer.Deserialize(stream);
            // The stream is closed here even though the caller supplied it, so it cannot be read
            // again after this call.
            stream.Close();
            return o;
        }
    }
}
