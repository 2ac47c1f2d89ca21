// Stand-in for HelixToolkit.Wpf (3D helpers over WPF 3D): visuals whose model is a mesh built from
// their properties, drawn with the material of their fill.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class MeshElement3D : ModelVisual3D
    {
        private Brush _fill;
        private Material _material;

        protected MeshElement3D()
        {
            Model = new GeometryModel3D();
            Content = Model;
        }

        public GeometryModel3D Model { get; }

        public Brush Fill
        {
            get => _fill;
            set { _fill = value; Material = value == null ? null : new DiffuseMaterial(value); }
        }

        public Material Material
        {
            get => _material;
            set { _material = value; Model.Material = value; }
        }

        public Material BackMaterial
        {
            get => Model.BackMaterial;
            set => Model.BackMaterial = value;
        }

        /// <summary>
        /// Builds the mesh again from the current properties.
        /// </summary>
        public void UpdateModel()
        {
            Model.Geometry = Tessellate();
        }

        protected abstract MeshGeometry3D Tessellate();
    }
}
