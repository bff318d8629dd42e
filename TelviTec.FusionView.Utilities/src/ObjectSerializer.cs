using System.IO;
using System.Xml.Serialization;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Writes an object of type T to an XML file and reads it back. The root element is the
    /// type's own unless a root name is given. Failures throw.
    /// </summary>
    public static class ObjectSerializer<T>
    {
        public static void Serialize(T obj, string filePath)
        {
            serialize(new XmlSerializer(typeof(T)), obj, filePath);
        }

        public static void Serialize(T obj, string rootName, string filePath)
        {
            serialize(new XmlSerializer(typeof(T), new XmlRootAttribute(rootName)), obj, filePath);
        }

        private static void serialize(XmlSerializer serializer, T obj, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (StreamWriter writer = new StreamWriter(filePath))
                serializer.Serialize(writer, obj);
        }

        public static T DeSerialize(string filePath)
        {
            return deSerialize(new XmlSerializer(typeof(T)), filePath);
        }

        public static T DeSerialize(string rootName, string filePath)
        {
            return deSerialize(new XmlSerializer(typeof(T), new XmlRootAttribute(rootName)), filePath);
        }

        private static T deSerialize(XmlSerializer serializer, string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath))
                return (T)serializer.Deserialize(reader);
        }
    }
}
