namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds
{
    /// <summary>
    /// The sheathing values an L-corner run applied at one frame end (RecalculateLCorners). It is
    /// stored on the EndFrameSegment so the next run can take the distance back out of the first
    /// stud spacing before it applies its own.
    /// </summary>
    public class FrameEndPreviousSheathingState
    {
        public double SheetOffset { get; set; }

        public double WallCoreWidth { get; set; }

        public double SideOffset { get; set; }

        public double FillWoodSheathingHostWidth { get; set; }

        public bool RecalculateFirstSpacing { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FrameEndPreviousSheathingState() { }

        public FrameEndPreviousSheathingState(double sheetOffset, double wallCoreWidth, double sideOffset,
            double fillWoodSheathingHostWidth, bool recalculateFirstSpacing)
        {
            SheetOffset = sheetOffset;
            WallCoreWidth = wallCoreWidth;
            SideOffset = sideOffset;
            FillWoodSheathingHostWidth = fillWoodSheathingHostWidth;
            RecalculateFirstSpacing = recalculateFirstSpacing;
        }

        /// <summary>
        /// How far the sheet reaches past the frame end: the joined wall's core (or, for a butt
        /// join, the fill width up to it) plus the sheet's extension, less the frame end offset.
        /// </summary>
        public double GetDistanceFromWallEndToSheetEnd()
        {
            double covered = RecalculateFirstSpacing ? WallCoreWidth : FillWoodSheathingHostWidth;
            return covered + SheetOffset - SideOffset;
        }
    }
}
