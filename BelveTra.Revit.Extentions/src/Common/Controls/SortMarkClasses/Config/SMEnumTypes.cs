/*
 * Choices a sort-mark configuration is built on: its numbering scheme and whether it marks or
 * sorts.
 */
namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    public enum SMNumberingType
    {
        Standard,
        StructuralMarking,
        StructuralSubnumberingAndMarking,
        WallSubnumberingAndMarking
    }

    public enum SmConfigType
    {
        Marking,
        Sorting
    }
}
