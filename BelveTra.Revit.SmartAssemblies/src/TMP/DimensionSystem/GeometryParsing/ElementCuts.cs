using System.Collections.Generic;
using BelveTra.Geometry.DataClasses;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.GeometryParsing
{
    /// <summary>
    /// The faces of an element seen in a section view: those facing the view's right or left
    /// (measured by width dimensions), those facing up or down (measured by height dimensions),
    /// and the planes of the outermost ones.
    /// </summary>
    public class ElementCuts
    {
        public ElementPlanes planes = new ElementPlanes(null, null, null, null);
        public List<FaceAndReference> LeftRightFaces = new List<FaceAndReference>();
        public List<FaceAndReference> TopBottomFaces = new List<FaceAndReference>();
    }
}
