/*
 * Reads the boundary sentinels and the king-offset tags that OpeningJoinAnalyzer places on segment
 * slots.
 */
#region Namespaces

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

#endregion Namespaces

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening
{
    public static class ItemAndSerializedCurveExtensions
    {
        #region Public Methods

        /// <summary>
        /// False only for the two boundary sentinels; opening UIDs and the -CommonCENTER- key pass.
        /// </summary>
        public static bool AllowsToPass(this ItemAndSerializedCurve<string> current)
        {
            bool allowsToPass = current.Item != "-LEFT_SIDE_OF_JOINED_OPENING-" && current.Item != "-RIGHT_SIDE_OF_JOINED_OPENING-";
            return allowsToPass;
        }

        /// <summary>
        /// Takes the standard king-offset tag, or for TopSupportHeaderStud the top-support tag,
        /// with no fallback to the standard one. A missing tag or any exception yields 0.
        /// </summary>
        public static double GetAdditionalOffset(this ItemAndSerializedCurve<string> current, StudType headerStudType)
        {
            try
            {
                double? offsetValue = current.GetTagDouble("KING_OFFSET_FROM_TRIMMER_OR_OPENING_SIDE");

                if (headerStudType == StudType.TopSupportHeaderStud)
                {
                    offsetValue = current.GetTagDouble("KING_OFFSET_FROM_TRIMMER_OR_OPENING_SIDE_FOR_TOP_SUPPORT_HEADER");
                }

                if (offsetValue.HasValue)
                {
                    return offsetValue.Value;
                }
            }
            catch { }

            return 0;
        }

        #endregion Public Methods
    }
}
