using BelveTra.ElementUtils;
using BelveTra.CollectionExtensions;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Provides extension methods for the TextNoteType class.
    /// </summary>
    public static class TextNoteTypeExt
    {
        /// <summary>
        /// Gets the leader offset sheet value for the text note type.
        /// </summary>
        /// <param name="txt">The text note type.</param>
        /// <returns>The leader offset sheet value.</returns>
        public static double LeaderOffsetSheet(this TextNoteType txt)
        {
            // A missing value is read as a non-null double through the helper rather than as null.
            return txt.GetParameterValueAsDoubleNotNullable(BuiltInParameter.TEXT_LEADER_OFFSET_SHEET);
        }

        /// <summary>
        /// Gets twice the leader offset sheet value for the text note type.
        /// </summary>
        /// <param name="txt">The text note type.</param>
        /// <returns>Twice the leader offset sheet value.</returns>
        public static double LeaderOffsetSheet2x(this TextNoteType txt)
        {
            // Twice the single offset, for example 0.01 gives 0.02, in the same internal units.
            return txt.LeaderOffsetSheet() * 2;
        }
    }
}
