/*
 * Contract for a shape that enumerates as its points and also offers its edge lines and a test for
 * whether it hides a point.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Shapes
{
    public interface IShape : IEnumerable<XYZ>
    {
        bool IsHiding(XYZ point);
        IEnumerable<Line> GetEdges();
    }
}
