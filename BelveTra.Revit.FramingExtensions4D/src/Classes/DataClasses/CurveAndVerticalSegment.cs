/*
 * Pairs a curve with a VerticalFrameSegment, its source element and optional opening ids, taking
 * its plane from the segment. IsEqualOpenings and HasOpeningAttached follow the same rules as the
 * matching members of CurveAndSegmentInfo, so both types classify openings alike.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndVerticalSegment : CurveAndSegmentBase
    {
        private VerticalFrameSegment seg;

        public VerticalFrameSegment Seg
        {
            get { return seg; }
            set { seg = value; }
        }

        private string _openingUid = null;
        private string _joinedOpeningUid = null;
        public string OpeningUid
        {
            get
            {
                return _openingUid;
            }
            set
            {
                _openingUid = value;
            }
        }

        public Element ElementUsedToGenerateCurve { get; set; }
        public string JoinedOpeningUid { get { return _joinedOpeningUid; } set { _joinedOpeningUid = value; } }

        /// <summary>
        /// A bare line with no segment or element behind it (a split line, for example).
        /// </summary>
        public CurveAndVerticalSegment(Curve c) : this(c, null, null)
        {
        }

        public CurveAndVerticalSegment(Curve c, VerticalFrameSegment seg, Element elementUsedToGenerateCurve, string openingUid = null, string joinedOpeningUid = null)
        {
            C = c;
            this.seg = seg;
            this._openingUid = openingUid;
            _joinedOpeningUid = joinedOpeningUid;
            ElementUsedToGenerateCurve = elementUsedToGenerateCurve;
            // With a null segment, as from the single-curve constructor, the plane stays null
            // instead of throwing.
            CurvePlane = seg?.CurveFacePlane;
        }

        /// <summary>
        /// Matches only non-blank, identical ids: "A1" against "A1" gives true, while null, "" or "
        /// " on either side gives false; a null other is swallowed by the catch.
        /// </summary>
        public bool IsEqualOpenings(CurveAndVerticalSegment other)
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
        /// Checks only for null, so a blank id set by a caller reads as attached.
        /// </summary>
        public bool HasOpeningAttached()
        {
            return OpeningUid != null;
        }
    }
}
