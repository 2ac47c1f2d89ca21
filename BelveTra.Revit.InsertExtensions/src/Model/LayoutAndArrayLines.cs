/*
 * Holds the layout line and the array line of a detail placement as a mutable pair.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model
{
    public class LayoutAndArrayLines
    {
        public LayoutAndArrayLines(Line layoutLine, Line arrayLine)
        {
            LayoutLine = layoutLine;
            ArrayLine = arrayLine;
        }

        public Line LayoutLine { get; set; }
        public Line ArrayLine { get; set; }
    }
}
