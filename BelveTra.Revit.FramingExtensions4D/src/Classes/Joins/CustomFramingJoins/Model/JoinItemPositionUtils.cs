/*
 * Extension methods on JoinItemPossition that group positions and turn them into localized
 * captions for each kind of framing element. One enum value names a different side depending on
 * the element: ExternalSide1 is the higher ridge side, the window side of a joined bottom trimmer,
 * a stud's left side and a nogging's bottom. Ridges and joined bottom trimmers pair ExternalSide1
 * with InternalSide1, while studs and nogging pair ExternalSide1 with ExternalSide2. Each caption
 * method falls back to the generic multilingual enum text for any other position.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    public static class JoinItemPositionUtils
    {
        public static bool IsCenter(this JoinItemPossition position)
        {
            // All three center variants count as center, so callers need not test the sided ones
            // separately.
            return position == JoinItemPossition.Center || position == JoinItemPossition.CenterSide1 || position == JoinItemPossition.CenterSide2;
        }
        public static bool IsExternalInternalSide(this JoinItemPossition position)
        {
            // Every position that is neither Standart nor one of the center variants counts as a
            // sided position.
            return position != JoinItemPossition.Standart && !position.IsCenter();
        }



        public static bool BeamDrawDirectionIsToRight(this JoinItemPossition position)
        {
            // ExternalSide1 and InternalSide2 draw to the right; every other position, Standart
            // and centers included, gives false.
            return position == JoinItemPossition.ExternalSide1 || position == JoinItemPossition.InternalSide2;
        }


        /// <summary>
        /// Only the two ridge sides get ridge wording; any other position uses the shared enum text
        /// from MultilangEnumerationConv.
        /// </summary>
        public static string GetRidgeTranslation(this JoinItemPossition position)
        {
            if (position == JoinItemPossition.ExternalSide1)
                return FramingLocalizationUtils.GetString("globalCaptionHigherRidgeSide");
            else if (position == JoinItemPossition.InternalSide1)
                return FramingLocalizationUtils.GetString("globalCaptionLowerRidgeSide");

            return MultilangEnumerationConv.GetMultilanguageString(position);
        }
        public static string GetJoinedBottomTrimmerTranslation(this JoinItemPossition position)
        {
            if (position == JoinItemPossition.ExternalSide1)
                return FramingLocalizationUtils.GetString("labelWindowSide");
            else if (position == JoinItemPossition.InternalSide1)
                return FramingLocalizationUtils.GetString("labelDoorSide");

            return MultilangEnumerationConv.GetMultilanguageString(position);
        }




        /// <summary>
        /// The same two positions as GetJoinedBottomTrimmerTranslation, captioned as left and right
        /// when both sides are windows.
        /// </summary>
        public static string GetJoinedBottomTrimmerWindowWindowTranslation(this JoinItemPossition position)
        {
            if (position == JoinItemPossition.ExternalSide1)
                return FramingLocalizationUtils.GetString("globalCaptionLeftSide");
            else if (position == JoinItemPossition.InternalSide1)
                return FramingLocalizationUtils.GetString("globalCaptionRightSide");

            return MultilangEnumerationConv.GetMultilanguageString(position);
        }

        public static string GetStudTranslation(this JoinItemPossition position)
        {
            if (position.IsLeftSideStudOrSimpleRidge())
                return FramingLocalizationUtils.GetString("globalCaptionLeftSide");
            else if (position.IsRightSideStudOrSimpleRidge())
                return FramingLocalizationUtils.GetString("globalCaptionRightSide");

            return MultilangEnumerationConv.GetMultilanguageString(position);
        }
        /// <summary>
        /// Reuses the stud side checks but captions them vertically: the stud's left side becomes
        /// bottom and its right side becomes top.
        /// </summary>
        public static string GetNoggingTranslation(this JoinItemPossition position)
        {
            if (position.IsLeftSideStudOrSimpleRidge())
                return FramingLocalizationUtils.GetString("globalCaptionBottom");
            else if (position.IsRightSideStudOrSimpleRidge())
                return FramingLocalizationUtils.GetString("globalCaptionTop");

            return MultilangEnumerationConv.GetMultilanguageString(position);
        }
        public static bool IsLeftSideStudOrSimpleRidge(this JoinItemPossition position) => position == JoinItemPossition.ExternalSide1;
        public static bool IsRightSideStudOrSimpleRidge(this JoinItemPossition position) => position == JoinItemPossition.ExternalSide2;



        public static bool IsRidgeHigherSide(this JoinItemPossition position) => position == JoinItemPossition.ExternalSide1;
        public static bool IsRidgeLowerSide(this JoinItemPossition position) => position == JoinItemPossition.InternalSide1;

        /// <summary>
        /// The left/right and window/door checks test the same two values, so ExternalSide1 is both
        /// the left side and the window side.
        /// </summary>
        public static bool IsJoinedBottomTrimmerLeftSide(this JoinItemPossition position) => position == JoinItemPossition.ExternalSide1;
        public static bool IsJoinedBottomTrimmerRightSide(this JoinItemPossition position) => position == JoinItemPossition.InternalSide1;
        public static bool IsJoinedBottomTrimmerWindowSide(this JoinItemPossition position) => position == JoinItemPossition.ExternalSide1;
        public static bool IsJoinedBottomTrimmerDoorSide(this JoinItemPossition position) => position == JoinItemPossition.InternalSide1;

    }
}
