using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// Sort and row filters of a saved Modify elements configuration (the file beside its
    /// "sp_"/"sg_" files).
    /// </summary>
    public class SortFilterSerialization2
    {
        public List<string> Sort = new List<string>();
        public List<KeyValue> RowFilter = new List<KeyValue>();
        public List<KeyValue> RowFilterGrid = new List<KeyValue>();

        /// <summary>
        /// True when every row filter pair matches the element: its field of that name, else its
        /// parameter's value.
        /// </summary>
        public bool CheckElement(ElementInfoCS elementInfo)
        {
            foreach (KeyValue pair in RowFilter)
            {
                object value = null;
                var field = typeof(ElementInfoCS).GetField(pair.Key);
                var property = typeof(ElementInfoCS).GetProperty(pair.Key);
                if (field != null) value = field.GetValue(elementInfo);
                else if (property != null) value = property.GetValue(elementInfo);
                else value = elementInfo.Element?.LookupParameter(pair.Key)?.AsValueString();
                if (Convert.ToString(value) != pair.Value)
                    return false;
            }
            return true;
        }
    }
}
