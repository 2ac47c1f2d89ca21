using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    /// <summary>
    /// A segment of the bottom plates (bottom plate, pad) along the bottom of the frame profile.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(BottomLeftProfileSegment))]
    [System.Xml.Serialization.XmlInclude(typeof(BottomRightProfileSegment))]
    public class BottomProfileSegment : ProfileSegment
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public BottomProfileSegment()
        {
        }

        public BottomProfileSegment(Curve curve, int number, FrameSide frameSide)
        {
            ProfileCurve = new ProfileCurve(curve);
            Number = number;
            Side = frameSide;
            UID = System.Guid.NewGuid().ToString();
        }
    }
}
