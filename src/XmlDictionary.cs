/*
 * A dictionary that serializers using IXmlSerializable can read and write as a run of item
 * elements. Each item holds a key element and a value element, written with an XmlSerializer for
 * the key or value type. Keys or values of type Type are stored as assembly-qualified name strings
 * and turned back into types when read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class XmlDictionary<K, V> : Dictionary<K, V>, IXmlSerializable
{
    public XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// An empty element such as &lt;dict/&gt; has no end tag, so reading stops after its start tag.
    /// A duplicate key keeps the last value read. Items are added to any entries already present;
    /// nothing is cleared first.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        bool empty = reader.IsEmptyElement;
        reader.ReadStartElement();
        if (empty)
        {
            return;
        }
        while (reader.MoveToContent() == XmlNodeType.Element)
        {
            reader.ReadStartElement("item");
            reader.ReadStartElement("key");
            K key = (K)ReadValue(reader, typeof(K));
            reader.ReadEndElement();
            reader.ReadStartElement("value");
            V value = (V)ReadValue(reader, typeof(V));
            reader.ReadEndElement();
            reader.ReadEndElement();
            this[key] = value;
        }
        reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
        foreach (KeyValuePair<K, V> pair in this)
        {
            writer.WriteStartElement("item");
            writer.WriteStartElement("key");
            WriteValue(writer, typeof(K), pair.Key);
            writer.WriteEndElement();
            writer.WriteStartElement("value");
            WriteValue(writer, typeof(V), pair.Value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    private static object ReadValue(XmlReader reader, Type type)
    {
        if (type == typeof(Type))
        {
            // Type.GetType returns null for a name it cannot resolve, so such an entry loads as a
            // null Type.
            return Type.GetType((string)new XmlSerializer(typeof(string)).Deserialize(reader));
        }
        return new XmlSerializer(type).Deserialize(reader);
    }

    private static void WriteValue(XmlWriter writer, Type type, object value)
    {
        if (type == typeof(Type))
        {
            new XmlSerializer(typeof(string)).Serialize(writer, ((Type)value).AssemblyQualifiedName);
            return;
        }
        new XmlSerializer(type).Serialize(writer, value);
    }
}
