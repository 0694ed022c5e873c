// Stand-in for the host's XmlManagedMsg library: message objects to XML and back, through
// XmlSerializer. ReadXml fills the object it is handed, whatever the root element is called.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    public static class XMLEncoder
    {
        public static string encode(object obj)
        {
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            noNamespaces.Add("", "");
            using (StringWriter text = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj, noNamespaces);
                }
                return text.ToString();
            }
        }
    }

    public static class XMLDecoder
    {
        // A serializer built with its own root attribute is compiled anew each time, so each
        // (type, root name) pair is built once.
        private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> Serializers =
            new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();

        public static object ReadXml(string xml, object obj)
        {
            Type type = obj.GetType();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                XmlSerializer serializer = Serializers.GetOrAdd(Tuple.Create(type, reader.LocalName),
                    key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2)));
                object read = serializer.Deserialize(reader);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    field.SetValue(obj, field.GetValue(read));
                }
            }
            return obj;
        }
    }

    /// <summary>
    /// The same two calls under the name some callers use.
    /// </summary>
    public static class XMLHelper
    {
        public static string encode(object obj)
        {
            return XMLEncoder.encode(obj);
        }

        public static object ReadXml(string xml, object obj)
        {
            return XMLDecoder.ReadXml(xml, obj);
        }
    }
}
