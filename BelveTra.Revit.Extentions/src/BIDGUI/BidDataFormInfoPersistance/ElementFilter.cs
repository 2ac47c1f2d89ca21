/*
 * Holds a field and group catalogue for a filter dialog and stores the user's choice as an
 * ElementFilterSelected XML file under application data. SerializationName is the file name for
 * the selection, and the same name with an all_ prefix holds the full list of fields and groups.
 * The ListView overloads store each item's Tag as the field or group string, so every Tag must be
 * a string.
 */
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public class ElementFilter
    {
        public string SerializationName;

        public List<Field> Fields;

        public List<Group> Groups;

        /// <summary>
        /// This field is not written when the filter itself is XML-serialised; the selection is
        /// saved on its own through SerializeSelected.
        /// </summary>
        [XmlIgnore]
        public ElementFilterSelected Selection;

        public void Save()
        {
        }

        /// <summary>
        /// Builds a filter that carries only the name; Fields and Groups stay null until the caller
        /// fills them.
        /// </summary>
        public static ElementFilter Load(string filename)
        {
            ElementFilter result = new ElementFilter();
            result.SerializationName = filename;
            return result;
        }
        /// <summary>
        /// A linear scan that returns the first field whose Name matches exactly, with case
        /// counting, or null if none does.
        /// </summary>
        public Field GetField(string name)
        {
            foreach (Field field in Fields)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        public Group GetGroup(string name)
        {
            foreach (Group group in this.Groups)
            {
                if (group.Name == name)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Any exception yields null, and callers such as ElementInfoController.GetFilter treat
        /// null as no saved selection.
        /// </summary>
        public ElementFilterSelected DeserializeSelected()
        {
            try
            {
                return (ElementFilterSelected)AppDomainUtils.ApplicationData.DeserializeXml(typeof(ElementFilterSelected), SerializationName);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Unlike DeserializeSelected, this method lets exceptions reach the caller.
        /// </summary>
        public ElementFilterSelected DeserializeAllFields()
        {
            return (ElementFilterSelected)AppDomainUtils.ApplicationData.DeserializeXml(typeof(ElementFilterSelected), "all_" + SerializationName);
        }
        public void SerializeSelected(ListView listViewFields, ListView listViewGroups)
        {
            ElementFilterSelected elementFilterSelected = new ElementFilterSelected();
            elementFilterSelected.Fields = new List<string>();
            elementFilterSelected.Groups = new List<string>();
            elementFilterSelected.Indexes = new List<int>();
            foreach (ListViewItem listViewItem in listViewFields.Items)
            {
                if (listViewItem.Checked)
                {
                    elementFilterSelected.Fields.Add((string)listViewItem.Tag);
                    // Indexes runs parallel to Fields and records each checked item's position in
                    // listViewFields; groups get no indexes.
                    elementFilterSelected.Indexes.Add(listViewItem.Index);
                }
            }
            foreach (ListViewItem listViewItem in listViewGroups.Items)
            {
                if (listViewItem.Checked)
                {
                    elementFilterSelected.Groups.Add((string)listViewItem.Tag);
                }
            }
            AppDomainUtils.ApplicationData.SerializeXml(elementFilterSelected, SerializationName);
        }
        public void SerializeSelected(ElementFilterSelected filterSelected)
        {
            AppDomainUtils.ApplicationData.SerializeXml(filterSelected, SerializationName);
        }

        /// <summary>
        /// Stores every item, checked or not, to the all_ file, and leaves Indexes null.
        /// </summary>
        public void SerializeAllFields(ListView listViewFields, ListView listViewGroups)
        {
            ElementFilterSelected elementFilterSelected = new ElementFilterSelected();
            elementFilterSelected.Fields = new List<string>();
            elementFilterSelected.Groups = new List<string>();
            foreach (ListViewItem listViewItem in listViewFields.Items)
            {
                elementFilterSelected.Fields.Add((string)listViewItem.Tag);
            }
            foreach (ListViewItem listViewItem in listViewGroups.Items)
            {
                elementFilterSelected.Groups.Add((string)listViewItem.Tag);
            }
            AppDomainUtils.ApplicationData.SerializeXml(elementFilterSelected, "all_" + SerializationName);
        }
    }
}
