/*
 * Holds the layout data for one beam drawn on the join grid: its WPF shape (a polygon or an
 * ellipse), its size, rotation flags, position and alignment settings, and its place within a
 * group. GetWidth and GetHeigth give the footprint after a 90-degree turn by swapping Width and
 * Height.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using System.Windows.Shapes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    public class BeamItemOnGrid
    {
        public bool Rotate90 { get; set; } = false;
        public bool Rotate180 { get; set; } = false;
        public double Spacing { get; set; } = 0;
        public Polygon Poly { get; set; } = null;
        public System.Windows.Shapes.Ellipse Round { get; set; } = null;
        public double Width { get; set; } = 0;
        public double Height { get; set; } = 0;
        public JoinItemPossition Position { get; set; } = JoinItemPossition.OnCenter;
        public JoinItemRotatedPositionType RotatedPosition { get; set; } = JoinItemRotatedPositionType.OnCenter;
        public JoinItemAllignType AllignType { get; set; } = JoinItemAllignType.FromMiddle;
        public JoinItemAllignType GroupAlignType { get; set; } = JoinItemAllignType.FromMiddle;
        public int IndexInGroup { get; set; } = 0;
        public int TotalCountInGroup { get; set; } = 0;
        public double GroupSpacing { get; set; } = 0;
        public string GroupUid { get; set; } = null;

        public bool IsSelectedInUI { get; set; } = false;

        public BeamItemOnGrid() { }

        /// <summary>
        /// When Rotate90 is set the stored sizes swap, e.g. Width 2 and Height 6 give a drawn width
        /// of 6; Rotate180 plays no part here.
        /// </summary>
        public double GetWidth()
        {
            if (Rotate90)
            {
                return Height;
            }
            return Width;
        }

        /// <summary>
        /// Counterpart of GetWidth: with Rotate90 the stored Width becomes the drawn height.
        /// </summary>
        public double GetHeigth()
        {
            if (Rotate90)
            {
                return Width;
            }
            return Height;
        }
    }
}
