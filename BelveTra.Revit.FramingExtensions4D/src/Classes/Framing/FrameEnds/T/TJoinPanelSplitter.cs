/*
 * Where the current wall's core meets another wall at a right angle in a joined connection, this
 * code splits the framing of the crossing wall's matching layer at the current wall's profile
 * plane and lengthens the current frame's top or bottom plate members into it. ExtendToAndSplit is
 * the entry point. It runs ExtendTop for the core start and end, and only then ExtendBottom for
 * both. Each of those finds the crossing frame, checks that it is eligible, builds a
 * SegmentSplitInfo, rebuilds the crossing frame through a FramingUpdater and writes the added
 * length onto the lengthened members. The three properties set in the constructor are the only
 * shared state, and each method catches its own exceptions, so a failure at one end does not stop
 * the other ends from being processed.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    /// <summary>
    /// Works on one wall frame against the walls joined at its core start and end, and does nothing
    /// unless ExtendToAndSplit is called.
    /// </summary>
    public class TJoinPanelSplitter
    {
        /// <summary>
        /// The frame whose plate members get lengthened; its FramePanels setting and its plate
        /// heights also gate and size the work.
        /// </summary>
        TotalFrame TotalWallFrame { get; set; }
        /// <summary>
        /// Supplies the right-angle flags, the WallJoinInfo for each core end and the core end
        /// points passed on to the beam lookup.
        /// </summary>
        CoreConnectionInfo ConnectionInfo { get; set; }
        /// <summary>
        /// NeededLayer selects the matching layer in the crossing wall, and ProfilePlane is the
        /// plane where that wall's frame is cut.
        /// </summary>
        HostObjectProfileInLayer CurrentWallProfile { get; set; }

        public TJoinPanelSplitter
            (
            TotalFrame totalFrame,
            CoreConnectionInfo connectionInfo,
            HostObjectProfileInLayer wallsProfile)
        {
            TotalWallFrame = totalFrame;
            ConnectionInfo = connectionInfo;
            CurrentWallProfile = wallsProfile;
        }

        /// <summary>
        /// Does nothing when the current frame has FramePanels set. Both core ends get their top
        /// extension before either gets its bottom extension, and an end is handled only when its
        /// connection is flagged as 90 degrees.
        /// </summary>
        public void ExtendToAndSplit()
        {
            try
            {
                if (!TotalWallFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels)
                {
                    if (ConnectionInfo.IsCoreStart90DegreeConnection)
                    {
                        ExtendTop(ConnectionInfo.CoreStartInfo, ConnectionInfo.CoreStart);
                    }

                    if (ConnectionInfo.IsCoreEnd90DegreeConnection)
                    {
                        ExtendTop(ConnectionInfo.CoreEndInfo, ConnectionInfo.CoreEnd);
                    }

                    if (ConnectionInfo.IsCoreStart90DegreeConnection)
                    {
                        ExtendBottom(ConnectionInfo.CoreStartInfo, ConnectionInfo.CoreStart);
                    }

                    if (ConnectionInfo.IsCoreEnd90DegreeConnection)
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
        /// Acts only on a joined connection where _wall0's join counts as an F join and _wall1
        /// joins as a T, and only when the current frame passes the top-extension check with
        /// argument 1; a null connectionInfo does nothing.
        /// </summary>
        void ExtendTop(WallJoinInfo connectionInfo, Autodesk.Revit.DB.XYZ coreEndPoint)
        {
            try
            {
                if (connectionInfo != null)
                {
                    if (connectionInfo._connectionType == WallConnectionType.Joined && WallJoinTypeUtils.IsFJoin(connectionInfo._wall0JoinType) &&
                        connectionInfo._wall1JoinType == WallJoinType.T && TopBottomExtender.ValidateForExtendingTop(TotalWallFrame, 1))
                    {
                        // Asks the crossing wall (_wall1) for its profile in the layer this frame
                        // is built on, to find the layer of that wall that lines up with this
                        // frame.
                        var profileInLayerOfCurrentWall = connectionInfo._wall1.GetFrameHostsProfileInLayer
                            (
                            CurrentWallProfile.NeededLayer,
                            null
                            );
                        CompoundStructureLayerInfo intersectingLayer = profileInLayerOfCurrentWall.GetCurrentLayer();

                        if (intersectingLayer != null)
                        {
                            var doc = connectionInfo._wall1.Document;
                            List<TotalFrame> frames = connectionInfo._wall1.GetTotalFramesFromElement();
                            // Picks the crossing wall's frame built on that same layer; a null
                            // frame list or no match ends the method here.
                            TotalFrame insideFrame = frames?.Find(x => LayerComparer.IsEqual(doc, x.LayerInfo, intersectingLayer));
                            if (insideFrame != null)
                            {
                                // The crossing frame must pass the top check on its own, must not
                                // be a panel frame, must be compatible with the current frame, and
                                // must have no V join at either side.
                                if (TopBottomExtender.ValidateForExtendingTop(insideFrame, 1) && !insideFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels &&
                                    TopBottomExtender.ValidateForExtendingTop(TotalWallFrame, insideFrame) && IsConnectedFrameSplittable(insideFrame))
                                {
                                    string lenghtenEndCurrent;
                                    // Only the last top plate segment of the crossing frame is
                                    // checked for null here; its value is not used further.
                                    var bottomPl = insideFrame.GetTopPlateSegments().Last();
                                    if (bottomPl != null)
                                    {
                                        // The crossing frame's plates are cut at the current
                                        // wall's profile plane, with an offset equal to the
                                        // current frame's top plate height.
                                        SegmentSplitInfo slitInfo = new SegmentSplitInfo()
                                        {
                                            SplitPlateType = SplitPlateTypes.OneWithNumber,
                                            SplitPlane = CurrentWallProfile.ProfilePlane,
                                            SplitOffset = PlateFrameExtensionUtils.GetTop_Plate_h(TotalWallFrame)
                                        };
                                        // Row 0 and the joining wall's UniqueId tag the split. The
                                        // top is always split here, while the bottom is split in
                                        // the same update only if a bottom extension would also be
                                        // valid.
                                        slitInfo.Settings.Add(SettingsConstants.PlateRowNumber, 0);
                                        slitInfo.Settings.Add(SettingsConstants.TJoinnerUID, connectionInfo._wall0.UniqueId);
                                        slitInfo.Settings.Add(SettingsConstants.SplitTop, true);
                                        slitInfo.Settings.Add(SettingsConstants.SplitBottom, TopBottomExtender.ValidateForExtendingBottom(TotalWallFrame, insideFrame));

                                        // lenghtenEndCurrent receives the name of the parameter
                                        // that holds the added length on the returned members.
                                        var lenghtened = GetBeamsForExtendingTop(TotalWallFrame, doc, out lenghtenEndCurrent, coreEndPoint);

                                        // The skew between the joining wall's direction and the
                                        // crossing wall's normal drives the length correction
                                        // below.
                                        var angle = AngleUtils.GetMinAngle(connectionInfo._wall0.GetLocationCurveCurve().GetVectorOfCurve(), connectionInfo._wall1.GetHostObjectNormal());
                                        // The crossing frame's top plate height is divided by the
                                        // cosine of the skew, e.g. a height of 0.15 at angle 0
                                        // stays 0.15, while at 60 degrees (cosine 0.5) it becomes
                                        // 0.3.
                                        var addongLength = PlateFrameExtensionUtils.GetTop_Plate_h(insideFrame) / Math.Cos(angle);

                                        // Writes the same added length through ParameterUtilsAc;
                                        // this is used after the crossing frame has been updated.
                                        Action<Autodesk.Revit.DB.Element> action = (x) =>
                                        {
                                            ParameterUtilsAc.SetParameterValue(x, lenghtenEndCurrent, addongLength);
                                        };
                                        // The added length is written before the crossing frame is
                                        // rebuilt, then again after the rebuild, and once more
                                        // after regeneration.
                                        lenghtened.ForEach(x => FramingParameterUtils.SetParameterValue(x, lenghtenEndCurrent, addongLength));
                                        // The updater is bound to the crossing wall, its
                                        // intersecting layer and the crossing frame's
                                        // configuration type, not to the current wall.
                                        FramingUpdater updater = new FramingUpdater
                                            (
                                            connectionInfo._wall1.Document,
                                            new FramingHost(connectionInfo._wall1),
                                            intersectingLayer,
                                            insideFrame.GetConfigurationType()
                                            );
                                        // Rebuilds the crossing frame with slitInfo so that its
                                        // plates are cut where the current wall runs into it.
                                        updater.UpdateFrame
                                            (
                                            insideFrame,
                                            false,
                                            slitInfo,
                                            false,
                                            null
                                            );
                                        lenghtened.ForEach(action);
                                        DocumentRefreshUtils.RegenerateDocument(lenghtened[0].Document);        /// Почему то иногда после регенерации теряется свойство AddOnToLength.
                                        /// Поэтому надо повторно установить.
                                        lenghtened.ForEach(action);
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
        }

        /// <summary>
        /// Returns false only when either of the first two side segments has a V join. A null
        /// frame, null SideSegments or any exception (such as fewer than two side segments) yields
        /// true.
        /// </summary>
        bool IsConnectedFrameSplittable(TotalFrame connectingFrame)
        {
            try
            {
                if (connectingFrame != null && connectingFrame.SideSegments != null)
                {
                    if (!WallJoinTypeUtils.IsVJoin(connectingFrame.SideSegments[0].JoinType) &&
                        !WallJoinTypeUtils.IsVJoin(connectingFrame.SideSegments[1].JoinType))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Mirrors ExtendTop for bottom plates. The gate uses the bottom check with argument 2, the
        /// offset and added length come from bottom plate heights, SplitBottom is always true and
        /// SplitTop depends on the top check. There is no check on the last top plate, and the
        /// ParameterUtilsAc write happens only after regeneration.
        /// </summary>
        void ExtendBottom(WallJoinInfo connectionInfo, Autodesk.Revit.DB.XYZ coreEndPoint)
        {
            try
            {
                if (connectionInfo != null)
                {
                    if (connectionInfo._connectionType == WallConnectionType.Joined && WallJoinTypeUtils.IsFJoin(connectionInfo._wall0JoinType) &&
                        connectionInfo._wall1JoinType == WallJoinType.T && TopBottomExtender.ValidateForExtendingBottom(TotalWallFrame, 2))
                    {
                        var profileInLayerOfCurrentWall = connectionInfo._wall1.GetFrameHostsProfileInLayer
                            (
                            CurrentWallProfile.NeededLayer,
                            null
                            );
                        CompoundStructureLayerInfo intersectingLayer = profileInLayerOfCurrentWall.GetCurrentLayer();

                        if (intersectingLayer != null)
                        {
                            var doc = connectionInfo._wall1.Document;
                            List<TotalFrame> frames = connectionInfo._wall1.GetTotalFramesFromElement();
                            TotalFrame insideFrame = frames?.Find(x => LayerComparer.IsEqual(doc, x.LayerInfo, intersectingLayer));
                            if (insideFrame != null)
                            {
                                if (TopBottomExtender.ValidateForExtendingBottom(insideFrame, 2) && !insideFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels &&
                                    TopBottomExtender.ValidateForExtendingBottom(TotalWallFrame, insideFrame) && IsConnectedFrameSplittable(insideFrame))
                                {
                                    string lenghtenEndCurrent;
                                    SegmentSplitInfo slitInfo = new SegmentSplitInfo()
                                    {
                                        SplitPlateType = SplitPlateTypes.OneWithNumber,
                                        SplitPlane = CurrentWallProfile.ProfilePlane,
                                        SplitOffset = PlateFrameExtensionUtils.GetBottom_Plate_h(TotalWallFrame)
                                    };
                                    slitInfo.Settings.Add(SettingsConstants.PlateRowNumber, 0);
                                    slitInfo.Settings.Add(SettingsConstants.TJoinnerUID, connectionInfo._wall0.UniqueId);
                                    // Lets one update also cut the top plates when a top extension
                                    // between these two frames would be valid.
                                    slitInfo.Settings.Add(SettingsConstants.SplitTop, TopBottomExtender.ValidateForExtendingTop(TotalWallFrame, insideFrame));
                                    slitInfo.Settings.Add(SettingsConstants.SplitBottom, true);

                                    // Finds the current frame's bottom members to lengthen at the
                                    // end near coreEndPoint, together with the parameter name that
                                    // holds their added length.
                                    var lenghtened = GetBeamsForExtendingBottom(TotalWallFrame, doc, out lenghtenEndCurrent, coreEndPoint);

                                    var angle = AngleUtils.GetMinAngle(connectionInfo._wall0.GetLocationCurveCurve().GetVectorOfCurve(), connectionInfo._wall1.GetHostObjectNormal());
                                    // The bottom extension takes its added length from the
                                    // crossing frame's bottom plate height, using the same cosine
                                    // rule as ExtendTop.
                                    var addongLength = PlateFrameExtensionUtils.GetBottom_Plate_h(insideFrame) / Math.Cos(angle);

                                    Action<Autodesk.Revit.DB.Element> action = (x) =>
                                           {
                                               ParameterUtilsAc.SetParameterValue(x, lenghtenEndCurrent, addongLength);
                                           };
                                    lenghtened.ForEach(x => FramingParameterUtils.SetParameterValue(x, lenghtenEndCurrent, addongLength));
                                    // The crossing wall's frame is rebuilt in its own layer and
                                    // configuration, with the bottom split described by slitInfo.
                                    FramingUpdater updater = new FramingUpdater
                                        (
                                        connectionInfo._wall1.Document,
                                        new FramingHost(connectionInfo._wall1),
                                        intersectingLayer,
                                        insideFrame.GetConfigurationType()
                                        );
                                    updater.UpdateFrame
                                            (
                                            insideFrame,
                                            false,
                                            slitInfo,
                                            false,
                                            null
                                            );

                                    DocumentRefreshUtils.RegenerateDocument(lenghtened[0].Document);        /// Почему то иногда после регенерации теряется свойство AddOnToLength.
                                                                                                            /// Поэтому надо повторно установить.
                                    lenghtened.ForEach(action);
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
        /// Takes the first result from TopBottomExtender.GetBeamsForExtendingTop and returns its
        /// Item2 member list, passing lengthenEnd through. If anything in that call chain throws,
        /// it returns an empty list instead.
        /// </summary>
        List<Autodesk.Revit.DB.FamilyInstance> GetBeamsForExtendingTop(TotalFrame currentFrame, Autodesk.Revit.DB.Document doc, out string lengthenEnd, Autodesk.Revit.DB.XYZ coreEndPoint)
        {
            try
            {
                return TopBottomExtender.GetBeamsForExtendingTop(currentFrame, doc, out lengthenEnd, coreEndPoint)
                    .FirstOrDefault().Item2;
            }
            catch
            {
            }
            // Reached only after an exception, so the caller gets an empty list and an empty
            // parameter name.
            lengthenEnd = string.Empty;
            return new List<Autodesk.Revit.DB.FamilyInstance>();
        }

        /// <summary>
        /// Bottom counterpart of GetBeamsForExtendingTop, with the same first-result choice and the
        /// same empty fallback when any step throws.
        /// </summary>
        List<Autodesk.Revit.DB.FamilyInstance> GetBeamsForExtendingBottom(TotalFrame currentFrame, Autodesk.Revit.DB.Document doc, out string lengthenEnd, Autodesk.Revit.DB.XYZ coreEndPoint)
        {
            try
            {
                return TopBottomExtender.GetBeamsForExtendingBottom(currentFrame, doc, out lengthenEnd, coreEndPoint)
                    .FirstOrDefault().Item2;
            }
            catch
            {
            }
            // Reached only after an exception, giving the same empty fallback as the top lookup.
            lengthenEnd = string.Empty;
            return new List<Autodesk.Revit.DB.FamilyInstance>();
        }
    }
}
