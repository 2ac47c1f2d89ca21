using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;

namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A form whose sort and filter controller sets the grid's row filter from a picked tree node.
    /// </summary>
    public interface IBidBrowserSortFilter2
    {
        SortFilterController2 SortFilterController { get; }
    }
}
