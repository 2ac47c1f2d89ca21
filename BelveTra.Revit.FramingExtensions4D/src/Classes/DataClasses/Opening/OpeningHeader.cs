using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The header above an opening: its segment (the members on it, bottom to top) and settings.
    /// </summary>
    public class OpeningHeader
    {
        public TopFrameOpeningSegment TopSegment { get; set; } = new TopFrameOpeningSegment();

        public OpeningHeaderType HeaderType { get; set; }

        public bool IsSkylightLike { get; set; }

        public bool RotateBySlope { get; set; }

        public double FrameHostSlope { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public OpeningHeader() { }

        public OpeningHeader(Line line)
        {
            TopSegment = new TopFrameOpeningSegment(line);
        }

        public List<FamilyInstance> GetAllBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            return TopSegment?.GetAllBeams(doc, getHeaderBraceBeams) ?? new List<FamilyInstance>();
        }

        public bool HeaderExists(Document doc)
        {
            return GetAllBeams(doc, false).Any();
        }

        public bool HasAnyBeams(Document doc)
        {
            return GetAllBeams(doc).Any();
        }

        /// <summary>
        /// The lowest header member, the one on the opening.
        /// </summary>
        public FamilyInstance GetFirstHeaderBeam(Document doc)
        {
            return OpeningBeamsByHeight.Get(GetAllBeams(doc, false)).FirstOrDefault();
        }

        /// <summary>
        /// The highest header member (with the brace headers when asked).
        /// </summary>
        public FamilyInstance GetLastHeaderBeam(Document doc, bool getHeaderBraceBeams = false)
        {
            return OpeningBeamsByHeight.Get(GetAllBeams(doc, getHeaderBraceBeams)).LastOrDefault();
        }
    }

    /// <summary>
    /// The sill below an opening: its segment (the members on it) and settings.
    /// </summary>
    public class OpeningSill
    {
        public BottomFrameOpeningSegment BottomSegment { get; set; } = new BottomFrameOpeningSegment();

        public OpeningSillType SillType { get; set; }

        public bool IsSkylightLike { get; set; }

        public bool RotateBySlope { get; set; }

        public double FrameHostSlope { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public OpeningSill() { }

        public OpeningSill(Line line)
        {
            BottomSegment = new BottomFrameOpeningSegment(line);
        }

        public List<FamilyInstance> GetAllBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            return BottomSegment?.GetAllBeams(doc, getHeaderBraceBeams) ?? new List<FamilyInstance>();
        }

        public bool HasSillBeams(Document doc)
        {
            return GetAllBeams(doc).Any();
        }

        /// <summary>
        /// The highest sill member, the one under the opening.
        /// </summary>
        public FamilyInstance GetMostTopSillBeam(Document doc)
        {
            return OpeningBeamsByHeight.Get(GetAllBeams(doc, false)).LastOrDefault();
        }

        public FamilyInstance GetMostBottomSillBeam(Document doc, bool getHeaderBraceBeams = false)
        {
            return OpeningBeamsByHeight.Get(GetAllBeams(doc, getHeaderBraceBeams)).FirstOrDefault();
        }
    }

    internal static class OpeningBeamsByHeight
    {
        /// <summary>
        /// Members ordered by the height of their location line's middle.
        /// </summary>
        public static List<FamilyInstance> Get(List<FamilyInstance> beams)
        {
            return beams.Where(x => x?.GetLocationCurveCurve() != null)
                .OrderBy(x => x.GetLocationCurveCurve().Evaluate(0.5, true).Z).ToList();
        }
    }
}
