/*
 * Reads, refreshes and queries framing data (TotalFrame) kept in Revit extensible storage on
 * walls, floors, roofs and their parts. A read runs in a fixed order. GetEntity fetches the entity
 * on the host's DirectFrameHost, and the string map under WallFrameDataPerisistance.FieldName is
 * taken from it. GetLayerFramesInfo then yields the framed layers, and ReadLayerFrame fills one
 * frame per layer from that layer's keys. Finally RefreshInfo migrates old settings and copies
 * slope, vectors and host type from the live host. Collection methods walk a frame's segments and
 * managers and flatten its vertical members into LineBeamAndSegmentUID entries tagged with a
 * StudType, filtered by fetch and sheathing settings. Other helpers derive T-join centre lines,
 * frame-end points, widths and origins from wall curves and frame vectors, and almost every method
 * swallows its exceptions and answers with null, false, an empty list or a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.BimCore;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.V;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.MiddleStudRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Peristance;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.SerializationUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// All members are static, and many are extension methods on FramingHost, HostObject, Element,
    /// TotalFrame, VerticalFrameSegment and WallFramingManager, so elsewhere they read like
    /// instance calls on those types. Each read builds new TotalFrame objects from storage, so two
    /// reads of the same host give two separate objects, and changes to one are not seen in the
    /// other.
    /// </summary>
    public static class TotalFrameUtils
    {
        /// <summary>
        /// After a frame is taken over by another host (a copy or a new wall), the frame and its
        /// additional details are marked as belonging to that host.
        /// </summary>
        public static void AttachAdditionalDetailsAndFirstElementGroupToNewWallAndHostElement(TotalFrame frame, FramingHost host)
        {
            // A frame without CommonWallFrameInfo, or a null host, returns at once, so neither the
            // wall UID nor any detail beam is touched.
            if (frame?.CommonWallFrameInfo == null || host == null)
            {
                return;
            }
            // Only the in-memory frame info gets the new wall UID here; this method does not write
            // the frame back into the host's storage.
            frame.CommonWallFrameInfo.WallUID = host.UniqueId;
            var details = new List<FamilyInstance>();
            // Beams come from two managers, both resolved in the new host's document. A missing
            // manager adds an empty list instead of throwing, so the other manager's details are
            // still re-tagged.
            details.AddRange(frame.AdditionalDetailsManager?.GetAllBeams(host.Document) ?? new List<FamilyInstance>());
            details.AddRange(frame.AdditionalElementsManager?.GetAdditionalDetailsOnVerticalFace(host.Document) ?? new List<FamilyInstance>());
            // Null entries are dropped first, then every remaining instance is stamped with the
            // host UniqueId through StudInfo.PersistOn, one element at a time in list order.
            details.Where(x => x != null).ToList().ForEach(x => StudInfo.PersistOn(x, host.UniqueId));
        }

        /// <summary>
        /// GetPushToSideDirection uses this as the base direction and negates it for a Left config
        /// side.
        /// </summary>
        public static XYZ GetPushToRightDirection(FrameSide segmentSide, Wall wall)
        {
            // The result works out to the horizontal wall normal. For n = (1,0,0): n×Z = (0,-1,0),
            // negated (0,1,0), ×Z = (1,0,0). segmentSide does not affect the result.
            XYZ wallNormal = BelveTra.Geometry.VectorUtils.GetWallNormal(wall, false);

            var dir4 = wallNormal.CrossProduct(XYZ.BasisZ).Negate();
            var dir2 = dir4.CrossProduct(XYZ.BasisZ);

            return dir2;
        }

        /// <summary>
        /// Builds the T-join record for a wall that meets this frame. Its centre segment is the
        /// vertical line from GetCenterLine, stored with index 0 and an Undefined side, and the
        /// connecting wall is referenced by UniqueId together with the chosen join type. Nothing is
        /// written to the document here.
        /// </summary>
        public static TJoinInfo CreateTJoinInfo(WallAndInteger wai,
            Document doc,
            FramingHost frameHost,
            Wall connectingWall,
            FramingJoins.JoinTypes.TJoinType joinType,
            HostObjectProfileInLayer currentWallProfile
            )
        {
            // doc is needed only to clip the line against the layer profile; the intersection
            // point itself comes from the two wall curves and this layer's datum plane.
            Line centerLine = GetCenterLine(wai, doc, frameHost, connectingWall, currentWallProfile);

            TJoinInfo result = new TJoinInfo(){
                CenterSegment = new VerticalFrameSegment(centerLine, 0, FrameSide.Undefined),
                ConnectorWallUID = connectingWall.UniqueId,
                JoinType = joinType 
            };

            return result;
        }

        public static Line GetCenterLine(WallAndInteger wai, Document doc, FramingHost frameHost, Wall connectingWall, HostObjectProfileInLayer currentWallProfile)
        {
            // The connecting wall is always represented by its core-layer curve, whichever layer
            // of this wall is being framed.
            var connectingFrameCoreCurve = HostObjectProfileUtilities.GetCoreLayerCurve(connectingWall);

            double currentLayerWidth; 
            // currentLayerWidth is filled by the profile call and handed on; the refinement step
            // halves it to shift this layer's curve toward the connecting wall.
            Curve currentCoreCurve = currentWallProfile.GetCurrentLayerCurve(out currentLayerWidth, true);

            // The point is found in three stages (plane hit, half-width refinement, projection)
            // and ends on this layer's core curve, the axis the centre stud is built on.
            XYZ pointOfIntersection = GetTIntersectionPoint(wai, frameHost, connectingWall, connectingFrameCoreCurve, currentCoreCurve, currentWallProfile.ProfilePlane, currentLayerWidth);

            // This is a fallback 10-unit vertical line at the intersection point, used when the
            // profile gives no start and end points or the provider throws.
            Line centerLine = LineUtils.NewLineBound(pointOfIntersection, pointOfIntersection + XYZ.BasisZ * 10);

            try
            {
                // The vertical line is clipped to the layer profile so the centre stud spans the
                // real profile height.
                IProfileIntersectionProvider xcf = new ProfileIntersectionProvider(currentWallProfile.Profile, currentWallProfile.ProfilePlane);

                // The provider intersects the layer profile with a vertical line (BasisZ) through
                // the point, and sp and ep become the ends of the clipped centre line.
                xcf.ProvideIntersection(doc, pointOfIntersection, XYZ.BasisZ, out XYZ sp, out XYZ ep);
                // Both ends must be present; a single null end keeps the fallback vertical line
                // through the point.
                if (sp != null && ep != null)
                {
                    centerLine = LineUtils.NewLineBound(sp, ep);
                }
            }
            catch { }

            return centerLine;
        }

        /// <summary>
        /// The two GetTIntersectionPoint overloads differ in their parameters: this one runs the
        /// whole pipeline from the datum plane, while the six-argument one performs only the
        /// half-width refinement.
        /// </summary>
        public static XYZ GetTIntersectionPoint(WallAndInteger wai, BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost frameHost, Wall connectingWall, Curve connectingCoreLine, Curve currentCoreCurve, FrameDatumPlane currentFrameDatumPlane, double currentLayerWidth)
        {
            // Order matters. First the datum plane meets the connecting core curve, then the point
            // is refined against the half-width-shifted core, then it is projected onto this
            // layer's core curve.
            XYZ pointOfIntersection = currentFrameDatumPlane.CurvePlaneIntersection(connectingCoreLine, true);
            // If the host is not a wall or the refinement throws, this call hands back the
            // plane-intersection point unchanged.
            pointOfIntersection = GetTIntersectionPoint(frameHost, connectingWall, wai,pointOfIntersection, currentCoreCurve, currentLayerWidth);
            // This projection covers the case where the refinement returned its input untouched,
            // so that point also ends on currentCoreCurve.
            pointOfIntersection = ProjectionUtils.GetPointProjected(currentCoreCurve, pointOfIntersection);
            return pointOfIntersection;
        }

        /// <summary>
        /// Answers whether the host's stored data lists the given compound layer as framed,
        /// comparing layers with LayerComparer.IsEqual in the host's document rather than by
        /// reference. A null host or layer, a missing or invalid entity and any read failure all
        /// give false.
        /// </summary>
        internal static bool HasFrameInLayer(FramingHost host, CompoundStructureLayerInfo layer)
        {
            try
            {
                if (host != null && layer != null)
                {
                    Entity schemaEntity = GetEntity(host);

                    if (schemaEntity != null && schemaEntity.IsValid())
                    {
                        IDictionary<string, string> stringMap = schemaEntity.Get<IDictionary<string, string>>(WallFrameDataPerisistance.FieldName);

                        LayerFrames layerFramed = GetLayerFramesInfo(stringMap);
                        // The stored layers are refreshed against the parent host's current type
                        // before they are compared with the layer argument.
                        layerFramed.RefreshLayers(host.ParentHost.GetHostObjectType());

                        // Any stored layer equal to the argument makes the answer true; no frame
                        // data beyond the layer list is read.
                        return layerFramed.FramedLayers.Any(x => LayerComparer.IsEqual(host.Document, x.MainLayer, layer));
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reads the frame of one layer from the host's own storage only, ignoring frames stored on
        /// parts; GetFramesInLayer uses it before adding the layer's part frames. Returns null when
        /// the layer is not framed or anything fails.
        /// </summary>
        internal static TotalFrame GetTotalFrameFromElementSingular(FramingHost host, CompoundStructureLayerInfo layer)
        {
            try
            {
                if (host != null && layer != null)
                {
                    Entity schemaEntity = GetEntity(host);

                    if (schemaEntity != null && schemaEntity.IsValid())
                    {
                        IDictionary<string, string> stringMap = schemaEntity.Get<IDictionary<string, string>>(WallFrameDataPerisistance.FieldName);

                        LayerFrames layerFramed = GetLayerFramesInfo(stringMap);
                        layerFramed.RefreshLayers(host.ParentHost.GetHostObjectType());

                        // Find returns the first stored layer equal to the argument; later
                        // duplicates of the same layer are never read.
                        HostObjectLayerForConfig l = layerFramed.FramedLayers.Find(x => LayerComparer.IsEqual(host.Document, x.MainLayer, layer));

                        // A layer that is not among the stored framed layers leaves l null and the
                        // method returns null.
                        if (l != null)
                        {
                            TotalFrame result = new TotalFrame();
                            ReadLayerFrame(result, stringMap, l);
                            // LayerInfo comes from the matched stored entry, not from the layer
                            // argument, so it carries the stored DicNames and MainLayer.
                            result.LayerInfo = l;

                            // The single-layer read is refreshed the same way as the frames from
                            // GetTotalFramesFromElement, so both readers hand out migrated frames.
                            RefreshInfo(result, host);

                            return result;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Refines an approximate T-join point. This layer's curve is moved by half its core width
        /// toward the connecting wall, intersected with the connecting wall's core curve, and the
        /// hit is projected back onto the unmoved curve. Hosts that are not walls, and any
        /// exception, return intersectionPoint unchanged.
        /// </summary>
        public static XYZ GetTIntersectionPoint(BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost framingHost, Wall connectingWall, WallAndInteger wai, XYZ intersectionPoint, Curve thisLc, double thisCoreWidth)
        {
            try
            {
                // Only walls are refined; floors, roofs and other parent hosts fall through and
                // return intersectionPoint as given.
                if (framingHost.ParentHost is Wall hostWall)
                {
                    // The connecting core curve is fetched again from the wall rather than taken
                    // from the caller, so this overload needs only the wall.
                    Curve connectingLc = HostObjectProfileUtilities.GetCoreLayerCurve(connectingWall);
                    Curve offsettedThisLc = null;
                    // Arcs are offset with the arc helper and never consult the connecting wall's
                    // direction; lines use a translation whose sign depends on it.
                    if (thisLc is Arc)
                    {
                        offsettedThisLc = (thisLc as Arc).GetArcOffsetedToPlusRadiusSide(thisCoreWidth / 2.0, false);
                    }
                    else
                    {
                        // vel runs between the connecting curve's two ends in an order set by
                        // wai.WallEnd. For WallEnd 0 the arguments are end 1 then end 0, and for
                        // WallEnd 1 they are end 0 then end 1, because (WallEnd + 1) % 2 picks the
                        // other end.
                        XYZ vel = VectorUtils.Get2DVector(connectingLc.GetEndPoint((wai.WallEnd + 1) % 2), connectingLc.GetEndPoint(wai.WallEnd));
                        XYZ wallDir = hostWall.Orientation;

                        // When the helper reports the wall orientation as pointing to the side of
                        // vel, the orientation is reversed, so the two cases push the curve in
                        // opposite directions across the wall.
                        if (VectorUtils.IsVectorPointingToSide(hostWall.Orientation, vel))
                        {
                            wallDir = hostWall.Orientation.Negate();
                        }

                        // The line moves by half the core width along wallDir; for a core width of
                        // 0.4 the shift is 0.2.
                        offsettedThisLc = thisLc.CreateTransformed(Transform.CreateTranslation(wallDir * thisCoreWidth / 2.0));
                    }

                    if (offsettedThisLc != null)
                    {
                        // The moved curve is first intersected with the bounded connecting core
                        // curve.
                        intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(offsettedThisLc, connectingLc);

                        if (intersectionPoint == null)
                        {
                            // Only when the bounded curves do not meet is the connecting curve
                            // made unbound, which still yields a point when the connecting wall
                            // ends short of this layer's shifted curve.
                            intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(offsettedThisLc, BelveTra.Geometry.CurveUtils.MakeUnbound(connectingLc));
                        }
                        // The hit lies on the shifted curve, so it is projected back onto thisLc
                        // to give a point on the layer's own axis.
                        intersectionPoint = ProjectionUtils.GetPointProjected(thisLc, intersectionPoint);
                    }
                }
            }
            catch { }

            return intersectionPoint;
        }

        /// <summary>
        /// Returns the wall's location-curve end that lies at the start of the LeftToRight
        /// direction, or null if the curve cannot be read or compared.
        /// </summary>
        public static XYZ GetStartPoint(Wall wall, FrameVectors fv)
        {
            XYZ startPointReturn = null;
            try
            {
                Curve lc = wall.GetLocationCurveCurve();
                // The start is whichever end makes the location curve point along LeftToRight, so
                // start and end swap for walls drawn the other way.
                if(VectorUtils.GetVectorOfCurve(lc).IsAlmostEqualTo(fv.LeftToRight))
                {
                    startPointReturn = lc.GetEndPoint(0);
                }
                else
                {
                    startPointReturn = lc.GetEndPoint(1);
                }
            }
            catch { }

            return startPointReturn;
        }

        /// <summary>
        /// Counterpart of GetStartPoint: the same test picks the other end, so for one wall and one
        /// set of vectors the two methods return opposite ends of the location curve.
        /// </summary>
        public static XYZ GetEndPoint(Wall wall, FrameVectors fv)
        {
            XYZ endPointReturn = null;
            try
            {
                Curve lc = wall.GetLocationCurveCurve();
                // Any curve direction not almost equal to LeftToRight takes the else branch, not
                // only the exact reverse; for a curve running along LeftToRight the end point is
                // index 1.
                if (VectorUtils.GetVectorOfCurve(lc).IsAlmostEqualTo(fv.LeftToRight))
                {
                    endPointReturn = lc.GetEndPoint(1);
                }
                else
                {
                    endPointReturn = lc.GetEndPoint(0);
                }
            }
            catch { }

            return endPointReturn;
        }

        /// <summary>
        /// Gives the horizontal push direction for a config side; only configSide changes the sign
        /// of the result.
        /// </summary>
        public static XYZ GetPushToSideDirection(FrameSide segmentSide, FrameSide configSide, Wall wall)
        {
            XYZ dir = XYZ.Zero;
            try
            {
                // segmentSide is only handed on to GetPushToRightDirection.
                dir = GetPushToRightDirection(segmentSide, wall);

                // Right keeps the base direction, Left reverses it, and any other side also keeps
                // the base direction. XYZ.Zero is returned only if computing the base direction
                // throws.
                switch (configSide)
                {
                    // For a base direction of (1,0,0), Left gives (-1,0,0).
                    case FrameSide.Left:
                        dir = dir.Negate();
                        break;
                    case FrameSide.Right:
                        break;
                    default:
                        break;
                }
            }
            catch { }

            return dir;
        }

        /// <summary>
        /// The result is true for the steel tool regardless of settings. For wood it follows the
        /// global setting. The frame argument is not read.
        /// </summary>
        public static bool RotateFacingAwayFromJoin(TotalFrame totalWallFrame)
        {
            bool result = false;
            try
            {
                // The steel check comes first, so the wood setting is read only for the wood tool;
                // any exception leaves the result false.
                if (GLOBAL_STATE.IsSteelTool())
                {
                    result = true;
                }
                else if (GLOBAL_SETTINGS.ROTATE_WOOD_JOIN_TYPES_TO_INSIDE)
                {
                    result = true;
                }
            }
            catch { }

            return result;
        }

        #region WallVerticalSegmentsMethods


        /// <summary>
        /// Each beam of the segment becomes its own one-beam segment tagged with the caller's tag,
        /// a running index and the source segment UID.
        /// </summary>
        public static void AddSeparateSegments(this VerticalFrameSegment vfs, ref List<VerticalFrameSegment> verticalSegments, Document doc,
            XYZ startToEndDir, string tag, bool allowDiagonal = false, bool initalizeNewFramingManager = false, 
            bool includeSegmentsWithNoBeams = false)
        {
            // iteral starts at 0 on every call, so TMP_TAG2 numbering restarts for each source
            // segment. For example, a segment whose three beams are aligned, diagonal and aligned
            // gets the values 0 and 1 unless allowDiagonal is set.
            int iteral = 0;
            // Beams are resolved in the document through the source segment; null entries are
            // skipped without using an index.
            foreach (FamilyInstance beam in vfs.GetAllBeams(doc))
            {
                if (beam != null)
                {
                    // Only beams facing along startToEndDir in either sense are added, unless
                    // allowDiagonal is set. The non-short-circuit | evaluates both operands.
                    if (VectorUtils.IsVectorsEqualAnySide(beam.FacingOrientation, startToEndDir) | allowDiagonal)
                    {
                        // Each piece takes the beam's own location curve, index 0 and side Left,
                        // whatever the source segment's side was.
                        VerticalFrameSegment result = new VerticalFrameSegment(beam.GetLocationCurveCurve(), 0, FrameSide.Left);
                        result.TMP_TAG = tag;
                        // The index counts only beams that were added, so the numbers have no
                        // gaps.
                        result.TMP_TAG2 = (iteral++).ToString();
                        // TMP_TAG3 stores the source segment UID, so a piece can be traced back to
                        // the segment it was split from.
                        result.TMP_TAG3 = vfs.UID;
                        if (initalizeNewFramingManager)
                        {
                            // The new manager holds only this beam. Otherwise the split segment
                            // shares the source segment's manager, which holds all its beams.
                            result.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(beam, ""));
                        }
                        else
                        {
                            // Without initalizeNewFramingManager, every piece is given the source
                            // segment's manager instead of one of its own.
                            result.ProfileCurve.FramingBeamsMngr = vfs.ProfileCurve.FramingBeamsMngr;
                        }

                        // verticalSegments is passed by ref but only appended to, so the caller's
                        // list gets the pieces in beam order.
                        verticalSegments.Add(result);
                    }
                }
            }
            
            if(includeSegmentsWithNoBeams)
            {
                // The source segment itself is appended after its split pieces.
                verticalSegments.Add(vfs);
            }
        }

        public static void AddSeparateSegments(this VerticalFrameSegment vfs, List<Tuple<VerticalFrameSegment, string, string>> verticalSegments,
            Document doc, XYZ startToEndDir, string tag, string openingUid, string joinedOpeningUid = null, bool allowDiagonal = false)
        {
            // Pieces go into a fresh list first so each can be paired with the opening UIDs;
            // includeSegmentsWithNoBeams stays false, so the source segment is not added here.
            var studList = new List<VerticalFrameSegment>();
            // Opening splits always get their own per-beam manager.
            AddSeparateSegments(vfs, ref studList, doc, startToEndDir, tag, allowDiagonal, true);
            // Every tuple carries the same openingUid and joinedOpeningUid; the latter is null
            // unless the caller passes one.
            studList.ForEach(x => verticalSegments.Add(new Tuple<VerticalFrameSegment, string, string>(x, openingUid, joinedOpeningUid)));
        }

        /// <summary>
        /// Gathers opening studs for all openings of the frame; GetVerticalLinesAndBeams calls it
        /// with fetchSettings.OpeningSettings.
        /// </summary>
        public static List<LineBeamAndSegmentUID> GetOpeningBeamsVerticalLinesAndBeams(this TotalFrame totalWallFrame, Document doc,
            FetchOpeningVerticalLinesAndBeamsSettings fetchSettings,
            SheathigNearOpeningsSettings openingSheathingSettings = null)
        {
            // The list is created before the try, so a failure still returns a list, never null.
            List<LineBeamAndSegmentUID> lvc = new List<LineBeamAndSegmentUID>();
            try
            {
                // Nothing is fetched when the frame has no openings or the settings select
                // nothing.
                if (totalWallFrame.HasFrameOpenings() && !fetchSettings.None)
                {
                    // Each opening's results are appended in FrameOpenings order; if anything
                    // escapes the per-opening call, the loop ends and the list collected so far is
                    // returned.
                    foreach (FrameOpening fo in totalWallFrame.FrameOpenings)
                    {
                        lvc.AddRange(GetOpeningBeamsVerticalLinesAndBeams(doc,fo, fetchSettings, openingSheathingSettings,totalWallFrame));
                    }
                }
            }
            catch { }

            return lvc;
        }


        /// <summary>
        /// Collects the studs of one opening in a fixed order: kings, trimmers, the kings and
        /// trimmers of each single opening in a join, top trimmers, bottom trimmers, top cripples,
        /// bottom cripples, header frame and sill frame. Each group needs its fetchSettings flag,
        /// and most also pass the Left/Right side filter. Sheathing settings prune kings and
        /// trimmers and suppress top and bottom trimmers. frame is used only for joined openings.
        /// </summary>
        public static List<LineBeamAndSegmentUID> GetOpeningBeamsVerticalLinesAndBeams(Document doc, FrameOpening fOpening,
            FetchOpeningVerticalLinesAndBeamsSettings fetchSettings,
            SheathigNearOpeningsSettings openingSheathingSettings, TotalFrame frame)
        {
            List<LineBeamAndSegmentUID> vertical = new List<LineBeamAndSegmentUID>();
            // A null opening yields an empty list.
            if (fOpening != null)
            {
                if (fetchSettings.King)
                {
                    if (fOpening.KingStudsManager != null)
                    {
                        try
                        {
                            // Left and right are each checked separately against
                            // fetchSettings.Side, so each side is collected only when the setting
                            // admits it.
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                // Each left king segment is handled on its own, so the sheathing
                                // and most-inside rules below apply per segment; with two
                                // segments, each can lose its own first beam.
                                foreach (var leftStud in fOpening.KingStudsManager.LeftStuds.Segments)
                                {
                                    //KING
                                    List<FamilyInstance> fis = leftStud.GetAllBeams(doc);
                                    // With sheathing settings, the first (most inside) king stud
                                    // is dropped when neither it nor trimmers should count. If
                                    // later elements are excluded, the whole list is emptied,
                                    // including the most inside one.
                                    if (openingSheathingSettings != null)
                                    {
                                        // Unlike AddBeams, kings keep their first beam when the
                                        // opening has trimmer beams, even if the most inside
                                        // element is excluded.
                                        if (!openingSheathingSettings.IncludeElementMostInsideToOpening && !fOpening.HasTrimmerBeams(doc))
                                        {
                                            try
                                            {
                                                // The catch covers an empty list, where RemoveAt(0)
                                                // throws.
                                                fis.RemoveAt(0);
                                            }
                                            catch { }
                                        }
                                        if (!openingSheathingSettings.IncludeElementsAfterMostInsideToOpening)
                                        {
                                            fis.Clear();
                                        }
                                    }


                                    if (fetchSettings.GetOnlyMostInsideKingStud)
                                    {
                                        // A list of zero or one beam is kept as it is.
                                        if (fis.Count > 1)
                                        {
                                            // Take(1) keeps the first beam, treated here as the
                                            // most inside king stud.
                                            fis = fis.Take(1).ToList();
                                        }
                                    }

                                    foreach (FamilyInstance l in fis)
                                    {
                                        // Each entry holds a copy of the beam's location line, the
                                        // king segment's UID, the beam and the KingStud type.
                                        vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(),
                                            leftStud.UID, l, StudType.KingStud));
                                    }
                                }
                            }
                        }
                        catch { }
                        // The right side runs in its own try, so a failure on the left still lets
                        // the right kings be collected.
                        try
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                foreach (var rightStud in fOpening.KingStudsManager.RightStuds.Segments)
                                {
                                    // Right kings follow the same per-segment rules as the left
                                    // ones.
                                    List<FamilyInstance> fis = rightStud.GetAllBeams(doc);
                                    if (openingSheathingSettings != null)
                                    {
                                        if (!openingSheathingSettings.IncludeElementMostInsideToOpening && !fOpening.HasTrimmerBeams(doc))
                                        {
                                            try
                                            {
                                                fis.RemoveAt(0);
                                            }
                                            catch { }
                                        }
                                        if (!openingSheathingSettings.IncludeElementsAfterMostInsideToOpening)
                                        {
                                            fis.Clear();
                                        }
                                    }

                                    if (fetchSettings.GetOnlyMostInsideKingStud)
                                    {
                                        if (fis.Count > 1)
                                        {
                                            fis = fis.Take(1).ToList();
                                        }
                                    }
                                    foreach (FamilyInstance l in fis)
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(),
                                            rightStud.UID, l, StudType.KingStud));
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                if (fetchSettings.Trimmer)
                {
                    if (fOpening.TrimmerStudsManager != null)
                    {
                        // Trimmers go through AddBeams, which drops the first beam without the
                        // HasTrimmerBeams test used for kings and records an empty segment UID.
                        try
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                // Trimmers pass both the manager-level filter and the per-beam
                                // filter before sheathing rules are applied.
                                List<FamilyInstance> bf = fOpening.TrimmerStudsManager.GetLeftBeams(doc, fetchSettings.TrimmersFilter.SingleStudManagerFilter)
                                    .Where(beam => fetchSettings.TrimmersFilter.SingleElementFilter.Invoke(beam)).ToList();

                                // The left trimmers that survive both filters are handed to
                                // AddBeams, which applies the sheathing rules and adds them.
                                AddBeams(openingSheathingSettings, vertical, bf, StudType.TrimmerStud);
                            }
                        }
                        catch { }
                        // Right trimmers have their own try, as with kings.
                        try
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                List<FamilyInstance> bt = fOpening.TrimmerStudsManager.GetRightBeams(doc, fetchSettings.TrimmersFilter.SingleStudManagerFilter)
                                    .Where(beam => fetchSettings.TrimmersFilter.SingleElementFilter.Invoke(beam)).ToList();

                                AddBeams(openingSheathingSettings, vertical, bt, StudType.TrimmerStud);
                            }
                        }
                        catch { }
                    }
                }

                // For a joined opening, the kings and trimmers of each single opening in the join
                // are added on top of those taken from the opening's own managers above.
                if (fOpening.IsJoinedOpening())
                {
                    foreach (var singleFOpening in fOpening.GetSingleFrameOpenings(false))
                    {
                        // The index of this single opening within the join selects its own kings
                        // and trimmers.
                        var cf = fOpening.JoinedOpening.GetLeftRightTrimmersOrKingsOfSingleOpening(
                            fOpening.JoinedOpening.OpeningsInJoin.FindIndex(x => x.IsEqualOpenings(singleFOpening)), null, doc, frame);
                        // The first out list is treated as the left kings and the second as the
                        // right kings below; these come from GetMostInsideKingStuds, not from the
                        // whole king managers.
                        cf.GetMostInsideKingStuds(doc, out List<FamilyInstance> fis,out List<FamilyInstance> fis2);
                        if (fetchSettings.King)
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                // AddBeams may remove items from fis in place; the list is local
                                // to this loop pass.
                                AddBeams(openingSheathingSettings, vertical, fis, StudType.KingStud);
                            }
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                AddBeams(openingSheathingSettings, vertical, fis2, StudType.KingStud);
                            }
                        }

                        if (fetchSettings.Trimmer)
                        {
                            // The manager-level trimmer filter is applied inside this call, and
                            // the per-beam filter is applied just below, as in the non-joined
                            // path.
                            cf.GetMostInsideTrimmerStuds(doc,out List<FamilyInstance> fis3, out List<FamilyInstance> fis4,
                                fetchSettings.TrimmersFilter.SingleStudManagerFilter);

                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                // The per-beam trimmer filter runs on each side's list only when
                                // that side is admitted.
                                fis3 = fis3.Where(beam => fetchSettings.TrimmersFilter.SingleElementFilter.Invoke(beam)).ToList();
                                AddBeams(openingSheathingSettings, vertical, fis3, StudType.TrimmerStud);
                            }
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                fis4 = fis4.Where(beam => fetchSettings.TrimmersFilter.SingleElementFilter.Invoke(beam)).ToList();
                                AddBeams(openingSheathingSettings, vertical, fis4, StudType.TrimmerStud);
                            }
                        }
                    }
                }

                // Top and bottom trimmers are collected only when no sheathing settings are given.
                if (fOpening.HasTopTrimmers() && openingSheathingSettings == null)
                {
                    // Top trimmers of the opening's own manager are read in a try. Those of a
                    // joined opening sit outside any try in this method, so an exception there
                    // leaves the method before later groups are collected.
                    if (fetchSettings.TopTrimmer)
                    {
                        try
                        {
                            // Top trimmers are taken whole: every beam of every left and right
                            // segment, with no sheathing or most-inside pruning.
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                foreach (VerticalFrameSegment fs in fOpening.TopTrimmerStudsManager.GetLeftSegments())
                                {
                                    foreach (FamilyInstance fiv in fs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            fs.UID, fiv, StudType.TopTrimmerStud));
                                    }
                                }
                            }
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                foreach (VerticalFrameSegment fs in fOpening.TopTrimmerStudsManager.GetRightSegments())
                                {
                                    foreach (FamilyInstance fiv in fs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            fs.UID, fiv, StudType.TopTrimmerStud));
                                    }
                                }
                            }
                        }
                        catch { }
                        // Joined openings also add the top trimmer segments gathered across the
                        // whole join.
                        if (fOpening.IsJoinedOpening())
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                foreach (VerticalFrameSegment vfs in fOpening.JoinedOpening.GetAllTopTrimmerLeftSegments())
                                {
                                    foreach (var fiv in vfs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            vfs.UID, fiv, StudType.TopTrimmerStud));
                                    }

                                }
                            }
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                foreach (VerticalFrameSegment vfs in fOpening.JoinedOpening.GetAllTopTrimmerRightSegments())
                                {
                                    foreach (var fiv in vfs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            vfs.UID, fiv, StudType.TopTrimmerStud));
                                    }

                                }
                            }
                        }
                    }
                }


                // Bottom trimmers are gated on the manager being non-null, whereas top trimmers
                // use HasTopTrimmers; both are skipped when sheathing settings are given.
                if (fOpening.BottomTrimmerStudsManager != null && openingSheathingSettings == null)
                {
                    if (fetchSettings.BottomTrimmer)
                    {
                        try
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                foreach (VerticalFrameSegment fs in fOpening.BottomTrimmerStudsManager.GetLeftSegments())
                                {
                                    foreach (FamilyInstance fiv in fs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            fs.UID, fiv, StudType.BottomTrimmerStud));
                                    }
                                }
                            }
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                foreach (VerticalFrameSegment fs in fOpening.BottomTrimmerStudsManager.GetRightSegments())
                                {
                                    foreach (FamilyInstance fiv in fs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            fs.UID, fiv, StudType.BottomTrimmerStud));
                                    }
                                }
                            }
                        }
                        catch { }
                        
                        // As with top trimmers, the joined opening's bottom trimmer segments are
                        // added outside the try.
                        if (fOpening.IsJoinedOpening())
                        {
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Left))
                            {
                                foreach (VerticalFrameSegment vfs in fOpening.JoinedOpening.GetAllBottomTrimmerLeftSegments())
                                {
                                    foreach (var fiv in vfs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            vfs.UID, fiv, StudType.BottomTrimmerStud));
                                    }
                                }
                            }
                            if (FrameSideUtilities.IsOpeningSideAllowed(fetchSettings.Side, FrameSide.Right))
                            {
                                foreach (VerticalFrameSegment vfs in fOpening.JoinedOpening.GetAllBottomTrimmerRightSegments())
                                {
                                    foreach (var fiv in vfs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            vfs.UID, fiv, StudType.BottomTrimmerStud));
                                    }
                                }
                            }
                        }
                    }
                }


				// Unlike top and bottom trimmers, top cripples are collected even when sheathing
				// settings are given; the sheathing filter is applied inside AddTopCripples.
				if (fetchSettings.TopCripple)
                {
                    // The top cripple ridges of the header frame are included with the top cripple
                    // studs.
                    AddTopCripples(doc, openingSheathingSettings, vertical, fOpening.TopCrippleStudsManager, fOpening.HeaderFrame.TopCripleRidges);

                    if(fOpening.IsJoinedOpening())
                    {
                        try
                        {
                            // Each top cripple manager of the join is added in turn; the try wraps
                            // the whole foreach, so one failing manager ends the loop.
                            foreach(var tcm in fOpening.JoinedOpening.TopCrippleManagers)
                            {

                                // Joined-opening cripple managers are passed without ridges, so
                                // their ridges are not collected here.
                                AddTopCripples(doc, openingSheathingSettings, vertical, tcm, null);
                            }
                        }
                        catch { }
                    }
                }

                try
                {
                    // All bottom cripple sources share the try above, so an exception in any of
                    // them skips the rest of this group but not the header and sill frames.
                    if (fetchSettings.BottomCripple)
                    {
                        // Bottom cripples start with the sill frame's TopCripleRidges segments,
                        // listed as BottomCripleStud like the studs themselves.
                        if (fOpening.SillFrame.TopCripleRidges != null)
                        {
                            try
                            {
                                // Each ridge segment's beams are listed with that ridge segment's
                                // UID.
                                foreach (VerticalFrameSegment vfs in fOpening.SillFrame.TopCripleRidges.CrippleRidges)
                                {
                                    foreach (var fiv in vfs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            vfs.UID, fiv, StudType.BottomCripleStud));
                                    }
                                }
                            }
                            catch { }
                        }

                        //BOTTOM CRIPPLE
                        if (fOpening.BottomCrippleStudsManager != null)
                        {
                            // Studs come from both sides of the bottom cripple manager through
                            // GetAllSegments, with no side filter.
                            foreach (VerticalFrameSegment vfs in fOpening.BottomCrippleStudsManager.GetAllSegments())
                            {
                                foreach (var fiv in vfs.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                        vfs.UID, fiv, StudType.BottomCripleStud));
                                }
                            }
                        }
                        // Joined openings also contribute the bottom cripple segments of the whole
                        // join.
                        if(fOpening.IsJoinedOpening())
                        {
                            foreach (VerticalFrameSegment vfs in fOpening.JoinedOpening.GetAllBottomCrippleSegments())
                            {
                                foreach (var fiv in vfs.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                        vfs.UID, fiv, StudType.BottomCripleStud));
                                }
                            }
                        }
                    }
                }
                catch { }

                // Header and sill frame studs are both collected when both flags are set, each
                // only when its frame exists; neither is filtered by side.
                if (fetchSettings.HeaderFrameStud && fOpening.HeaderFrame != null)
                {
                    AddSillHeaderFrame(doc, vertical, fOpening.HeaderFrame, StudType.HeaderFrameStud);
                }
                if (fetchSettings.SillFrameStud && fOpening.SillFrame != null)
                {
                    AddSillHeaderFrame(doc, vertical, fOpening.SillFrame, StudType.SillFrameStud);
                }

                // The filter runs on SegmentBeam of every entry, including the entries added by
                // AddBeams.
                if (fetchSettings.DontTakeBuildInPlace)
                {
                    // Build-in-place beams are removed last, so this applies to every stud type
                    // collected above.
                    vertical.RemoveAll(x => BeamCreator.IsBuildInPlace(x.SegmentBeam));
                }
            }
            return vertical;
        }

        /// <summary>
        /// Walks single header frames, then their vertical segment groups, then segments, then
        /// beams. Null groups and null segment lists are skipped, and one try covers everything, so
        /// a failure stops the rest of this header or sill.
        /// </summary>
        private static void AddSillHeaderFrame(Document doc, List<LineBeamAndSegmentUID> vertical, OpeningHeaderFrame sillHeaderFrame, StudType studType)
        {
            try
            {
                foreach (var headerFrame in sillHeaderFrame.GetSingleHeaderFrames())
                {
                    if (headerFrame.VerticalSegmentGroups != null)
                    {
                        foreach (var vfsm in headerFrame.VerticalSegmentGroups)
                        {
                            if (vfsm != null && vfsm.Segments != null)
                            {
                                foreach (var vfs in vfsm.Segments)
                                {
                                    foreach (var fiv in vfs.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                            vfs.UID, fiv, studType));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds top cripple studs and, when given, cripple ridges, all typed TopCrippleStud. Left
        /// studs, right studs and ridges each run in their own try, so one failing part does not
        /// stop the others.
        /// </summary>
        private static void AddTopCripples(Document doc, SheathigNearOpeningsSettings openingSheathingSettings, List<LineBeamAndSegmentUID> vertical, CrippleStudManager topCrippleStudsManager, TopRidgeCrippleManager topCrippleRidgesManager)
        {
            // A null stud manager skips the studs, but ridges are still added when given.
            if (topCrippleStudsManager != null)
            {
                #region Left

                try
                {
                    // LeftStuds is dereferenced inside the try, so a manager without left studs
                    // throws, is caught, and the right studs are still read.
                    foreach (VerticalFrameSegment vfs in topCrippleStudsManager.LeftStuds.Segments)
                    {
                        foreach (var fiv in vfs.GetAllBeams(doc))
                        {
                            // For Pratt cripples under sheathing, only left-side beams running
                            // bottom-to-top in either sense are kept. Right-side beams and ridges
                            // are never filtered this way.
                            if (openingSheathingSettings != null && topCrippleStudsManager.CriplePanelType == CrippleType.Pratt)
                            {
                                // The beam's location vector is compared with BottomToTopDirection
                                // in either sense; a left beam at any other angle is dropped.
                                if (VectorUtils.IsVectorsEqualAnySide(openingSheathingSettings.BottomToTopDirection,
                                    LocationUtils.GetVectorOfElementLocationLine(fiv)))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                       vfs.UID, fiv, StudType.TopCrippleStud));
                                }
                            }
                            else
                            {
                                vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                        vfs.UID, fiv, StudType.TopCrippleStud));
                            }
                        }
                    }
                }
                catch { }

                #endregion
                #region Right
                try
                {
                    foreach (VerticalFrameSegment vfs in topCrippleStudsManager.RightStuds.Segments)
                    {
                        foreach (var fiv in vfs.GetAllBeams(doc))
                        {
                            vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                vfs.UID, fiv, StudType.TopCrippleStud));
                        }
                    }
                }
                catch { }
                #endregion
            }

            //Header

            if (topCrippleRidgesManager != null)
            {
                try
                {
                    // Ridges passed by the caller are added last, in CrippleRidges order.
                    foreach (VerticalFrameSegment vfs in topCrippleRidgesManager.CrippleRidges)
                    {
                        foreach (var fiv in vfs.GetAllBeams(doc))
                        {
                            vertical.Add(new LineBeamAndSegmentUID(fiv.GetLocationCurveLineAsCopy(),
                                vfs.UID, fiv, StudType.TopCrippleStud));
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// If the most inside element is excluded, the first beam is dropped. If later elements are
        /// excluded, the list is emptied. Note that this changes the caller's list in place.
        /// </summary>
        public static void AddBeams(SheathigNearOpeningsSettings openingSheathingSettings, List<LineBeamAndSegmentUID> vertical, List<FamilyInstance> beams, StudType typeOStud)
        {
            // Without sheathing settings the list is added exactly as given.
            if (openingSheathingSettings != null)
            {
                if (!openingSheathingSettings.IncludeElementMostInsideToOpening)
                {
                    try
                    {
                        // Any() keeps RemoveAt from running on an empty list.
                        if (beams.Any())
                        {
                            beams.RemoveAt(0);
                        }
                    }
                    catch { }
                }
                // With both flags false and beams [A, B, C], A is removed, then B and C are
                // cleared, and nothing is added; with only the first flag false, B and C are
                // added.
                if (!openingSheathingSettings.IncludeElementsAfterMostInsideToOpening)
                {
                    beams.Clear();
                }
            }

            foreach (FamilyInstance l in beams)
            {
                // These entries have an empty segment UID, since the beams come without their
                // segment.
                vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(), "", l, typeOStud));
            }
        }

        /// <summary>
        /// This delegates to the private method that reads the last framing beam of the segment.
        /// </summary>
        public static List<FamilyInstance> GetTopSegmentMostBottomBeams(Document doc, ProfileSegment segment, bool takeUncutIfNoCutBems = false)
        {
            return GetSegmentMostTopBeam(doc, segment, takeUncutIfNoCutBems);
        }
        /// <summary>
        /// This delegates to the private method that reads the first framing beam of the segment.
        /// </summary>
        public static List<FamilyInstance> GetTopSegmentMostTopBeams(Document doc, ProfileSegment segment, bool takeUncutIfNoCutBems = false)
        {
            return GetSegmentMostBottomBeam(doc, segment, takeUncutIfNoCutBems);
        }
        /// <summary>
        /// This takes the last framing beam of the manager, with its split pieces.
        /// </summary>
        public static List<FamilyInstance> GetSegmentMostBottomBeam(Document doc, IProfileCurve segment)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();

            try
            {
                // Any missing link in the chain from segment to FramingBeams leaves the result
                // empty.
                if (segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams != null)
                {
                    try
                    {
                        // Last throws on an empty beam list; the inner catch then returns the
                        // empty list.
                        var fbFirst = segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Last();
                        result = fbFirst.GetBeamAndSplittedBeams(doc);
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }
        /// <summary>
        /// This takes the first framing beam of the manager, with its split pieces.
        /// </summary>
        public static List<FamilyInstance> GetSegmentMostTopBeam(Document doc, IProfileCurve segment)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();

            try
            {
                if (segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams != null)
                {
                    try
                    {
                        // First throws on an empty beam list; the inner catch then returns the
                        // empty list.
                        var fbFirst = segment.ProfileCurve.FramingBeamsMngr.FramingBeams.First();

                        result = fbFirst.GetBeamAndSplittedBeams(doc);
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }


        /// <summary>
        /// Resolves to the private ProfileSegment overload, which reads the last framing beam; the
        /// bool argument rules out the two-argument IProfileCurve overload.
        /// </summary>
        public static List<FamilyInstance> GetBottomSegmentMostTopBeams(Document doc, ProfileSegment segment, bool takeUncutIfNoCutBems = false)
        {
            return GetSegmentMostTopBeam(doc, segment, takeUncutIfNoCutBems);
        }
        /// <summary>
        /// Resolves to the public ProfileSegment overload below, which reads the first framing
        /// beam.
        /// </summary>
        public static List<FamilyInstance> GetBottomSegmentMostBottomBeams(Document doc, ProfileSegment segment, bool takeUncutIfNoCutBems = false)
        {
            return GetSegmentMostBottomBeam(doc, segment, takeUncutIfNoCutBems);
        }

        private static List<FamilyInstance> GetSegmentMostTopBeam(Document doc, ProfileSegment segment, bool takeUncutIfNoCutBems = false)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();

            try
            {
                // LastOrDefault returns null for an empty list, so an empty manager gives an empty
                // result without reaching the uncut fallback.
                FramingBeam fbFirst = segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams?.LastOrDefault();

                // The uncut fallback and the row-beam step run only when the cut segment has at
                // least one framing beam.
                if (fbFirst != null)
                {
                    result = fbFirst.GetBeamAndSplittedBeams(doc);

                    // If the cut segment yields no beams and the caller allows it, the uncut
                    // segment's last beam is used instead.
                    if (takeUncutIfNoCutBems && result.Count == 0 && segment.UnCutSegment != null) 
                    {
                        // segment is replaced for the rest of the method, so the row-beam search
                        // below looks in the uncut segment's manager.
                        segment = segment.UnCutSegment;
                        // Last throws if the uncut manager has no beams; the catch then returns
                        // the empty result already in hand.
                        fbFirst = segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Last();
                        result = fbFirst.GetBeamAndSplittedBeams(doc);
                    }

                    // For a row beam, the result is replaced by the last beam sharing its tag, so
                    // a whole row resolves to one member.
                    if (fbFirst.IsRowBeam())
                    {
                        // Beams with a null tag are excluded, so a row beam whose tag is null
                        // finds no partners and keeps its own pieces.
                        List<FramingBeam> fbs = segment.ProfileCurve.FramingBeamsMngr.FramingBeams.FindAll(x => x.Tag != null && x.Tag == fbFirst.Tag);
                        if (fbs.Any())
                        {
                            result.Clear();
                            result.AddRange(fbs.Last().GetBeamAndSplittedBeams(doc));
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        public static List<FamilyInstance> GetSegmentMostBottomBeam(Document doc, ProfileSegment segment, bool takeUncutIfNoCutBems = false)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();

            try
            {
                // FirstOrDefault gives null for an empty list, which ends the method with an empty
                // result.
                FramingBeam fbFirst = segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams?.FirstOrDefault();

                if (fbFirst != null)
                {
                    result = fbFirst.GetBeamAndSplittedBeams(doc);

                    if(takeUncutIfNoCutBems && result.Count == 0 && segment.UnCutSegment != null)
                    {
                        segment = segment.UnCutSegment;
                        // As in the top variant, the uncut segment replaces segment, and an uncut
                        // manager with no beams throws into the catch.
                        fbFirst = segment.ProfileCurve.FramingBeamsMngr.FramingBeams.First();
                        result = fbFirst.GetBeamAndSplittedBeams(doc);
                    }

                    // For a row beam, the result is replaced by the first beam sharing its tag.
                    if (fbFirst.IsRowBeam())
                    {
                        List<FramingBeam> fbs = segment.ProfileCurve.FramingBeamsMngr.FramingBeams.FindAll(x => x.Tag != null && x.Tag == fbFirst.Tag);
                        if (fbs.Any())
                        {
                            result.Clear();
                            result.AddRange(fbs.First().GetBeamAndSplittedBeams(doc));
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Convenience overload that discards which side matched.
        /// </summary>
        public static VerticalFrameSegment SearchStudManagerByBeamUid(TrimmerStudManager studManager, string studUid)
        {
            return SearchStudManagerByBeamUid(studManager, studUid, out _);
        }

        /// <summary>
        /// The left studs are searched first. foundOnLeft is true only for a left match. Null is
        /// returned when neither side holds the beam UID.
        /// </summary>
        public static VerticalFrameSegment SearchStudManagerByBeamUid(TrimmerStudManager studManager, string studUid, out bool foundOnLeft)
        {
            // foundOnLeft is reset first, so it is false whenever the method returns null or a
            // right-side match.
            foundOnLeft = false;
            VerticalFrameSegment result = null;

            if (studManager != null)
            {
                if (studManager.LeftStuds?.Segments != null)
                {
                    try
                    {
                        // A segment whose ProfileCurve or manager is null makes Find throw; the
                        // catch ends the left search, and the right side is still searched.
                        result = studManager.LeftStuds.Segments.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                        if (result != null)
                        {
                            foundOnLeft = true;
                            return result;
                        }
                    }
                    catch { }
                }
                // The right side is searched only when the left has no match.
                if (studManager.RightStuds?.Segments != null)
                {
                    try
                    {
                        result = studManager.RightStuds.Segments.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                        if (result != null)
                        {
                            foundOnLeft = false;
                            return result;
                        }
                    }
                    catch { }
                }
            }

            return result;
        }
        #endregion


        /// <summary>
        /// Measures the frame with its stored side segments and no layer profile, so the
        /// parallel-line path is taken.
        /// </summary>
        public static double GetFrameWidth(TotalFrame totalWallFrame, Document doc)
        {
            return GetFrameWidth(doc, totalWallFrame.SideSegments, null, totalWallFrame);
        }
        public static double GetFrameWidth(Document doc, List<EndFrameSegment> sideSegments, HostObjectProfileInLayer hostProfile, TotalFrame totalWallFrame)
        {
            double halfStartB = 0, halfEndB = 0;
            // This overload discards the half offsets and returns only the width.
            return GetFrameWidth(doc, sideSegments, hostProfile, totalWallFrame, out halfStartB, out halfEndB);
        }

        public static double GetFrameWidth(Document doc, List<EndFrameSegment> sideSegments, HostObjectProfileInLayer hostProfile, TotalFrame frame, out double halfStartB, out double halfEndB)
        {
            // halfStartB and halfEndB are the left and right side symbol offsets at position 0;
            // they go back to the caller and are also added to the width.
            halfStartB = FrameEndUtils.GetSideFamilySymbolOffset(FrameSide.Left, frame, hostProfile, doc, 0);
            halfEndB = FrameEndUtils.GetSideFamilySymbolOffset(FrameSide.Right, frame, hostProfile, doc, 0);

            double totalLcLength;
            if (hostProfile == null)
            {
                // Without a profile, the width is the distance between the two end segment lines
                // plus both half symbol offsets. SideSegments must have at least two entries, with
                // [0] and [1] as the ends.
                totalLcLength = IntersectUtil.GetDistanceBetweenParallelLines(doc, sideSegments[0].ProfileCurve.GetLine(), sideSegments[1].ProfileCurve.GetLine()) + halfStartB + halfEndB;
            }
            else
            {
                // With a profile, distances are measured on the profile surface along LeftToRight,
                // and the half offsets are converted the same way.
                totalLcLength = hostProfile.ProfilePlane.GetDistanceOnSurface(
    sideSegments[0].ProfileCurve.GetLine().GetEndPoint(0),
    sideSegments[1].ProfileCurve.GetLine().GetEndPoint(0),
                    frame.CommonWallFrameInfo.FrameV.LeftToRight
) + hostProfile.ProfilePlane.GetDistanceOnSurface(halfStartB + halfEndB);
            }

            return totalLcLength;
        }

        public static XYZ GetFrameSideCoordinateAtZeroPossition(BelveTra.Revit.FramingExtensions4D.Classes.Framing.WallFramingManager wallFramingManager, FrameSide frameSide)
        {
            // The left end segment is the default and only Right swaps it, so Undefined is treated
            // as Left here and in the offset direction below.
            var endFrameSegment = wallFramingManager.Frame.GetLeftEndFrameSegment();
            if (frameSide == FrameSide.Right)
            {
                endFrameSegment = wallFramingManager.Frame.GetRightEndFrameSegment();
            }
            // Z_ is the symbol offset for the requested side from a FrameEndsCalculator built on
            // the manager, at position 0.
            var Z_ = new FrameEndsCalculator(wallFramingManager).GetSideFamilySymbolOffset(frameSide, 0);

            // The start point of the end segment's profile curve is the base that is then moved
            // along LeftToRight.
            XYZ zeroPoint = endFrameSegment.ProfileCurve.GetStartPoint();
            if (frameSide == FrameSide.Right)
            {
                // The end segment start is moved outward by the symbol offset minus the frame's
                // side offset: toward LeftToRight on the right, against it on the left. For
                // example, an offset of 0.3 and a side offset of 0.1 move it 0.2.
                zeroPoint += wallFramingManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight * (Z_ - wallFramingManager.Frame.GetSideOffset(frameSide));
            }
            else
            {
                zeroPoint += wallFramingManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() * (Z_ - wallFramingManager.Frame.GetSideOffset(frameSide));
            }


            return zeroPoint;
        }

        /// <summary>
        /// Gives the left or right placement origin for vertical studs, pulled inward by that
        /// side's offset; returns null if the placement points cannot be computed.
        /// </summary>
        public static XYZ GetLeftRightOrigin(this BelveTra.Revit.FramingExtensions4D.Classes.Framing.WallFramingManager frameManager, FrameSide frameSide)
        {
            try
            {
                XYZ lp = null, rp = null;

                // Both points are computed on every call though only one is returned; lp and rp
                // are filled by reference.
                frameManager.GetStartEndPointsForVerticalStudPlacement(frameManager.Frame,
                   frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight, ref lp, ref rp);

                // Any side other than Left, including Undefined, returns the right origin.
                if (frameSide == FrameSide.Left)
                {
                    // The left origin moves inward by the left side offset, and the right one
                    // moves back by the right side offset.
                    lp += frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight *
    frameManager.Frame.GetSideOffset(FrameSide.Left);
                    return lp;
                }

                // For a right side offset of 0.1, the right origin moves 0.1 against LeftToRight.
                rp += frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() *
                frameManager.Frame.GetSideOffset(FrameSide.Right);
                return rp;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Midpoint between the left and right stud-placement origins, measured along LeftToRight.
        /// </summary>
        public static XYZ GetFrameCenter(this BelveTra.Revit.FramingExtensions4D.Classes.Framing.WallFramingManager frameManager)
        {
            XYZ left = GetLeftRightOrigin(frameManager, FrameSide.Left);
            XYZ right = GetLeftRightOrigin(frameManager, FrameSide.Right);

            // The distance uses the host's live Fv while the origins use the frame's stored
            // FrameV; RefreshInfo copies Fv into FrameV on every read, so the two agree for
            // freshly read frames. For a distance of 4.0 the centre is 2.0 from the left origin.
            var dist = left.GetDistance(right, frameManager.FrameHost.Fv.LeftToRight, 0);

            // The centre is the left origin plus half the left-to-right distance along
            // LeftToRight.
            return left + frameManager.FrameHost.Fv.LeftToRight * dist / 2.0;
        }

        /// <summary>
        /// Wraps the element in a FramingHost, so storage is looked up on that wrapper's
        /// DirectFrameHost.
        /// </summary>
        public static bool HasFrameInfo(this Element element)
        {
            return HasFrameInfo(new FramingHost(element));
        }

        /// <summary>
        /// Only parts are checked, and only through their parent; any other element gives false
        /// even if it holds frame data itself.
        /// </summary>
        public static bool HasPartParentHasFrameInfo(Element element)
        {
            // The part's parent is wrapped in a new FramingHost, so the storage read is the
            // parent's, not the part's.
            if (element is Part p)
            {
                return HasFrameInfo(new FramingHost(p.GetPartParent()));
            }

            return false;
        }

        public static bool HasFrameInfo(this FramingHost element)
        {
            try
            {
                // The UID is not needed here; only the presence of a valid entity matters.
                if (HasFrameInfo(element, out _))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same as the FramingHost overload, with the element wrapped first.
        /// </summary>
        public static bool HasFrameInfo(this Element element, out string wallUid)
        {
            return HasFrameInfo(new FramingHost( element), out wallUid);
        }

        

        public static bool HasFrameInfo(this FramingHost element, out string wallUid)
        {
            // wallUid starts empty and stays empty unless a CommonWallFrameInfo entry deserializes
            // to a non-null CommonFrameInfo.
            wallUid = "";
            bool result = false;
            try
            {
                if (element != null)
                {
                    Entity schemaEntity = GetEntity(element);



                    if (schemaEntity != null && schemaEntity.IsValid())
                    {
                        // A valid entity alone makes this true, even when the frame info cannot be
                        // read.
                        result = true;
                        IDictionary<string, string> stringMap = schemaEntity.Get<IDictionary<string, string>>(WallFrameDataPerisistance.FieldName);

                        try
                        {
                            // The key is found by substring, not by exact name. If no key matches,
                            // the lookup fails into the inner catch; wallUid stays "" while the
                            // result stays true because the entity exists.
                            string fValue = stringMap.Keys.FirstOrDefault(x => x.Contains("CommonWallFrameInfo"));
                            if (stringMap.ContainsKey(fValue))
                            {
                                // The key found by substring may belong to any framed layer; with
                                // several layers, wallUid comes from whichever matching key the
                                // dictionary enumerates first.
                                var vf = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[fValue], typeof(CommonFrameInfo), true) as CommonFrameInfo;
                                if (vf != null)
                                {
                                    wallUid = vf.WallUID;
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Returns null for a null host, a missing schema or any exception. Revit's GetEntity
        /// returns an invalid entity when none is stored, so every caller also checks IsValid.
        /// </summary>
        public static Entity GetEntity(FramingHost element)
        {
            Entity result = null;
            try
            {
                if (element != null)
                {
                    Schema schema = WallFrameDataPerisistance.GetSchema();
                    if (schema != null)
                    {
                        // Storage is read from DirectFrameHost, which for a part is the part
                        // itself and not its parent.
                        result = element.DirectFrameHost.GetEntity(schema);
                    }
                }
            }
            catch { }

            return result;
        }
        /// <summary>
        /// Removes the whole frame entity from DirectFrameHost, which drops the data of every
        /// framed layer at once. Like any document change it needs an open transaction; otherwise
        /// the exception is swallowed and nothing is removed.
        /// </summary>
        public static void DeleteEntity(this FramingHost element)
        {
            try
            {
                Schema schema = WallFrameDataPerisistance.GetSchema();
                if (schema != null)
                {
                    element.DirectFrameHost.DeleteEntity(schema);
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the framed-layer list into the map only; putting the map back into the entity is
        /// left to the caller.
        /// </summary>
        public static void SaveLayerFramesToStringMap(IDictionary<string, string> stringMap, LayerFrames layerFrames)
        {
            try
            {
                // The existing entry is overwritten, otherwise it is added. Either way the map
                // holds exactly one "WallLayerFrames" entry.
                if (stringMap.ContainsKey("WallLayerFrames"))
                {
                    stringMap["WallLayerFrames"] = layerFrames.SerializeXml();
                }
                else
                {
                    stringMap.Add("WallLayerFrames", layerFrames.SerializeXml());
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads every frame stored on the element itself, not on its parts, and returns the first
        /// whose LayerInfo equals the layer; returns null when none match or reading fails.
        /// </summary>
        public static TotalFrame GetTotalFrameFromElement(FramingHost element, CompoundStructureLayerInfo layer)
        {
            try
            {
                // GetTotalFramesFromElement already runs RefreshInfo on each frame, so the
                // returned match is already migrated.
                var frames = GetTotalFramesFromElement(element);

                if (frames != null)
                {
                    return frames.FirstOrDefault(x => LayerComparer.IsEqual(element.Document, x.LayerInfo, layer));
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Searches the parent host and all its parts and returns every frame of the layer, or null
        /// if reading throws.
        /// </summary>
        public static List<TotalFrame> GetTotalFramesFromElement(this FramingHost element, CompoundStructureLayerInfo layer)
        {
            try
            {
                // ParentHost is used, so even a FramingHost over a part searches the whole parent
                // and its parts.
                var frames = GetAllTotalFramesFromElement(element.ParentHost);

                if (frames != null)
                {
                    return frames.FindAll(x => LayerComparer.IsEqual(element.Document, x.LayerInfo, layer));
                }
            }
            catch { }

            return null;
        }

        public static TotalFrame GetMainFrame(this FramingHost frameHost)
        {
            TotalFrame resultFrame = null;
            try
            {
                // Only the host's own storage is read here; frames stored on parts are not
                // candidates.
                List<TotalFrame> frames = GetTotalFramesFromElement(frameHost).FindAll(x => x.GetConfigurationType() == DefaultConfig.Config.ConfigurationType.Wood);

                // A single wood frame is returned directly; with none, the result is null.
                resultFrame = frames.FirstOrDefault();

                // When several wood frames exist, the one whose main layer has its structural
                // material inside the core boundary wins. Otherwise the first one is used.
                if (frames.Count > 1)
                {
                    var coreFrame = frames.Find(x => x.LayerInfo?.MainLayer?.IsStructuralMaterialIndexInCoreBoundary == true);
                    if (coreFrame != null)
                    {
                        resultFrame = coreFrame;
                    }
                }
            }
            catch { }

            return resultFrame;
        }

        /// <summary>
        /// Same selection as GetMainFrame for any configuration type: the first match, or the match
        /// whose main layer's structural material sits in the core boundary when there are several.
        /// </summary>
        public static TotalFrame GetFrame(this FramingHost frameHost, DefaultConfig.Config.ConfigurationType configurationType)
        {
            TotalFrame resultFrame = null;
            try
            {
                List<TotalFrame> frames = GetTotalFramesFromElement(frameHost).FindAll(x => x.GetConfigurationType() == configurationType);

                resultFrame = frames.FirstOrDefault();

                if (frames.Count > 1)
                {
                    var coreFrame = frames.Find(x => x.LayerInfo?.MainLayer?.IsStructuralMaterialIndexInCoreBoundary == true);
                    if (coreFrame != null)
                    {
                        resultFrame = coreFrame;
                    }
                }
            }
            catch { }

            return resultFrame;
        }
        /// <summary>
        /// Returns the first WoodLog frame without any core-layer preference; returns null when
        /// there is none or reading fails.
        /// </summary>
        public static TotalFrame GetWoodLogFrame(this FramingHost frameHost)
        {
            TotalFrame frame = null;
            try
            {
                frame = GetTotalFramesFromElement(frameHost).Find(x => x.GetConfigurationType() == DefaultConfig.Config.ConfigurationType.WoodLog);
                
            }
            catch { }

            return frame;
        }

        /// <summary>
        /// Frames of the host and of its parent's parts are searched, keeping only Wood
        /// configurations in host-then-parts order.
        /// </summary>
        public static List<TotalFrame> GetAllMainFrames(FramingHost frameHost)
        {
            List<TotalFrame> frames = null;
            try
            {
                frames =  GetAllTotalFramesFromElement(frameHost).FindAll(x => x.GetConfigurationType() == DefaultConfig.Config.ConfigurationType.Wood);
            }
            catch { }

            return frames;
        }

        /// <summary>
        /// Convenience overload for a plain HostObject that reads only that object's own storage;
        /// an exception yields an empty list.
        /// </summary>
        public static List<TotalFrame> GetTotalFramesFromElement(this HostObject frameHost)
        {
            try
            {
                return GetTotalFramesFromElement(new FramingHost( frameHost));
            }
            catch { }

            return new List<TotalFrame>();
        }

        public static List<TotalFrame> GetAllTotalFramesFromElement(this HostObject frameHost)
        {
            try
            {
                var frames = GetTotalFramesFromElement(new FramingHost(frameHost));
                // Frames stored on parts of the host are appended after the host's own frames.
                frames.AddRange(GetFramesFromParts(frameHost));

                return frames;
            }
            catch { }
            return new List<TotalFrame>();
        }

        /// <summary>
        /// The first list comes from frameHost's DirectFrameHost storage; the parts are those of
        /// its ParentHost.
        /// </summary>
        public static List<TotalFrame> GetAllTotalFramesFromElement(FramingHost frameHost)
        {
            try
            {
                var frames = GetTotalFramesFromElement(frameHost);
                frames.AddRange(GetFramesFromParts(frameHost.ParentHost));
                
                return frames;
            }
            catch { }
            return new List<TotalFrame>();
        }

        /// <summary>
        /// Each part is wrapped in its own FramingHost, so its frames are read and refreshed
        /// against the part. A failing part stops the loop, and the frames gathered so far are
        /// returned.
        /// </summary>
        public static List<TotalFrame> GetFramesFromParts(HostObject frameHost)
        {
            List<TotalFrame> frames = new List<TotalFrame>();
            try
            {
                // GetAllParts supplies the parts, and frames are appended part by part in that
                // order.
                foreach (var part in frameHost.GetAllParts())
                {
                    frames.AddRange(GetTotalFramesFromElement(new FramingHost(part)));
                }
            }
            catch { }

            return frames;
        }

        /// <summary>
        /// Only parts with at least one frame are kept; a null WallAndFrames or an empty frame list
        /// is skipped.
        /// </summary>
        public static List<WallAndFrames> GetHostAndFramesFromParts(this HostObject frameHost)
        {
            List<WallAndFrames> frames = new List<WallAndFrames>();
            try
            {
                foreach (var part in frameHost.GetAllParts())
                {
                    var val = WallAndFrames.Get(new FramingHost(part));
                    if(val != null && val.Frames.Any())
                    {
                        frames.Add(val);
                    }
                }
            }
            catch { }

            return frames;
        }


        /// <summary>
        /// Builds one TotalFrame per stored framed layer, in FramedLayers order, from the host's
        /// own storage only. A null host or a missing entity gives an empty list, and a read
        /// failure gives the frames read so far.
        /// </summary>
        public static List<TotalFrame> GetTotalFramesFromElement(this FramingHost element)
        {
            List<TotalFrame> results = new List<TotalFrame>();
            

            try
            {
                if (element != null)
                {
                    Entity schemaEntity = GetEntity(element);

                    if (schemaEntity != null && schemaEntity.IsValid())
                    {
                        IDictionary<string, string> stringMap = schemaEntity.Get<IDictionary<string, string>>(WallFrameDataPerisistance.FieldName);

                        LayerFrames layerFramed = GetLayerFramesInfo(stringMap);
                        // RefreshLayers uses ParentHost's type, while the map itself comes from
                        // DirectFrameHost.
                        layerFramed.RefreshLayers(element.ParentHost.GetHostObjectType());

                        // Layers are not deduplicated, so two stored entries for one layer give
                        // two frames.
                        foreach (HostObjectLayerForConfig l in layerFramed.FramedLayers)
                        {
                            TotalFrame result = new TotalFrame();
                            // ReadLayerFrame reads only the keys named by this layer's DicNames
                            // from the shared map.
                            ReadLayerFrame(result, stringMap, l);
                            result.LayerInfo = l;

                            results.Add(result);
                        }
                    }
                }
            }
            catch { }

            // Refresh runs outside the read try. Frames read before a failure are still refreshed
            // and returned.
            foreach (var result in results)
            {
                RefreshInfo(result, element);
            }

            return results;
        }

        /// <summary>
        /// Maps each stored framed layer to its FramingLayerType through the host type's link
        /// configuration. Layers not found there are skipped, so the result can be shorter than
        /// FramedLayers. No frames are read.
        /// </summary>
        public static List<FrameLayerType> GetFramedLayers(FramingHost host)
        {
            List<FrameLayerType> resultFrame = new List<FrameLayerType>();

            try
            {
                Entity schemaEntity = GetEntity(host);

                if (schemaEntity != null && schemaEntity.IsValid())
                {
                    IDictionary<string, string> stringMap = schemaEntity.Get<IDictionary<string, string>>(WallFrameDataPerisistance.FieldName);

                    LayerFrames layerFramed = GetLayerFramesInfo(stringMap);
                    layerFramed.RefreshLayers(host.ParentHost.GetHostObjectType());

                    // Without link info for the host type, the result stays empty.
                    var linkInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(host.ParentHost.GetHostObjectType());

                    if (linkInfo != null)
                    {
                        foreach (var l in layerFramed.FramedLayers)
                        {
                            var fnd = linkInfo.FindInConfig(host.ParentHost.Document, l.MainLayer);
                            if(fnd != null)
                            {
                                resultFrame.Add(fnd.FramingLayerType);
                            }
                        }
                    }
                }
            }
            catch { }

            return resultFrame;
        }


        public static LayerFrames GetLayerFramesInfo(IDictionary<string, string> stringMap)
        {
            // The layer readers in this class call this first; the returned LayerFrames lists the
            // layers whose keys ReadLayerFrame then reads.
            LayerFrames result = new LayerFrames();
            try
            {
                // A missing "WallLayerFrames" key or bad XML falls into the catch. The result is
                // then an empty LayerFrames, never null.
                result = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap["WallLayerFrames"], typeof(LayerFrames), true) as LayerFrames ?? new LayerFrames();
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Each stored part is read in its own try. A missing key or a part that fails to
        /// deserialize leaves only that property at its default, and the rest still load.
        /// </summary>
        public static void ReadLayerFrame(TotalFrame result, IDictionary<string, string> stringMap, HostObjectLayerForConfig l)
        {
            try
            {
                #region 2


                try
                {
                    // SideSegments holds the frame ends; GetFrameWidth indexes [0] and [1] of it,
                    // and GetVerticalLinesAndBeams lists its beams as WallEndStud.
                    if (stringMap.Keys.Contains(l.DicNames.SideSegments))
                    {
                        result.SideSegments = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.SideSegments],
                            typeof(List<EndFrameSegment>), true) as List<EndFrameSegment>;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.VerticalFrameSegmentGroups))
                    {
                        result.VerticalSegmentGroups = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.VerticalFrameSegmentGroups],
                            typeof(List<VerticalFrameSegmentGroup>), true) as List<VerticalFrameSegmentGroup>;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.MiddleStudManager))
                    {
                        result.MiddleStudManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.MiddleStudManager],
                            typeof(MiddleStudBlockManager), true) as MiddleStudBlockManager;
                    }
                }
                catch { }
                #endregion
                #region 3a
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.TopLeftProfileSegmentGroup))
                    {
                        // The data is first read as the derived group type. If that yields null,
                        // it is read again as the generic base type, so either stored form loads
                        // into the same property.
                        result.TopLeftProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TopLeftProfileSegmentGroup],
                            typeof(TopLeftProfileSegmentGroup), true) as LeftProfileSegmentGroup<TopProfileSegment>;

                        // Only a null result from the derived-type read triggers the base-type
                        // read; an exception instead skips both reads and leaves the property
                        // unset.
                        if (result.TopLeftProfileSegmentGroup == null)
                        {
                            result.TopLeftProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TopLeftProfileSegmentGroup],
                            typeof(LeftProfileSegmentGroup<TopProfileSegment>), true) as LeftProfileSegmentGroup<TopProfileSegment>;
                        }
                    }

                }
                catch { }
                #endregion
                #region 3b
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.TopRightProfileSegmentGroup))
                    {
                        result.TopRightProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TopRightProfileSegmentGroup],
                            typeof(TopRightProfileSegmentGroup), true) as RightProfileSegmentGroup<TopProfileSegment>;

                        if (result.TopRightProfileSegmentGroup == null)
                        {
                            result.TopRightProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TopRightProfileSegmentGroup],
                            typeof(RightProfileSegmentGroup<TopProfileSegment>), true) as RightProfileSegmentGroup<TopProfileSegment>;
                        }
                    }

                }
                catch { }

                #endregion
                #region 4
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.CommonWallFrameInfo))
                    {
                        result.CommonWallFrameInfo = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.CommonWallFrameInfo], typeof(CommonFrameInfo), true) as CommonFrameInfo;
                        // Tool settings are made compatible right after reading, before anything
                        // else uses CommonWallFrameInfo.
                        InstanceToolSettingsVM.CheckAndFixToolSettingsCompatability(result.CommonWallFrameInfo);
                    }
                }
                catch { }
                #endregion
                #region 5
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.TopProfileNodes))
                    {
                        // TopProfileNodes and BottomProfileNodes carry the ridges that
                        // GetVerticalLinesAndBeams lists as RidgeStud.
                        result.TopProfileNodes = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TopProfileNodes],
                            typeof(List<TopProfileNode>), true) as List<TopProfileNode>;
                    }
                }
                catch { }
                #endregion
                #region 6
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.BottomProfileNodes))
                    {
                        result.BottomProfileNodes = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BottomProfileNodes],
                            typeof(List<BottomProfileNode>), true) as List<BottomProfileNode>;
                    }
                }
                catch { }
                #endregion
                #region 9a
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.BottomLeftProfileSegmentGroup))
                    {
                        result.BottomLeftProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BottomLeftProfileSegmentGroup],
                            typeof(BottomLeftProfileSegmentGroup), true) as LeftProfileSegmentGroup<BottomProfileSegment>;

                        if(result.BottomLeftProfileSegmentGroup == null)
                        {
                            result.BottomLeftProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BottomLeftProfileSegmentGroup],
                            typeof(LeftProfileSegmentGroup<BottomProfileSegment>), true) as LeftProfileSegmentGroup<BottomProfileSegment>;
                        }
                    }
                }
                catch { }

                #endregion
                #region 9b
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.BottomRightProfileSegmentGroup))
                    {
                        result.BottomRightProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BottomRightProfileSegmentGroup],
                            typeof(BottomRightProfileSegmentGroup), true) as RightProfileSegmentGroup<BottomProfileSegment>;

                        if (result.BottomRightProfileSegmentGroup == null)
                        {
                            result.BottomRightProfileSegmentGroup = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BottomRightProfileSegmentGroup],
                            typeof(RightProfileSegmentGroup<BottomProfileSegment>), true) as RightProfileSegmentGroup<BottomProfileSegment>;
                        }
                    }
                }
                catch { }

                #endregion
                #region 10

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.BottomPad))
                    {
                        // BottomPad and TopCover are read as their base model types.
                        result.BottomPad = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BottomPad], typeof(BottomProfileModelBase), true) as BottomProfileModelBase;
                    }
                }
                catch { }
                #endregion
                #region 11

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.TopCover))
                    {
                        result.TopCover = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TopCover], typeof(TopProfileModelBase), true) as TopProfileModelBase;
                    }
                }
                catch { }
                #endregion
                #region 12

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.FrameOpenings))
                    {
                        // FrameOpenings is read from its own key; the FrameOpeningsManager key,
                        // which DeleteLayerFromStringMap removes, is not read here.
                        result.FrameOpenings = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.FrameOpenings], typeof(List<FrameOpening>), true) as List<FrameOpening>;
                    }
                }
                catch { }
                #endregion

                #region 13

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.TJoinsManger))
                    {
                        // The T-joins read here are listed as TJoinStud by
                        // GetVerticalLinesAndBeams, and they are read and written by the
                        // nogging-connection migration in RefreshInfo.
                        result.TJoinsManger = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.TJoinsManger], typeof(TJoinManager), true) as TJoinManager;
                    }
                }
                catch { }
                #endregion
                #region 14
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.DefaultFrameInfo))
                    {

                        // DefaultFrameInfo is tried first. If it deserializes to null or throws,
                        // the same XML is read as FrameConfigurationInfo, so both stored forms end
                        // up in DefaultFrameInfo.
                        var va = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.DefaultFrameInfo],
                            typeof(DefaultFrameInfo), true);
                        if (va != null)
                        {
                            result.DefaultFrameInfo = va as DefaultFrameInfo;
                        }
                        else
                        {
                            try
                            {
                                if (stringMap.Keys.Contains(l.DicNames.DefaultFrameInfo))
                                {
                                    var deserializedFrameInfo = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.DefaultFrameInfo],
                                        typeof(FrameConfigurationInfo), true);
                                    if (deserializedFrameInfo != null)
                                    {
                                        result.DefaultFrameInfo = deserializedFrameInfo as FrameConfigurationInfo;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch
                {
                    try
                    {
                        if (stringMap.Keys.Contains(l.DicNames.DefaultFrameInfo))
                        {
                            var deserializedFrameInfo = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.DefaultFrameInfo],
                                typeof(FrameConfigurationInfo), true);
                            if (deserializedFrameInfo != null)
                            {
                                result.DefaultFrameInfo = deserializedFrameInfo as FrameConfigurationInfo;
                            }
                        }
                    }
                    catch { }
                }
                #endregion

                #region 15

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManagers))
                    {
                        // NoggingManagers, VerticalNoggingManagers and CutOpeningNoggingManagers
                        // are containers with a Managers list; NoggingManager to NoggingManager8
                        // are separate single slots, each with its own key.
                        result.NoggingManagers = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManagers], typeof(NoggingManagers), true) as NoggingManagers;
                    }
                }
                catch { }
                
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.VerticalNoggingManagers))
                    {
                        // GetVerticalLinesAndBeams iterates VerticalNoggingManagers.Managers when
                        // vertical noggings are requested.
                        result.VerticalNoggingManagers = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.VerticalNoggingManagers], typeof(NoggingManagers), true) as NoggingManagers;
                        // StudsType is not trusted from storage. Each manager in this group is
                        // forced to VerticalNoggingStud after reading.
                        result.VerticalNoggingManagers?.Managers?.ForEach(nm => nm.Settings.Settings.StudsType = StudType.VerticalNoggingStud);
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.CutOpeningNoggingManagers))
                    {
                        result.CutOpeningNoggingManagers = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.CutOpeningNoggingManagers], typeof(NoggingManagers), true) as NoggingManagers;
                        // Cut-opening nogging managers are likewise forced to CutOpeningStud.
                        result.CutOpeningNoggingManagers?.Managers?.ForEach(nm => nm.Settings.Settings.StudsType = StudType.CutOpeningStud);
                    }
                }
                catch { }

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager))
                    {
                        // A missing key leaves just this slot unset; the NoggingsManagerUtils step
                        // in RefreshInfo sees the frame only after all slots are read.
                        result.NoggingManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager2))
                    {
                        result.NoggingManager2 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager2], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager3))
                    {
                        result.NoggingManager3 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager3], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager4))
                    {
                        result.NoggingManager4 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager4], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager5))
                    {
                        result.NoggingManager5 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager5], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager6))
                    {
                        result.NoggingManager6 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager6], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager7))
                    {
                        result.NoggingManager7 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager7], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }
                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.NoggingManager8))
                    {
                        result.NoggingManager8 = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.NoggingManager8], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.VerticalNoggingManager))
                    {
                        result.VerticalNoggingManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.VerticalNoggingManager], typeof(NoggingsManager), true) as NoggingsManager;
                        if (result.VerticalNoggingManager?.NoggingSettings != null)
                        {
                            // Both the nogging settings and the manager settings get the vertical
                            // stud type, so either path reports VerticalNoggingStud.
                            result.VerticalNoggingManager.NoggingSettings.StudsType = StudType.VerticalNoggingStud;
                        }
                        // This line runs even when NoggingSettings is null; if the manager itself
                        // came back null, it throws and the catch leaves the property null.
                        result.VerticalNoggingManager.Settings.Settings.StudsType = StudType.VerticalNoggingStud;
                    }
                }
                catch { }

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.VerticalFreeNoggingManager))
                    {
                        result.VerticalFreeNoggingManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.VerticalFreeNoggingManager], typeof(NoggingsManager), true) as NoggingsManager;
                        if (result.VerticalFreeNoggingManager?.NoggingSettings != null)
                        {
                            // The free vertical manager gets VerticalFreeNoggingStud in both
                            // places, the type GetVerticalLinesAndBeams also gives its beams.
                            result.VerticalFreeNoggingManager.NoggingSettings.StudsType = StudType.VerticalFreeNoggingStud;
                        }
                        result.VerticalFreeNoggingManager.Settings.Settings.StudsType = StudType.VerticalFreeNoggingStud;
                    }
                }
                catch { }

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.CutOpeningsManager))
                    {
                        // CutOpeningsManager is read as a NoggingsManager, with no stud type
                        // forced on it.
                        result.CutOpeningsManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.CutOpeningsManager], typeof(NoggingsManager), true) as NoggingsManager;
                    }
                }
                catch { }

                #endregion

                #region 16

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.FrameDetailsId))
                    {
                        result.FrameDetailsId = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.FrameDetailsId], typeof(FrameDetailsIdentity), true) as FrameDetailsIdentity;
                    }
                }
                catch { }
                #endregion

                #region 17

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.VerticalHoleManager))
                    {
                        // VerticalHoleManager, DetailsOnStudsJoistsManager and
                        // DetailsOnHorizontalManager all share the VerticalHolesManager type but
                        // use separate keys.
                        result.VerticalHoleManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.VerticalHoleManager], typeof(VerticalHolesManager), true) as VerticalHolesManager;
                    }
                }
                catch { }
                #endregion

                #region 18

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.DetailsOnStudsJoistsManager))
                    {
                        // The details on studs/joists are stored with the same
                        // VerticalHolesManager type as vertical holes.
                        result.DetailsOnStudsJoistsManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.DetailsOnStudsJoistsManager], typeof(VerticalHolesManager), true) as VerticalHolesManager;
                    }
                }
                catch { }
                #endregion

                #region 19

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.AdditionalDetailsManager))
                    {
                        result.AdditionalDetailsManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.AdditionalDetailsManager], typeof(AdditionalDetailsManager), true) as AdditionalDetailsManager;
                    }
                }
                catch { }
                #endregion

                #region 20

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.DetailsOnHorizontalManager))
                    {
                        result.DetailsOnHorizontalManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.DetailsOnHorizontalManager], typeof(VerticalHolesManager), true) as VerticalHolesManager;
                    }
                }
                catch { }
                #endregion

                #region 21

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.AdditionalElementsManager))
                    {
                        // AdditionalElementsManager supplies the additional verticals, vertical
                        // blocks and support studs listed by GetVerticalLinesAndBeams, and the
                        // vertical-face details re-tagged when a frame moves to a new host.
                        result.AdditionalElementsManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.AdditionalElementsManager], typeof(AdditionalElementManager), true) as AdditionalElementManager;
                    }
                }
                catch { }
                #endregion

                #region 22

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.BracingManager))
                    {
                        // BracingManager and BracingGroupManager are read separately; no vertical
                        // collection in this class uses them.
                        result.BracingManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BracingManager], typeof(BracingManager), true) as BracingManager;
                    }
                }
                catch { }
                #endregion

                #region 23

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.BracingGroupManager))
                    {
                        result.BracingGroupManager = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.BracingGroupManager], typeof(Framing.Bracing.BraceGroups.BraceGroupManager), true) as Framing.Bracing.BraceGroups.BraceGroupManager;
                    }
                }
                catch { }
                #endregion

                #region 24

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.SplitsOfFrame))
                    {
                        result.SplitsOfFrame = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.SplitsOfFrame], typeof(FrameSplits), true) as FrameSplits;
                    }
                }
                catch { }
                #endregion

                #region 25

                try
                {
                    if (stringMap.Keys.Contains(l.DicNames.ExternalAdditionalFrameElements))
                    {
                        // ExternalAdditionalFrameElements provides the copied and external beams
                        // that GetVerticalLinesAndBeams types VerAdditionalElementSupportStud.
                        result.ExternalAdditionalFrameElements = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stringMap[l.DicNames.ExternalAdditionalFrameElements], typeof(FrameDataExtension), true) as FrameDataExtension;
                    }
                }
                catch { }
                #endregion
            }
            catch { }
        }

        /// <summary>
        /// Only the keys listed below are removed for the layer. Any other key under the layer's
        /// names stays in the map.
        /// </summary>
        public static void DeleteLayerFromStringMap(IDictionary<string, string> stringMap, HostObjectLayerForConfig l)
        {
            // The layer's DicNames decide which keys are removed.
            try
            {
                DeleteLayerFromStringMap(stringMap, l.DicNames);
            }
            catch { }
        }
        /// <summary>
        /// Each key is checked before removal, and one try wraps all removals, so an exception
        /// stops the remaining ones. The NoggingManager2 to NoggingManager8, VerticalHoleManager
        /// and AdditionalElementsManager keys, among others, are not removed here.
        /// </summary>
        public static void DeleteLayerFromStringMap(IDictionary<string, string> stringMap, NamesInDictionary dicNames)
        {
            try
            {
                #region 2
                if (stringMap.ContainsKey(dicNames.SideSegments))
                {
                    stringMap.Remove(dicNames.SideSegments);
                }

                if (stringMap.ContainsKey(dicNames.VerticalFrameSegmentGroups))
                {
                    stringMap.Remove(dicNames.VerticalFrameSegmentGroups);
                }
                if (stringMap.ContainsKey(dicNames.MiddleStudManager))
                {
                    stringMap.Remove(dicNames.MiddleStudManager);
                }

                #endregion
                #region 3a
                if (stringMap.ContainsKey(dicNames.TopLeftProfileSegmentGroup))
                {
                    stringMap.Remove(dicNames.TopLeftProfileSegmentGroup);
                }

                #endregion
                #region 3b
                if (stringMap.ContainsKey(dicNames.TopRightProfileSegmentGroup))
                {
                    stringMap.Remove(dicNames.TopRightProfileSegmentGroup);
                }

                #endregion
                #region 4
                if (stringMap.ContainsKey(dicNames.CommonWallFrameInfo))
                {
                    stringMap.Remove(dicNames.CommonWallFrameInfo);
                }
                #endregion
                #region 5
                if (stringMap.ContainsKey(dicNames.TopProfileNodes))
                {
                    stringMap.Remove(dicNames.TopProfileNodes);
                }
                #endregion
                #region 6
                if (stringMap.ContainsKey(dicNames.BottomProfileNodes))
                {
                    stringMap.Remove(dicNames.BottomProfileNodes);
                }
                #endregion
                #region 8
                if (stringMap.ContainsKey(dicNames.FrameOpeningsManager))
                {
                    stringMap.Remove(dicNames.FrameOpeningsManager);
                }
                #endregion
                #region 9a
                if (stringMap.ContainsKey(dicNames.BottomLeftProfileSegmentGroup))
                {
                    stringMap.Remove(dicNames.BottomLeftProfileSegmentGroup);
                }
                #endregion
                #region 9b
                if (stringMap.ContainsKey(dicNames.BottomRightProfileSegmentGroup))
                {
                    stringMap.Remove(dicNames.BottomRightProfileSegmentGroup);
                }
                #endregion
                #region 10
                if (stringMap.ContainsKey(dicNames.BottomPad))
                {
                    stringMap.Remove(dicNames.BottomPad);
                }
                #endregion
                #region 11
                if (stringMap.ContainsKey(dicNames.TopCover))
                {
                    stringMap.Remove(dicNames.TopCover);
                }
                #endregion
                #region 12
                if (stringMap.ContainsKey(dicNames.FrameOpenings))
                {
                    stringMap.Remove(dicNames.FrameOpenings);
                }
                #endregion

                if (stringMap.ContainsKey(dicNames.TJoinsManger))
                {
                    stringMap.Remove(dicNames.TJoinsManger);
                }
                #region 14
                if (stringMap.ContainsKey(dicNames.DefaultFrameInfo))
                {
                    stringMap.Remove(dicNames.DefaultFrameInfo);
                }
                #endregion

                #region 15

                if (stringMap.ContainsKey(dicNames.NoggingManagers))
                {
                    stringMap.Remove(dicNames.NoggingManagers);
                }

                if (stringMap.ContainsKey(dicNames.VerticalNoggingManagers))
                {
                    stringMap.Remove(dicNames.VerticalNoggingManagers);
                }

                if (stringMap.ContainsKey(dicNames.CutOpeningNoggingManagers))
                {
                    stringMap.Remove(dicNames.CutOpeningNoggingManagers);
                }

                if (stringMap.ContainsKey(dicNames.NoggingManager))
                {
                    stringMap.Remove(dicNames.NoggingManager);
                }

                

                #endregion

                #region 22
                if (stringMap.ContainsKey(dicNames.BracingManager))
                {
                    stringMap.Remove(dicNames.BracingManager);
                }
                #endregion
                #region 23
                if (stringMap.ContainsKey(dicNames.BracingGroupManager))
                {
                    stringMap.Remove(dicNames.BracingGroupManager);
                }
                #endregion

                #region 24
                if (stringMap.ContainsKey(dicNames.SplitsOfFrame))
                {
                    stringMap.Remove(dicNames.SplitsOfFrame);
                }
                #endregion

                #region 25
                if (stringMap.ContainsKey(dicNames.ExternalAdditionalFrameElements))
                {
                    stringMap.Remove(dicNames.ExternalAdditionalFrameElements);
                }
                #endregion
            }
            catch { }
        }

        /// <summary>
        /// This runs on every read of a frame and migrates old stored settings to the current
        /// model. Most steps are wrapped separately so one failing step does not block the others.
        /// </summary>
        public static void RefreshInfo(TotalFrame result, FramingHost frameHost, XYZ startToEndDirection = null)
        {
            try
            {
                // A null frame or host makes the whole refresh a no-op.
                if (result != null && frameHost != null)
                {
                    // Plate and frame-end migrations run before offsets and host info are set.
                    SeparateSlopedNonSlopedPlatesMigrate.Migrate(result);
                    // IfDoNotMakePanelsThenVIsCutEnds.Process runs next, still before any host
                    // data is copied in.
                    var wd = new IfDoNotMakePanelsThenVIsCutEnds();
                    wd.Process(result);


                    try
                    {
                        // Side offsets are reset to 0 on every read, both in the frame info and in
                        // the default offsets.
                        result.CommonWallFrameInfo.DOffsetLeft = 0;
                        result.CommonWallFrameInfo.DOffsetRight = 0;

                        result.DefaultFrameInfo.DefaultWallOffsetsInfo.Offsets.LeftOffset = 0;
                        result.DefaultFrameInfo.DefaultWallOffsetsInfo.Offsets.RightOffset = 0;
                    }
                    catch { }

                    try
                    {
                        // Slope, vectors and host type are taken from the current host each time,
                        // not from storage, so a moved or edited host stays consistent.
                        result.CommonWallFrameInfo.FrameHostSlope = frameHost.GetFrameHostSlope();
                    }
                    catch { }

                    try
                    {
                        // Fv is read once, so FrameV and the default start-to-end direction come
                        // from the same vector.
                        var fv = frameHost.Fv;
                        result.CommonWallFrameInfo.FrameV = fv;
                        // Without an explicit direction, start-to-end follows the host's
                        // LeftToRight vector.
                        if (startToEndDirection == null)
                        {
                            // StartToEndDirection is stored as a serialization XYZ; GetXYZ
                            // converts it back for the frame-end offset and the T-join filter in
                            // GetVerticalLinesAndBeams.
                            result.CommonWallFrameInfo.StartToEndDirection = new Extentions.Serialization.XYZ(
                            fv.LeftToRight);
                        }
                        else
                        {
                            // Host orientation is flipped when the connecting wall approaches from
                            // the side it points to. The core curve is then shifted by half the
                            // core width toward the connecting wall. For example, a 0.5 core width
                            // moves the curve 0.25 along wallDir.
                            result.CommonWallFrameInfo.StartToEndDirection = new Extentions.Serialization.XYZ(startToEndDirection);
                        }
                    }
                    catch { }

                    // The host type is set from the parent host's class (Wall, CeilingAndFloor or
                    // RoofBase); any other class keeps the stored FrameHostType.
                    if (frameHost.ParentHost is Autodesk.Revit.DB.Wall wall)
                    {
                        try
                        {
                            result.CommonWallFrameInfo.FrameHostType = FrameHostType.WallFrame;
                        }
                        catch { }

                        try
                        {
                            // The wall function comes from the type's FUNCTION_PARAM integer, cast
                            // to WallFunction.
                            result.CommonWallFrameInfo.WallTypeFunction =
                                (Autodesk.Revit.DB.WallFunction)wall.WallType.GetParameterValueAsInteger(BuiltInParameter.FUNCTION_PARAM);
                        }
                        catch { }
                    }
                    else if (frameHost.ParentHost is CeilingAndFloor)
                    {
                        try
                        {
                            result.CommonWallFrameInfo.FrameHostType = FrameHostType.FloorFrame;
                        }
                        catch { }
                    }
                    else if (frameHost.ParentHost is RoofBase)
                    {
                        try
                        {
                            result.CommonWallFrameInfo.FrameHostType = FrameHostType.RoofFrame;
                        }
                        catch { }
                    }

                    try
                    {
                        // A second compatibility step, this time on ToolsSettings itself, after
                        // the InstanceToolSettingsVM check done during ReadLayerFrame.
                        result.CommonWallFrameInfo.ToolsSettings.CheckAndFixToolSettingsCompatability();
                    }
                    catch { }

                    // The migrations to custom joins run after the nogging and skylight data are
                    // refreshed, and trimmer analyzers are set up after all joins are migrated.
                    MigrateTopBottomCripplesToCustomJoins.Migrate(result);

                    // Noggings and skylight data are refreshed against the live host.
                    NoggingsManagerUtils.RefreshNoggingsManagers(result, frameHost);
                    SkylightOpeningDataUtils.RefreshSkylightData(result, frameHost);

                    MigrateOldOpeningHeadersSillsToCustomJoins.Migrate(result);
                    new MigrateFrameEndsAndTToCustomJoins().Migrate(result);


                    // Empty custom trimmer joins are created for the openings first, then the
                    // trimmer analyzers are set up using the frame's current layer width.
                    CustomTypeLeftRightSideAnalyzer.InitEmptyCustomTrimmersJoins(result?.FrameOpenings, result, frameHost);
                    CustomTypeLeftRightSideAnalyzer.InitTrimmersCustomAnalyzers(result, frameHost.Document, result.GetCurrentLayerWidth());

                    JoinedFrameOpeningExtensions.MigrateKingsTrimmersToOwnFromMostSideOpenings(result);

                    // A null FrameOpenings list is treated as empty.
                    foreach (var fo in result.FrameOpenings ?? new List<FrameOpening>())
                    {
                        if (fo.IsJoinedOpening())
                        {
                            // Shared header, sill and support segments of a joined opening take
                            // the current layer width, so they match a layer whose width changed.
                            fo.JoinedOpening.SillPool?.SharedSegments?.ForEach(seg => seg.CurrentLayerWidth = result.GetCurrentLayerWidth());
                            fo.JoinedOpening.HeaderPool?.SharedSegments?.ForEach(seg => seg.CurrentLayerWidth = result.GetCurrentLayerWidth());
                            fo.JoinedOpening.TopSupportPool?.SharedSegments?.ForEach(seg => seg.CurrentLayerWidth = result.GetCurrentLayerWidth());
                        }
                        else
                        {
                            // Old count-based top trimmer settings are turned into a custom type
                            // built from the first layered type. The counts are then set to -1 so
                            // this migration does not run again.
                            if (fo.TopTrimmerStudsManager.CountLeft > -1 &&
                                fo.TopTrimmerStudsManager.CountRight > -1 &&
                                fo.TopTrimmerStudsManager.RowCount != -1 &&
                                fo.OpeningSettings.TopTrimmerLayeredTypes != null &&
                                fo.OpeningSettings.TopTrimmerLayeredTypes.Types?.Count > 0)
                            {
                                // For example, CountLeft 2, CountRight 2, RowCount 1 and one
                                // layered type pass the test. The custom type is built from
                                // Types[0] and the manager, then all three counts become -1, which
                                // fails the first test on the next read.
                                fo.OpeningSettings.CustomTopTrimmerType = new CustomTopBottomTrimmerType(
                                    fo.OpeningSettings.TopTrimmerLayeredTypes.Types[0], fo.TopTrimmerStudsManager);

                                fo.TopTrimmerStudsManager.CountLeft = fo.TopTrimmerStudsManager.CountRight = fo.TopTrimmerStudsManager.RowCount = -1;
                            }

                            // The bottom custom type is built from TopTrimmerLayeredTypes, the
                            // same source as the top one. Its counts are then set to -1 as well.
                            if (fo.BottomTrimmerStudsManager.CountLeft > -1 &&
                                fo.BottomTrimmerStudsManager.CountRight > -1 &&
                                fo.BottomTrimmerStudsManager.RowCount != -1 &&
                                fo.OpeningSettings.TopTrimmerLayeredTypes != null &&
                                fo.OpeningSettings.TopTrimmerLayeredTypes.Types?.Count > 0)
                            {
                                fo.OpeningSettings.CustomBottomTrimmerType = new CustomTopBottomTrimmerType(
                                    fo.OpeningSettings.TopTrimmerLayeredTypes.Types[0], fo.BottomTrimmerStudsManager);

                                fo.BottomTrimmerStudsManager.CountLeft = fo.BottomTrimmerStudsManager.CountRight = fo.BottomTrimmerStudsManager.RowCount = -1;
                            }
                        }


                    }


                    try
                    {
                        bool needFixConectedNogiingToEndStud = false;

                        // The flag is set before the check, so this migration runs at most once
                        // per frame. Its outcome lasts only if the frame is saved again.
                        if (result.CommonWallFrameInfo.ToolsSettings.ConnectNogingToExternalWallEndStudObsoleteSettingAlreadyMigrated == false)
                        {
                            result.CommonWallFrameInfo.ToolsSettings.ConnectNogingToExternalWallEndStudObsoleteSettingAlreadyMigrated = true;

                            // A fix is needed only when no frame end and no T-join already has the
                            // nogging connection turned on.
                            if (result.SideSegments?.Any(sideSeg => sideSeg.ConnectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud) != true &&
                                result.TJoinsManger?.TJoins?.Any(sideSeg => sideSeg.ConnectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud) != true)
                            {
                                needFixConectedNogiingToEndStud = true;
                            }


                        }


                        // When the flag was already true on read, needFix stays false and nothing
                        // below runs.
                        if (needFixConectedNogiingToEndStud)
                        {

                            // The value comes from the obsolete setting when it is set. Otherwise
                            // it defaults to on for the steel tool and off for wood. It is then
                            // written to every default frame-end config, side segment and T-join.
                            bool fromSettingsOld = false;

                            if (result.CommonWallFrameInfo.ToolsSettings.ConnectNogingToExternalWallEndStud != null)
                            {
                                fromSettingsOld = result.CommonWallFrameInfo.ToolsSettings.ConnectNogingToExternalWallEndStud.Value;
                            }
                            else
                            {
                                fromSettingsOld = GLOBAL_STATE.IsSteelTool();
                            }

                            // Where drops null configs and configs without misc settings, and
                            // ForEachExt then writes the value to the rest.
                            result.DefaultFrameInfo.DefaultWallFrame.GetAllFrameEndJoinsConnectionConfigs().Where(x => x?.MiscFrameEndSettings != null).ForEachExt(
                                conection => conection.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud =
                                fromSettingsOld);

                            // The same value goes to every frame end and T-join of this frame, so
                            // all ends agree after the migration.
                            result.SideSegments?.ForEach(sideSeg => sideSeg.ConnectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud =
                            fromSettingsOld);

                            result.TJoinsManger?.TJoins?.ForEach(sideSeg => sideSeg.ConnectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud =
                            fromSettingsOld);
                        }
                    }
                    catch { }


                    try
                    {
                        // Each additional tab is migrated in place; a null or empty tab list is
                        // skipped.
                        if (result?.AdditionalDetailsManager?.Settings?.AdditionalTabs?.IsNullOrEmptyIList() == false)
                        {
                            foreach (var v in result.AdditionalDetailsManager.Settings.AdditionalTabs)
                            {
                                DetailOnVerticalConfig.OnDeserializedMigrateSettings(v);
                            }
                        }
                    }
                    catch { }

                    // InitAdditionalManagerIfEmpty runs whether or not the tab migration
                    // succeeded.
                    result.InitAdditionalManagerIfEmpty();

                    // This sets a static value on BeamCreator, so the last frame read decides it
                    // for all later beam creation.
                    BeamCreator.AlwaysGetSlopeOnFramePlane = result.CommonWallFrameInfo.ToolsSettings.AlwaysSetStartEndSlopesOnFramePlane;

                    // The last two hooks see the frame after every migration above.
                    CustomConnectionLinkToConfiguration.OnFrameDeserialized(result);

                    OpeningConfigAsStudHelper.OnFrameDeserialized(result);
                }
            }
            catch { }

        }

        /// <summary>
        /// Collects every vertical member of the frame as LineBeamAndSegmentUID entries in a fixed
        /// order: studs, frame ends, additional studs and blocks, support studs, top then bottom
        /// ridges, openings, T-joins, vertical noggings and external elements. Deleted studs and
        /// beamless ends carry a null beam. includeMiddleStuds defaults to true here but to false
        /// in GetVerticalLinesBeamsForStuds.
        /// </summary>
        public static List<LineBeamAndSegmentUID> GetVerticalLinesAndBeams(this TotalFrame frame, Document doc, SheathigNearOpeningsSettings openingSheathingSettings = null,
            FetchVerticalLinesAndBeamsSettings fetchSettings = null, bool includeMiddleStuds = true)
        {
            List<LineBeamAndSegmentUID> vertical = new List<LineBeamAndSegmentUID>();

            if (fetchSettings == null)
            {
                // Default settings are fetched only when none are given; a caller's settings
                // object is used as it is.
                fetchSettings = FetchVerticalLinesAndBeamsSettings.GetDefaultSettings();
            }

            try
            {
                // The caller's settings decide each group. Without settings, the defaults are
                // used.
                if (fetchSettings.Studs)
                {
                    // Stud collection gets no sheathing settings, so sheathing rules never prune
                    // ordinary studs.
                    List<LineBeamAndSegmentUID> studLines = GetVerticalLinesBeamsForStuds(frame, doc,
                        fetchSettings.TakeStudssEvenIfNoBeamsPresentMeaningThatTheyAreDeleted,
                        includeMiddleStuds);

                    vertical.AddRange(studLines);
                }



                if (fetchSettings.FrameEnds)
                {
                    if (frame.SideSegments != null)
                    {
                        foreach (EndFrameSegment vfs in frame.SideSegments)
                        {
                            // Ends with beams give one WallEndStud entry per beam; an end without
                            // beams adds nothing unless TakeFrameEndsEvenIfNoBeamsPresent is set.
                            List<FamilyInstance> l = vfs.GetAllBeams(doc);

                            if (l.Any())
                            {
                                foreach (var l2 in l)
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(l2.GetLocationCurveLineAsCopy(),
                                    vfs.UID, l2, StudType.WallEndStud));
                                }
                            }
                            else
                            {
                                if (fetchSettings.TakeFrameEndsEvenIfNoBeamsPresent)
                                {
                                    try
                                    {
                                        // For an end with no beams, a line is synthesized from the
                                        // profile curve shifted by the side offset along
                                        // start-to-end, reversed on the right. It is tagged so
                                        // callers can tell it has no beam.
                                        double h = frame.GetSideOffset(vfs.Side);
                                        XYZ coord = frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                                        if (vfs.Side == FrameSide.Right)
                                        {
                                            coord = coord.Negate();
                                        }

                                        // For a left end with side offset 0.1 and StartToEnd
                                        // (1,0,0), the profile line moves 0.1 along +X; a right
                                        // end with the same offset moves 0.1 along -X.
                                        LineBeamAndSegmentUID lb = new LineBeamAndSegmentUID(vfs.ProfileCurve.GetCurve().CreateTransformed(
                                        Transform.CreateTranslation(coord * h)) as Line, 
                                        vfs.UID, null, StudType.WallEndStud)
                                        {
                                            Tag = "WallEndWithNoBeams"
                                        };


                                        vertical.Add(lb);
                                        
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                if (fetchSettings.AdditionalStuds)
                {
                    // Only elements with a created segment that has a profile curve contribute;
                    // plain verticals and vertical blocks are both typed VerAdditionalElementStud.
                    if (frame.AdditionalElementsManager?.Vertical != null)
                    {
                        foreach (AdditionalVerticalCreateData addElem0 in frame.AdditionalElementsManager.Vertical)
                        {
                            if (addElem0.CreatedSegment?.ProfileCurve != null)
                            {
                                foreach (var l in addElem0.CreatedSegment.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(),
                                        addElem0.CreatedSegment.UID, l, StudType.VerAdditionalElementStud));
                                }
                            }
                        }
                    }
                    if (frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks != null)
                    {
                        foreach(var blk in frame.AdditionalElementsManager.AdditionalVerticalBlocksManager.Blocks)
                        {
                            if(blk.CreatedSegment?.ProfileCurve != null)
                            {
                                foreach (var l in blk.CreatedSegment.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(),
                                        blk.CreatedSegment.UID, l, StudType.VerAdditionalElementStud));
                                }
                            }
                        }
                        
                    }
                }

                if (fetchSettings.AdditionalSupportStuds)
                {
                    if (frame.AdditionalElementsManager != null && frame.AdditionalElementsManager.VerticalSupportStuds != null)
                    {
                        foreach (AdditionalVerticalAdditionalStudCreateData addElem0 in frame.AdditionalElementsManager.VerticalSupportStuds)
                        {
                            if (addElem0.CreatedSegment != null && addElem0.CreatedSegment.ProfileCurve != null)
                            {
                                
                                // fetchSettings.Filter decides per support stud whether its beams
                                // are listed.
                                if (fetchSettings.Filter(addElem0))
                                {
                                    foreach (var fi in addElem0.CreatedSegment.GetAllBeams(doc))
                                    {
                                        vertical.Add(new LineBeamAndSegmentUID(fi.GetLocationCurveLineAsCopy(),
                                            addElem0.CreatedSegment.UID, fi, StudType.VerAdditionalElementStud));
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Top and bottom ridges are both typed RidgeStud, so callers cannot tell them
                // apart by type alone.
                if (fetchSettings.TopRidges)
                {
                    if (frame.TopProfileNodes != null && frame.TopProfileNodes.Count > 0)
                    {
                        foreach (TopProfileNode tn in frame.TopProfileNodes)
                        {
                            if (tn.Ridge != null)
                            {

                                foreach (var l in tn.Ridge.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(),
                                        tn.Ridge.UID, l, StudType.RidgeStud));
                                }
                            }
                        }
                    }
                }
                if (fetchSettings.BottomRidges)
                {
                    if (frame.BottomProfileNodes != null && frame.BottomProfileNodes.Count > 0)
                    {
                        foreach (BottomProfileNode tn in frame.BottomProfileNodes)
                        {
                            if (tn.Ridge != null)
                            {
                                foreach (var l in tn.Ridge.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(l.GetLocationCurveLineAsCopy(),
                                        tn.Ridge.UID, l, StudType.RidgeStud));
                                }
                            }
                        }
                    }
                }

                try
                {
                    // Openings are added in their own try, so a failure there keeps the studs and
                    // ends already collected.
                    vertical.AddRange(GetOpeningBeamsVerticalLinesAndBeams(frame, doc, fetchSettings.OpeningSettings, openingSheathingSettings));
                }
                catch { }

                #region Tjoins
                if (fetchSettings.Tjoin)
                {
                    try
                    {
                        // A null manager or a null TJoins list skips the group; null entries and
                        // entries without a centre segment are skipped one by one.
                        if (frame.TJoinsManger != null && frame.TJoinsManger.TJoins != null)
                        {
                            try
                            {

                                foreach (TJoinInfo tji in frame.TJoinsManger.TJoins)
                                {
                                    if (tji?.CenterSegment != null)
                                    {
                                        foreach (var f in tji.CenterSegment.GetAllBeams(doc))
                                        {
                                            // T-join studs are taken in any rotation when
                                            // sheathing allows it. Otherwise only studs facing
                                            // along start-to-end are taken.
                                            if(openingSheathingSettings != null && openingSheathingSettings.IncludeTRotatedElement)
                                            {
                                                vertical.Add(new LineBeamAndSegmentUID(f.GetLocationCurveLineAsCopy(),
                                                    tji.CenterSegment.UID, f, StudType.TJoinStud));
                                            }
                                            else if (VectorUtils.IsVectorsEqualAnySide(f.FacingOrientation, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ()))
                                            {
                                                vertical.Add(new LineBeamAndSegmentUID(f.GetLocationCurveLineAsCopy(),
                                                    tji.CenterSegment.UID, f, StudType.TJoinStud));
                                            }
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                #endregion

                if(fetchSettings.VerticalNoggings)
                {
                    // Each vertical nogging manager is handled in one of two modes, chosen by the
                    // custom block settings.
                    foreach(var v in frame.VerticalNoggingManagers.Managers)
                    {
                        // In center-axis mode, one entry per segment uses the segment line and
                        // only its first beam. It is tagged "DirectSplit".
                        if(fetchSettings?.CustomBlockSettings?.VerticalNoggingGetBlockCenterAxis == true)
                        {
                            foreach(var seg in v.GetAllSegments())
                            {
                                // The first beam may be null when the segment has none, so
                                // DirectSplit entries can carry a null beam.
                                vertical.Add(new LineBeamAndSegmentUID(seg.ProfileCurve.GetLine(),
                                   seg.UID, seg.GetAllBeams(doc).FirstOrDefault(), StudType.VerticalNoggingStud)
                                {
                                    Tag = "DirectSplit"
                                });
                            }
                        }
                        else
                        {
                            foreach (var seg in v.GetAllSegments())
                            {
                                foreach (var fi in seg.GetAllBeams(doc))
                                {
                                    vertical.Add(new LineBeamAndSegmentUID(fi.GetLocationCurveLineAsCopy(),
                                        seg.UID, fi, StudType.VerticalNoggingStud));
                                }
                            }
                        }
                        
                    }
                    // Free vertical noggings have no centre-axis mode; each beam is listed with
                    // its own location line.
                    if(frame.VerticalFreeNoggingManager != null)
                    {
                        foreach (var seg in frame.VerticalFreeNoggingManager.GetAllSegments())
                        {
                            foreach (var fi in seg.GetAllBeams(doc))
                            {
                                vertical.Add(new LineBeamAndSegmentUID(fi.GetLocationCurveLineAsCopy(),
                                    seg.UID, fi, StudType.VerticalFreeNoggingStud));
                            }
                        }
                    }
                }

                if (fetchSettings.CopiedAndExternalElementsInFrame)
                {
                    try
                    {
                        // Only external beams whose location runs bottom-to-top in either sense
                        // are taken as verticals.
                        var externalVerticals = frame.ExternalAdditionalFrameElements.GetAllBeams(doc)
                            .Where(x => VectorUtils.IsVectorsEqualAnySide(LocationUtils.GetVectorOfElementLocationCurve(x), frame.CommonWallFrameInfo.FrameV.BottomToTop));

                        foreach (var fi in externalVerticals)
                        {
                            // External elements have no segment, so the UID is empty, and they are
                            // typed VerAdditionalElementSupportStud.
                            vertical.Add(new LineBeamAndSegmentUID(fi.GetLocationCurveLineAsCopy(),
                                "", fi, StudType.VerAdditionalElementSupportStud));
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // An exception in a group outside the inner tries ends collection, and the entries
            // gathered so far are returned.
            return vertical;
        }

        /// <summary>
        /// Lists the frame's stud segments as VerticalStud entries, one per beam. There is no try
        /// here, so an exception reaches the caller; in GetVerticalLinesAndBeams the outer catch
        /// then returns a list that is still empty.
        /// </summary>
        public static List<LineBeamAndSegmentUID> GetVerticalLinesBeamsForStuds(TotalFrame frame, Document doc, 
            bool takeStudssEvenIfNoBeamsPresentMeaningThatTheyAreDeleted = false,
            bool includeMiddleStuds = false)
        {
            List<LineBeamAndSegmentUID> vertical = new List<LineBeamAndSegmentUID>();

            // includeMiddleStuds is passed to GetStudSegments to include or leave out middle
            // studs.
            foreach (var segment in frame.GetStudSegments(includeMiddleStuds))
            {
                // A segment with no beams adds nothing unless deleted studs are requested.
                List<FamilyInstance> fis = segment.GetAllBeams(doc);
                // Segments with no beams still give a line from the profile, with a null beam,
                // when deleted studs are requested.
                if(takeStudssEvenIfNoBeamsPresentMeaningThatTheyAreDeleted)
                {
                    if(fis.Any() == false)
                    {
                        vertical.Add(new LineBeamAndSegmentUID(segment.ProfileCurve.GetLine(),
                            segment.UID, null, StudType.VerticalStud));
                    }
                }

                foreach (FamilyInstance fi in fis)
                {
                    vertical.Add(new LineBeamAndSegmentUID(fi.GetLocationCurveLineAsCopy(),
                               segment.UID, fi, StudType.VerticalStud));
                }
            }

            return vertical;
        }


        /// <summary>
        /// Adjusts a profile segment's curve at its frame-end side by the frame's side offset,
        /// corrected for the segment pitch, then stores the curve and its length on the segment.
        /// With bothEnds and a left-right manager, the opposite side's offset is applied to the far
        /// end as well.
        /// </summary>
        public static void ApplyFrameEndsOffset(ProfileSegment segment, Curve insertCurve, FrameSide side, Plane plane,
            bool bothEnds, XYZ vec, XYZ frameStartToEndDir
            , TotalFrame totalWallFrame
            , LeftRightManager tmpLeftRightManager)
        {
            // startEndVec is the curve's own direction, compared with the frame's start-to-end
            // direction to get StartEndAngle.
            XYZ startEndVec = VectorUtils.GetVectorOfCurve(insertCurve);

            // The curve end lying nearer its projection on the plane is the end treated as the
            // start. It stays 0 if the point calculation throws.
            int closePoint = 0;//- 0 start point; 1 end point
            // StartEndAngle is set from the unadjusted curve, before any offset is applied.
            segment.StartEndAngle = AngleUtils.GetMinAngle(frameStartToEndDir, startEndVec);
            bool isArc = insertCurve is Arc;

            try
            {
                XYZ dir = insertCurve.GetEndPoint(0);
                XYZ dir2 = insertCurve.GetEndPoint(1);

                // arcCS and arcCE receive the on-plane points matched to end 0 and end 1.
                BelveTra.Revit.FramingExtensions4D.Classes.Utils.ProfileSegmentUtils.GetCurvePointsOnPlane(out XYZ arcCS,
                    plane, insertCurve, dir, isArc, dir2, out XYZ arcCE);

                // d0 compares end 0 with its on-plane point, and d1 compares end 1 with its own;
                // for d0 = 0.0 and d1 = 0.4, end 0 counts as the close point.
                double d0 = arcCS.DistanceTo(dir);
                double d1 = arcCE.DistanceTo(dir2);

                // On a tie, the end point (1) is chosen.
                if (d0 < d1)
                {
                    closePoint = 0;
                }
                else
                {
                    closePoint = 1;
                }
            }
            catch { }

            try
            {
                double offsetDist;
                switch (side)
                {
                    case FrameSide.Left:
                        // The side offset is divided by cos(pitch) to measure it along the sloped
                        // segment. For example, 0.1 at a 60° pitch gives 0.2. The sign is negated
                        // before lengthening.
                        offsetDist = totalWallFrame.GetSideOffset(side) / Math.Cos(segment.Pitch);

                        // With a positive side offset, the amount handed to LenthenCurve is
                        // negative.
                        offsetDist = -offsetDist;
                        // LenthenCurve(d) serves the close end when it is the curve start, and
                        // LenthenCurve(0, d) when it is the end; the far end below uses the
                        // opposite call.
                        if (closePoint == 0)
                        {
                            insertCurve = insertCurve.LenthenCurve(offsetDist);
                        }
                        else
                        {
                            insertCurve = insertCurve.LenthenCurve(0, offsetDist);
                        }

                        // Without a left-right manager only the close end is adjusted, whatever
                        // bothEnds says.
                        if (tmpLeftRightManager != null)
                        {
                            // With a left-right manager and bothEnds, the opposite side's offset
                            // is applied to the other end of the curve.
                            if (bothEnds)
                            {
                                offsetDist = totalWallFrame.GetSideOffset(FrameSide.Right) / Math.Cos(segment.Pitch);

                                offsetDist = -offsetDist;
                                if (closePoint == 0)
                                {
                                    insertCurve = insertCurve.LenthenCurve(0, offsetDist);
                                }
                                else
                                {
                                    insertCurve = insertCurve.LenthenCurve(offsetDist);
                                }
                            }
                        }
                        break;

                    case FrameSide.Right:

                        // The Right case mirrors Left: the right offset goes to the close end and,
                        // with bothEnds and a manager, the left offset to the far end.
                        offsetDist = totalWallFrame.GetSideOffset(FrameSide.Right) / Math.Cos(segment.Pitch);

                        offsetDist = -offsetDist;
                        if (closePoint == 0)
                        {
                            insertCurve = insertCurve.LenthenCurve(offsetDist);
                        }
                        else
                        {
                            insertCurve = insertCurve.LenthenCurve(0, offsetDist);
                        }

                        if (tmpLeftRightManager != null)
                        {
                            if (bothEnds)
                            {
                                offsetDist = totalWallFrame.GetSideOffset(FrameSide.Left) / Math.Cos(segment.Pitch);

                                offsetDist = -offsetDist;
                                if (closePoint == 0)
                                {
                                    insertCurve = insertCurve.LenthenCurve(0, offsetDist);
                                }
                                else
                                {
                                    insertCurve = insertCurve.LenthenCurve(offsetDist);
                                }
                            }
                        }
                        break;

                    case FrameSide.Undefined:
                        break;

                    default:
                        break;
                }

                // The segment length is updated from the adjusted curve. For Undefined, the curve
                // is stored unchanged.
                segment.ProfileCurve.SetCurve(insertCurve);
                // Length is read back from the profile curve after SetCurve, so it matches the
                // stored curve.
                segment.Length = segment.ProfileCurve.GetLength();
            }
            catch { }
        }

        /// <summary>
        /// Copies the main host's frame entity onto the copied host.
        /// </summary>
        internal static void CopyFrameExtendedDataIfNull(FramingHost copiedFrameHost, 
            FramingHost mainFrameHost)
        {
            try
            {
                if(copiedFrameHost != null && mainFrameHost != null)
                {
                    // Nothing happens when the main host has no valid entity, so the copy keeps
                    // whatever it held.
                    Entity mainFrameEntity = GetEntity(mainFrameHost);

                    if (mainFrameEntity != null && mainFrameEntity.IsValid())
                    {
                        Entity copiedFrameEntity = GetEntity(copiedFrameHost);
                        // The main host's entity is always written onto the copied host, replacing
                        // whatever it held.
                        copiedFrameHost.DirectFrameHost.SetEntity(mainFrameEntity);
                    }
                }
            }
            catch { }
        }

        public static List<LineBeamAndSegmentUID> GetFrameVerticalsForSplitPurposes(this TotalFrame totalWallFrame, Document doc)
        {
            // The split-plate settings are the starting point.
            var fso = FetchVerticalLinesAndBeamsSettings.GetSettingsForSplitPlates();
            // Split purposes include build-in-place beams, unlike the opening default.
            fso.OpeningSettings.DontTakeBuildInPlace = false;

            // No sheathing settings are passed, so kings and trimmers are not pruned, and top and
            // bottom trimmers are included when the settings ask for them.
            return GetVerticalLinesAndBeams(totalWallFrame, doc, null, fso);
        }


        public static List<TotalFrame> GetFramesInLayer(CompoundStructureLayerInfo layer, FramingHost frameHost)
        {
            List<TotalFrame> frames = new List<TotalFrame>();
            try
            {
                // For a host object, the layer's frame on the host comes first, then frames of the
                // parts that belong to that layer. Any other host is read directly.
                if (frameHost.DirectFrameHost is HostObject)
                {
                    TotalFrame fr = GetTotalFrameFromElementSingular(frameHost, layer);
                    if (fr != null)
                    {
                        frames.Add(fr);
                    }

                    // All parts of the parent host are fetched, then narrowed to the parts of this
                    // layer.
                    List<Part> parts = frameHost.ParentHost.GetAllParts();

                    // Parts are matched to the layer using the host's BottomToTop vector. Each
                    // matching part's frames are read in full, so a part adds every frame it
                    // stores.
                    var layerParts = AssemblyPartsByConfigUtilities.GetLayerParts(frameHost,
                        new List<CompoundStructureLayerInfo>() { layer },
                        parts, frameHost.Fv.BottomToTop);

                    layerParts.ForEach(x => frames.AddRange(   TotalFrameUtils.GetTotalFramesFromElement(new FramingHost( x))));
                }
                else
                {
                    // A DirectFrameHost that is not a HostObject, such as a Part, returns every
                    // frame it stores without filtering by layer.
                    frames = TotalFrameUtils.GetTotalFramesFromElement(frameHost);
                }
            }
            catch { }

            // On failure, the frames gathered before the exception are returned.
            return frames;

        }

        /// <summary>
        /// Concatenates the top-most plates of each frame in list order.
        /// </summary>
        public static List<FamilyInstance> GetAllTopMostPlates(Document doc, List<TotalFrame> frames)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();

            // A null document, or a null or empty frame list, gives an empty result.
            if (doc != null && !frames.IsNullOrEmptyIList())
            {
                foreach (TotalFrame frame in frames)
                {
                    result.AddRange(GetAllTopMostPlates(doc, frame));
                }
            }

            return result;
        }

        public static List<FamilyInstance> GetAllTopMostPlates(Document doc, TotalFrame frame)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();

            // A null frame or document gives an empty list.
            if (frame != null && doc != null)
            {
                // Both the left and right top profile groups are added, left first.
                result.AddRange(frame.GetTopProfileMostTopBeams(doc, frame.TopLeftProfileSegmentGroup));
                result.AddRange(frame.GetTopProfileMostTopBeams(doc, frame.TopRightProfileSegmentGroup));                
            }

            return result;
        }
    }
}
