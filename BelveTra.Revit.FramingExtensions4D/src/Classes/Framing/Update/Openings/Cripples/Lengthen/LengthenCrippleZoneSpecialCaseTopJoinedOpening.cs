/*
 * Lengthens a top cripple placement zone for a joined opening, moving the start against
 * LeftToRight and the end along it, as the single-opening variant does. Here the special-case test
 * is a LengthenCrippleZoneSpecialCaseJoinedOpening. It is built from the framing manager, edge
 * flags derived from the shared segment's in-betweens and the joined opening's king managers, and
 * the joined opening's left and right trimmer types. The placement data is changed in place and
 * returned.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Lengthen
{
    public class LengthenCrippleZoneSpecialCaseTopJoinedOpening
    {
        private readonly TotalFrame _frame;
        private readonly Autodesk.Revit.DB.Document _doc;
        public LengthenCrippleZoneSpecialCaseTopJoinedOpening(
            TotalFrame frame,
            Autodesk.Revit.DB.Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        public CripplePlacementData LengthenTopCrippleZone(
                TopCripleCreationData creationData,
                CripplePlacementData placementData,
                JoinedFrameOpening jOpening,
                WallFramingManager frameManager,
            FrameOpening fOpening = null)
        {
            try
            {
                // The left flag is true only when the first in-between is the leftmost one in the
                // joined opening and the left king's custom type has no left count. The right flag
                // mirrors this with the last in-between and the right king.
                LengthenCrippleZoneSpecialCaseJoinedOpening specialCaseLeft =
                    new LengthenCrippleZoneSpecialCaseJoinedOpening(
                       frameManager,
                       creationData.SharedSegment.InBetweens.FirstOrDefault().IsMostLeftInBetweenInJoinedOpening && !
                               jOpening.LeftKingManager.CustomKingType.HasCount(FrameSide.Left),
                       creationData.SharedSegment.InBetweens.LastOrDefault().IsMostRightInBetweenInJoinedOpening && !
                               jOpening.RightKingManager.CustomKingType.HasCount(FrameSide.Right),
                               jOpening.LeftTrimmerManager.CustomTrimmerType,
                               jOpening.RightTrimmerManager.CustomTrimmerType);
                // fOpening defaults to null and is handed to every special-case query exactly as
                // received.
                if (specialCaseLeft.IsSpecialCase(fOpening))
                {
                    if (specialCaseLeft.IsSpecialCaseStart(fOpening))
                    {
                        double lengthenStart = specialCaseLeft.GetStartLengthen(fOpening);
                        // Lengthening the start against LeftToRight widens the zone leftward, and
                        // Length grows by the same amount, e.g. start x=10, lengthenStart 1.5 →
                        // x=8.5, Length +1.5.
                        placementData.GeomericInfo.CrippleZoneStartPoint +=
                                _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() * lengthenStart;
                        placementData.Length += lengthenStart;
                    }
                    if (specialCaseLeft.IsSpecialCaseEnd(fOpening))
                    {
                        double lengthenEnd = specialCaseLeft.GetEndLengthen(fOpening);
                        // The end widens rightward. When both ends qualify, Length receives both
                        // amounts.
                        placementData.GeomericInfo.CrippleZoneEndPoint +=
                            _frame.CommonWallFrameInfo.FrameV.LeftToRight * lengthenEnd;
                        placementData.Length += lengthenEnd;
                    }
                }
            }
            catch { }
            // Any exception is dropped, and the placement data is returned as far as it was
            // changed.
            return placementData;
        }
    }
}
