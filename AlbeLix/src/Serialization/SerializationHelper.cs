/*
 * Writes an object to a file as XML and reads it back. The XmlSerializer is built from the
 * object's runtime type on write and from the caller's type on read. Saving replaces any existing
 * file; loading returns null for a missing file and otherwise an object the caller casts to the
 * expected type.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace AlbeLix.Serialization
{
    /// <summary>
    /// This class is a helper to serialize objects and deserialize files aimed at object storage/retrieval.
    /// </summary>
    public class SerializationHelper
    {
        /// <summary>
        /// Serializes an object into a file
        /// </summary>
        /// <param name="o">Object to serialize</param>
        /// <param name="file">destination file</param>
        /// <returns></returns>
        public static bool Serialize(object o, string file)
        {
            // o must not be null, since its runtime type picks the serializer. Failures throw
            // rather than return false, so the result is true whenever the method returns.
            XmlSerializer xmlSer = new XmlSerializer(o.GetType());   // by type of object
            using (TextWriter writer = new StreamWriter(file))
                xmlSer.Serialize(writer, o);
            return true;
        }
        /// <summary>
        /// Deserializes an object from a file
        /// </summary>
        /// <param name="type">Type of object to deserialize</param>
        /// <param name="file">Origin file</param>
        /// <returns></returns>
        public static object Deserialize(Type type, string file)
        {
            // A missing file is the only case reported as null; malformed XML makes Deserialize
            // throw an InvalidOperationException.
            if (!File.Exists(file))
                return null;
            object o;
            XmlSerializer deXmlSer = new XmlSerializer(type);   // by type of object
            using (TextReader reader = new StreamReader(file))
                o = deXmlSer.Deserialize(reader);
            return o;
        }
    }
}
