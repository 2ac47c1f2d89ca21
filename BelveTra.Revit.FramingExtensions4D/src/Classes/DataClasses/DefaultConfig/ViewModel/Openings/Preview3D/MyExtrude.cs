using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    /// <summary>
    /// A member of the 3D opening preview: its section extruded along its location line.
    /// </summary>
    public class MyExtrude : ExtrudedVisual3D
    {
        /// <summary>
        /// The member's location line (from, to).
        /// </summary>
        public Point3DCollection LocationLine { get; }

        public MyExtrude(Point3DCollection locationLine)
        {
            LocationLine = locationLine;
        }
    }
}
