namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    /// <summary>
    /// Brace helpers. Only the floor/roof rotation switch is here so far; the interactive brace
    /// insertion (AddBrace) and the left/right insert side (SetBraceInsertLeftRight) that
    /// MultiHostBracingService and BraceUpdater call are not written yet.
    /// </summary>
    public static class BraceUtils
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
