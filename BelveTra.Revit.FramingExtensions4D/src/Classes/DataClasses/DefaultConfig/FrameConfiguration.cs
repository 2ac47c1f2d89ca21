/*
 * Holds an empty configuration class and two OffsetType extension predicates, each testing
 * equality with exactly one enum member.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig {
    class FrameConfiguration {
        public FrameConfiguration() { }
    }

    public static class OffsetTypeExtensions {
        /// <summary>
        /// Any value other than Vertically, including Horizontally, yields false.
        /// </summary>
        public static bool IsVertical(this OffsetType offsetType) { return offsetType == OffsetType.Vertically; }
        public static bool IsHorizontal(this OffsetType offsetType) { return offsetType == OffsetType.Horizontally; }
    }
}
