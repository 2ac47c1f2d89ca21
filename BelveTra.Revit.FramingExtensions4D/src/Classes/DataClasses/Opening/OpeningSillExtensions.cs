using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Sizes of the sill placed under an opening, measured on its members.
    /// </summary>
    public static class OpeningSillExtensions
    {
        /// <summary>
        /// The depth the sill's members take up across the sill (upwards for a level sill); 0
        /// without members. Without a document the sill's own is used.
        /// </summary>
        public static double GetSillHeight(this SharedSegmentAndSill sill, Document doc = null, bool getHeaderBraceBeams = true)
        {
            return OpeningHeaderExtensions.GetHeight(sill?.Sill?.GetAllBeams(doc ?? sill.Doc, getHeaderBraceBeams), sill?.Fv,
                sill?.Sill?.GetVectorOfSingleSillSegment(sill.Fv?.Normal));
        }

        /// <summary>
        /// A bottom trimmer ends on the lowest sill member's centre line: at the opening's bottom
        /// offset plus the sill height, less half that member's width (the stud's Top Flange,
        /// which the family cuts back by half). That width is handed back (0 without members).
        /// </summary>
        public static double GetTopOffsetForBottomTrimmer(this SharedSegmentAndSill sill, double bottomOffset, out double topFlange)
        {
            List<FamilyInstance> beams = OpeningBeamsByHeight.Get(sill?.Sill?.GetAllBeams(sill.Doc) ?? new List<FamilyInstance>());
            topFlange = beams.Any() ? FramingBeamUtils.GetB(beams.First()) : 0;
            return bottomOffset + GetSillHeight(sill) - topFlange / 2;
        }

        public static XYZ GetVectorOfSingleSillSegment(this OpeningSill sill, XYZ normal)
        {
            return OpeningHeaderExtensions.GetAcrossVector(sill?.BottomSegment?.ProfileCurve?.GetVector(), normal);
        }
    }
}
