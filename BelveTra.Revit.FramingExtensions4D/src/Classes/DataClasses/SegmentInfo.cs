/*
 * Carries a profile curve, a segment id and a tag, with plate checks that compare that tag exactly
 * against "BOTTOM" and "TOP".
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class SegmentInfo
    {
        public ProfileCurve CurveOfProfile { get; set; }
        public string UID { get; set; }

        public string TMP_TAG { get; set; }

        public SegmentInfo(ProfileCurve pc, string uid, string tmpTag)
        {
            this.CurveOfProfile = pc;
            this.UID = uid;
            this.TMP_TAG = tmpTag;
        }

        /// <summary>
        /// For a null segment only the fallback tag is kept, so CurveOfProfile and UID stay null
        /// and the plate checks read that tag alone.
        /// </summary>
        public SegmentInfo(VerticalFrameSegment seg, string tagIfSegmentIsNull = null)
        {
            if (seg != null)
            {
                CurveOfProfile = seg.ProfileCurve;
                UID = seg.UID;
                TMP_TAG = seg.TMP_TAG;
            }
            else
            {
                TMP_TAG = tagIfSegmentIsNull;
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison, so "Bottom" or a null tag gives false.
        /// </summary>
        public bool IsBottomPlate()
        {
            return TMP_TAG == "BOTTOM";
        }
        public bool IsTopPlate()
        {
            return TMP_TAG == "TOP";
        }
        public bool IsBottomOrTopPlate()
        {
            return IsBottomPlate() || IsTopPlate();
        }
    }
}
