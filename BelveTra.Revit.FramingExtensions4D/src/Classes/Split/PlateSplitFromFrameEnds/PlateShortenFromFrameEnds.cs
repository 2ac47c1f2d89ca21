/*
 * Holds the settings for each plate item at a frame end, and writes plate end shortening or
 * lengthening onto framing beams. FrameJoinSplitData carries one plate item's settings and can
 * copy them onto a beam. PlateShortenFromFrameEnds takes one frame end and works on top plate,
 * bottom plate, top cover and bottom pad. It first handles items set to shorten at a stud, then
 * gives the remaining items a plain lengthen. Both passes find the plate segment nearest a plane
 * through the end's start point and bind that segment's custom connection rows to beams by plate
 * number. They then write the start lengthen parameter at a left end or the end one at a right
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds
{
    /// <summary>
    /// One plate item's frame-end settings; the passes below match each item to a custom connection
    /// row by its index in PlateSplitData.
    /// </summary>
    public class FrameJoinSplitData
    {
        /// <summary>
        /// Written as is by the lengthen pass, and added to the stud offset and connected layer
        /// width by the shorten pass.
        /// </summary>
        public double LengthenDistance { get; set; }

        /// <summary>
        /// One-based index into the verticals ordered from the frame end; 0 means no stud, which
        /// makes both Has...StudNumber checks false.
        /// </summary>
        public int SplitAtStudPossition { get; set; }
         
        public bool BuildInPlace { get; set; }
        
        public bool ConnectToLinkedWall { get; set; }

        private bool _cutEndByConnectionAngle = true;
        public bool CutEndByConnectionAngle 
        { 
            get
            {
                return true; // has to be always true
            }
            set
            {
                _cutEndByConnectionAngle = value;
            }
        }

        public LengthenShortenByConnectedLayerWidth LengthenShortenByConnectedLayer{ get; set; }


        public SplitMode SplitType { get; set; } = SplitMode.Shorten;

        public FrameJoinSplitData()
        {
        }

        /// <summary>
        /// Writes LengthenDistance on the end opposite the split: a split at the beam's start sets
        /// the end lengthen parameter, otherwise the start one. Exceptions are caught and ignored,
        /// so any value already written before a failure stays.
        /// </summary>
        public void SetToElement(Element beam, bool beamStartIsSplit)
        {
            try
            {
                BeamCreator.SetBuildInPlace(beam, BuildInPlace);
                BeamCreator.SetLinkToConnectedWall(beam, ConnectToLinkedWall);

                if (beamStartIsSplit)
                {
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName(), LengthenDistance);
                }
                else
                {
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName(), LengthenDistance);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the defaults of a fresh instance (no build in place, no wall link, zero
        /// lengthen), then lets the segment's own settings override the start and end lengthen
        /// values one by one; a missing setting keeps 0.
        /// </summary>
        public static void SetDefaultValues(Element beam, ProfileSegment segment)
        {
            FrameJoinSplitData d = new FrameJoinSplitData();

            BeamCreator.SetBuildInPlace(beam, d.BuildInPlace);
            BeamCreator.SetLinkToConnectedWall(beam, d.ConnectToLinkedWall);

            double valueEnd = d.LengthenDistance;
            double valueStart = d.LengthenDistance;

            if (segment != null && segment.AdditionalSettings != null)
            {
                if (segment.GetSetting(GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName(), out double v1))
                {
                    valueStart = v1;
                }
                if (segment.GetSetting(GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName(), out double v2))
                {
                    valueEnd = v2;
                }
            }

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName(), valueEnd);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName(), valueStart);
        }

        /// <summary>
        /// True only in split mode with a stud chosen; PlateSplitFromFrameEnds makes split records
        /// from such items.
        /// </summary>
        public bool HasSplitAndValidStudNumber()
        {
            return SplitAtStudPossition != 0 && SplitType == SplitMode.Split;
        }

        /// <summary>
        /// Sorts items between the two passes: the shorten pass takes items where this is true and
        /// the lengthen pass only items where it is false.
        /// </summary>
        public bool HasShortenAndValidStudNumber()
        {
            return SplitAtStudPossition != 0 && SplitType == SplitMode.Shorten;
        }

        public bool LengthenIsZero()
        {
            return DoubleUtilities.IsZero(LengthenDistance);
        }
    }

    public class PlateShortenFromFrameEnds
    {
        private readonly WallFramingManager _frameManager;
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        /// <summary>
        /// Created by the shorten pass before the inner shorten method reads it, so the frame width
        /// is computed once, on the first stud distance check.
        /// </summary>
        private Lazy<double> _frameWidth;

        public PlateShortenFromFrameEnds(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _frame = _frameManager.Frame;
            _doc = _frameManager.FrameHost.Document;
        }

        /// <summary>
        /// Runs the shorten pass for items bound to a stud, then the lengthen pass for the other
        /// items of all four plate kinds; HasShortenAndValidStudNumber keeps the two passes on
        /// separate items.
        /// </summary>
        public void UpdatePlateShortenParameterOrLengthenFromWallEnd(EndFrameSegment frameEnd)
        {
            UpdatePlateShortenParameterFromWallEnd(frameEnd);

            UpdatePlateLengthenDistanceParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.TopPlate, StudType.TopStud);
            UpdatePlateLengthenDistanceParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPlate, StudType.BottomStud);

            UpdatePlateLengthenDistanceParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.TopCover, StudType.TopCover);
            UpdatePlateLengthenDistanceParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPad, StudType.BottomPad);
        }

        private void UpdatePlateShortenParameterFromWallEnd(EndFrameSegment frameEnd)
        {
            try
            {
                // Skips all work, including the vertical lookup, when no plate kind has an active
                // shorten.
                if (frameEnd.ConnectionConfig.PlatesSplitInfo.HasAnyActiveShorten())
                {
                    _frameWidth = new Lazy<double>(() => TotalFrameUtils.GetFrameWidth(_doc, _frameManager.Frame.SideSegments, _frameManager.FrameHostProfile, _frameManager.Frame));

                    List<LineBeamAndSegmentUID> frameVerticals = TotalFrameUtils.GetFrameVerticalsForSplitPurposes(_frameManager.Frame, _doc);

                    // Ordering points from this end into the frame, left to right at the left end
                    // and reversed at the right end, so stud positions count inward from this end.
                    XYZ direction = _frameManager.DatumPlane.LeftToRight;

                    if (frameEnd.Side == Frame.FrameSide.Right)
                    {
                        direction = _frameManager.DatumPlane.LeftToRight.Negate();
                    }

                    // Left-end choices: start lengthen parameter, beam end point 0 for the offset,
                    // and start data on the beam; a right end swaps all three.
                    string parameterName = GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName();
                    int endPoint = 0;
                    XYZ shortenFromVector = _frame.CommonWallFrameInfo.FrameV.LeftToRight;
                    bool setStartData = true;

                    if (frameEnd.Side == Frame.FrameSide.Right)
                    {
                        parameterName = GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName();
                        endPoint = 1;

                        shortenFromVector = _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate();
                        setStartData = false;
                    }

                    List<LineBeamAndSegmentUID> map = PlateSplitFromFrameEnds.OrderVerticals(frameVerticals, frameEnd.ProfileCurve.GetStartPoint(), direction);

                    // Plane through the end's start point facing along the frame; it picks both
                    // the nearest plate segment and the beams near this end.
                    Plane endSidePlane = PlaneUtils.NewPlane(shortenFromVector, frameEnd.ProfileCurve.GetStartPoint());

                    if (frameEnd.ConnectionConfig.PlatesSplitInfo.TopPlate.HasActiveShorten())
                    {
                        UpdatePlateShortenParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.TopPlate, StudType.TopStud, map, endSidePlane, parameterName, endPoint, setStartData);
                    }
                    if (frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPlate.HasActiveShorten())
                    {
                        UpdatePlateShortenParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPlate, StudType.BottomStud, map, endSidePlane, parameterName, endPoint, setStartData);
                    }

                    if (frameEnd.ConnectionConfig.PlatesSplitInfo.TopCover.HasActiveShorten())
                    {
                        UpdatePlateShortenParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.TopCover, StudType.TopCover, map, endSidePlane, parameterName, endPoint, setStartData);
                    }
                    if (frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPad.HasActiveShorten())
                    {
                        UpdatePlateShortenParameterFromWallEnd(frameEnd, frameEnd.ConnectionConfig.PlatesSplitInfo.BottomPad, StudType.BottomPad, map, endSidePlane, parameterName, endPoint, setStartData);
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Shortens each beam of a plate row back to its chosen stud and links that beam end to the
        /// stud. Exceptions stop the loop quietly, leaving any rows already done as they are.
        /// </summary>
        private void UpdatePlateShortenParameterFromWallEnd(EndFrameSegment frameEnd, PlateSplitShortenSettings plateSettings, StudType plateType,
            List<LineBeamAndSegmentUID> map, Plane sidePlane, string parameterName, int endPoint, bool setStartData)
        {
            try
            {
                // For a V-join that isn't mitered, SetParameterValue is passed an empty name,
                // while the stud start or end data below is still set.
                if (frameEnd.VJoinData?.IsVJoinAndNonMittered() == true)
                {
                    parameterName = string.Empty;
                }

                // Rows of the nearest plate segment's custom connection, each with a plate number
                // and its beams; empty when there is no custom block.
                List<PlateNumberAndItem<List<FramingBeam>>> customGridBeams = GetClosestSegmentCustomConnectionDataGridRowToFramingBeams(plateType, sidePlane);

                if (customGridBeams?.Any() == true)
                {
                    // Counts every item, skipped or not, so item n of PlateSplitData matches the
                    // row with PlateNumber n; unlike the split class, joined plates aren't
                    // expanded here.
                    int plateItemNumber = 0;
                    foreach (FrameJoinSplitData splitPlateData in plateSettings.PlateSplitData)
                    {
                        if (splitPlateData.HasShortenAndValidStudNumber())
                        {
                            // Example: SplitAtStudPossition 3 reads map[2] and needs at least
                            // three verticals; a shorter map skips the item.
                            if (map.Count() > splitPlateData.SplitAtStudPossition - 1)
                            {
                                Line studSplittingLine = map[splitPlateData.SplitAtStudPossition - 1].SegmentLine;
                                FamilyInstance splittingStud = map[splitPlateData.SplitAtStudPossition - 1].SegmentBeam;

                                // Drops studs at or beyond half the frame width from this end, so
                                // an item can't reach into the half nearer the other end.
                                if (PlateSplitFromFrameEnds.IsValidSplitAtStudDistance(frameEnd, studSplittingLine, _frameWidth.Value, _frameManager.DatumPlane.LeftToRight))
                                {
                                    PlateNumberAndItem<List<FramingBeam>> custonRow = customGridBeams.Find(x => x.PlateNumber == plateItemNumber);

                                    if (custonRow != null)
                                    {
                                        List<Element> closestBeams = ProfileSegmentUtils.GetBeamsClosestToPlaneAndRemaining(sidePlane, custonRow.Item, _doc);

                                        // Written value is the offset back to the stud plus
                                        // LengthenDistance plus any connected layer width.
                                        // Example: a distance of 0.8 gives an offset of -0.8; with
                                        // LengthenDistance 0.1 and no layer, -0.7 is written.
                                        closestBeams.ForEach(x => FramingParameterUtils.SetParameterValue(x, parameterName, CalculateShortenOffset(x, studSplittingLine, endPoint) +
                                        splitPlateData.LengthenDistance + GetAdditionalConnectedLayerLengthen(frameEnd, splitPlateData)));

                                        // Links the shortened end to the splitting stud: start
                                        // data at a left end, end data at a right end.
                                        if (setStartData)
                                        {
                                            closestBeams.ForEach(x => BeamCreator.SetStartData(x, splittingStud, true, false, false, false, false, true));
                                        }
                                        else
                                        {
                                            closestBeams.ForEach(x => BeamCreator.SetEndData(x, splittingStud, true, false, false, false, false));
                                        }
                                    }
                                }
                            }
                        }
                        plateItemNumber++;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gives plate items not shortened at a stud a lengthen of LengthenDistance plus any
        /// connected layer width at this end. An end with a non-mitered V-join is left untouched.
        /// Unlike the shorten pass, no stud offset is added and no frame verticals are read.
        /// </summary>
        private void UpdatePlateLengthenDistanceParameterFromWallEnd(EndFrameSegment frameEnd, PlateSplitShortenSettings plateSettings, StudType plateType)
        {
            try
            {
                if (frameEnd.VJoinData?.IsVJoinAndNonMittered() == true)
                {
                    return;
                }

                // Same side choice as the shorten pass: start parameter and left-to-right plane at
                // a left end, end parameter and reversed plane at a right end.
                var parameterName = GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName();

                XYZ lenghtenVector = _frame.CommonWallFrameInfo.FrameV.LeftToRight;

                if (frameEnd.Side == Frame.FrameSide.Right)
                {
                    lenghtenVector = _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate();
                    parameterName = GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName();
                }

                Plane lengthenPlane = PlaneUtils.NewPlane(lenghtenVector, frameEnd.ProfileCurve.GetStartPoint());

                List<PlateNumberAndItem<List<FramingBeam>>> customGridBeams = 
                    GetClosestSegmentCustomConnectionDataGridRowToFramingBeams(plateType, lengthenPlane);

                if (customGridBeams?.Any() == true)
                {
                    // Counts every item, so the item index lines up with the row plate numbers as
                    // in the shorten pass.
                    int plateItemNumber = 0;
                    foreach (FrameJoinSplitData splitPlateData in plateSettings.PlateSplitData)
                    {
                        if (!splitPlateData.HasShortenAndValidStudNumber())
                        {
                            PlateNumberAndItem<List<FramingBeam>> custonRow = customGridBeams.Find(x => x.PlateNumber == plateItemNumber);
                            
                            if (custonRow != null)
                            {
                                List<Element> closestBeams = ProfileSegmentUtils.GetBeamsClosestToPlaneAndRemaining(lengthenPlane, custonRow.Item, _doc);

                                closestBeams.ForEach(x => FramingParameterUtils.SetParameterValue(x, parameterName, 
                                    splitPlateData.LengthenDistance + GetAdditionalConnectedLayerLengthen(frameEnd, splitPlateData)));
                            }
                        }
                        plateItemNumber++;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the connecting wall's current layer width, negated for Shorten. It returns 0
        /// when the host isn't a wall, the setting is zero, no wall connects at this end, or a step
        /// throws. Example: a layer of 0.25 gives +0.25 for lengthen and -0.25 for shorten.
        /// </summary>
        private double GetAdditionalConnectedLayerLengthen(EndFrameSegment frameEnd, FrameJoinSplitData splitPlateData)
        {
            double add = 0;
            try
            {
                if (_frameManager.FrameHost.ParentHost is Wall && splitPlateData.LengthenShortenByConnectedLayer != 0)
                {
                    Wall wall = _frameManager.FrameHost.ParentHost as Wall;

                    var wallEnd = frameEnd.GetWallEnd(wall);

                    // Only outputWall is used from this call; the returned vector is ignored.
                    WallConnectionUtilities.GetVectorOfConnectingWall(wall, wallEnd,
                        0.03, out var outputWall);

                    if (outputWall != null)
                    {
                        _frameManager.FrameHostProfile.GetCurrentLayerCurve(outputWall, out add);

                        if (splitPlateData.LengthenShortenByConnectedLayer == LengthenShortenByConnectedLayerWidth.Shorten)
                        {
                            add = -add; // reversed Shorten by descision 14.07.22 multi layer problem
                        }
                    }
                }
            }
            catch
            { 
            }

            return add;
        }

        /// <summary>
        /// Merges rows bound to the segment's beams with rows bound to its uncut segment's beams,
        /// keyed by plate number. Matching rows get the uncut beams appended and new numbers are
        /// added. Returns an empty list when no segment or block is found or a step throws.
        /// </summary>
        private List<PlateNumberAndItem<List<FramingBeam>>> GetClosestSegmentCustomConnectionDataGridRowToFramingBeams(StudType plateType, Plane sidePlane)
        {
            List<PlateNumberAndItem<List<FramingBeam>>> result = new List<PlateNumberAndItem<List<FramingBeam>>>();

            try
            {
                ProfileSegment segment = GetClosestSegment(plateType, sidePlane);

                CustomConnectionBase customConnection = segment != null ? PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, _frame, plateType)?.Block : null;

                if (customConnection != null)
                {
                    result = CustomJoinToBeamsBinder.BindDataGridRowsToFramingBeams(segment.ProfileCurve?.FramingBeamsMngr?.FramingBeams, customConnection, _doc);

                    List<PlateNumberAndItem<List<FramingBeam>>> segmentUncutPlateNumberAndFramingBeams =
                        CustomJoinToBeamsBinder.BindDataGridRowsToFramingBeams(segment.UnCutSegment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams, customConnection, _doc);

                    foreach (PlateNumberAndItem<List<FramingBeam>> uncut in segmentUncutPlateNumberAndFramingBeams)
                    {
                        PlateNumberAndItem<List<FramingBeam>> nt = result.Find(x => x.PlateNumber == uncut.PlateNumber);

                        if (nt != null)
                        {
                            // Appends into the list held by the first binding's row, changing that
                            // row in place.
                            nt.Item.AddRange(uncut.Item);
                        }
                        else
                        {
                            result.Add(uncut);
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Searches the left and right groups of the given plate kind for the segment nearest the
        /// plane; any other StudType returns null, which yields no rows.
        /// </summary>
        private ProfileSegment GetClosestSegment(StudType plateType, Plane sidePlane)
        {
            ProfileSegment segment = null;

            if (plateType == StudType.BottomStud)
            {
                LeftProfileSegmentGroup<BottomProfileSegment> bottomLeft = _frame.BottomLeftProfileSegmentGroup;
                RightProfileSegmentGroup<BottomProfileSegment> bottomRight = _frame.BottomRightProfileSegmentGroup;

                segment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, bottomLeft.Segments, bottomRight.Segments);
            }
            else if (plateType == StudType.TopStud)
            {
                LeftProfileSegmentGroup<TopProfileSegment> topLeft = _frame.TopLeftProfileSegmentGroup;
                RightProfileSegmentGroup<TopProfileSegment> topRight = _frame.TopRightProfileSegmentGroup;

                segment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, topLeft.Segments, topRight.Segments);
            }
            else if (plateType == StudType.TopCover)
            {
                segment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, _frame.TopCover.LeftSegmentGroup.Segments, _frame.TopCover.RightSegmentGroup.Segments);
            }
            else if (plateType == StudType.BottomPad)
            {
                segment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, _frame.BottomPad.LeftSegmentGroup.Segments, _frame.BottomPad.RightSegmentGroup.Segments);
            }

            return segment;
        }

        /// <summary>
        /// Distance along the frame's left-to-right direction between the beam's chosen end point
        /// (0 at a left end, 1 at a right end) and the stud line's start point, then negated; 0 if
        /// anything throws.
        /// </summary>
        private double CalculateShortenOffset(Element x, Line studSplittingLine, int endPoint)
        {
            double offset = 0;

            try
            {
                offset = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(x), endPoint).GetDistance(CurveUtils.GetEndPoint(studSplittingLine, 0), _frame.CommonWallFrameInfo.FrameV.LeftToRight, 0);
                offset = -offset;
            }
            catch
            {
            }

            return offset;
        }
    }
}
