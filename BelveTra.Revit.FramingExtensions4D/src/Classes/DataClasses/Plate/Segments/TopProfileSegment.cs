using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    /// <summary>
    /// A segment of the top plates (top plate, cover) along the top of the frame profile.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(LeftTopProfileSegment))]
    [System.Xml.Serialization.XmlInclude(typeof(RightTopProfileSegment))]
    public class TopProfileSegment : ProfileSegment
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public TopProfileSegment()
        {
        }

        public TopProfileSegment(Curve curve, int number, FrameSide frameSide)
        {
            ProfileCurve = new ProfileCurve(curve);
            Number = number;
            Side = frameSide;
            UID = System.Guid.NewGuid().ToString();
        }
    }
}
