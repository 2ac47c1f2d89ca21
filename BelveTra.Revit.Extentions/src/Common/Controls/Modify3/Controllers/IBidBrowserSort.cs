using System.Collections.Generic;
using BelveTra.ElementExtentions.StorageClasses;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify3.Controllers
{
    /// <summary>
    /// A browser whose sort and row filters SortFilterController3 sets from a picked tree node and
    /// saves under a configuration name.
    /// </summary>
    public interface IBidBrowserSort
    {
        List<string> Sort { get; set; }
        List<KeyValue> RowFilter { get; set; }
        List<KeyValue> RowFilterGrid { get; set; }
    }
}
