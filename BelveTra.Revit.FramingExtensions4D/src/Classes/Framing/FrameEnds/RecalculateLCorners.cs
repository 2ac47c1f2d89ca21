/*
 * Adjusts a wall frame's first and last stud spacing to account for the outer sheathing at L and
 * FLE corner joins. RecalculateLExternalJoinFreeSpacing reads the join type at each core end. It
 * then walks outward from the framed layer to the first sheathing layer that has a stored
 * configuration. From that layer's part extension and the widths it passed, it builds a
 * FrameEndPreviousSheathingState for each corner end. It adds back the distance saved by the
 * previous run on that end segment, subtracts the new one, and stores the new state on the
 * segment, so repeated calls do not pile up offsets. IsRecalculateLCornersEnabled is the static
 * gate for whether the tool applies to a frame.
 */
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds
{
    public class RecalculateLCorners
    {
        private readonly WallFramingManager _framingManager;
        private readonly TotalFrame _frame;

        public RecalculateLCorners(WallFramingManager framingManager)
        {
            _framingManager = framingManager;
            // A null manager leaves both fields null. RecalculateLExternalJoinFreeSpacing then
            // throws inside its outer try and returns false.
            _frame = _framingManager?.Frame;
        }

        /// <summary>
        /// Returns true only when a configured sheathing layer was found and the end of the wall is
        /// an L or FLE join, because success is set only in the end branches. Any exception is
        /// swallowed, keeping whatever success value and frame changes were already made.
        /// </summary>
        public bool RecalculateLExternalJoinFreeSpacing()
        {
            bool success = false;

            try
            {
                if (_framingManager.WallConnectionInfo != null)
                {
                    double profileWidth = _framingManager.FrameHostProfile.GetCurrentLayerWidth();
                    bool woodConfig = _frame.GetConfigurationType() == Config.ConfigurationType.Wood;

                    // FLE is the 90-degree case and L is separate. Both count as a corner, but
                    // they select different PartExtension settings below.
                    bool startIsL = _framingManager.WallConnectionInfo.CoreStartInfo._wall0JoinType == WallJoinType.L;
                    bool endIsL = _framingManager.WallConnectionInfo.CoreEndInfo._wall0JoinType == WallJoinType.L;
                    bool startIs90Degree = _framingManager.WallConnectionInfo.CoreStartInfo._wall0JoinType == WallJoinType.FLE;
                    bool endIs90Degree = _framingManager.WallConnectionInfo.CoreEndInfo._wall0JoinType == WallJoinType.FLE;
                    bool startIsCorner = startIs90Degree || startIsL;
                    bool endIsCorner = endIs90Degree || endIsL;
                    bool eitherEndIsCorner = startIs90Degree || endIs90Degree || startIsL || endIsL;
                    bool bothCorner = startIsCorner && endIsCorner;
                    // Both gaps get corner logic when a corner meets SpacingType.Both, when both
                    // ends are corners, or when the frame is already FreeBoth. Otherwise a single
                    // corner only shifts the common Spacing.
                    bool proccedWithCornerLogic = (eitherEndIsCorner && _frame.CommonWallFrameInfo.StudSpacingType == Config.SpacingType.Both) || bothCorner || _frame.CommonWallFrameInfo.StudSpacingType == Config.SpacingType.FreeBoth;

                    double startOffset = 0;
                    double endOffset = 0;
                    double sheathigHostProfileWidth = 0;

                    // Clearing the saved state on a non-corner end means that a later corner
                    // recalculation there has no previous offset to add back.
                    if (!startIsCorner)
                    {
                        _frame.GetLeftEndFrameSegment().PreviousSheathingState = null;
                    }

                    if (!endIsCorner)
                    {
                        _frame.GetRightEndFrameSegment().PreviousSheathingState = null;
                    }

                    bool fillLayerConfigFound = false;

                    // Sums the widths of non-sheathing layers passed before the first sheathing
                    // layer. This sum is later added to the FLE core width.
                    double sumDistanceToConnectionPaerFirstFillLayer = 0;

                    if (eitherEndIsCorner)
                    {
                        //find all hostobject links. Find first sheathing after connection layer to fill
                        bool atLeastOneLayer = true;
                        try
                        {
                            var hostObjectInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(
                            _framingManager.FrameHost.ParentHost.GetHostObjectType(),
                            null);

                            var allLayers = _framingManager.FrameHost.ParentHost.GetAllLayers();
                            //find main layer index
                            int mainLayerIndex = allLayers.FindIndex(x => LayerComparer.IsEqual(_framingManager.FrameHost.Document, _frame.LayerInfo, x));

                            // Layers are visited at decreasing indices, starting at mainLayerIndex
                            // - 1 and moving one layer per pass.
                            int counter = 1;  //1 for counting after
                            do
                            {
                                var layerVM = hostObjectInfo.LayerInfo.Find(layer => LayerComparer.IsEqual(_framingManager.FrameHost.Document, layer, allLayers[mainLayerIndex - counter]));
                                // Only a layer whose matched view model is sheathing ends the
                                // walk. A layer with no matching view model is counted as
                                // non-sheathing distance.
                                if (layerVM != null && layerVM.FramingLayerType.IsSheathing())
                                {
                                    var layer = Forms.PartConfiguration.VM.PartConfiguration.PartOrSheathingConfigurationVmRepository<SheathingConfigurationVM>.GetRepository().GetConfiguration(layerVM);
                                    // A sheathing layer without a stored configuration still stops
                                    // the loop, but it leaves both offsets at zero and
                                    // fillLayerConfigFound false.
                                    if (layer != null)
                                    {
                                        fillLayerConfigFound = true;
                                        // Each corner end takes PartExtension from the
                                        // butt-connection settings for FLE, or from the
                                        // L-connection settings for L.
                                        if (startIs90Degree)
                                        {
                                            startOffset = layer.LConnectionSettings.OuterCornerOuterSheatingSettings.ButtConnectionFirstLayerSettings.PartExtension;
                                        }
                                        if (endIs90Degree)
                                        {
                                            endOffset = layer.LConnectionSettings.OuterCornerOuterSheatingSettings.ButtConnectionFirstLayerSettings.PartExtension;
                                            success = true;
                                        }
                                        if (startIsL)
                                        {
                                            startOffset = layer.LConnectionSettings.OuterCornerOuterSheatingSettings.LConnectionFirstLayerSettings.PartExtension;
                                        }
                                        if (endIsL)
                                        {
                                            endOffset = layer.LConnectionSettings.OuterCornerOuterSheatingSettings.LConnectionFirstLayerSettings.PartExtension;
                                            success = true;
                                        }
                                    }
                                }
                                else
                                {
                                    sumDistanceToConnectionPaerFirstFillLayer += allLayers[mainLayerIndex - counter].Layer.Width;
                                }
                                // Every visited layer, the sheathing one included, counts here.
                                // For example, passing a 15 mm layer and then reaching 12 mm
                                // sheathing gives 27 here and 15 in the non-sheathing sum.
                                sheathigHostProfileWidth += allLayers[mainLayerIndex - counter].Layer.Width;
                                counter++;

                                if (layerVM != null && layerVM.FramingLayerType.IsSheathing())
                                {
                                    break;
                                }
                            } while (atLeastOneLayer && !(mainLayerIndex - counter < 0));

                            // Without a configured sheathing layer, the partial widths are
                            // discarded, and the whole adjustment block below is skipped.
                            if (!fillLayerConfigFound)
                            {
                                sheathigHostProfileWidth = 0;
                                sumDistanceToConnectionPaerFirstFillLayer = 0;
                            }
                        }
                        catch { }
                    }

                    if (fillLayerConfigFound)
                    {
                        double startFillWoodSheathigHostWidth = 0, endFillWoodSheathigHostWidth = 0;
                        // The "ste" variables hold the states built in this run. The "LaterSte"
                        // variables hold the states saved on the end segments by the previous run.
                        FrameEndPreviousSheathingState prevStartste = null, prevEndste = null, prevStartLaterSte = null, prevEndLaterSte = null;
                        if (startIsCorner)
                        {
                            bool recalculateStartDGL1 = true;
                            double wallCoreWidth = 0;
                            if (startIs90Degree)
                            {
                                // For FLE the core width comes from the other wall (_wall1).
                                // Non-wood configurations replace it with the current layer width
                                // of this frame's profile.
                                HostObjectProfileUtilities.GetCoreLayerCurve((Autodesk.Revit.DB.HostObject)_framingManager.WallConnectionInfo.CoreStartInfo._wall1, out wallCoreWidth);

                                if (!woodConfig)
                                {
                                    wallCoreWidth = profileWidth;
                                }
                                // The non-sheathing layers passed during the walk widen the core.
                                // For example, a 0.4 core plus 0.1 of passed layers gives 0.5.
                                wallCoreWidth = wallCoreWidth + sumDistanceToConnectionPaerFirstFillLayer;
                                // For a butt connection, the fill width is the 2D distance from
                                // the wall0 location-curve end to RealCoreStart, minus half the
                                // widened core width. For example, 0.8 - 0.5 / 2 = 0.55. DGL1
                                // recalculation is then switched off for this state.
                                if (_framingManager.WallConnectionInfo.CoreStartInfo._connectionType == BelveTra.Revit.Extentions.BID.WallJoins.Enums.WallConnectionType.Butt)
                                {
                                    startFillWoodSheathigHostWidth =
                                        PointUtils.Get2DDistance(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve((Autodesk.Revit.DB.Element)_framingManager.WallConnectionInfo.CoreStartInfo._wall0), _framingManager.WallConnectionInfo.CoreStartInfo._wall0End), _framingManager.WallConnectionInfo.RealCoreStart) - wallCoreWidth / 2;
                                    recalculateStartDGL1 = false;
                                }
                            }
                            else
                            {
                                // For an L join, the core width is the full width walked up to and
                                // including the sheathing layer.
                                wallCoreWidth = sheathigHostProfileWidth;
                            }

                            //save start values

                            try
                            {
                                // Read before the new state is stored at the end of the method, so
                                // that its distance can be added back below.
                                prevStartLaterSte = _frame.GetLeftEndFrameSegment().PreviousSheathingState;
                            }
                            catch { }

                            // The state also captures the frame's left side offset. Its
                            // GetDistanceFromWallEndToSheetEnd is what shifts the spacing values
                            // below.
                            prevStartste = new FrameEndPreviousSheathingState(startOffset,
                                    wallCoreWidth,
                                    _frame.GetSideOffset(FrameSide.Left),
                                    startFillWoodSheathigHostWidth,
                                    recalculateStartDGL1
                                    );
                        }
                        if (endIsCorner)
                        {
                            bool recalculateEndDGL1 = true;
                            double wallCoreWidth = 0;
                            if (endIs90Degree)
                            {
                                // This is the same derivation as at the start end, using the end
                                // join, RealCoreEnd and the right side offset.
                                HostObjectProfileUtilities.GetCoreLayerCurve((Autodesk.Revit.DB.HostObject)_framingManager.WallConnectionInfo.CoreEndInfo._wall1, out wallCoreWidth);
                                if (!woodConfig)
                                {
                                    wallCoreWidth = profileWidth;
                                }
                                wallCoreWidth = wallCoreWidth + sumDistanceToConnectionPaerFirstFillLayer;
                                if (_framingManager.WallConnectionInfo.CoreEndInfo._connectionType == BelveTra.Revit.Extentions.BID.WallJoins.Enums.WallConnectionType.Butt)
                                {
                                    endFillWoodSheathigHostWidth =
                                        PointUtils.Get2DDistance(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve((Autodesk.Revit.DB.Element)_framingManager.WallConnectionInfo.CoreEndInfo._wall0), _framingManager.WallConnectionInfo.CoreEndInfo._wall0End), _framingManager.WallConnectionInfo.RealCoreEnd) - wallCoreWidth / 2;
                                    recalculateEndDGL1 = false;
                                }
                            }
                            else
                            {
                                wallCoreWidth = sheathigHostProfileWidth;
                            }
                            try
                            {
                                // Previous end state, read before it is overwritten so that its
                                // distance can be undone.
                                prevEndLaterSte = _frame.GetRightEndFrameSegment().PreviousSheathingState;
                            }
                            catch { }
                            prevEndste = new FrameEndPreviousSheathingState(endOffset,
                                    wallCoreWidth,
                                    _frame.GetSideOffset(FrameSide.Right),
                                    endFillWoodSheathigHostWidth,
                                    recalculateEndDGL1
                                    );

                            //save end value
                        }

                        if (proccedWithCornerLogic)
                        {
                            // setFreeBoth is true only when the type was not FreeBoth before. In
                            // that case each gap is reset from the common Spacing instead of its
                            // current value.
                            bool setFreeBoth = AssignStudSpacingType(_frame, Config.SpacingType.FreeBoth);

                            if (startIsCorner)
                            {
                                //calcutale dgl1
                                double dgl1 = _frame.CommonWallFrameInfo.DGL1;
                                if (setFreeBoth)
                                {
                                    dgl1 = _frame.CommonWallFrameInfo.Spacing;
                                }

                                // Adding back the previous distance and then subtracting the new
                                // one keeps reruns stable. For example, DGL1 550 with previous
                                // distance 50 and new distance 80 gives 550 + 50 - 80 = 520. A
                                // rerun with the same 80 keeps 520.
                                if (prevStartLaterSte != null)
                                {
                                    dgl1 += prevStartLaterSte.GetDistanceFromWallEndToSheetEnd();
                                }

                                _frame.CommonWallFrameInfo.DGL1 = dgl1 - prevStartste.GetDistanceFromWallEndToSheetEnd();
                            }

                            if (endIsCorner)
                            {
                                //calcutale dgr1
                                double dgr1 = _frame.CommonWallFrameInfo.DGR1;
                                if (setFreeBoth)
                                {
                                    dgr1 = _frame.CommonWallFrameInfo.Spacing;
                                }

                                if (prevEndLaterSte != null)
                                {
                                    dgr1 += prevEndLaterSte.GetDistanceFromWallEndToSheetEnd();
                                }

                                _frame.CommonWallFrameInfo.DGR1 = dgr1 - prevEndste.GetDistanceFromWallEndToSheetEnd();
                            }

                            // Runs once, after both gaps are set, passing the frame's side
                            // segments and host profile.
                            _frame.RecalculateDGR1(_framingManager.FrameHost.Document,
                                _frame.SideSegments,
                                _framingManager.FrameHostProfile,
                                _frame);
                        }
                        else if (startIsCorner)
                        {
                            //option 2
                            //calculate spacing
                            double spacing = _frame.CommonWallFrameInfo.Spacing;
                            // With only the start as a corner, the common Spacing absorbs the
                            // offset. For example, spacing 600 with previous distance 20 and new
                            // distance 40 gives 580, and the spacing type becomes Start.
                            if (prevStartLaterSte != null)
                            {
                                spacing += prevStartLaterSte.GetDistanceFromWallEndToSheetEnd();
                            }

                            //assign spacing type and adjust spacing
                            AssignStudSpacingType(_frame, Config.SpacingType.Start);
                            _frame.CommonWallFrameInfo.Spacing = spacing - prevStartste.GetDistanceFromWallEndToSheetEnd();

                            _frame.RecalculateDGR1(_framingManager.FrameHost.Document,
                                _frame.SideSegments,
                                _framingManager.FrameHostProfile,
                                _frame);
                        }
                        else if (endIsCorner)
                        {
                            //option 2
                            //calculate spacing
                            double spacing = _frame.CommonWallFrameInfo.Spacing;
                            // This mirrors the start-only branch, using the end states and
                            // SpacingType.End.
                            if (prevEndLaterSte != null)
                            {
                                spacing += prevEndLaterSte.GetDistanceFromWallEndToSheetEnd();
                            }

                            //assign spacing type and adjust spacing
                            AssignStudSpacingType(_frame, Config.SpacingType.End);
                            _frame.CommonWallFrameInfo.Spacing = spacing - prevEndste.GetDistanceFromWallEndToSheetEnd();

                            _frame.RecalculateDGR1(_framingManager.FrameHost.Document,
                                _frame.SideSegments,
                                _framingManager.FrameHostProfile,
                                _frame);
                        }

                        // The new states are stored last, so the next call can add these distances
                        // back before applying new ones.
                        if (startIsCorner)
                        {
                            try
                            {
                                _frame.GetLeftEndFrameSegment().PreviousSheathingState = prevStartste;
                            }
                            catch { }
                        }
                        if (endIsCorner)
                        {
                            try
                            {
                                _frame.GetRightEndFrameSegment().PreviousSheathingState = prevEndste;
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            return success;
        }

        /// <summary>
        /// Returns whether the type differs from the one already set. The new type is assigned
        /// either way.
        /// </summary>
        private bool AssignStudSpacingType(TotalFrame totalWallFrame, Config.SpacingType spacingType)
        {
            bool changed = totalWallFrame.CommonWallFrameInfo.StudSpacingType != spacingType;
            totalWallFrame.CommonWallFrameInfo.StudSpacingType = spacingType;
            return changed;
        }

        /// <summary>
        /// True only when the frame is non-null, not aligned with the grid, has
        /// RecalculateFirstLastStudSpacing set and true, and has a Wood or SecondaryFrame
        /// configuration. Any exception yields false.
        /// </summary>
        public static bool IsRecalculateLCornersEnabled(TotalFrame frame)
        {
            try
            {
                if (frame != null)
                {
                    if (!frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AllignWithGrid)
                    {
                        var configType = frame.GetConfigurationType();
                        return frame.CommonWallFrameInfo.ToolsSettings.RecalculateFirstLastStudSpacing.HasValue &&
                            frame.CommonWallFrameInfo.ToolsSettings.RecalculateFirstLastStudSpacing.Value &&
                            (configType == Config.ConfigurationType.Wood ||
                            configType == Config.ConfigurationType.SecondaryFrame);
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
