/*
 * Decides whether the left and right framing of two neighbouring joined openings may run past each
 * other at the bottom (sill) or top (header) level, and hands the pass-through distance
 * calculation to the joined trimmer. A check walks from the config's trimmer through its left,
 * center and right custom trimmer types down to each join item's trimmer type, and every step must
 * allow passing. Top checks also depend on the header stud type. The class keeps no state, so its
 * methods can be called in any order.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening
{
    public class OpeningOpeningJoinController
    {
        internal static bool IsConfigAllowingToJoinLeftRightOnBottom(JoinedOpeningConfig joinConfig)
        {
            return CanPassThroughBottom(joinConfig.Trimmer);
        }

        internal static bool CanPassThroughBottom(JoinedTrimmer joinedTrimmer)
        {
            // All three positions must allow passing, so a single blocking or missing custom type
            // rejects the whole join.
            return CanPassOnBottom(joinedTrimmer.LeftCustom)
                && CanPassOnBottom(joinedTrimmer.CenterCustom)
                && CanPassOnBottom(joinedTrimmer.RightCustom);
        }

        public static bool CanPassOnBottom(CustomTrimmerType joinedTrimmerLayeredTypes)
        {
            // Only CustomTypeLeft of each custom trimmer type is inspected. A null anywhere in the
            // chain yields a null result, and `== true` turns it into false, while an empty item
            // list makes All() true.
            return joinedTrimmerLayeredTypes?.CustomTypeLeft?.Definition?.Items?.All(IsAllowedToPassAtBottom) == true;
        }

        public static bool IsAllowedToPassAtBottom(BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model.CustomJoinItemWithType item)
        {
            // A null item, or one whose definition is null or has a count of zero, sets no trimmer
            // and so counts as allowed. A counted definition without trimmer data blocks passing.
            if (item?.JoinItemDefinition?.Count > 0)
            {
                var trimmerData = item.JoinItemDefinition.TrimmerData;
                return trimmerData == null
                    ? false
                    : TrimmerTypeUtils.IsTrimmerAllowingToPassAtSillLevel(trimmerData.TrimmerType);
            }
            else
                return true;
        }

        
        internal static bool GetPassThroughDistanceBottom(GeometryAnalyzer.ValueObjects.FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, ToolSettings toolSettings, JoinedOpeningConfig inBetweenJoinedOpeningConfig, Document doc, double coreLayerWidth, bool left, out double distanceToStop, out double lengthen, out TwoElementsConnectionType connection)
        {
            // The caller's config decides the distances. The third out value is discarded, and the
            // left flag is passed through unchanged.
            return inBetweenJoinedOpeningConfig.Trimmer.GetPassThroughDistanceBottom(fv, inBetween, doc, toolSettings, coreLayerWidth, out distanceToStop, out lengthen, out _, out connection, left, false);
        }

        internal static bool IsConfigAllowingToJoinLeftRightOnTop(JoinedOpeningConfig joinConfig, StudType headerStudType)
        {
            return CanPassThroughTop(joinConfig.Trimmer, headerStudType);
        }

        internal static bool CanPassThroughTop(JoinedTrimmer joinedTrimmer, StudType headerStudType)
        {
            return CanPassOnTop(joinedTrimmer.LeftCustom, headerStudType)
                && CanPassOnTop(joinedTrimmer.CenterCustom, headerStudType)
                && CanPassOnTop(joinedTrimmer.RightCustom, headerStudType);
        }

        public static bool CanPassOnTop(CustomTrimmerType joinedTrimmerLayeredTypes, StudType headerStudType)
        {
            // This is the same chain as the bottom check, with the header stud type forwarded to
            // every item test.
            return joinedTrimmerLayeredTypes?.CustomTypeLeft?.Definition?.Items?.All(item => IsAllowedToPassAtTop(item, headerStudType)) == true;
        }

        public static bool IsAllowedToPassAtTop(BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model.CustomJoinItemWithType item, StudType headerStudType)
        {
            if (item?.JoinItemDefinition?.Count > 0)
            {
                var trimmerData = item.JoinItemDefinition.TrimmerData;
                return trimmerData == null
                    ? false
                    : TrimmerTypeUtils.IsTrimmerAllowingToPassAtHeaderLevel(trimmerData.TrimmerType, headerStudType);
            }
            else
                return true;
        }

        /// <summary>
        /// The out parameters come in a different order than in the bottom variant: connection is
        /// before distanceToStop and lengthen. Callers binding them by position must follow this
        /// order.
        /// </summary>
        internal static bool GetPassThroughDistanceTop(GeometryAnalyzer.ValueObjects.FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, ToolSettings toolSettings, JoinedOpeningConfig inBetweenJoinedOpeningConfig, Document doc, double coreLayerWidth, bool left, out TwoElementsConnectionType connection, out double distanceToStop, out double lengthen, StudType headerStudType)
        {
            return inBetweenJoinedOpeningConfig.Trimmer.GetPassThroughDistanceTop(fv, inBetween, doc, toolSettings, coreLayerWidth, out distanceToStop, out lengthen, out _, headerStudType, out connection, left, false);
        }
    }
}
