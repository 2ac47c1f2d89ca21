/*
 * Holds an opening's framing offsets. The base class has the four side offsets and the top and
 * bottom plane flags. The derived class adds the opening UID, sloped top and bottom offsets with
 * their own plane flags, and a flag to recalculate the opening profile. The copy constructor
 * copies every one of these, so a new property must be added there too.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Offsets of an opening's framing from the opening's sides (positive outwards).
    /// </summary>
    public class OffsetInfo : OpeningOffsets
    {
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        public string OpeningUID { get; set; } = "";

        public double TopSlopedOffset { get; set; }
        public double BottomSlopedOffset { get; set; }

        public bool TopSlopedOffsetIsNotOnFramePlane { get; set; }
        public bool BottomSlopedOffsetIsNotOnFramePlane { get; set; }

        public bool RecalculateOpeningProfileAfterOffset { get; set; }

        public OffsetInfo() { }

        public OffsetInfo(OffsetInfo from)
        {
            // A null source leaves the defaults: zero offsets, false flags and an empty UID.
            if (from == null) return;
            OpeningUID = from.OpeningUID;
            TopOffset = from.TopOffset;
            BottomOffset = from.BottomOffset;
            LeftOffset = from.LeftOffset;
            RightOffset = from.RightOffset;
            TopSlopedOffset = from.TopSlopedOffset;
            BottomSlopedOffset = from.BottomSlopedOffset;
            TopOffsetIsNotOnFramePlane = from.TopOffsetIsNotOnFramePlane;
            BottomOffsetIsNotOnFramePlane = from.BottomOffsetIsNotOnFramePlane;
            TopSlopedOffsetIsNotOnFramePlane = from.TopSlopedOffsetIsNotOnFramePlane;
            BottomSlopedOffsetIsNotOnFramePlane = from.BottomSlopedOffsetIsNotOnFramePlane;
            RecalculateOpeningProfileAfterOffset = from.RecalculateOpeningProfileAfterOffset;
        }

        public double GetOffsetBySide(Frame.FrameSide side)
        {
            // Every side other than Left yields RightOffset.
            return side == Frame.FrameSide.Left ? LeftOffset : RightOffset;
        }

        public void ClearLeftOffset()
        {
            LeftOffset = 0;
        }

        public void ClearRightOffset()
        {
            RightOffset = 0;
        }
    }

    /// <summary>
    /// Offsets of an opening's framing set in the opening configuration.
    /// </summary>
    public class OpeningOffsets
    {
        public double TopOffset { get; set; }
        public double BottomOffset { get; set; }
        public double LeftOffset { get; set; }
        public double RightOffset { get; set; }
        public bool TopOffsetIsNotOnFramePlane { get; set; }
        public bool BottomOffsetIsNotOnFramePlane { get; set; }
    }
}
