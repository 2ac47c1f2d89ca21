/*
 * Extends the top and bottom plate beams of one wall frame, and of the frame in the joined wall,
 * where the two walls meet at the core start or core end. Extend handles the top at both
 * connections first, then the bottom. For each connection it checks the join type and finds the
 * joined wall's frame in the matching layer. It then picks, for each plate row, the beam end
 * nearest the core end point and passes both beam sets to a V-join, L-join or free L-join
 * extender. After that it recalculates the joined frame's beam formulas. Each level catches its
 * own exceptions, so one failing connection does not stop the others.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Holds one frame and its connection data for a single Extend call; the static GetBeamsFor…
    /// and ValidateFor… helpers use none of its state.
    /// </summary>
    public class TopBottomExtender
    {
        /// <summary>
        /// Frame whose plates are extended at its core start and end; it is also the current frame
        /// in the V and L extender calls.
        /// </summary>
        private TotalFrame Frame { get; set; }

        /// <summary>
        /// Supplies the start and end join infos together with the matching core points that tell
        /// which beam ends to lengthen.
        /// </summary>
        private CoreConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Its NeededLayer selects the layer of the joined wall whose frame should meet this one;
        /// it is also passed to SpecialCase for the L-join test.
        /// </summary>
        private HostObjectProfileInLayer CurrentWallProfile { get; set; }

        public TopBottomExtender(TotalFrame frame, CoreConnectionInfo connectionInfo, HostObjectProfileInLayer wallsProfile)
        {
            Frame = frame;
            ConnectionInfo = connectionInfo;
            CurrentWallProfile = wallsProfile;
        }

        /// <summary>
        /// A connection is skipped when its info is null or the helper reports it as a 0 or 180
        /// degree connection.
        /// </summary>
        public void Extend()
        {
            try
            {
                // Frames in panel mode are not extended at all; the connecting frame is checked
                // for the same flag later.
                if (Frame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels == false)
                {
                    if (WallJoinInfo.IsZeroOr180DegreeConnection(ConnectionInfo.CoreStartInfo) == false)
                    {
                        ExtendTop(ConnectionInfo.CoreStartInfo, ConnectionInfo.CoreStart);
                    }

                    if (WallJoinInfo.IsZeroOr180DegreeConnection(ConnectionInfo.CoreEndInfo) == false)
                    {
                        ExtendTop(ConnectionInfo.CoreEndInfo, ConnectionInfo.CoreEnd);
                    }

                    // bottom

                    if (WallJoinInfo.IsZeroOr180DegreeConnection(ConnectionInfo.CoreStartInfo) == false)
                    {
                        // Bottoms are processed only after both tops, with the same start-then-end
                        // order and the same angle guard.
                        ExtendBottom(ConnectionInfo.CoreStartInfo, ConnectionInfo.CoreStart);
                    }

                    if (WallJoinInfo.IsZeroOr180DegreeConnection(ConnectionInfo.CoreEndInfo) == false)
                    {
                        ExtendBottom(ConnectionInfo.CoreEndInfo, ConnectionInfo.CoreEnd);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Resolves the joined wall and its frames for one connection, then extends the bottom
        /// plates against them; all failures end silently.
        /// </summary>
        private void ExtendBottom(WallJoinInfo connectionInfo, XYZ coreEndPoint)
        {
            try
            {
                if (connectionInfo == null) return;

                // Only connections whose join type is an L join and whose connection type is not
                // Free go on.
                if (IsJoiningTypeOfWallsAllowed(connectionInfo) && connectionInfo._connectionType != Extentions.BID.WallJoins.Enums.WallConnectionType.Free)
                {
                    // The one-argument overload requires at least two beams in every bottom plate
                    // block of the current frame, unlike the top path, whose default is one.
                    if (ValidateForExtendingBottom(Frame))
                    {
                        // Looks up the joined wall (_wall1) in the same layer as the current
                        // profile; if it has no such layer, nothing is extended.
                        var intersectingWallProfile = HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(connectionInfo._wall1, CurrentWallProfile.NeededLayer);
                        var intersectingLayer = intersectingWallProfile.GetCurrentLayer();
                        if (intersectingLayer != null)
                        {
                            var doc = connectionInfo._wall1.Document;
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(connectionInfo._wall1);
                            // not very smart, using coreEnd (takes last frame next to starting point) instead of ends of all frames from node
                            ExtendBottom(connectionInfo, coreEndPoint, intersectingLayer, doc, frames);
                            // hanlde special case, when wall joined at end and have two walls
                            if (connectionInfo._wall0JoinType.IsFJoin())
                            {
                                // With an F join a second wall can meet the same end; its frames
                                // are extended against the same intersecting layer and core end
                                // point.
                                var specialCaseWall = SpecialCase(doc, connectionInfo._wall0, connectionInfo._wall0End, connectionInfo._wall1, CurrentWallProfile);
                                if (specialCaseWall != null)
                                {
                                    frames = TotalFrameUtils.GetTotalFramesFromElement(specialCaseWall);
                                    ExtendBottom(connectionInfo, coreEndPoint, intersectingLayer, doc, frames);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches the joined wall's frame to the intersecting layer, picks the nearest bottom
        /// beams of both frames and applies the extender that fits _wall0JoinType.
        /// </summary>
        private void ExtendBottom(WallJoinInfo connectionInfo, XYZ coreEndPoint, CompoundStructureLayerInfo intersectingLayer, Document doc, List<TotalFrame> frames)
        {
            // frames can be null; then connectingFrame stays null and the method does nothing.
            var connectingFrame = frames?.Find(x => LayerComparer.IsEqual(doc, x.LayerInfo, intersectingLayer));

            if (connectingFrame != null)
            {
                // Unlike the top path, only the connecting frame's own beam count and parallelism
                // are checked here, with no elevation comparison between the two frames.
                if (ValidateForExtendingBottom(connectingFrame))
                {
                    if (!connectingFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels)
                    {
                        // Both frames use the same core end point, so each yields its beam ends
                        // nearest that point and the lengthen side (start or end) that those ends
                        // lie on.
                        var beamsForExtendingConnectingFrame = GetBeamsForExtendingBottom(connectingFrame, doc, out string connectingFrameBeamsExtenXStart, coreEndPoint);
                        var beamsForExtendingCurrentFrame = GetBeamsForExtendingBottom(Frame, doc, out string currentFrameBeamsExtendXStart, coreEndPoint);

                        // V joins also get both frames' bottom plate heights; L joins use ExtendL;
                        // any other join type falls back to ExtendLFree.
                        if (connectionInfo._wall0JoinType.IsVJoin())
                        {
                            var extenderV = new TopBottomVJoinExtender();
                            extenderV.ExtendV(connectionInfo,
                                      beamsForExtendingCurrentFrame, currentFrameBeamsExtendXStart,
                                      connectingFrameBeamsExtenXStart, beamsForExtendingConnectingFrame,
                                      PlateFrameExtensionUtils.GetBottom_Plate_h(Frame),
                                      PlateFrameExtensionUtils.GetBottom_Plate_h(connectingFrame), Frame, connectingFrame);
                        }
                        else if (connectionInfo._wall0JoinType.IsLJoin())
                        {
                            var extenderL = new TopBottomLJoinExtender();
                            extenderL.ExtendL(doc, beamsForExtendingCurrentFrame, currentFrameBeamsExtendXStart,
                                               connectingFrameBeamsExtenXStart, beamsForExtendingConnectingFrame,
                                               Frame, connectingFrame);
                        }
                        else
                        {
                            var extenderL = new TopBottomLJoinExtender();
                            extenderL.ExtendLFree(doc, beamsForExtendingCurrentFrame, currentFrameBeamsExtendXStart,
                                               connectingFrameBeamsExtenXStart, beamsForExtendingConnectingFrame,
                                               Frame, connectingFrame);
                        }

                        // Only the connecting frame's beams get their formulas recalculated here.
                        CalculateFormulasForConnectedFrame(beamsForExtendingConnectingFrame, connectingFrame);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens all rows of the connecting frame's extended beams and recalculates their
        /// formulas at both ends; an exception stops the remaining beams silently.
        /// </summary>
        private void CalculateFormulasForConnectedFrame(List<Tuple<int, List<FamilyInstance>>> beamsForExtendingConnectingFrame, TotalFrame connectingFrame)
        {
            try
            {
                beamsForExtendingConnectingFrame
                    .SelectMany(x => x.Item2)
                    .ForEachExt(plate => BeamAutoParameterFiller.AutoCalculateFormulas(plate, connectingFrame, CalculateFormulasForEnds.Both, false)); // not need need json, as json is not updated here yet
            }
            catch { }
        }

        /// <summary>
        /// Mirrors the bottom path for top plates, but puts the null check into the same condition
        /// as the join type test.
        /// </summary>
        private void ExtendTop(WallJoinInfo connectionInfo, XYZ coreEndPoint)
        {
            try
            {
                if (connectionInfo != null && IsJoiningTypeOfWallsAllowed(connectionInfo) && connectionInfo._connectionType != Extentions.BID.WallJoins.Enums.WallConnectionType.Free)
                {
                    // The one-argument overload defaults to a minimum of one beam per top plate
                    // block for the current frame.
                    if (ValidateForExtendingTop(Frame))
                    {
                        var intersectingWallProfile = HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(connectionInfo._wall1, CurrentWallProfile.NeededLayer);
                        var intersectingLayer = intersectingWallProfile.GetCurrentLayer();
                        if (intersectingLayer != null)
                        {
                            var doc = connectionInfo._wall1.Document;
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(connectionInfo._wall1);
                            ExtendTop(connectionInfo, coreEndPoint, intersectingLayer, doc, frames);
                            // hanlde special case, when wall joined at end and have two walls

                            if (connectionInfo._wall0JoinType.IsFJoin())
                            {
                                var specialCaseWall = SpecialCase(doc, connectionInfo._wall0, connectionInfo._wall0End, connectionInfo._wall1, CurrentWallProfile);
                                if (specialCaseWall != null)
                                {
                                    frames = TotalFrameUtils.GetTotalFramesFromElement(specialCaseWall);
                                    ExtendTop(connectionInfo, coreEndPoint, intersectingLayer, doc, frames);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks only at _wallJoinType; the separate _wall0JoinType is what later chooses between
        /// the V, L and free extenders.
        /// </summary>
        private static bool IsJoiningTypeOfWallsAllowed(WallJoinInfo connectionInfo)
        {
            return connectionInfo._wallJoinType.IsLJoin();
        }

        /// <summary>
        /// Top-plate counterpart of the inner bottom method; the two-frame validation below also
        /// covers a null connecting frame.
        /// </summary>
        private void ExtendTop(WallJoinInfo connectionInfo, XYZ coreEndPoint, CompoundStructureLayerInfo intersectingLayer, Document doc, List<TotalFrame> frames)
        {
            var connectingFrame = frames?.Find(x => LayerComparer.IsEqual(doc, x.LayerInfo, intersectingLayer));

            // Checks that neither frame uses panel mode, both have enough beams per block, and
            // both first top plate segments start at the same height within
            // SPLIT_TOPBOTTOM_TRESHOLD.
            if (ValidateForExtendingTop(Frame, connectingFrame))
            {
                var beamsForExtendingConnectingFrame = GetBeamsForExtendingTop(connectingFrame, doc, out string connectingFrameBeamsExtenXStart, coreEndPoint);
                var beamsForExtendingCurrentFrame = GetBeamsForExtendingTop(Frame, doc, out string currentFrameBeamsExtendXStart, coreEndPoint);

                // V joins receive both frames' top plate heights; the other branches match the
                // bottom path.
                if (connectionInfo._wall0JoinType.IsVJoin())
                {
                    var extenderV = new TopBottomVJoinExtender();
                    extenderV.ExtendV(connectionInfo,
                                      beamsForExtendingCurrentFrame, currentFrameBeamsExtendXStart,
                                      connectingFrameBeamsExtenXStart, beamsForExtendingConnectingFrame,
                                      PlateFrameExtensionUtils.GetTop_Plate_h(Frame),
                                      PlateFrameExtensionUtils.GetTop_Plate_h(connectingFrame), Frame, connectingFrame);
                }
                else if (connectionInfo._wall0JoinType.IsLJoin())
                {
                    var extenderL = new TopBottomLJoinExtender();
                    extenderL.ExtendL(doc, beamsForExtendingCurrentFrame, currentFrameBeamsExtendXStart,
                                           connectingFrameBeamsExtenXStart, beamsForExtendingConnectingFrame,
                                           Frame, connectingFrame);
                }
                else
                {
                    var extenderL = new TopBottomLJoinExtender();
                    extenderL.ExtendLFree(doc, beamsForExtendingCurrentFrame, currentFrameBeamsExtendXStart,
                                           connectingFrameBeamsExtenXStart, beamsForExtendingConnectingFrame,
                                           Frame, connectingFrame);
                }

                CalculateFormulasForConnectedFrame(beamsForExtendingConnectingFrame, connectingFrame);
            }
        }

        /// <summary>
        /// Searches for a second wall that meets the given wall end without an L-type join and is
        /// not dontTakeThis; returns the first such wall, or null when there is none or on any
        /// exception.
        /// </summary>
        private Wall SpecialCase(Document doc, Wall wall, int wallEndNr, Wall dontTakeThis, HostObjectProfileInLayer wall0Profile)
        {
            try
            {
                // The allowed offset widens the bounding-box search so that walls meeting at the
                // end are found.
                var offN = WallConnectionUtilities.GetAllowedOffset(wall);

                var nearWalls = WallConnectionUtilities.GetNearWallsByBbox(doc, wall, offN);

                foreach (var nearWall in nearWalls)
                {
                    // Skips non-wall elements and the wall itself.
                    if (nearWall is Wall nearWallT && nearWallT.Id != wall.Id)
                    {
                        bool valid = WallCoreConnectionUtilities.IsConnectionValidAgainstRules(wall, nearWallT);
                        if (valid)
                        {
                            var connectedByEnds = WallConnectionUtilities.ConnectingByEndsCallOnlyPrechecked(wall, nearWallT, out int wallEnd_0, out int wallEnd_1,
                                                                                                             out Extentions.BID.WallJoins.Enums.WallConnectionType connectionType,
                                                                                                             out Wall wall_0, out Wall wall_1,
                                                                                                             false); // has butt type joins

                            if (connectedByEnds)
                            {
                                // Only FirstEnd connections at the requested end (wallEnd_0 equal
                                // to wallEndNr) and with an angle other than 0 or 180 degrees can
                                // qualify.
                                if (connectionType == Extentions.BID.WallJoins.Enums.WallConnectionType.FirstEnd)
                                {
                                    if (wallEnd_0 == wallEndNr)
                                    {
                                        if (WallJoinInfo.IsZeroOr180DegreeConnection(wall, nearWallT, wallEnd_0, wallEnd_1) == false)
                                        {
                                            // A wall forming an L-type join at that end is
                                            // skipped, since the normal path already handles it.
                                            if (WallCoreConnectionUtilities.IsLTypeJoin(doc, wall, nearWallT, wallEnd_0, wall0Profile))
                                            {
                                                // L type joins
                                                continue;
                                            }
                                            else
                                            {
                                                // The already-processed wall is skipped but the
                                                // search goes on, so the next qualifying wall can
                                                // still be returned.
                                                if (nearWallT.Id != dontTakeThis.Id)
                                                {
                                                    return nearWallT;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Builds a plane through coreEndPoint from the frame's LeftToRight direction and returns,
        /// per top plate row, the beams whose ends lie nearest that plane; on failure it returns an
        /// empty list and an empty lengthenEnd.
        /// </summary>
        public static List<Tuple<int, List<FamilyInstance>>> GetBeamsForExtendingTop(TotalFrame frame, Document doc, out string lengthenEnd, XYZ coreEndPoint)
        {
            try
            {
                var framePlates = frame.GetTopProfileBeamsInRows(doc);
                Plane startPlane = PlaneUtils.NewPlane(frame.CommonWallFrameInfo.FrameV.LeftToRight, coreEndPoint);
                return GetBeamsForExtending(out lengthenEnd, startPlane, framePlates);
            }
            catch
            {

            }

            // This is reached only when an exception was caught, and tells callers that no side
            // was decided.
            lengthenEnd = string.Empty;
            return new List<Tuple<int, List<FamilyInstance>>>();
        }

        /// <summary>
        /// Bottom counterpart of GetBeamsForExtendingTop, reading the bottom profile beams in rows.
        /// </summary>
        public static List<Tuple<int, List<FamilyInstance>>> GetBeamsForExtendingBottom(TotalFrame connectingFrame, Document doc, out string lengthenEnd, XYZ coreEndPoint)
        {
            try
            {
                var framePlates = connectingFrame.GetBottomProfileBeamsInRows(doc);
                Plane startPlane = PlaneUtils.NewPlane(connectingFrame.CommonWallFrameInfo.FrameV.LeftToRight, coreEndPoint);
                return GetBeamsForExtending(out lengthenEnd, startPlane, framePlates);
            }
            catch
            {

            }

            lengthenEnd = string.Empty;
            return new List<Tuple<int, List<FamilyInstance>>>();
        }

        /// <summary>
        /// The beams arrive as tuples of a row key and lists of beam runs. Tuples that share a key
        /// are merged, and from each run the beam nearest the plane is kept. For example,
        /// (0,[[a,b]]), (1,[[c]]), (0,[[d]]) becomes (0,[nearest of a,b; d]) and (1,[c]).
        /// </summary>
        private static List<Tuple<int, List<FamilyInstance>>> GetBeamsForExtending(out string lenthenEnd, Plane startPlane, List<Tuple<int, List<List<FamilyInstance>>>> beamsForCope)
        {
            FamilyInstance startbeam;
            int beginEndIndex;
            List<Tuple<int, List<FamilyInstance>>> beamsForExtending;

            var groupped = new List<Tuple<int, List<List<FamilyInstance>>>>();
            // GroupBy keeps the order in which keys first appear, and the output row index is the
            // position in this merged list, not the original key.
            foreach (var group in beamsForCope.GroupBy(x => x.Item1))
            {
                groupped.Add(new Tuple<int, List<List<FamilyInstance>>>(group.Key, group.SelectMany(x => x.Item2).ToList()));
            }
            beamsForCope = groupped;

            // START is the default; only an index of 1 from the closest-end search switches the
            // result to END.
            lenthenEnd = GLOBAL_PARAMETERS.BEAM_LENGTHEN_START;
            startbeam = null;
            // The lengthen side is decided once from the single closest beam end among all rows
            // and then applies to every returned beam.
            beginEndIndex = DistanceToPlaneUtils.GetEndPointClosestToPlane(startPlane, beamsForCope.SelectMany(x => x.Item2.SelectMany(y => y)).ToList(), out startbeam);

            beamsForExtending = new List<Tuple<int, List<FamilyInstance>>>();
            // A row is added even when none of its runs gives a beam, so a row can have an empty
            // list.
            for (int rowIndex = 0; rowIndex < beamsForCope.Count; rowIndex++)
            {
                var beamTuple = new Tuple<int, List<FamilyInstance>>(rowIndex, new List<FamilyInstance>());
                foreach (var beamSubTuple in beamsForCope[rowIndex].Item2)
                {
                    FamilyInstance endBeam = null;
                    // Only the beam is used here; its index is ignored because the side was
                    // already chosen above.
                    DistanceToPlaneUtils.GetEndPointClosestToPlane(startPlane, beamSubTuple, out endBeam);

                    if (endBeam != null)
                    {
                        beamTuple.Item2.Add(endBeam);
                    }
                }
                beamsForExtending.Add(beamTuple);
            }

            // An index of -1 means the start side and keeps the default; any value other than -1
            // or 1 also keeps START.
            if (beginEndIndex == -1)
            {
                // side is start
            }
            else if (beginEndIndex == 1)
            {
                lenthenEnd = GLOBAL_PARAMETERS.BEAM_LENGTHEN_END;
            }

            return beamsForExtending;
        }

        /// <summary>
        /// Returns true only when both frames are non-null and not in panel mode, both pass the
        /// single-frame top check, and their first top plate segments start at the same Z within
        /// SPLIT_TOPBOTTOM_TRESHOLD. Any exception, such as First() on a frame with no segments,
        /// gives false.
        /// </summary>
        public static bool ValidateForExtendingTop(TotalFrame currentFrame, TotalFrame connectingFrame)
        {
            try
            {
                if (currentFrame != null && connectingFrame != null)
                {
                    if (currentFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels == false &&
                        connectingFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels == false)
                    {
                        // The current frame needs two beams per block unless
                        // SPLIT_WHEN_NON_MAIN_WALL_TB_1 lowers the minimum to one; the connecting
                        // frame always needs two.
                        int minTreshold = 2;
                        if (GLOBAL_SETTINGS.SPLIT_WHEN_NON_MAIN_WALL_TB_1)
                        {
                            minTreshold = 1;
                        }
                        if (ValidateForExtendingTop(currentFrame, minTreshold))
                        {
                            if (ValidateForExtendingTop(connectingFrame, 2))
                            {
                                // Only the start point of the first segment of each frame is
                                // compared, so frames whose later segments differ in height can
                                // still pass.
                                if (currentFrame.GetTopPlateSegments().First().ProfileCurve.GetStartPoint().Z.IsDoublesEqual(
                                    connectingFrame.GetTopPlateSegments().First().ProfileCurve.GetStartPoint().Z,
                                    GLOBAL_SETTINGS.SPLIT_TOPBOTTOM_TRESHOLD))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Every top plate segment must be parallel to the frame's LeftToRight direction and have a
        /// block definition with at least minPlateCount beams.
        /// </summary>
        public static bool ValidateForExtendingTop(TotalFrame connectingFrame, int minPlateCount = 1)
        {
            try
            {
                if (connectingFrame != null)
                {
                    var verticalDirection = connectingFrame.CommonWallFrameInfo.FrameV.LeftToRight;

                    // A missing setting, block or definition makes the comparison with null false.
                    // A frame with no top segments passes, because All is true on an empty
                    // sequence.
                    if (connectingFrame.GetTopPlateSegments().All(x => x.IsParallel(verticalDirection) &&
                                                                       PlateSegmentSeparateBlock.GetSegmentPlateSetting(x, connectingFrame, StudType.TopStud)?.Block?.Definition?.GetTotalBeamCount() >= minPlateCount))
                    {
                        return true;                        //all available for extending
                    }
                }
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Bottom counterpart of the two-frame top validation, comparing the first bottom plate
        /// segments and using the same thresholds.
        /// </summary>
        public static bool ValidateForExtendingBottom(TotalFrame currentFrame, TotalFrame connectingFrame)
        {
            try
            {
                if (currentFrame != null && connectingFrame != null)
                {
                    if (currentFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels == false &&
                        connectingFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels == false)
                    {
                        // Same minimums as the top check: two beams, or one for the current frame
                        // when the split setting is on.
                        int minTreshold = 2;
                        if (GLOBAL_SETTINGS.SPLIT_WHEN_NON_MAIN_WALL_TB_1)
                        {
                            minTreshold = 1;
                        }
                        if (ValidateForExtendingBottom(currentFrame, minTreshold))
                        {
                            if (ValidateForExtendingBottom(connectingFrame, 2))
                            {
                                // An empty bottom segment list makes First() throw, and the catch
                                // then returns false.
                                if (currentFrame.GetBottomPlateSegments(true).First().ProfileCurve.GetStartPoint().Z.IsDoublesEqual(
                                    connectingFrame.GetBottomPlateSegments(true).First().ProfileCurve.GetStartPoint().Z,
                                    GLOBAL_SETTINGS.SPLIT_TOPBOTTOM_TRESHOLD))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Its default minimum of two beams per bottom block is stricter than the top overload's
        /// default of one.
        /// </summary>
        public static bool ValidateForExtendingBottom(TotalFrame connectingFrame, int minPlateCount = 2)
        {
            try
            {
                if (connectingFrame != null)
                {
                    var verticalDirection = connectingFrame.CommonWallFrameInfo.FrameV.LeftToRight;

                    // A null block chain fails the check, and an empty segment list passes it, as
                    // in the top overload.
                    if (connectingFrame.GetBottomPlateSegments(true).All(x => x.IsParallel(verticalDirection) &&
                                                                              PlateSegmentSeparateBlock.GetSegmentPlateSetting(x, connectingFrame, StudType.BottomStud)?.Block?.Definition?.GetTotalBeamCount() >= minPlateCount))
                    {
                        return true;                        //all available for extending
                    }
                }
            }
            catch
            {

            }

            return false;
        }
    }
}
