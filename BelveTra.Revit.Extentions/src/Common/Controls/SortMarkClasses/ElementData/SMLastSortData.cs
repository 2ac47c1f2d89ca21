/*
 * Holds the last sort settings for one category and sort mark parameter, and turns them to and
 * from XML strings with XmlSerializer. Serialize writes the object as XML, and DeSerialize reads
 * that XML back into a new instance. GetName builds an .xml file name from the category and
 * parameter names.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.ElementData
{
    /// <summary>
    /// Store last information about information about element sorting 
    /// </summary>
    [Serializable]
    public class SMLastSortData
    {
        /// <summary>
        /// Stored as XML attributes on the root element, not as child elements.
        /// </summary>
        [XmlAttribute]
        public string CategoryName;
        [XmlAttribute]
        public string SortMarkParameterInternalName;

        /// <summary>
        /// Set when declared so that an instance made by either constructor never starts with a
        /// null collection.
        /// </summary>
        public SMLastSortDataItems DataItems = new SMLastSortDataItems();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the instance while
        /// deserializing.
        /// </summary>
        public SMLastSortData()
        {
        }

        public SMLastSortData(string categoryName, string parameterName) : this()
        {
            SortMarkParameterInternalName = parameterName;
            CategoryName = categoryName;
        }

        /// <summary>
        /// Method used to create instance of class according xml files contents
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static SMLastSortData DeSerialize(string content)
        {
            SMLastSortData smElementsList = null;

            XmlSerializer ser = new XmlSerializer (typeof (SMLastSortData));

            StringReader reader = new StringReader(content);
            // Throws InvalidOperationException if the content is not XML that matches this type;
            // StringReader rejects null content.
            smElementsList = (SMLastSortData)ser.Deserialize(reader);

            return smElementsList;
        }

        public string GetName()
        {
            return GetName(CategoryName, SortMarkParameterInternalName);
        }

        /// <summary>
        /// For example, "Walls" and "Mark" give the fixed prefix followed by "-Walls-Mark.xml"; a
        /// null part adds nothing to the name.
        /// </summary>
        public static string GetName(string categoryName, string parameterName)
        {
            return "PelreLia.Revit.BID.SortMark.ElementData.SMLastSortData-" +
                        categoryName + "-" +
                        parameterName +
                    ".xml";
        }

        public string Serialize()
        {
            string output = null;

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Registering an empty prefix and namespace stops the default xsi and xsd namespace
            // declarations from being written on the root element.
            ns.Add("", "");

            XmlSerializer ser = new XmlSerializer(typeof(SMLastSortData));
            StringWriter writer = new StringWriter();
            ser.Serialize(writer, this, ns);
            output = writer.ToString();

            return output;
        }
    }
}
