/*
 * Shifts rotated groups that join with the previous group so that each one continues from where
 * the previous rotated group ended. The caller calls OnNewGroupStart for each group and then, for
 * each item, OnYTranslationCalculated followed by OnNewGroupEnd. The last item's translation of a
 * rotated group is kept until a group breaks the chain.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    public class CustomJoinYRotatedJoinToPreviousCalculator
    {
        private RotatedYCustomJoinItemTranslations _previousGroupYTranslationToLastElementsEnd = null;
        private XYZ _lastDelta = XYZ.Zero;

        public void OnNewGroupStart(CustomJoinItemWithType groupItem)
        {
            // The chain breaks when the new group is not rotated, when its rotated position
            // differs from the stored group's, or when that position does not allow joining to the
            // previous group.
            if(!groupItem.JoinItemDefinition.Rotate90 || 
                            (_previousGroupYTranslationToLastElementsEnd != null && 
                             groupItem.JoinItemDefinition.RotatedPosition != _previousGroupYTranslationToLastElementsEnd.RotatedPosition) || 
                       !JoinItemRotatedPositionTypeUtils.IsRotatedPositionAllowedForJoinToPrevious(groupItem.JoinItemDefinition.RotatedPosition))
            {
                _previousGroupYTranslationToLastElementsEnd = null;
            }
            // The delta is reset for every group, so a group that does not join is never shifted
            // by an older delta.
            _lastDelta = XYZ.Zero;
        }

        public void OnYTranslationCalculated(CustomJoinItemWithType groupItem, int indexInGroup, RotatedYCustomJoinItemTranslations yTranslation)
        {
            if (groupItem.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithPrevious)
            {
                // The delta is computed only at the first item so that the previous end meets this
                // start. Later items reuse it, so the whole group moves as one block.
                if (indexInGroup == 0 && _previousGroupYTranslationToLastElementsEnd != null)
                {
                    _lastDelta = _previousGroupYTranslationToLastElementsEnd.TranslationToEnd - yTranslation.TranslationToStart;
                }
                yTranslation.SetDelta(_lastDelta);
            }
        }

        public void OnNewGroupEnd(CustomJoinItemWithType groupItem, int indexInGroup, RotatedYCustomJoinItemTranslations yTranslation)
        {
            // Only the translation of the last item of a rotated group is stored, which makes its
            // TranslationToEnd the point the next group attaches to.
            if (groupItem.JoinItemDefinition.Rotate90 && indexInGroup == groupItem.JoinItemDefinition.Count - 1)
            {
                _previousGroupYTranslationToLastElementsEnd = yTranslation;
            }
        }
    }
}
