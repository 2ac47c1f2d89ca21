using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    /// <summary>
    /// Fixed sample opening drawn in the 3D preview of an opening configuration, in preview units.
    /// The wall runs from Z = 0 (bottom plate) to Z = 150 (top plate) in the XZ plane (Y = 0); the
    /// opening is centered on X = 0. A door opening starts at the wall bottom and has no sill
    /// height; a window opening sits higher up.
    /// </summary>
    public class OpeningPreviewModel
    {
        public const double WallBottomZ = 0;

        /// <summary>
        /// Must stay equal to the Z that OpeningTrimmerCalculationData returns for a top stud
        /// when there is no preview model.
        /// </summary>
        public const double WallTopZ = 150;

        public const double DefaultWindowWidth = 60;
        public const double DoorHeaderZ = 100;
        public const double WindowSillZ = 50;
        public const double WindowHeaderZ = 110;

        public bool IsDoors { get; }

        public double WindowWidth { get; }

        public double WindowHeight => HeaderZ - SillZ;

        public double SillZ { get; }

        public double HeaderZ { get; }

        public XYZ WindowCenter => new XYZ(0, 0, (SillZ + HeaderZ) / 2);

        /// <summary>Vertical line of the left opening side, from sill to header.</summary>
        public Line LeftWindowLine { get; }

        /// <summary>Vertical line of the right opening side, from sill to header.</summary>
        public Line RightWindowLine { get; }

        /// <summary>Horizontal line at the opening bottom, left to right.</summary>
        public Line SillLine { get; }

        /// <summary>Horizontal line at the opening top, left to right.</summary>
        public Line HeaderLine { get; }

        public OpeningPreviewModel(bool isDoors)
        {
            IsDoors = isDoors;
            WindowWidth = DefaultWindowWidth;
            SillZ = isDoors ? WallBottomZ : WindowSillZ;
            HeaderZ = isDoors ? DoorHeaderZ : WindowHeaderZ;

            double left = -WindowWidth / 2;
            double right = WindowWidth / 2;
            LeftWindowLine = Line.CreateBound(new XYZ(left, 0, SillZ), new XYZ(left, 0, HeaderZ));
            RightWindowLine = Line.CreateBound(new XYZ(right, 0, SillZ), new XYZ(right, 0, HeaderZ));
            SillLine = Line.CreateBound(new XYZ(left, 0, SillZ), new XYZ(right, 0, SillZ));
            HeaderLine = Line.CreateBound(new XYZ(left, 0, HeaderZ), new XYZ(right, 0, HeaderZ));
        }

        /// <summary>
        /// Moves the point vertically onto the virtual member of the given kind: top plate, bottom
        /// plate, header or sill. For any other kind the point is returned unchanged.
        /// </summary>
        public XYZ GetConnectionWithVirtual(XYZ point, StudType connectWith)
        {
            if (point == null)
            {
                return null;
            }
            switch (connectWith)
            {
                case StudType.TopStud:
                case StudType.TopCover:
                    return new XYZ(point.X, point.Y, WallTopZ);
                case StudType.BottomStud:
                case StudType.BottomPad:
                    return new XYZ(point.X, point.Y, WallBottomZ);
                case StudType.HeaderStud:
                case StudType.TopSupportHeaderStud:
                    return new XYZ(point.X, point.Y, HeaderZ);
                case StudType.SillStud:
                    return new XYZ(point.X, point.Y, SillZ);
                default:
                    return point;
            }
        }
    }
}
