// Stand-in for HelixToolkit.Wpf (3D helpers over WPF 3D): a box, a mesh, an extrusion and line
// segments as 3D visuals.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// A box around Center: Length along X, Width along Y, Height along Z.
    /// </summary>
    public class BoxVisual3D : MeshElement3D
    {
        private Point3D _center;
        private double _length = 1, _width = 1, _height = 1;

        public Point3D Center { get => _center; set { _center = value; UpdateModel(); } }
        public double Length { get => _length; set { _length = value; UpdateModel(); } }
        public double Width { get => _width; set { _width = value; UpdateModel(); } }
        public double Height { get => _height; set { _height = value; UpdateModel(); } }

        protected override MeshGeometry3D Tessellate()
        {
            double x = Length / 2, y = Width / 2, z = Height / 2;
            Point3D P(double a, double b, double c) => new Point3D(Center.X + a, Center.Y + b, Center.Z + c);
            var b = new MeshBuilder(false, false, false);
            b.AddQuad(P(-x, -y, -z), P(x, -y, -z), P(x, y, -z), P(-x, y, -z));
            b.AddQuad(P(-x, -y, z), P(-x, y, z), P(x, y, z), P(x, -y, z));
            b.AddQuad(P(-x, -y, -z), P(-x, -y, z), P(x, -y, z), P(x, -y, -z));
            b.AddQuad(P(-x, y, -z), P(x, y, -z), P(x, y, z), P(-x, y, z));
            b.AddQuad(P(-x, -y, -z), P(-x, y, -z), P(-x, y, z), P(-x, -y, z));
            b.AddQuad(P(x, -y, -z), P(x, -y, z), P(x, y, z), P(x, y, -z));
            return b.ToMesh();
        }
    }

    /// <summary>
    /// A visual of a given mesh.
    /// </summary>
    public class MeshGeometryVisual3D : MeshElement3D
    {
        private MeshGeometry3D _meshGeometry;

        public MeshGeometry3D MeshGeometry { get => _meshGeometry; set { _meshGeometry = value; UpdateModel(); } }

        protected override MeshGeometry3D Tessellate() => MeshGeometry;
    }

    /// <summary>
    /// A 2D section swept along a path; the section's X axis points along SectionXAxis, its Y axis
    /// across it and the path.
    /// </summary>
    public class ExtrudedVisual3D : MeshElement3D
    {
        private PointCollection _section = new PointCollection();
        private Point3DCollection _path = new Point3DCollection();
        private Vector3D _sectionXAxis = new Vector3D(1, 0, 0);
        private bool _isSectionClosed = true;

        public PointCollection Section { get => _section; set { _section = value; UpdateModel(); } }
        public Point3DCollection Path { get => _path; set { _path = value; UpdateModel(); } }
        public Vector3D SectionXAxis { get => _sectionXAxis; set { _sectionXAxis = value; UpdateModel(); } }
        /// <summary>
        /// Changing this does not rebuild the mesh, and Tessellate never reads it, so the path
        /// always stays open here; Helix Toolkit joins the last ring back to the first when it is
        /// set.
        /// </summary>
        public bool IsPathClosed { get; set; }
        public bool IsSectionClosed { get => _isSectionClosed; set { _isSectionClosed = value; UpdateModel(); } }

        protected override MeshGeometry3D Tessellate()
        {
            var b = new MeshBuilder(false, false, false);
            if (Path == null || Path.Count < 2 || Section == null || Section.Count < 2)
            {
                return b.ToMesh();
            }
            var rings = Path.Select((p, i) =>
            {
                var dir = (i + 1 < Path.Count ? Path[i + 1] - p : p - Path[i - 1]);
                dir.Normalize();
                var x = SectionXAxis;
                var y = Vector3D.CrossProduct(dir, x);
                y.Normalize();
                return Section.Select(s => p + x * s.X + y * s.Y).ToList();
            }).ToList();
            int n = Section.Count;
            int segments = IsSectionClosed ? n : n - 1;
            for (int r = 0; r + 1 < rings.Count; r++)
            {
                for (int i = 0; i < segments; i++)
                {
                    int j = (i + 1) % n;
                    b.AddQuad(rings[r][i], rings[r][j], rings[r + 1][j], rings[r + 1][i]);
                }
            }
            return b.ToMesh();
        }
    }

    /// <summary>
    /// Line segments between consecutive pairs of points.
    /// </summary>
    public class LinesVisual3D : ModelVisual3D
    {
        /// <summary>
        /// Points, Color, Thickness and DepthOffset are only stored, because this stub builds no
        /// geometry and the lines never appear; Helix Toolkit draws them as screen-space segments.
        /// </summary>
        public Point3DCollection Points { get; set; } = new Point3DCollection();
        public Color Color { get; set; } = Colors.Black;
        public double Thickness { get; set; } = 1;
        public double DepthOffset { get; set; }
    }
}
