/*
 * Reads and rewrites one named element inside a larger XML file, copying the rest of the file
 * unchanged. DeserializeItem wraps the inner XML of the first element with that local name in a
 * small standalone document and deserializes T from it. SerializeItem serializes T without
 * declaration or namespaces, moves the file to a free temporary name and streams it back through
 * TransformXml, which writes the new XML in place of the old element. If the rewrite throws, the
 * original file is moved back and false is returned.
 */
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Utilities;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BelveTra.Repository.Data.Xml.Implemantations
{
    public class XmlPartialReader<T> : IXmlReader<T> where T : class
    {
        string _repositoryPath;
        string _elementName;

        public XmlPartialReader(string repositoryPath, string elementName)
        {
            _repositoryPath = repositoryPath;
            _elementName = elementName;
        }

        public T DeserializeItem()
        {
            var repositoryDataBuilder = new StringBuilder();
            try
            {
                // A missing file or any read error yields null; only the deserialization at the
                // end runs outside this try, so its exceptions reach the caller.
                if (InputOutputUtilities.FileExists(_repositoryPath))
                {
                    repositoryDataBuilder = ReadXml(_repositoryPath, _elementName);
                }
                else
                {
                    return default(T);
                }

            }
            catch(Exception) 
            {
                return default(T);
            }

            return Deserialize(repositoryDataBuilder?.ToString());
        }

        public bool SerializeItem(T item)
        {
            try
            {
                var tempFile = GetNonExistingFile(_repositoryPath);
                var serializedXmlData = Serialize(item);

                // Null or blank output means serialization failed; the file is then left
                // untouched and false is returned.
                if (!string.IsNullOrWhiteSpace(serializedXmlData))
                {
                    // The path must already hold a file, or File.Move throws and the outer catch
                    // returns false. Moving the file frees the original path for TransformXml to
                    // write into.
                    File.Move(_repositoryPath, tempFile);

                    try
                    {
                        TransformXml(tempFile, _repositoryPath, _elementName, serializedXmlData);
                        File.Delete(tempFile);
                    }
                    catch
                    {
                        // Removes any partly written output, puts the original file back under its
                        // own name, and rethrows so the outer catch returns false.
                        if (File.Exists(_repositoryPath))
                        {
                            File.Delete(_repositoryPath);
                        }
                        File.Move(tempFile, _repositoryPath);
                        throw;
                    }
                }
                return !string.IsNullOrWhiteSpace(serializedXmlData);
            }
            catch
            {

            }

            return false;
        }

        private string GetStarting()
        {
            return "<?xml version=\"1.0\" ?>";
        }

        private string GetStartingNode(string elementName)
        {
            return '<' + elementName + '>';
        }

        private string GetEndingNode(string elementName)
        {
            return "</" + elementName + '>';
        }

        public StringBuilder ReadXml(string fullPath, string elementName)
        {
            var result = new StringBuilder();
            // Builds a standalone document from the declaration, an opening tag, the element's
            // inner XML and a closing tag; attributes of the element in the file are not copied,
            // as ReadInnerXml returns only content.
            result.Append(GetStarting());
            result.Append(GetStartingNode(elementName));

            using (Stream sr = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                using (var xmlReader = XmlReader.Create(sr))
                {
                    // Stops on the first node whose local name matches, which is its start tag, or
                    // at the end of the file; before the first Read, LocalName is empty.
                    while (xmlReader.LocalName != _elementName && !xmlReader.EOF)
                    {
                        xmlReader.Read();
                    }

                    // Content and closing tag are appended only when the element was found;
                    // otherwise the text ends after the opening tag.
                    if (xmlReader.LocalName == _elementName)
                    {
                        result.Append(xmlReader.ReadInnerXml());

                        result.Append(GetEndingNode(_elementName));
                    }
                }
            }

            return result;
        }

        public T Deserialize(string xmlText)
        {
            return SerializationUtils.Serializer.DeserializeXml(xmlText, typeof(T), true) as T;
        }

        public string Serialize(T item)
        {
            var repositoryDataBuilder = new StringBuilder();

            var serializer = new XmlSerializer(typeof(T));
            // No declaration is written, because TransformXml splices this text into an existing
            // document.
            var xmlWriterSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };

            var ns = new XmlSerializerNamespaces();
            // The empty prefix mapping stops XmlSerializer from adding its default xsi and xsd
            // namespace declarations to the root element.
            ns.Add("", ""); //Clearing NS

            using (var xmlWriter = XmlWriter.Create(repositoryDataBuilder, xmlWriterSettings))
            {
                try
                {
                    // A serialization failure returns null, which SerializeItem treats as nothing
                    // to write.
                    serializer.Serialize(xmlWriter, item, ns);
                }
                catch { return default(string); }
            }

            return repositoryDataBuilder.ToString();
        }

        private void TransformXml(string from, string to, string elementNameToSwap, string swapValue)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.ConformanceLevel = ConformanceLevel.Auto;

            using (Stream sr = new FileStream(from, FileMode.Open, FileAccess.Read))
            {
                using (var xmlReader = XmlReader.Create(sr))
                {
                    using (Stream sw = File.Create(to))
                    {
                        using (var xmlWriter = XmlWriter.Create(sw, xmlWriterSettings))
                        {
                            while (xmlReader.Read())
                            {
                                // This compares Name, which includes any prefix. ReadInnerXml
                                // consumes the whole matching element and leaves the reader on the
                                // node after its end tag, and the item's XML is written in its
                                // place; as Read is not called again first, WriteNode still copies
                                // that next node. Example: for
                                // <Root><Settings>old</Settings><Other/></Root> and Settings, the
                                // output holds the serialized text then <Other/>; the old Settings
                                // tags are dropped, so the serialized root takes their place.
                                if (xmlReader.Name == elementNameToSwap)
                                {
                                    xmlReader.ReadInnerXml();
                                    xmlWriter.WriteRaw(swapValue);
                                }

                                WriteNode(xmlReader, xmlWriter);
                            }
                        }
                    }
                }
            }
        }

        public string GetNonExistingFile(string fullPath)
        {
            // Appends .xml until the path is free: if a.xml and a.xml.xml exist, the result is
            // a.xml.xml.xml.
            StringBuilder candidatePath = new StringBuilder(fullPath);

            while (File.Exists(candidatePath.ToString()))
            {
                candidatePath.Append(".xml");
            }

            return candidatePath.ToString();
        }

        private static void WriteNode(XmlReader reader, XmlWriter writer)
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                    writer.WriteAttributes(reader, true);
                    // An empty element has no EndElement node to follow, so it is closed here.
                    if (reader.IsEmptyElement)
                        writer.WriteEndElement();
                    break;
                case XmlNodeType.Text:
                    writer.WriteString(reader.Value);
                    break;
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    writer.WriteWhitespace(reader.Value);
                    break;
                case XmlNodeType.CDATA:
                    writer.WriteCData(reader.Value);
                    break;
                case XmlNodeType.EntityReference:
                    writer.WriteEntityRef(reader.Name);
                    break;
                case XmlNodeType.XmlDeclaration:
                case XmlNodeType.ProcessingInstruction:
                    writer.WriteProcessingInstruction(reader.Name, reader.Value);
                    break;
                case XmlNodeType.DocumentType:
                    writer.WriteDocType(reader.Name, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
                    break;
                case XmlNodeType.Comment:
                    writer.WriteComment(reader.Value);
                    break;
                case XmlNodeType.EndElement:
                    // WriteFullEndElement always writes an explicit end tag, so <a></a> in the
                    // source keeps that form.
                    writer.WriteFullEndElement();
                    break;
            }
        }
    }
}
