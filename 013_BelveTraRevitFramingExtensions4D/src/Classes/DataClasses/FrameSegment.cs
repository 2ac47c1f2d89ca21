using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// One line of the frame (a stud, plate, nogging or additional element line) with the framing
    /// members placed on it (ProfileCurve.FramingBeamsMngr). The UID ties other segments to it.
    /// </summary>
    public class FrameSegment
    {
        public string UID { get; set; } = Guid.NewGuid().ToString();

        public ProfileCurve ProfileCurve { get; set; }

        public int Number { get; set; }

        public FrameSide Side { get; set; }

        /// <summary>
        /// Slope of the roof or host the segment lies in, in radians (0 for a vertical wall).
        /// </summary>
        public double RoofSlope { get; set; }

        /// <summary>
        /// Working marks set while the frame is calculated (for example "DONT_USE_LC").
        /// </summary>
        public string TMP_TAG { get; set; } = "";

        public string TMP_TAG2 { get; set; } = "";

        public string TMP_TAG3 { get; set; } = "";

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FrameSegment() { }

        public FrameSegment(Curve curve)
        {
            ProfileCurve = new ProfileCurve(curve);
        }

        public FrameSegment(Curve curve, int number, FrameSide side) : this(curve)
        {
            Number = number;
            Side = side;
        }

        public List<FamilyInstance> GetAllBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            return ProfileCurve?.GetAllBeams(doc, getHeaderBraceBeams) ?? new List<FamilyInstance>();
        }

        /// <summary>
        /// With a filter, only the members whose instance passes it; a null filter takes all.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc, Func<FamilyInstance, bool> filter)
        {
            var all = GetAllBeams(doc, true);
            return filter == null ? all : all.Where(filter).ToList();
        }

        public bool HasFramingBeams()
        {
            return ProfileCurve?.HasFramingBeams() == true;
        }

        public FramingBeam GetFirstFramingBeam()
        {
            return ProfileCurve?.FramingBeamsMngr?.FramingBeams?.FirstOrDefault();
        }
    }
}
