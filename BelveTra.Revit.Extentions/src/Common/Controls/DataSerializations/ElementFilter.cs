/*
 * Holds a catalogue of fields and groups and persists which of them the user picked, reading and
 * writing ElementFilterSelected records through the application-data XML store under
 * SerializationName. The checked subset is stored under that name. The complete list of fields and
 * groups goes under the same name with an "all_" prefix, so the two records stay apart. The
 * ListView overloads turn list items into records by reading each item's Tag as the stored name.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.DataSerializations
{
    public class ElementFilter
    {
        public string SerializationName = null;
        public List<Field> Fields;
        public List<Group> Groups;

        /// <summary>
        /// Excluded from XML serialization of this class.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ElementFilterSelected Selection;

        public void Save() { }

        /// <summary>
        /// Only records the name used as the storage key; no file is read here.
        /// </summary>
        public static ElementFilter Load(string filename)
        {
            ElementFilter filter = new ElementFilter();
            filter.SerializationName = filename;
            return filter;
        }

        /// <summary>
        /// Linear search returning the first field whose Name matches exactly (ordinal,
        /// case-sensitive), or null.
        /// </summary>
        public Field GetField(string name)
        {
            foreach (Field field in this.Fields)
            {
                if (field.Name == name)
                    return field;
            }
            return null;
        }

        public Group GetGroup(string name)
        {
            foreach (Group group in this.Groups)
            {
                if (group.Name == name)
                    return group;
            }
            return null;
        }

        /// <summary>
        /// Any failure while reading becomes null, unlike DeserializeAllFields, which lets
        /// exceptions reach the caller.
        /// </summary>
        public ElementFilterSelected DeserializeSelected()
        {
            try
            {
                return (ElementFilterSelected)BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(ElementFilterSelected), this.SerializationName);
            }
            catch
            {
                return null;
            }
        }

        public ElementFilterSelected DeserializeAllFields()
        {
            return (ElementFilterSelected)BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(ElementFilterSelected), "all_" + this.SerializationName);
        }

        public void SerializeSelected(ListView listViewFields, ListView listViewGroups)
        {
            ElementFilterSelected o = new ElementFilterSelected();
            o.Fields = new List<string>();
            o.Groups = new List<string>();
            o.Indexes = new List<int>();

            // Indexes grows in step with Fields, so Indexes[i] is the list-view position of
            // Fields[i]; groups get no index.
            foreach (ListViewItem item in listViewFields.Items)
            {
                if (item.Checked)
                {
                    o.Fields.Add((string)item.Tag);
                    o.Indexes.Add(item.Index);
                }
            }

            foreach (ListViewItem item in listViewGroups.Items)
            {
                if (item.Checked)
                {
                    o.Groups.Add((string)item.Tag);
                }
            }

            BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(o, this.SerializationName);
        }

        public void SerializeSelected(ElementFilterSelected filterSelected)
        {
            BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(filterSelected, this.SerializationName);
        }

        /// <summary>
        /// Writes every item, checked or not, and leaves Indexes null.
        /// </summary>
        public void SerializeAllFields(ListView listViewFields, ListView listViewGroups)
        {
            ElementFilterSelected o = new ElementFilterSelected();
            o.Fields = new List<string>();
            o.Groups = new List<string>();

            foreach (ListViewItem item in listViewFields.Items)
            {
                o.Fields.Add((string)item.Tag);
            }

            foreach (ListViewItem item in listViewGroups.Items)
            {
                o.Groups.Add((string)item.Tag);
            }

            BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(o, "all_" + this.SerializationName);
        }
    }
}
