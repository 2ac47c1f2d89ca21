/*
 * Places left-side top cripple segments across an opening's cripple zone and computes where those
 * cripples begin. Calculate places points either at a fixed spacing from a start offset or where
 * existing stud segments cross the zone. It drops points outside the zone and asks the insert line
 * provider for each point's line and its top and bottom UIDs. The static
 * GetTopCrippleInitialOffset derives the starting offset from the opening's side offset and from
 * trimmer, king and header widths.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    public class TopCrippleSegmentsCalculator : ICrippleSegmentsCalculator
    {
        private readonly TotalFrame _frame;
        private readonly List<VerticalFrameSegment> _studSegments;
        /// <summary>
        /// When true, points come from intersections with _studSegments instead of fixed spacing;
        /// the list defaults to null otherwise.
        /// </summary>
        private readonly bool _useStudSegments;
        private readonly ITopCrippleInsertLineProvider _topCrippleLineProvider;

        public TopCrippleSegmentsCalculator(TotalFrame frame, ITopCrippleInsertLineProvider topCrippleLineProvider, bool useStudSegments = false, List<VerticalFrameSegment> studSegments = null)
        {
            _frame = frame;
            _studSegments = studSegments;
            _useStudSegments = useStudSegments;
            _topCrippleLineProvider = topCrippleLineProvider;
        }

        public List<VerticalFrameSegment> Calculate(CripplePlacementData placementData)
        {
            List<VerticalFrameSegment> result = new List<VerticalFrameSegment>();
            List<XYZ> pointsToSet = new List<XYZ>();
            
            XYZ normV = _frame.CommonWallFrameInfo.FrameV.LeftToRight;

            // Stud-segment mode rewrites the caller's placement data: StartOffset becomes 0 and
            // NeededCount becomes the number of stud lines that cross a probe line of
            // placementData.Length from the zone start; stud lines are made unbound so only the
            // probe limits the hits.
            if(_useStudSegments && !placementData.IsUseFixedNumberAndZero())
            {
                placementData.StartOffset = 0;
                XYZ start = placementData.GeomericInfo.CrippleZoneStartPoint;
                Line crippleLine = LineUtils.NewLineBound(start, start + normV * placementData.Length);
                foreach(var item in _studSegments)
                {
                    XYZ pnt = IntersectionUtils.GetCurvesIntersectionPoint(LineUtils.MakeLineUnbound(item.ProfileCurve.GetLine()), crippleLine);
                    if(pnt != null)
                    {
                        pointsToSet.Add(pnt);
                    }
                }
                placementData.NeededCount = pointsToSet.Count;
            }

            // Example: StartOffset 0.5, Spacing 1.33 and NeededCount 3 give points at 0.5, 1.83
            // and 3.16 along normV from the zone start, and a point outside the start-to-end
            // bounds is skipped.
            XYZ offset = normV * placementData.StartOffset;
            Line bounds = LineUtils.NewLineBound(placementData.GeomericInfo.CrippleZoneStartPoint, placementData.GeomericInfo.CrippleZoneEndPoint);
            
            for (int i = 0; i < placementData.NeededCount; i++)
            {
                // An exception in a slot drops only that slot, and the loop goes on with the next.
                try
                {
                    if (i != 0)
                    {
                        offset += normV * placementData.Spacing;
                    }

                    XYZ pntToSet = placementData.GeomericInfo.CrippleZoneStartPoint.Add(offset);
                    // In stud-segment mode the i-th intersection point replaces the spaced point,
                    // so Spacing has no effect.
                    if (_useStudSegments)
                    {
                        pntToSet = pointsToSet[i];
                    }
                    
                    if (!PointUtils.IsPointInBoundLimits(pntToSet, bounds))
                    {
                        continue;
                    }

                    // The provider takes the point by ref and may move it, so the insert line is
                    // rebuilt from the point kept before the call to the provider's end point.
                    XYZ pntToSetCloned = pntToSet;
                    var lineData = _topCrippleLineProvider.GetTopCrippleInsertLineData(ref pntToSet);
                    // we do not interest if cripple line was changed in calculation
                    lineData.InsertLine = LineUtils.NewLineBound(pntToSetCloned, lineData.InsertLine.GetEndPoint(1)); 
                    
                    // The index is the loop slot i, so skipped or failed slots leave gaps in the
                    // indices of the result.
                    VerticalFrameSegment segment = new VerticalFrameSegment(lineData.InsertLine, i, FrameSide.Left);
                    segment.TopUID = lineData.TopUID;
                    segment.BottomUID = lineData.BottomUID;

                    if (lineData.DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes)
                    {
                        segment.TMP_TAG = "DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes";
                    }

                    result.Add(segment);
                }
                catch
                {

                }

            }

            return result;
        }

        /// <summary>
        /// Returns 0, with lastOffsetSegment 0, when fOpening is null or any step throws. Otherwise
        /// it takes the side offset plus the pass-through distance, minus the custom top trimmer
        /// block width, and adds half the width of the abutting element, which it also returns as
        /// lastOffsetSegment. Example: side offset 2.0, pass-through 0.25, block 0.125 and a top
        /// trimmer flange of 0.125 with no king beams give 2.1875 and 0.0625.
        /// </summary>
        public static double GetTopCrippleInitialOffset(FrameOpening fOpening, TotalFrame frame, Autodesk.Revit.DB.Document doc, FrameSide side, out double lastOffsetSegment)
        {
            lastOffsetSegment = 0;

            try
            {
                if (fOpening != null)
                {
                    double offset = 0;
                    Autodesk.Revit.DB.FamilyInstance hs;

                    bool hasTopKing = fOpening.TrimmerStudsManager.GetPassThroughDistanceTop(doc, out offset, out hs, GLOBAL_SETTINGS.StandartHeaderStudType, side);

                    var customManager = new CustomTopBottomTrimmerStudManager(fOpening.TopTrimmerStudsManager, 
                        fOpening.OpeningSettings.CustomTopTrimmerType, doc, frame);

                    double initOffset = fOpening.OpeningInfo.OffsetInfo.GetOffsetBySide(side) + offset
                        - customManager.GetBlockWidth(side, true);

                    var customKingStudManager = fOpening.GetCustomKingManager(doc, frame);

                    double lastSegments = 0;

                    // Top trimmers halve the last connectable flange, a top king with king beams
                    // halves the first king item dimension, and without a top king the GetB width
                    // of hs is halved; a top king without king beams adds nothing.
                    if (fOpening.HasTopTrimmers(side))
                    {
                        if (fOpening.HasKingBeams(side))
                        {
                            initOffset += customKingStudManager.GetAdditionalOffset(side);                         
                        }

                        lastSegments = customManager.GetLastConnectableElementFlange(side);
                        initOffset += lastSegments / 2;
                    }
                    else
                    {
                        if (hasTopKing)
                        {
                            if (fOpening.HasKingBeams(side))
                            {
                                initOffset += customKingStudManager.GetAdditionalOffset(side);
                                lastSegments = customKingStudManager.GetFirstItemDimension(side);
                                initOffset += lastSegments / 2;
                            }
                        }
                        else
                        {
                            lastSegments = FramingBeamUtils.GetB(hs);
                            initOffset += lastSegments / 2;
                        }
                    }

                    lastOffsetSegment = lastSegments / 2;

                    return initOffset;
                }
            }
            catch
            {
            }

            return 0;
        }

    }
}
