using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes
{
    /// <summary>
    /// A grid line of a curtain wall with its whole curve.
    /// </summary>
    public class GridLinesObject
    {
        public CurtainGridLine CurtainGridLine { get; }

        public ElementId ElementId { get; }

        public Curve Curve { get; }

        public GridLinesObject(CurtainGridLine curtainGridLine, ElementId elementId, Curve curve)
        {
            CurtainGridLine = curtainGridLine;
            ElementId = elementId;
            Curve = curve;
        }
    }
}
