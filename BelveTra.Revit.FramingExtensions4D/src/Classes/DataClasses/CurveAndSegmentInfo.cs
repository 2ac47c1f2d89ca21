/*
 * Wraps a curve with a SegmentInfo, a point and optional opening ids, so curves can be grouped by
 * the opening they belong to. The constructor copies only the curve and plane out of any
 * CurveAndSegmentBase, not its Tag.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndSegmentInfo : CurveAndSegmentBase
    {
        public string OpeningUid { get; set; } = null;
        public XYZ Point { get; set; }
        public SegmentInfo Seg { get; set; }

        public string JoinedOpeningUid { get; set; } = null;

        public bool HasElement { get { return ElementUsedToGenerateCurve != null; } }
        public Element ElementUsedToGenerateCurve { get; set; }

        /// <summary>
        /// Copies C and CurvePlane by reference from curveInfo; a null curveInfo throws here.
        /// </summary>
        public CurveAndSegmentInfo(CurveAndSegmentBase curveInfo, SegmentInfo seg, XYZ p, Element elementUsedToGenerateCurve, string openingUid = null, string joinedOpeningUid = null)
        {
            C = curveInfo.C;
            CurvePlane = curveInfo.CurvePlane;
            this.Seg = seg;
            this.Point = p;
            this.OpeningUid = openingUid;
            this.JoinedOpeningUid = joinedOpeningUid;
            ElementUsedToGenerateCurve = elementUsedToGenerateCurve;
        }

        /// <summary>
        /// True only when both ids are non-blank and equal under ordinal comparison, so two null or
        /// two empty ids count as different openings; a null other is caught and gives false.
        /// </summary>
        public bool IsEqualOpenings(CurveAndSegmentInfo other)
        {
            try
            {
                if (OpeningUid != null && other.OpeningUid != null)
                {
                    if (!string.IsNullOrWhiteSpace(OpeningUid) && !string.IsNullOrWhiteSpace(other.OpeningUid))
                    {
                        if (OpeningUid == other.OpeningUid)
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A blank or whitespace id still counts as attached here, although IsEqualOpenings never
        /// matches it.
        /// </summary>
        public bool HasOpeningAttached()
        {
            return OpeningUid != null;
        }
    }
}
