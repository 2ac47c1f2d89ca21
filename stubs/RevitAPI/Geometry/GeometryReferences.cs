// Stand-in for the Revit host (RevitAPI): with Options.ComputeReferences, the curves, faces and edges of an
// element's geometry (its family symbol's too) carry references to that element. Symbol geometry
// is shared by the symbol's instances, so its references point to the instance last asked.
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class GeometryReferences
    {
        internal static GeometryElement WithReferences(this GeometryElement geometry, Element owner, Options options)
        {
            if (geometry == null || options == null || !options.ComputeReferences) return geometry;
            foreach (GeometryObject o in geometry)
            {
                if (o is GeometryInstance instance) instance.SymbolGeometry.WithReferences(owner, options);
                if (o is Curve curve) curve.Reference = new Reference(owner, curve);
                if (!(o is Solid solid)) continue;
                foreach (Face face in solid.Faces)
                {
                    face.Reference = new Reference(owner, face);
                    foreach (EdgeArray loop in face.EdgeLoops)
                        foreach (Edge edge in loop)
                            edge.Reference = new Reference(owner, edge);
                }
            }
            return geometry;
        }
    }
}
