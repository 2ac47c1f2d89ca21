// Stand-in for the Revit host (RevitAPI): Mesh, a triangulated surface given by its vertices.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Mesh : GeometryObject
    {
        public Mesh(IEnumerable<XYZ> vertices) { Vertices = vertices.ToList(); }
        public IList<XYZ> Vertices { get; }
        /// <summary>
        /// Every three consecutive vertices form one triangle here, whereas Revit's Mesh indexes
        /// shared vertices.
        /// </summary>
        public int NumTriangles => Vertices.Count / 3;
        public MeshTriangle get_Triangle(int index) => new MeshTriangle(Vertices[3 * index], Vertices[3 * index + 1], Vertices[3 * index + 2]);
    }

    public class MeshTriangle
    {
        private readonly XYZ[] _vertices;
        internal MeshTriangle(XYZ a, XYZ b, XYZ c) { _vertices = new[] { a, b, c }; }
        public XYZ get_Vertex(int index) => _vertices[index];
    }
}
