/*
 * Reads and replaces a single named element inside an XML file. On read, ReadXml moves an
 * XmlReader to the first node whose local name is _elementName and wraps that node's inner XML in
 * a new declaration and start and end tags of that name; Deserialize then passes the text to
 * XmlSerializer for T. On write, Serialize renders the item without a declaration or namespaces.
 * SerializeItem then moves the original file to an unused backup name, and TransformXml streams
 * the backup back to the original path, copying each node and putting the new XML in place of the
 * element. The backup is deleted on success and restored on failure. Round-tripping needs T's XML
 * root to be named like _elementName.
 */
#region Usings
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Data.Xml.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace BelveTra.Repository.Data.Xml.Implemantations
{
    /// <summary>
    /// An implementation of IXmlReader that allows the deserialization or the serialization
    /// or a small piece (defined by an xml element) to and from an xml file
    /// </summary>
    public class XmlPartialReaderWithMaybe<T> : IXmlReaderWithMaybe<T>
        where T : class
    {
        #region Fields
        /// <summary>
        /// Name of the element this reader extracts and replaces; set once in the constructor and
        /// used by every read and write.
        /// </summary>
        private string _elementName;
        #endregion
 
        #region Constructors
        public XmlPartialReaderWithMaybe(string elementName)
        {
            _elementName = elementName;
        }
        #endregion

        #region Methods
        #region IXmlRepository
        /// <summary>
        /// Reads the paths in order through DeserializeItem. A path whose read fails gives None
        /// rather than throwing, so later paths are still read.
        /// </summary>
        public List<T> DeserializeItems(IEnumerable<string> fullPaths)
        {
            List<T> items = new List<T>();
            foreach (string fullPath in fullPaths)
            {
                DeserializeItem(fullPath).Do(item => items.Add(item));
            }

            return items;
        }

        /// <summary>
        /// Returns None when reading fails, for example when the file is missing, the XML is
        /// malformed, or no element named _elementName exists. Otherwise the wrapped text goes to
        /// Deserialize, which catches its own errors.
        /// </summary>
        public Maybe<T> DeserializeItem(string fullPath)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb = ReadXml(fullPath, _elementName);
            }
            catch(Exception ex)
            {
                return Maybe<T>.None();
            }

            return Maybe<T>.Some(Deserialize(sb.ToString()));
        }

        public void SerializeItem(T item, string fullPath)
        {
            // Example: if "cfg.xml" exists, the backup becomes "cfg.xml.xml", or "cfg.xml.xml.xml"
            // when that name is also taken.
            string tempFullPath = GetNonExistingFile(fullPath);
            Maybe<string> serializedXml = Serialize(item);
            serializedXml.Do(s =>
                        {
                            // Moving first frees fullPath for TransformXml's File.Create and keeps
                            // the original content as the backup. A missing fullPath makes this
                            // call throw before anything is written.
                            File.Move(fullPath, tempFullPath);
                            try
                            {
                                TransformXml(tempFullPath, fullPath, _elementName, s);
                                File.Delete(tempFullPath);
                            }
                            catch
                            {
                                // On failure, the partial output is removed and the backup is
                                // moved back, so the file ends as it was; the exception is then
                                // rethrown to the caller.
                                if (File.Exists(fullPath))
                                {
                                    File.Delete(fullPath);
                                }
                                File.Move(tempFullPath, fullPath);
                                throw;
                            }
                        });
        }

        #endregion

        #region help functions
        private string GetStarting()
        {
            return @"<?xml version=""1.0"" ?>";
        }

        private string GetStartingNode(string elementName)
        {
            return string.Format(@"<{0} >", elementName);
        }

        private string GetEndingNode(string elementName)
        {
            return string.Format(@"</{0} >", elementName);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds standalone XML text for the target element. Example: &lt;Root&gt;&lt;Settings
        /// a="1"&gt;&lt;X/&gt;&lt;/Settings&gt;&lt;/Root&gt; with element Settings gives &lt;?xml
        /// version="1.0" ?&gt;&lt;Settings &gt;&lt;X/&gt;&lt;/Settings &gt;, so attributes on the
        /// element itself are not kept.
        /// </summary>
        public StringBuilder ReadXml(string fullPath, string elementName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetStarting());
            sb.Append(GetStartingNode(elementName));
            using (Stream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    // A new XmlReader stands before the first node with an empty LocalName. The
                    // loop reads forward to the first node whose local name matches, ignoring any
                    // prefix; later occurrences are not read.
                    while (reader.LocalName != _elementName)
                    {
                        if (!reader.Read())
                        {
                            throw new XmlException("Element not found: " + _elementName);
                        }
                    }

                    // ReadInnerXml returns everything between the element's tags, nested markup
                    // included.
                    sb.Append(reader.ReadInnerXml());
                    sb.Append(GetEndingNode(_elementName));
                }
            }

            return sb;
        }

        /// <summary>
        /// A new XmlSerializer is built per call. Any deserialization error, including a root
        /// element name T does not expect, is swallowed and yields null.
        /// </summary>
        public T Deserialize(string xmlText)
        {
            var result = default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (TextReader sr = new StringReader(xmlText))
            {
                try
                {
                    result = serializer.Deserialize(sr) as T;
                }
                catch (Exception ex)
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Omitting the declaration lets TransformXml insert the text in the middle of a document.
        /// A serializer exception returns None.
        /// </summary>
        public Maybe<string> Serialize(T item)
        {
            StringBuilder sb = new StringBuilder();
            XmlSerializer ser = new XmlSerializer(typeof(T));
            XmlWriterSettings settings = new XmlWriterSettings() { OmitXmlDeclaration = true };
            var ns = new XmlSerializerNamespaces();
            ns.Add("", ""); //remove namespaces from xml;
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, settings))
            {
                try
                {
                    ser.Serialize(xmlWriter, item, ns);
                }
                catch
                {
                    return Maybe<string>.None();
                }
            }

            // Read only after the using block, so the disposed XmlWriter has flushed all of its
            // output into sb.
            return Maybe<string>.Some(sb.ToString());
        }

        /// <summary>
        /// Streams each node of from into to through WriteNode. When a node's Name equals
        /// elementNameToSwap, the element's content is consumed and swapValue is written raw, so
        /// the element's own tags are replaced by whatever root swapValue carries.
        /// </summary>
        private void TransformXml(string from, string to, string elementNameToSwap, string swapValue)
        {
            var settings = new XmlWriterSettings();
            // Auto lets the writer choose document or fragment rules from the first node it
            // receives.
            settings.ConformanceLevel = ConformanceLevel.Auto;

            using (Stream stream = new FileStream(from, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    using (Stream output = System.IO.File.Create(to))
                    {
                        using (XmlWriter writer = XmlWriter.Create(output, settings))
                        {
                            while (reader.Read())
                            {
                                if (reader.Name == elementNameToSwap)
                                {
                                    // ReadInnerXml leaves the reader on the node after the
                                    // element's end tag, so the WriteNode call below copies that
                                    // node and the next Read moves past it.
                                    reader.ReadInnerXml();
                                    writer.WriteRaw(swapValue);
                                }
                                 WriteNode(reader,writer);
                       
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends ".xml" until the name is unused, so the result may end in several ".xml"
        /// suffixes. The file is only checked, not created.
        /// </summary>
        public string GetNonExistingFile(string fullPath)
        {
            StringBuilder sb = new StringBuilder(fullPath);
            while (System.IO.File.Exists(sb.ToString()))
            {
                sb.Append(".xml");
            };
            return sb.ToString();
        }

        /// <summary>
        /// Copies the single node the reader stands on; node types without a case produce no
        /// output.
        /// </summary>
        private static void WriteNode(XmlReader reader, XmlWriter writer)
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                    writer.WriteAttributes(reader, true);
                    // An empty element has no separate EndElement node, so it is closed here;
                    // otherwise every later node would nest inside it.
                    if (reader.IsEmptyElement) writer.WriteEndElement();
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

                case XmlNodeType.ProcessingInstruction:
                case XmlNodeType.XmlDeclaration:
                    // The XML declaration is written out again as a processing instruction named
                    // "xml", with its attribute text as the value.
                    writer.WriteProcessingInstruction(reader.Name, reader.Value);
                    break;

                case XmlNodeType.DocumentType:
                    writer.WriteDocType(reader.Name, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
                    break;

                case XmlNodeType.Comment:
                    writer.WriteComment(reader.Value);
                    break;

                case XmlNodeType.EndElement:
                    // WriteFullEndElement never collapses to a self-closing tag, so elements that
                    // had content in the source keep separate start and end tags.
                    writer.WriteFullEndElement();
                    break;
            }
        }
        #endregion
 
        #endregion
    }
}
