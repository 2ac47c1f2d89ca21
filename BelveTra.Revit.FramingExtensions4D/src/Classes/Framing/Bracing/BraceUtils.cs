namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    /// <summary>
    /// Brace helpers: the floor/roof rotation switch here; the interactive brace insertion
    /// (AddBrace) and the left/right insert side in BraceUtils.AddBrace.cs.
    /// </summary>
    public static partial class BraceUtils
    {
        /// <summary>
        /// Tool switch: braces in floors and roofs follow the same rotation logic as in walls
        /// (their Rotate90 is inverted, and the vertical-stud side reversal is not applied).
        /// No file states where the original stored it; it is off unless a tool sets it.
        /// </summary>
        public static bool FloorRoofBracesFollowWallLogic { get; set; }

        /// <summary>
        /// True when the switch is on and the current tool frames floors or roofs.
        /// </summary>
        public static bool RotateBracesInFloorRoofSimmilarLogicAsWall()
        {
            return FloorRoofBracesFollowWallLogic && GLOBAL_STATE.IsFloorRoof();
        }
    }
}
