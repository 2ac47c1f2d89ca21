// Stand-in for HelixToolkit.Wpf (3D helpers over WPF 3D): collects positions, triangles and texture
// coordinates and makes a mesh of them.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class MeshBuilder
    {
        public MeshBuilder(bool generateNormals, bool generateTextureCoordinates, bool createNormals)
        {
        }

        public Point3DCollection Positions { get; } = new Point3DCollection();
        public Int32Collection TriangleIndices { get; } = new Int32Collection();
        public PointCollection TextureCoordinates { get; } = new PointCollection();

        public void AddTriangle(Point3D p0, Point3D p1, Point3D p2)
        {
            int i = Positions.Count;
            Positions.Add(p0);
            Positions.Add(p1);
            Positions.Add(p2);
            TriangleIndices.Add(i);
            TriangleIndices.Add(i + 1);
            TriangleIndices.Add(i + 2);
        }

        public void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            AddTriangle(p0, p1, p2);
            AddTriangle(p0, p2, p3);
        }

        /// <summary>
        /// The mesh; when frozen it can no longer change.
        /// </summary>
        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D
            {
                Positions = Positions.Clone(),
                TriangleIndices = TriangleIndices.Clone(),
                TextureCoordinates = TextureCoordinates.Clone(),
            };
            if (freeze)
            {
                mesh.Freeze();
            }
            return mesh;
        }
    }
}
