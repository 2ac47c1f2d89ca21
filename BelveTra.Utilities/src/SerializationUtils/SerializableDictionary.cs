/*
 * Lets a generic dictionary be written to and read from XML through IXmlSerializable, so
 * XmlSerializer can handle it as a root or a member. WriteXml emits one item element per key,
 * holding a key element and a value element, each filled by an XmlSerializer for the key or value
 * type. ReadXml walks the same layout back and adds each pair. Exceptions in either pass are
 * caught, and a value that cannot be read is stored as default(TValue).
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;

namespace BelveTra.Utilities.SerializationUtils
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Returning null follows the IXmlSerializable convention of supplying no schema.
        /// </summary>
        public XmlSchema GetSchema()
        { return null; }
        
        public void ReadXml(XmlReader reader)
        {
            try
            {
                XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
                XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

                // Emptiness must be noted before Read moves past the wrapper. An empty dictionary
                // element has no end tag, so returning here adds nothing and skips the
                // ReadEndElement below.
                bool wasEmpty = reader.IsEmptyElement;
                reader.Read();
                if (wasEmpty) { return; }
                
                
                // Each pass consumes one item element; the loop stops at the wrapper's closing
                // tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    try
                    {
                        
                        reader.ReadStartElement("item");
                        reader.ReadStartElement("key");
                        TKey key = (TKey)keySerializer.Deserialize(reader);
                        reader.ReadEndElement();
                        reader.ReadStartElement("value");
                        TValue value;
                        try
                        {
                            value = (TValue)valueSerializer.Deserialize(reader);
                        }
                        catch
                        {
                            // For example, an int value that fails to deserialize is stored as 0,
                            // and a string value as null.
                            value = default(TValue);
                        }
                        reader.ReadEndElement();
                        // Add throws on a duplicate key, and the catch below absorbs it, so that
                        // pair is not added.
                        this.Add(key, value);
                        reader.ReadEndElement();
                        // Skips whitespace between items so the loop test sees either the next
                        // item or the closing tag.
                        reader.MoveToContent();
                    }
                    catch
                    {

                    }

                }
                // Consumes the wrapper's end tag so the enclosing reader continues after this
                // dictionary.
                reader.ReadEndElement();
            }
            catch { }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No wrapper element is written here because the caller writes it. For example, {1:
            // "a"} yields roughly item, then key holding an int element with 1, then value holding
            // a string element with a.
            foreach (TKey key in Keys)
            {
                
                try
                {
                    writer.WriteStartElement("item");
                    writer.WriteStartElement("key");
                    try
                    {
                        keySerializer.Serialize(writer, key);
                    }
                    catch { }
                    writer.WriteEndElement();
                    writer.WriteStartElement("value");
                    try
                    {
                        TValue value = this[key];

                        valueSerializer.Serialize(writer, value);
                    }
                    catch (Exception)
                    {
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                catch { }
            }
        }
    }
}
