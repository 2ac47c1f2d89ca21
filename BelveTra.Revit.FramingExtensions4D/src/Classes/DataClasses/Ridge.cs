using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The stud under a ridge of the top or bottom profile (RidgeStudUpdater), between the
    /// profile segments named by TopUID and BottomUID.
    /// </summary>
    public class Ridge : VerticalFrameSegment
    {
        /// <summary>
        /// Stepped or plain ridge; set when the ridge studs are built.
        /// </summary>
        public RidgeType RidgeType { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public Ridge() { }

        public Ridge(Curve curve, int number) : base(curve, number, FrameSide.Undefined)
        {
        }
    }
}
