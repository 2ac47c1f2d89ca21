/*
 * Wraps one forward-only XmlReader over a file loaded wholly into memory, and offers element moves
 * by name plus attribute queries on the current element. Callers move the cursor with GotoElement,
 * GotoFirstChildElement or GotoNextSiblingElement, then read attributes. All calls share the
 * single cursor, so each move starts where the last one left off. The attribute methods require
 * the cursor to be on an element and otherwise throw InvalidOperationException. A static helper
 * reads the inner XML of a named element from any XmlReader.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace BelveTra.Utilities.XMLUtils
{
    public class XMLReader
    {
        /// <summary>
        /// This is the single cursor used by every instance method. Methods only advance it or move
        /// between an element and its attributes, and never rewind it.
        /// </summary>
        private XmlReader oXmlReader;
        private string XMLSchemaLocation;
        private string XMLLocation;

        /// <exception cref="InvalidOperationException">XML file not found</exception>
        public XMLReader(string path)
        {
            if (File.Exists(path))
            {
                // The path is also given to XmlReader.Create as the base URI, against which
                // relative references in the document resolve.
                this.XMLLocation = path;

                // The file is read into memory at once, so no file handle stays open.
                this.oXmlReader = XmlReader.Create(new MemoryStream(File.ReadAllBytes(path)), new XmlReaderSettings(), path);
            }
            else
            {
                throw new InvalidOperationException("XML file not found.");
            }

        }
        
        public ReadResult GotoElement(string ElementName)
        {
            // Scans forward in document order at any depth. If nothing matches, the reader ends at
            // end of file, and later moves from it also fail.
            while (oXmlReader.Read())
            {
                if(oXmlReader.NodeType == XmlNodeType.Element && oXmlReader.Name == ElementName)
                {
                    return ReadResult.Success;
                }
            }

            return ReadResult.Failed;
        }

        public ReadResult GotoNextSiblingElement(string ElementName)
        {
            // Looks only at later elements with the same parent. If none matches, the reader is
            // left on the parent's end tag.
            if (this.oXmlReader.ReadToNextSibling(ElementName))
            {
                return ReadResult.Success;
            }
            else
            {
                return ReadResult.Failed;
            }
        }

        public ReadResult GotoFirstChildElement(string ElementName)
        {
            // Despite the method's name, a match at any depth below the current element counts,
            // not only a direct child.
            if (this.oXmlReader.ReadToDescendant(ElementName))
            {
                return ReadResult.Success;
            }
            else
            {
                this.oXmlReader.MoveToElement();
                return ReadResult.Failed;
            }            
        }
        /// <exception cref="InvalidOperationException">integer isn't a valid attribute index</exception>
        /// <exception cref="InvalidOperationException">XMLReader isn't on a element</exception>
        public string GetAtributeValue(int i)
        {            
            if (this.oXmlReader.NodeType == XmlNodeType.Element)
            {
                // Only the upper bound is checked. For example, with 2 attributes, i = 1 is read
                // and i = 2 throws.
                if (this.oXmlReader.AttributeCount > i)
                {
                    return this.oXmlReader.GetAttribute(i);
                }
                else
                {
                    throw new InvalidOperationException("Integer isn't a valid attribute index.");
                }
            }
            else
            {
                throw new InvalidOperationException("XMLReader isn't on a element.");
            }            
        }

        public string GetAtributeValueByName(string AttributeName)
        {
            if (this.oXmlReader.NodeType == XmlNodeType.Element)
            {
                // MoveToAttribute shifts the cursor onto each attribute so that Name gives its
                // qualified name, prefix included. MoveToElement before every exit restores the
                // element, so later element checks still pass.
                for (int i = 0; i < this.oXmlReader.AttributeCount; i++)
                {
                    this.oXmlReader.MoveToAttribute(i);
                    string oResultName = this.oXmlReader.Name;
                    if (oResultName == AttributeName)
                    {
                        string oResultValue = this.oXmlReader.GetAttribute(i);
                        this.oXmlReader.MoveToElement();
                        return oResultValue;
                    }
                }
                this.oXmlReader.MoveToElement();
                throw new InvalidOperationException("Integer isn't a valid attribute index.");
            }
            else
            {
                throw new InvalidOperationException("XMLReader isn't on a element.");
            }
        }

        public string GetAtributeName(int i)
        {
            if (this.oXmlReader.NodeType == XmlNodeType.Element)
            {
                if (this.oXmlReader.AttributeCount > i)
                {
                    // Leaves the cursor on the attribute, so NodeType is no longer Element. Until
                    // the cursor moves back, the other attribute methods throw.
                    this.oXmlReader.MoveToAttribute(i);
                    return this.oXmlReader.Name;
                }
                else
                {
                    throw new InvalidOperationException("Integer isn't a valid attribute index.");
                }
            }
            else
            {
                throw new InvalidOperationException("XMLReader isn't on a element.");
            }
        }

        public bool CheckIfAttributeExists(string AttributeName)
        {
            if (this.oXmlReader.NodeType == XmlNodeType.Element)
            {
                // This is the same scan as GetAtributeValueByName, but it reports a match as a
                // bool instead of throwing. The cursor is restored on both outcomes.
                for (int i = 0; i < this.oXmlReader.AttributeCount; i++)
                {
                    this.oXmlReader.MoveToAttribute(i);
                    string oResultName = this.oXmlReader.Name;
                    if (oResultName == AttributeName)
                    {
                        this.oXmlReader.MoveToElement();
                        return true;
                    }
                }
                this.oXmlReader.MoveToElement();
                return false;
            }
            else
            {
                throw new InvalidOperationException("XMLReader isn't on a element.");
            }
        }
        public int GetAtributeCount()
        {
            if (this.oXmlReader.NodeType == XmlNodeType.Element)
            {
                // Namespace declarations count as attributes here. For example, an element with
                // xmlns and id gives 2.
                return this.oXmlReader.AttributeCount;
            }
            else
            {
                throw new InvalidOperationException("XMLReader isn't on a element.");
            }
        }
        
        public string GetElement(string ElementName)
        {
            if (this.oXmlReader.NodeType == XmlNodeType.Element && this.oXmlReader.Name == ElementName)
            {
                return "test";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Works on any reader, not the wrapped one, and returns an empty string when the reader is
        /// null, no match is found, or reading throws. For example, with descendant "a" on a, b, x,
        /// /b, /a, it returns the markup of b with x inside.
        /// </summary>
        public static string ReadToFollowingAndGetValue(XmlReader reader, string descendant)
        {
            string value = string.Empty;
            try
            {
                if (reader != null)
                {
                    // The current node is checked first because ReadToFollowing would skip past a
                    // reader already on the target. ReadInnerXml then advances beyond the element.
                    if (reader.Name == descendant || reader.ReadToFollowing(descendant))
                    {
                        value = reader.ReadInnerXml();
                    }
                }
            }
            catch { }
            return value;
        }
    }
}
