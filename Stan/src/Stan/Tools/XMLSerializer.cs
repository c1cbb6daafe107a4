using System;
using System.Drawing.Imaging;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace Stan.Tools
{
    /// <summary>
    /// Wraps XmlSerializer for type T. XmlSerializer needs public types and public members.
    /// </summary>
    public static class XMLSerializer<T>
    {
        /// <summary>
        /// Saves given type as XML serialized file.
        /// </summary>
        /// <param name="path">Path to save XML data to.</param>
        /// <param name="data">Object to serialize.</param>
        public static void Save(string path, T data)
        {
            // FileMode.Create cuts an existing file down to zero length before the write.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                serializer.Serialize(fStream, data);
            }
        }

        /// <summary>
        /// Loads given type of object from XML serialized file.
        /// </summary>
        /// <param name="path">Path to load XML data from.</param>
        /// <returns>Deserialized object.</returns>
        public static T Load(string path)
        {
            Type type = typeof(T);
            T data;
            XmlSerializer serializer = new XmlSerializer(type);
            // If the file does not exist, a FileNotFoundException is thrown; malformed XML throws
            // an InvalidOperationException from Deserialize.
            using (FileStream fStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                data = (T)serializer.Deserialize(fStream);
            }
            return data;
        }

        /// <summary>
        /// Отдает Xml- представление конфигурации.
        /// </summary>
        /// <param name="input">Конфигурация для отдачи.</param>
        /// <returns>Xml- строчное представление конфигурации.</returns>
        public static string ToXml(object input)
        {
            if (input == null) throw new ArgumentNullException("ToXml:input");
            // Serializes by the runtime type, not by T, so derived objects keep their own fields.
            XmlSerializer ser = new XmlSerializer(input.GetType());
            using (MemoryStream memStm = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memStm, new UTF8Encoding()))
                {
                    ser.Serialize(xmlTextWriter, input);
                    // The buffer is read while the writer is still open. With a UTF8Encoding that
                    // writes a byte order mark, the string can begin with U+FEFF.
                    return Encoding.UTF8.GetString(memStm.ToArray());
                }
            }
        }
    }
}
