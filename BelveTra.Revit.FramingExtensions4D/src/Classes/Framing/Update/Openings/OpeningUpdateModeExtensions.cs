/*
 * Maps an opening update mode to whether horizontal and vertical elements may be updated: All
 * allows both, each Only value allows just its own direction, and any other value allows neither.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings {
    public static class OpeningUpdateModeExtensions {
        public static bool IsHorizontalUpdateAllowed(this OpeningUpdateMode openingUpdateMode) {
            return openingUpdateMode == OpeningUpdateMode.All ||
                openingUpdateMode == OpeningUpdateMode.OnlyHorizontalElements;
        }
        public static bool IsVerticalUpdateAllowed(this OpeningUpdateMode openingUpdateMode) {
            return openingUpdateMode == OpeningUpdateMode.All ||
                openingUpdateMode == OpeningUpdateMode.OnlyVerticalElements;
        }
    }
}
