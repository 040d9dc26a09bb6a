/*
 * Turns objects into XML strings and back with XmlSerializer. Serialization produces UTF-8 text
 * without a byte-order mark. Deserialization returns default when the XML cannot be read as T.
 */
using System.Text;
using System.Xml.Serialization;

namespace BraraLinCommonFiles.Datas.Common.Utilities
{
    /// <summary>
    /// XML (de)serialization of the exchanged data classes, UTF-8.
    /// </summary>
    public static class SerializationUtils
    {
        public static string SerializeObject(object obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            using var stream = new MemoryStream();
            // The writer is disposed before ToArray so its buffered bytes reach the stream;
            // UTF8Encoding(false) writes no byte-order mark, so the result does not start with
            // U+FEFF.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                serializer.Serialize(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static Task<T?> DeserializeObjectAsync<T>(string xml)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using var reader = new StringReader(xml);
                return Task.FromResult((T?)serializer.Deserialize(reader));
            }
            catch (InvalidOperationException)
            {
                return Task.FromResult(default(T));
            }
        }
    }
}
