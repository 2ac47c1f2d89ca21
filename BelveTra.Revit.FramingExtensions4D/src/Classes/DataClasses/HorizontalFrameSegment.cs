using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// A nogging or blocking line: a horizontal segment between the stud on its left (LeftUID)
    /// and the stud on its right (RightUID).
    /// </summary>
    public class HorizontalFrameSegment : FrameSegment
    {
        public string LeftUID { get; set; } = "";

        public string RightUID { get; set; } = "";

        public int RowNumber { get; set; }

        // Cut values written to the nogging family (BeamCreator); fields, as the calculators pass
        // them by ref.
        public double StartAngleTop;
        public double StartAngleBottom;
        public double EndAngleTop;
        public double EndAngleBottom;
        public double CutStartHeight;
        public double cutEndHeight;
        public double endFlange;
        public double StartTAngle;
        public double EndTAngle;
        public double StartRimAngleWithGround;
        public double EndRimAngleWithGround;
        public double StartOffset;
        public double EndOffset;
        public double StartExtension;
        public double EndExtension;

        /// <summary>
        /// Set on the segments of the last row.
        /// </summary>
        public bool last;

        /// <summary>
        /// The spacing written to the family; -1 when none is given.
        /// </summary>
        public double spacing = -1;

        public NoggingAngles Angles { get; set; } = new NoggingAngles();

        /// <summary>
        /// The end angles of a nogging against the members it meets, in the frame plane and on
        /// the Z plane.
        /// </summary>
        public class NoggingAngles
        {
            public double StartAngle;
            public double EndAngle;
            public double StartAngleOnZPlane;
            public double EndAngleOnZPlane;
        }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public HorizontalFrameSegment() { }

        public HorizontalFrameSegment(Curve curve, int number, FrameSide side) : base(curve, number, side)
        {
        }
    }
}
