/*
 * Finds the walls that meet a framed host in a T arrangement, builds T joint data for each one,
 * and passes that data to TJoinUpdater, which creates the joint framing. It also collects beams
 * from a stored list of joints. FrameTTypeJoins first asks GetNeededTTypeJoins for the connecting
 * walls. It then calls CalulcateTJoinsData once per plain join, or once per member of a cross
 * join, and hands the gathered tuples to TJoinUpdater.CreateUpdateTJoin. The instance beam queries
 * read _tJoins, which must be assigned through TJoins first. Exceptions are caught and dropped
 * throughout, so failures show up as empty, partial or null results rather than throws.
 */
using Ac.ProgressBar;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    /// <summary>
    /// Represents a collection of T type joints.
    /// </summary>
    public class TJoinManager
    {
        /// <summary>
        /// Stays null until assigned through TJoins; the beam getters check for null and then
        /// return an empty list.
        /// </summary>
        private List<TJoinInfo> _tJoins = null;

        public TJoinManager()
        {
        }

        public List<TJoinInfo> TJoins
        {
            get { return _tJoins; }
            set { _tJoins = value; }
        }

        /// <summary>
        /// Returns true only when the progress bar is shown and the user cancelled it, and the
        /// remaining joins are then skipped. It returns false once every join is processed, or when
        /// an exception ends the loop; joins created before that exception stay in the document.
        /// </summary>
        public static bool FrameTTypeJoins(Document doc,
                                          TotalFrame totalWallFrame,
                                          FramingHost frameHost,
                                          List<OrientedXYZBox> openingBoxes,
                                          HostObjectProfileInLayer currentWallProfile,
                                          List<SegmentSplitInfo> gapsInLayerAndSplits,
                                          WallFramingManager framingManager)
        {
            try
            {
                // The vertical stud symbol's B value is passed on to GetTTypeConnectionsFromWall
                // as the stud size used when finding connections.
                var tJoins = GetNeededTTypeJoins(doc, frameHost, framingManager.FramingSymbols.VerticalStudSymbol.B, currentWallProfile, totalWallFrame);
                foreach (var item in tJoins)
                {
                    var tJoinsData = new List<Tuple<TJoinInfo, SegmentSplitInfo>>();
                    // A cross join holds several connections. Each member yields its own tuple, so
                    // the updater receives all of them in one call.
                    if (item.IsCrossJoin)
                    {
                        foreach (var crossItem in item.CrossJoins)
                        {
                            var tJoinData = CalulcateTJoinsData(frameHost, totalWallFrame, crossItem.Info.Wall, crossItem.Info, currentWallProfile, gapsInLayerAndSplits, framingManager);
                            // The tuple is null when no split plane was found for this member; it
                            // is still added to the list.
                            tJoinsData.Add(tJoinData);
                        }
                    }
                    else
                    {
                        var tJoinData = CalulcateTJoinsData(frameHost, totalWallFrame, item.Wall, item, currentWallProfile, gapsInLayerAndSplits, framingManager);
                        tJoinsData.Add(tJoinData);
                    }

                    // Create the T Joins

                    TJoinUpdater.CreateUpdateTJoin(frameHost, doc, totalWallFrame, tJoinsData, frameHost.ParentHost.Level(), openingBoxes, currentWallProfile);
                    // Checked after each join, so a cancel takes effect before the next join is
                    // built.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Only a Wall parent host is handled; any other parent host gets an empty list. For a
        /// wall, the connections are filtered when the direct host is a Part, then merged into
        /// cross joins.
        /// </summary>
        public static List<WallAndInteger> GetNeededTTypeJoins(Document doc,
                                                               FramingHost frameHost,
                                                               double verticalStudB,
                                                               HostObjectProfileInLayer currentWallProfile,
                                                               TotalFrame totalWallFrame)
        {
            List<WallAndInteger> tJoins =
                        new List<WallAndInteger>();

            if (frameHost.ParentHost is Wall)
            {
                tJoins = WallConnectionUtilities.GetTTypeConnectionsFromWall(frameHost, verticalStudB);
                if (frameHost.DirectFrameHost is Part)
                {
                    // An exception here stops the filtering: entries already removed stay removed,
                    // and entries not yet visited are kept.
                    try
                    {
                        // Walks backwards so that RemoveAt does not shift the indices of entries
                        // still to be visited.
                        for (int i = tJoins.Count - 1; i >= 0; i--)
                        {
                            WallAndInteger tJoinWai = tJoins[i];

                            var data = tJoinWai._wall0.GetCoreLayer();
                            // Builds the plane of the connecting wall's core layer: the wall's
                            // normal, through the start point of the core's center curve.
                            var splittingPlane = PlaneUtils.NewPlane(tJoinWai._wall0.GetHostObjectNormal(), data.CenterCurve.GetEndPoint(0));

                            var hostStart = totalWallFrame.GetLeftEndFrameSegment().ProfileCurve.GetStartPoint();
                            var hostEnd = totalWallFrame.GetRightEndFrameSegment().ProfileCurve.GetStartPoint();

                            // Each vector runs between a host end point and that point's
                            // projection onto the connecting wall's plane.
                            var hostStart_Projection = hostStart.GetVector(ProjectionUtils.PointProjectionOnPlane(splittingPlane, hostStart));
                            var hostEnd_Projection = hostEnd.GetVector(ProjectionUtils.PointProjectionOnPlane(splittingPlane, hostEnd));

                            // Keeps the join only when the plane lies between the host's two ends.
                            // Example: LeftToRight is +X, the left end is at x=0, the right end at
                            // x=10 and the plane at x=5; the start vector is +X and the end vector
                            // is -X, so the join is kept. With the plane at x=12, both vectors are
                            // +X and the join is removed.
                            bool doInit = hostStart_Projection.IsVectorsEqual(frameHost.Fv.LeftToRight) &&
                                          hostEnd_Projection.IsVectorsEqual(frameHost.Fv.LeftToRight.Negate());

                            if (!doInit)
                            {
                                tJoins.RemoveAt(i);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Merges connections into the cross join form that FrameTTypeJoins checks through
                // IsCrossJoin and CrossJoins.
                tJoins = WallConnectionUtilities.CombineCrossTTypeJoins(tJoins);
            }
            return tJoins;
        }

        /// <summary>
        /// Returns the new TJoinInfo paired with the gap split it came from. The split is null when
        /// the plane came from the connecting wall. The whole result is null when no plane applies
        /// or an exception occurs.
        /// </summary>
        public static Tuple<TJoinInfo, SegmentSplitInfo> CalulcateTJoinsData(FramingHost framingHost,
                                                       TotalFrame totalWallFrame,
                                                       Wall connectingWall,
                                                       WallAndInteger wai,
                                                       HostObjectProfileInLayer currentWallProfile,
                                                       List<SegmentSplitInfo> gapsInLayerAndSplits,
                                                       WallFramingManager framingManager)
        {
            try
            {
                Plane splitPlane = null;
                SegmentSplitInfo seg = null;
                // Looks for gap-in-layer splits tagged with the connecting wall's UniqueId under
                // the TJoinnerUID setting. The first match supplies both the split plane and the
                // segment.
                var Segs1 = gapsInLayerAndSplits.FindAll(x => x.SplitReason == SplitReasons.GapInLayer && x.GetSetting(SettingsConstants.TJoinnerUID) == connectingWall.UniqueId);
                if (Segs1.Count > 0)
                {
                    seg = Segs1[0];
                    splitPlane = seg.SplitPlane.FramePlane;
                }
                else if (totalWallFrame.AllowTJoin(Segs1, wai, framingManager))
                {
                    // Reached only when there is no gap split and AllowTJoin permits the join,
                    // which it is asked with the empty Segs1 list. The plane is then the
                    // connecting wall's core plane, built the same way as in GetNeededTTypeJoins.
                    var data = connectingWall.GetCoreLayer();
                    splitPlane = PlaneUtils.NewPlane(connectingWall.GetHostObjectNormal(), data.CenterCurve.GetEndPoint(0));
                }

                if (splitPlane is object)
                {
                    // Intersects the parent host's location curve with the plane.
                    // GetTIntersectionPoint then adjusts that point using the current layer curve
                    // and the icdt value returned alongside it.
                    var intersection = framingHost.ParentHost.GetLocationCurveCurve().CurvePlaneIntersection(splitPlane, true);
                    var lineCurve = currentWallProfile.GetCurrentLayerCurve(out double icdt, true);
                    intersection = TotalFrameUtils.GetTIntersectionPoint(framingHost, connectingWall, wai, intersection, lineCurve, icdt);
                  
                    var tJoin = totalWallFrame.AddTJoin(framingHost, connectingWall, intersection, wai, currentWallProfile);
                    // The connection config is taken from the default wall frame settings.
                    tJoin.ConnectionConfig = totalWallFrame.GetDefaultFrameInfo().DefaultWallFrame.TConnectionConfig;

                    return new Tuple<TJoinInfo, SegmentSplitInfo>(tJoin, seg);
                }

            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Gathers beams from each stored join's center segment. Joins without a segment, profile
        /// curve or beam manager are skipped. A failure on one join is caught, so the other joins
        /// still contribute.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            List<FamilyInstance> allBeams = new List<FamilyInstance>();

            try
            {
                if (_tJoins is object)
                {
                    foreach (var tJoinFrame in _tJoins)
                    {
                        if (tJoinFrame.CenterSegment is object && tJoinFrame.CenterSegment.ProfileCurve is object && tJoinFrame.CenterSegment.ProfileCurve.FramingBeamsMngr is object)
                        {
                            try
                            {
                                allBeams.AddRange(tJoinFrame.CenterSegment.GetAllBeams(doc));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return allBeams;
        }

        /// <summary>
        /// Keeps beams whose FacingOrientation is parallel to frameStartToEndDir in either sense.
        /// If an exception occurs, the beams collected up to that point are returned.
        /// </summary>
        public List<FamilyInstance> GetAllVerticalBeams(Document doc, XYZ frameStartToEndDir)
        {
            List<FamilyInstance> fis = new List<FamilyInstance>();

            try
            {
                if (_tJoins is object)
                {
                    foreach (var tJoinFrame in _tJoins)
                    {
                        if (tJoinFrame.CenterSegment is object && tJoinFrame.CenterSegment.ProfileCurve?.FramingBeamsMngr is object)
                        {
                            fis.AddRange(tJoinFrame.CenterSegment.GetAllBeams(doc).Where(x => x.FacingOrientation.IsVectorsEqualAnySide(frameStartToEndDir)).ToList());
                        }
                    }
                }
            }
            catch
            {
            }
            return fis;
        }

        /// <summary>
        /// Uses the same FacingOrientation test as GetAllVerticalBeams and differs only in the
        /// direction passed in. Here the direction runs from the frame's bottom to its top.
        /// </summary>
        public List<FamilyInstance> GetAllHorizontalBeams(Document doc, XYZ frameBottomToTopDir)
        {
            List<FamilyInstance> fis = new List<FamilyInstance>();
            try
            {
                if (_tJoins is object)
                {
                    foreach (var tJoinFrame in _tJoins)
                    {
                        if (tJoinFrame.CenterSegment is object && tJoinFrame.CenterSegment.ProfileCurve is object && tJoinFrame.CenterSegment.ProfileCurve.FramingBeamsMngr is object)
                        {
                            fis.AddRange(tJoinFrame.CenterSegment.GetAllBeams(doc).Where(x => x.FacingOrientation.IsVectorsEqualAnySide(frameBottomToTopDir)).ToList());
                        }
                    }
                }
            }
            catch
            {
            }
            return fis;
        }
    }
}
