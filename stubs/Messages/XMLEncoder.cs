// Stand-in for the maker's XML message library: encodes a message as XML whose root element is the type's full name.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    public static class XMLEncoder
    {
        static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        internal static XmlSerializer GetSerializer(Type type)
        {
            return serializers.GetOrAdd(type, t => new XmlSerializer(t, new XmlRootAttribute(t.FullName)));
        }

        public static string encode(object message)
        {
            using (StringWriter writer = new StringWriter())
            {
                GetSerializer(message.GetType()).Serialize(writer, message);
                return writer.ToString();
            }
        }
    }
}
