/*
 * Wraps XmlSerializer to read objects from a file, a string or a stream, and to write them to a
 * string, a file or a stream. The file variants open a FileStream and funnel into the stream
 * methods; the string variants use a StringReader or MemoryStream. Each call builds a new
 * XmlSerializer, from T when reading and from the object's runtime type when writing.
 */
using System.Xml.Serialization;
using System.IO;

namespace Common
{
    public class XmlSerializeUtil
    {
        /// <summary>
        /// 通过文件xml反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T DeserializeFormFile<T>(string xml)
        {
            T obj = default(T);
            // FileMode.Open throws if the file is missing, so this method never returns default(T)
            // for a missing file.
            using (FileStream fs = new FileStream(xml, FileMode.Open, FileAccess.Read))
            {
                obj = Deserialize<T>(fs);
            }
            return obj;
        }
        /// <summary>
        /// 通过字符传xml反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T DeserializeFormString<T>(string xml)
        {
            using (StringReader sr = new StringReader(xml))
            {
                // typeof(T) decides which root element the XML must have.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(sr);
            }
        }
        /// <summary>
        /// 通过流反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T Deserialize<T>(Stream stream)
        {
            // The stream is read from its current position and is not closed here.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }
        /// <summary>
        /// 将程序中的对象写入内存
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="namespaces"></param>
        /// <returns></returns>
        public static string SerializerToString(object obj,XmlSerializerNamespaces namespaces=null)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Serializer(obj, ms, namespaces);
                // Serializer leaves the position at the end; without the rewind ReadToEnd would
                // return an empty string.
                ms.Position = 0;
                using (StreamReader r = new StreamReader(ms))
                {
                    return r.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// 将程序中的对象写入文件
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="xml"></param>
        /// <param name="namespaces"></param>
        public static void Serializer(object obj, string xml, XmlSerializerNamespaces namespaces = null)
        {
            // The old file is removed so that CreateNew below does not throw on an existing file.
            if (File.Exists(xml))
            {
                File.Delete(xml);
            }
            using (FileStream fileStream = new FileStream(xml, FileMode.CreateNew, FileAccess.Write))
            {
                Serializer(obj, fileStream, namespaces);
            }
        }
        /// <summary>
        /// 将程序中的对象写入流中
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="stream"></param>
        /// <param name="namespaces"></param>
        public static void Serializer(object obj, Stream stream, XmlSerializerNamespaces namespaces = null)
        {
            // The runtime type is used, so a derived object is written with its own members; a
            // null obj throws here.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            serializer.Serialize(stream, obj, namespaces);
        }
    }
}
