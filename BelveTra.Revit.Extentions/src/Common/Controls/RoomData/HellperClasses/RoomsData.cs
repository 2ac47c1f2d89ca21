using System;
using System.Collections.Generic;
using System.Linq;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    /// <summary>
    /// The room data settings (yes/no options by name), kept as XML in the application data
    /// folder.
    /// </summary>
    public class RoomsData
    {
        public List<RoomsDataProperty> Properties = new List<RoomsDataProperty>();

        /// <summary>The room data command is offered for a selection of rooms only.</summary>
        public static bool SetShowRoomDataMenu(List<Autodesk.Revit.DB.Element> selectedElements, Autodesk.Revit.UI.UIApplication uiApp)
        {
            return selectedElements != null && selectedElements.Count > 0 && selectedElements.TrueForAll(e => e is Autodesk.Revit.DB.Architecture.Room);
        }

        /// <summary>
        /// The settings read from the file; when it cannot be read, new empty settings if
        /// createNew is set, else null.
        /// </summary>
        public static RoomsData init(bool createNew, string fileName)
        {
            try
            {
                var result = AppDomainUtils.ApplicationData.DeserializeXml(typeof(RoomsData), fileName) as RoomsData;
                if (result != null)
                    return result;
            }
            catch (Exception)
            {
            }
            return createNew ? new RoomsData() : null;
        }

        /// <summary>The room fields rooms can be grouped by.</summary>
        public static readonly string[] GroupingFields = { "RoomNumber", "RoomName", "RoomDepartment", "RoomLevel" };

        /// <summary>The file of the compact room data settings, which the room walls analysis reads too.</summary>
        public const string CompactFileName = "_RoomDataCompact.xml";

        /// <summary>The settings of the compact room data table.</summary>
        public static RoomsData GetRoomDataConfigurationCompact()
        {
            return init(true, CompactFileName);
        }

        public bool IsGroupingFieldChecked(string name)
        {
            return GetPropertyValue(name);
        }

        /// <summary>The checked grouping fields (the room when none is), also added to the material grouping fields.</summary>
        public string[] GetGroupingFieldsNames(List<string> materialGroupingFields)
        {
            var fields = GroupingFields.Where(GetPropertyValue).ToList();
            if (fields.Count == 0)
                fields.Add("RoomId");
            materialGroupingFields.AddRange(fields);
            return fields.ToArray();
        }

        public string GetGroupingFieldsSortString()
        {
            return string.Join(", ", GetGroupingFieldsNames(new List<string>()).Select(f => "[" + f + "]"));
        }

        /// <summary>The filter of the rows with the grouping values of the row.</summary>
        public string GetRowFilter(System.Data.DataRow row)
        {
            return string.Join(" AND ", GetGroupingFieldsNames(new List<string>()).Select(f => "[" + f + "] = '" + row[f].ToString().Replace("'", "''") + "'"));
        }

        /// <summary>Columns switched off in the settings are hidden.</summary>
        public void SetDatagrid(ref System.Windows.Forms.DataGridView dataGridView)
        {
            foreach (System.Windows.Forms.DataGridViewColumn column in dataGridView.Columns)
            {
                RoomsDataProperty property = Properties.FirstOrDefault(p => p.Name == column.Name);
                if (property != null)
                    column.Visible = property.Value;
            }
        }

        /// <summary>The option's value; false when it is not set.</summary>
        public bool GetPropertyValue(string name)
        {
            return Properties.FirstOrDefault(p => p.Name == name)?.Value ?? false;
        }
    }

    public class RoomsDataProperty
    {
        public string Name;
        public bool Value;
    }
}
