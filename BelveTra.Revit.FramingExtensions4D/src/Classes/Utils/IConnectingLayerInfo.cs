using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// The layer of a connecting wall that a wall's layer is joined to: its curve, width and
    /// the points where other curves meet it.
    /// </summary>
    public interface IConnectingLayerInfo
    {
        Curve LayerCurve { get; }

        double Width { get; }

        CompoundStructureLayerInfo GetLayer();

        /// <summary>
        /// Point where the curve meets the layer curve, or null.
        /// </summary>
        XYZ GetIntersection(Curve curve);

        /// <summary>
        /// The point projected onto the layer curve.
        /// </summary>
        XYZ Project(XYZ point);
    }
}
