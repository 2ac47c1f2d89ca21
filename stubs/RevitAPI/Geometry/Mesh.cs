// Stand-in for the Revit host (RevitAPI): Mesh, a triangulated surface given by its vertices.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Mesh : GeometryObject
    {
        public Mesh(IEnumerable<XYZ> vertices) { Vertices = vertices.ToList(); }
        public IList<XYZ> Vertices { get; }
        public int NumTriangles => Vertices.Count / 3;
    }
}
