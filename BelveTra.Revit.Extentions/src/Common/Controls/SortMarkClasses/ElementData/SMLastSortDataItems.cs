/*
 * A serializable list of name and value pairs recording an element's values at its last numbering,
 * with lookups by name that use the first match. An absent name gives false or null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.ElementData
{
    /// <summary>
    /// The values an element had at the last numbering, by column name.
    /// </summary>
    [Serializable]
    public class SMLastSortDataItems : List<SMLastSortDataItem>
    {
        public bool ContainsKey(string name) => Exists(x => x.Name == name);

        public string GetValue(string name) => Find(x => x.Name == name)?.Value;
    }

    [Serializable]
    public class SMLastSortDataItem
    {
        /// <summary>
        /// XmlAttribute makes Name and Value serialize as attributes of each item.
        /// </summary>
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value;

        /// <summary>
        /// The parameterless constructor lets the XML serializer create items.
        /// </summary>
        public SMLastSortDataItem()
        {
        }

        public SMLastSortDataItem(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
