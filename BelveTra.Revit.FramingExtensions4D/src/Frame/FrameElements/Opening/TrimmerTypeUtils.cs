using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening
{
    /// <summary>
    /// What a trimmer span (TrimmerType) allows at the sill and header levels of an opening.
    /// </summary>
    public static class TrimmerTypeUtils
    {
        /// <summary>
        /// The trimmer starts below the sill and goes on above it.
        /// </summary>
        public static bool IsTrimmerAllowingToPassAtSillLevel(TrimmerType trimmerType)
        {
            return trimmerType == TrimmerType.BottomFrameToHeader || trimmerType == TrimmerType.BottomFrameToTopFrame;
        }

        /// <summary>
        /// The trimmer goes on above the header: up to the top frame, or through a header split at
        /// the trimmer (only the main header is split, not a header stud of another kind).
        /// </summary>
        public static bool IsTrimmerAllowingToPassAtHeaderLevel(TrimmerType trimmerType, StudType headerStudType)
        {
            switch (trimmerType)
            {
                case TrimmerType.BottomFrameToTopFrame:
                case TrimmerType.SillToTopFrame:
                    return true;
                case TrimmerType.SillToSplittedHeader:
                case TrimmerType.SplittedSillToSplittedHeader:
                    return headerStudType == StudType.HeaderStud;
            }
            return false;
        }

        /// <summary>
        /// The trimmer starts at the header (and goes up to the top frame).
        /// </summary>
        public static bool IsFromHeader(this TrimmerType trimmerType)
        {
            return trimmerType == TrimmerType.HeaderToTopFrame;
        }

        public static bool IsSplitedSill(TrimmerType trimmerType)
        {
            return trimmerType == TrimmerType.SplittedSillToHeader || trimmerType == TrimmerType.SplittedSillToSplittedHeader;
        }

        /// <summary>
        /// Positions that start at the header belong to joined openings.
        /// </summary>
        public static bool IsTrimmerPositionAllowedInUnJoinedOpening(TrimmerType trimmerType)
        {
            return trimmerType != TrimmerType.HeaderToTopFrame;
        }

        /// <summary>
        /// Sill positions exist only where openings have sills (walls).
        /// </summary>
        public static bool IsTrimmerPossiotionAllowedInThisTool(TrimmerType trimmerType)
        {
            return GLOBAL_STATE.IsWall() || trimmerType == TrimmerType.BottomFrameToHeader
                || trimmerType == TrimmerType.BottomFrameToTopFrame || trimmerType == TrimmerType.HeaderToTopFrame;
        }

        /// <summary>
        /// A first row that ends at the header can get a second row from the header to the top.
        /// </summary>
        public static bool IsTrimmerTypeValidToAllowSillToHeaderHeaderToTop(TrimmerType trimmerType)
        {
            return trimmerType == TrimmerType.BottomFrameToHeader || trimmerType == TrimmerType.SillToHeader || trimmerType == TrimmerType.SplittedSillToHeader;
        }
    }
}
