/*
 * Marks a layout curve as Region or Panel, with matching Description labels.
 */
using System.ComponentModel;

namespace BelveTra.SplitExtentions.Enums
{
    public enum LayoutCurveType
    {
        [Description("Region")]
        Region,
        [Description("Panel")]
        Panel
    }
}
