using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Frame
{
    /// <summary>
    /// Reads frame sides from the side letters in join and header type names, and the side
    /// choices for members taken from openings.
    /// </summary>
    public static class FrameSideUtilities
    {
        /// <summary>
        /// L, R, C, T and B name the left, right, centre, top and bottom side; any other letter
        /// gives Undefined.
        /// </summary>
        public static FrameSide GetSide(string sideLetter)
        {
            switch (sideLetter)
            {
                case "L": return FrameSide.Left;
                case "R": return FrameSide.Right;
                case "C": return FrameSide.Center;
                case "T": return FrameSide.Top;
                case "B": return FrameSide.Bottom;
                default: return FrameSide.Undefined;
            }
        }

        /// <summary>
        /// Members are taken from an opening's left side, right side or both.
        /// </summary>
        public static bool IsValidOpeningSide(FrameSide side)
        {
            return side == FrameSide.Left || side == FrameSide.Right || side == FrameSide.LeftAndRight;
        }

        public static string GetOpeningSideCaption(FrameSide side)
        {
            switch (side)
            {
                case FrameSide.Left: return FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left");
                case FrameSide.Right: return FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right");
                default: return FramingLocalizationUtils.GetString("globalCaptionLeftAndRight", "Left & Right");
            }
        }

        /// <summary>
        /// True when the side chosen in the settings covers the given side.
        /// </summary>
        public static bool IsOpeningSideAllowed(FrameSide chosenSide, FrameSide side)
        {
            return chosenSide == side || chosenSide == FrameSide.LeftAndRight;
        }
    }
}
