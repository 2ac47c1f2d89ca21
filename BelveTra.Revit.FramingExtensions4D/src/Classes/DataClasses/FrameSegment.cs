using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// One line of the frame other than a plate (a stud, nogging, additional element or detail
    /// line) with the framing members placed on it (ProfileCurve.FramingBeamsMngr). The UID ties
    /// other segments to it.
    /// </summary>
    public class FrameSegment : ProfileSegment
    {
        /// <summary>
        /// Working marks set while the frame is calculated (for example "DONT_USE_LC"), beside
        /// TMP_TAG.
        /// </summary>
        public string TMP_TAG2 { get; set; } = "";

        public string TMP_TAG3 { get; set; } = "";

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FrameSegment() { }

        public FrameSegment(Curve curve)
        {
            ProfileCurve = new ProfileCurve(curve);
            UID = Guid.NewGuid().ToString();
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

        /// <summary>
        /// The element of the first framing member, or null when there is none in the document.
        /// </summary>
        public FamilyInstance GetFirstFramingBeam(Document doc)
        {
            var uid = GetFirstFramingBeam()?.UID;
            return string.IsNullOrEmpty(uid) ? null : doc.GetElement(uid) as FamilyInstance;
        }
    }
}
