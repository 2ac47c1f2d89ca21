/*
 * Lists the views or orientations an element can be measured in, from front and back to sections
 * and NearestElement. Unknown comes first and is the default.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    public enum ElementViewType
    {
        Unknown,
        Front,
        Back,
        Top,
        Bottom,
        Plan,
        Elevation,
        Section,
        ParallelSection,
        Horizontal,
        Vertical,
        Diagonal,
        Other,
        NearestElement
    }
}
