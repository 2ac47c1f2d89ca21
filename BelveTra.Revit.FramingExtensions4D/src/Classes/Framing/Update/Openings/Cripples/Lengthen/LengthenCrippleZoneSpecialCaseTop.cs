/*
 * Lengthens a top cripple placement zone when a LengthenCrippleZoneSpecialCase built from the
 * frame and document reports the opening as a special case. The start point moves against the
 * frame's LeftToRight vector and the end point moves along it, each by the amount that object
 * supplies. Each amount is also added to Length. Start and end are checked separately, and the
 * same placement data object is changed in place and returned.
 */
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using VerticalFrameSegment = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalFrameSegment;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Lengthen
{
    public class LengthenCrippleZoneSpecialCaseTop
    {
        private readonly TotalFrame _frame;
        private readonly Autodesk.Revit.DB.Document _doc;
        public LengthenCrippleZoneSpecialCaseTop(
            TotalFrame frame,
            Autodesk.Revit.DB.Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        public CripplePlacementData LengthenTopCrippleZone(
                CripplePlacementData placementData,
                FrameOpening fOpening)
        {
            // A null opening or null placement data leaves nothing to adjust, so the input comes
            // back as given, which may be null.
            if (fOpening == null || placementData == null) { return placementData; }
            try
            {
                LengthenCrippleZoneSpecialCase specialCaseLeft = new LengthenCrippleZoneSpecialCase(
                                   _frame, _doc);
                if (specialCaseLeft.IsSpecialCase(fOpening))
                {
                    if (specialCaseLeft.IsSpecialCaseStart(fOpening))
                    {
                        double lengthenStart = specialCaseLeft.GetStartLengthen(fOpening);
                        // Moving against LeftToRight widens the zone to the left. For example,
                        // lengthenStart 2 moves a start at x=10 to x=8, and Length grows by the
                        // same 2.
                        placementData.GeomericInfo.CrippleZoneStartPoint +=
                                _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() * lengthenStart;
                        placementData.Length += lengthenStart;
                    }
                    if (specialCaseLeft.IsSpecialCaseEnd(fOpening))
                    {
                        double lengthenEnd = specialCaseLeft.GetEndLengthen(fOpening);
                        // The end moves along LeftToRight, so both ends can widen the zone in one
                        // call and Length receives both amounts.
                        placementData.GeomericInfo.CrippleZoneEndPoint +=
                            _frame.CommonWallFrameInfo.FrameV.LeftToRight * lengthenEnd;
                        placementData.Length += lengthenEnd;
                    }
                }
            }
            catch { }
            // If a step throws, the exception is dropped and the data is returned with whatever
            // changes were already applied.
            return placementData;
        }
    }
}
