/*
 * Converts any object to an XML string and back through XmlSerializer and an in-memory stream.
 * Both directions use UTF-8, the encoding XmlSerializer writes and names in the XML declaration;
 * Serialize drops the byte order mark from the returned text.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace System
{
    public class SerializationHelper
    {
        public static string Serialize(object o)
        {
            XmlSerializer xs = new XmlSerializer(o.GetType());
            MemoryStream ms = new MemoryStream();
            xs.Serialize(ms, o);
            ms.Position = 0;
            byte[] bytes = new byte[ms.Length];
            ms.Read(bytes, 0, bytes.Length);
            ms.Close();

            return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }

        public static object Deserialize(Type type, string xml)
        {
            MemoryStream ms = new MemoryStream();
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;

            object retVal;

            XmlSerializer xs = new XmlSerializer(type);
            // Prohibit makes the reader throw XmlException on any DTD, and the null resolver keeps
            // it from fetching external resources.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(ms, settings))
            {
                retVal = xs.Deserialize(reader);
            }
            ms.Close();

            return retVal;
        }


    }
}
