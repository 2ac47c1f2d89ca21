/*
 * Works out where CNC nailing lines go on sheathing parts that lie over a framing layer. Export
 * builds a profile record for each part from its front face and links overlapping parts. For each
 * part it extrudes the part profile to find the beams underneath and clips each beam's curve to
 * the part and beam solids. The clipped pieces become nailing curves, which are moved by
 * configured offsets relative to the part edges, shortened at their ends and projected onto the
 * part's front face. Each PartNailingSource keeps NailingCurves and NailingCurvesOriginal
 * index-aligned, because a moved curve is re-clipped against the original at the same index.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    /// <summary>
    /// Only Export uses instance state. Every other member is static and takes the configuration or
    /// host as an argument, so the static steps can also be called one by one in the order Export
    /// uses.
    /// </summary>
    public class NailingAnalysisEngine
    {
        /// <summary>
        /// Supplies the offsets and line-position settings read by the edge and end-trimming steps
        /// that Export passes it to.
        /// </summary>
        CurrentCncNailingConfiguration _currentConfig;
        /// <summary>
        /// Narrows the list of beams found under a part before nailing sources are built from them.
        /// It receives and returns a whole list, so it can drop beams but also reorder them.
        /// </summary>
        Func<List<FamilyInstance>, List<FamilyInstance>> _validBeamsUnderPartFilter;
        public NailingAnalysisEngine(CurrentCncNailingConfiguration currentConfig, Func<List<FamilyInstance>, List<FamilyInstance>> validBeamsUnderPartFilter = null)
        {
            _currentConfig = currentConfig;
            _validBeamsUnderPartFilter = validBeamsUnderPartFilter;
            // A null filter is replaced by the identity function, so Export can call the delegate
            // without a null check.
            if (_validBeamsUnderPartFilter == null)
            {
                _validBeamsUnderPartFilter = x => x;
            }
        }

        /// <summary>
        /// рассчитывает ПЕРВИЧНОЕ расположение линий гвоздей
        /// </summary>
        public List<PartNailingInfo> Export(FramingHost frameHost, List<Part> layerParts, List<FamilyInstance> allBeams, double distanceFromPartOuterFaceToFramingLayerOuterFace, XYZ directionFromFrameToSheathing)
        {
            // Parts without a ProfileModel, without an extruded solid, or left with no usable
            // nailing source add nothing here. An exception inside one part skips only that part.
            // An exception outside the loop still returns whatever was collected, sorted.
            var result = new List<PartNailingInfo>();
            try
            {
                // The sheathing direction serves as the normal that picks each part's front face.
                // Parts with no such face are left out of partInfos.
                var partInfos = GetPartInfos(layerParts, frameHost, directionFromFrameToSheathing);
                // Pairs of overlapping parts are linked before any part is processed, so every
                // PartAnalysisInfo already holds its relations when its edges and models are read
                // later.
                Analyse(partInfos);
                // Depth of the thin solid used for clipping. It is an int because
                // ClipToPartAndBeamSolid and GetInflatedBeamSolids take the depth as an int.
                var c = 1;
                // Extrusions run from the sheathing back toward the frame, which is where the
                // beams sit.
                var extrusionDir = directionFromFrameToSheathing.Negate();
                foreach (var partInfo in partInfos)
                {
                    if (partInfo.ProfileModel != null)
                    {
                        try
                        {
                            // This first solid reaches the full distance from the part face to the
                            // framing layer's outer face, so beams under the part are caught even
                            // across the gap.
                            var solid = GetInflatedSolid(partInfo.ProfileModel, extrusionDir, distanceFromPartOuterFaceToFramingLayerOuterFace);
                            if (solid != null)
                            {
                                var solidFilter = new ElementIntersectsSolidFilter(solid);
                                // ElementIntersectsSolidFilter is the Revit filter that tests each
                                // beam's geometry against the solid. Only beams that touch the
                                // deep part solid go on.
                                var nailingBeamsIntersectsWithPartSolid = allBeams.Where(x => solidFilter.PassesFilter(x)).ToList();

                                nailingBeamsIntersectsWithPartSolid = _validBeamsUnderPartFilter(nailingBeamsIntersectsWithPartSolid);

                                // Once beam detection is done the solid is rebuilt at depth c.
                                // From here on, only this thin solid is used to clip beam curves.
                                solid = GetInflatedSolid(partInfo.ProfileModel, extrusionDir, c);

                                var partNailingSources = new List<PartNailingSource>();
                                foreach (var beam in nailingBeamsIntersectsWithPartSolid)
                                {
                                    var nailingSource = new PartNailingSource(beam);
                                    // A beam whose source yields no ElementCurve gets no clipping
                                    // and is not added.
                                    if (nailingSource.ElementCurve != null)
                                    {
                                        ClipToPartAndBeamSolid(frameHost, nailingSource, solid, directionFromFrameToSheathing, extrusionDir, c, partInfo);
                                        partNailingSources.Add(nailingSource);
                                    }
                                }
                                // Sources whose curves end up with nothing inside both the part
                                // solid and the beam solid are dropped, so later steps see only
                                // beams that really carry nails.
                                partNailingSources.RemoveAll(x => x.ElementCurvesClipedToPartAndElementSolid.Count == 0);
                                if (!partNailingSources.IsNullOrEmptyIList())
                                {
                                    // These steps must run in this order. InitNailingCurves
                                    // creates NailingCurves and their originals. The edge step
                                    // moves and trims them. The final step shortens them at beam
                                    // ends. Projection then flattens the result onto the face
                                    // plane.
                                    InitNailingCurves(partNailingSources);
                                    CalculateNailingAlongPartEdges(frameHost, directionFromFrameToSheathing, partNailingSources, partInfo, _currentConfig);
                                    CalculateFinalNailingCurves(partNailingSources, _currentConfig);

                                    ProjectOnPartFrontFace(partNailingSources, partInfo);
                                    result.Add(new PartNailingInfo(partInfo, partNailingSources));
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Runs also after the outer catch, so a partial result is still returned in
            // bottom-left order.
            return SortByPartBottomLeftPoint(frameHost, result);
        }

        /// <summary>
        /// Orders parts by the bottom-left point of their profiles using the frame's left-to-right
        /// and bottom-to-top directions. OrderBy only runs at ToList inside the try. If any part
        /// info lacks a ProfileModel the assignment never happens, and the input list comes back
        /// unsorted.
        /// </summary>
        public static List<PartNailingInfo> SortByPartBottomLeftPoint(FramingHost frameHost, List<PartNailingInfo> partNailingInfos)
        {
            try
            {
                var comparer = new XYZ_ByMultipleDirectionComparer(frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                partNailingInfos = partNailingInfos.OrderBy(x => x.PartInfo.ProfileModel.BottomLeftPoint, comparer).ToList();
            }
            catch
            {
            }
            return partNailingInfos;
        }
        /// <summary>
        /// Fills the nailing source with the beam curve pieces inside the part, the inflated beam
        /// solid, the beam width, and a side plane on each side of the beam axis. When the beam
        /// axis misses the part, the curve is moved half a beam width to one side and then the
        /// other. For a beam 0.15 wide this tries offsets of +0.075 and then -0.075 across the
        /// beam. ElementCurve keeps the last offset tried.
        /// </summary>
        public static void ClipToPartAndBeamSolid(FramingHost frameHost, PartNailingSource nailingSource, Solid inflatedPartSolid, XYZ directionFromFrameToSheathing, XYZ extrusionDir, int extrusionDepth, PartAnalysisInfo partInfo)
        {
            // Only the segments of the curve that lie inside the solid are returned, not the parts
            // outside it.
            var opt = new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };
            nailingSource.InfatedPartSolid = inflatedPartSolid;
            // The curve is extended by 3 at both ends before intersecting, so a beam that ends
            // exactly at the part boundary still crosses the whole inflated solid. Only the inside
            // segments are kept, so the extension never shows in the result.
            var stickOutForPartIntersect = 3;
            nailingSource.ElementCurvesClipedToPart = inflatedPartSolid.IntersectWithCurve(LegthenCurve(nailingSource.ElementCurve, stickOutForPartIntersect, stickOutForPartIntersect), opt).ToList();
            // With no beam solid, no beam intersection is recorded and no side planes are set.
            nailingSource.InfatedBeamSolid = GetInflatedBeamSolids(frameHost, nailingSource.Element, directionFromFrameToSheathing, nailingSource, extrusionDir, extrusionDepth);
            if (nailingSource.InfatedBeamSolid != null)
            {
                // Lies in the part plane at right angles to the beam: the cross product of the
                // beam direction and the part normal. Width and the side planes are measured along
                // it.
                var beamWidthDir = nailingSource.ElementLcCurve.GetVectorOfCurve().CrossProduct(partInfo.ProfileModel.Normal);
                // Width is the extent of the beam's face curves along beamWidthDir.
                var beamWidth = GetBeamSizeByDirection(frameHost.Document, nailingSource.ElementFaceCurveModel.AllCurves, beamWidthDir);
                if (nailingSource.ElementCurvesClipedToPart.Count == 0)
                {
                    // Width is assigned only here, in the fallback for beams whose axis misses the
                    // part.
                    nailingSource.Width = beamWidth;
                    nailingSource.ElementCurve = LineUtils.MoveLine(nailingSource.ElementLcCurve as Line, (beamWidthDir * beamWidth) / 2);
                    nailingSource.ElementCurvesClipedToPart = inflatedPartSolid.IntersectWithCurve(LegthenCurve(nailingSource.ElementCurve, stickOutForPartIntersect, stickOutForPartIntersect), opt).ToList();
                    if (nailingSource.ElementCurvesClipedToPart.Count == 0)
                    {
                        nailingSource.ElementCurve = LineUtils.MoveLine(nailingSource.ElementLcCurve as Line, (beamWidthDir.Negate() * beamWidth) / 2);
                        nailingSource.ElementCurvesClipedToPart = inflatedPartSolid.IntersectWithCurve(LegthenCurve(nailingSource.ElementCurve, stickOutForPartIntersect, stickOutForPartIntersect), opt).ToList();
                    }
                }
                // Each piece inside the part is then intersected with the beam solid, which fills
                // the part-and-beam clipped list that Export checks.
                foreach (var elementCurve in nailingSource.ElementCurvesClipedToPart)
                {
                    nailingSource.InitIntersectWithBeamSolid(elementCurve);
                }
                // The two planes sit half a beam width either side of the beam's middle point,
                // each with its normal pointing away from the beam. The side-offset helpers
                // measure distances from them.
                nailingSource.LeftSidePlane = (nailingSource.ElementLcCurve.MiddlePoint() + (beamWidthDir.Negate() * (beamWidth / 2))).NewPlane(beamWidthDir.Negate());
                nailingSource.RightSidePlane = (nailingSource.ElementLcCurve.MiddlePoint() + (beamWidthDir * (beamWidth / 2))).NewPlane(beamWidthDir);
            }
        }
        /// <summary>
        /// Replaces every nailing curve in place by its projection onto the part's face plane, so
        /// all output lines lie on the front face whatever depth they were moved at.
        /// </summary>
        public static void ProjectOnPartFrontFace(List<PartNailingSource> partNailingSources, PartAnalysisInfo partInfo)
        {
            for (var i = 0; i < partNailingSources.Count; i++)
            {
                for (var j = 0; j < partNailingSources[i].NailingCurves.Count; j++)
                {
                    partNailingSources[i].NailingCurves[j] = ProjectionUtils.CurveProjectionOnPlane(partNailingSources[i].NailingCurves[j], partInfo.GetFacePlane());
                }
            }
        }
        /// <summary>
        /// Builds a solid from the beam's largest face or faces, extruded by extrusionDepth. As a
        /// side effect it stores the face curves as ElementFaceCurveModel, which supplies beam
        /// width and beam edges to later steps. It returns null when no solid could be made or an
        /// exception occurs.
        /// </summary>
        public static Solid GetInflatedBeamSolids(FramingHost frameHost, Element el, XYZ directionFromFrameToSheathing, PartNailingSource nailingSource, XYZ extrusionDir, int extrusionDepth)
        {
            try
            {
                var biggestFaces = FaceUtils.GetFacesOnBiggestFacePlaneAndTransformByDirection(el, directionFromFrameToSheathing);
                if (biggestFaces.Count == 1) // if element has only one face -> inflate it only on this face
                {
                    // Every edge loop of the single face is inflated, inner loops included. Loops
                    // whose solid fails are skipped, and so are their curves.
                    var beamFaceParallelToSheathing = FaceUtils.GetBiggestFaceAndTransformByDirection(el, directionFromFrameToSheathing);
                    var beamAllCurves = new List<Curve>();
                    var list = new List<Solid>();
                    foreach (EdgeArray loop in beamFaceParallelToSheathing.Face.EdgeLoops)
                    {
                        var loopCurves = EdgeUtils.GetEdgesAsCurves(loop);
                        // Edge curves are moved by the face's transform, so the solid and the
                        // curve model are in the same coordinates as the face.
                        loopCurves = loopCurves.Select(x => x.CreateTransformed(beamFaceParallelToSheathing.T)).ToList();
                        var solid = GetInflatedSolid(loopCurves, extrusionDir, extrusionDepth);
                        if (solid != null)
                        {
                            list.Add(solid);
                            beamAllCurves.AddRange(loopCurves);
                        }
                    }
                    if (!list.IsNullOrEmptyIList())
                    {
                        // The curve model is expressed in the frame's left-to-right and
                        // bottom-to-top axes, the same axes used for part profiles.
                        nailingSource.ElementFaceCurveModel = ProfileCurveUtils.GetFaceProfileModel(beamAllCurves.ConvertToArray(), frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                        // The solids are unioned one at a time, starting from the first. A single
                        // solid is returned as is.
                        Solid r = list.First();
                        for (int j = 1; j < list.Count; j++)
                        {
                            Solid o = list[j];
                            r = BooleanOperationsUtils.ExecuteBooleanOperation(r, o, BooleanOperationsType.Union);
                        }
                        return r;
                    }
                }
                else
                {
                    try
                    {
                        var beamAllCurves = new List<Curve>();
                        var list =  new List<Solid>();
                        foreach (var multiFace in biggestFaces)
                        {
                            // With several faces, only the longest edge loop of each face is used,
                            // so inner openings are ignored.
                            var beamEdges = EdgeUtils.GetEdgesAsCurves(multiFace.Face.EdgeLoops.GetLongestEdgeLoop()).Select(x => x.CreateTransformed(multiFace.T)).ToList();
                            var solid = GetInflatedSolid(beamEdges, extrusionDir, extrusionDepth);
                            list.Add(solid);
                            beamAllCurves.AddRange(beamEdges);
                        }
                        if (!list.IsNullOrEmptyIList())
                        {
                            // Built the same way as the single-face case, from every loop
                            // collected.
                            nailingSource.ElementFaceCurveModel = ProfileCurveUtils.GetFaceProfileModel(beamAllCurves.ConvertToArray(), frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                            Solid r = list.First();
                            for (int j = 1; j < list.Count; j++)
                            {
                                Solid o = list[j];
                                r = BooleanOperationsUtils.ExecuteBooleanOperation(r, o, BooleanOperationsType.Union);
                            }
                            return r;
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
            return null;
        }
        /// <summary>
        /// Places nailing lines relative to part edges in three passes. First, for each edge of the
        /// outer and inner models, lines of beams parallel to a free edge are set a configured
        /// distance inside it, and lines crossing a joint with another part are snapped to the
        /// joint and pushed inward. Next, lines still on a beam axis are moved sideways. Last, the
        /// ends of lines that cross an edge are shortened. The extrusionDir argument is what Export
        /// passes as the direction from frame to sheathing.
        /// </summary>
        public static void CalculateNailingAlongPartEdges(FramingHost frameHost, XYZ extrusionDir, List<PartNailingSource> partNailingSources, PartAnalysisInfo partInfo, CurrentCncNailingConfiguration currentConfig)
        {
            try
            {
                var facePlane = partInfo.GetFacePlane();
                // Outer and inner profile models are both walked, so lines are also placed along
                // the edges of openings.
                var models = partInfo.GetOutterAndInnerModels();
                //impose nailing lines to all beams
                foreach (var model in models)
                {
                    foreach (var partEdge in model.GetAllEdges())
                    {
                        try
                        {
                            // The inward vector points across the edge into the part. Every offset
                            // from this edge is measured along it.
                            var vectorFrompartEdgeToInsidePart = VectorFrompartEdgeToInsidePart(model, partEdge, partInfo.PartFrontFace);
                            // A thin strip solid along the edge. It is used below to test whether
                            // a nailing line already runs along the edge.
                            partEdge.EdgeSolid = GetInflatedEdgeSolid(frameHost, partEdge, vectorFrompartEdgeToInsidePart, extrusionDir);
                            if (partEdge.EdgeType == PartEdgeType.FreeSideEdge) 
                            {
                                // Keeps beams whose axis is parallel to the edge and whose
                                // face-plane projection overlaps the edge, where GetCommonLine is
                                // not null. They are ordered by the distance between beam axis and
                                // edge, nearest first.
                                var beamsOnPlane = partNailingSources.Where(nailingSource => nailingSource.ElementCurve.AreParallel(partEdge.EdgeCurve)).Select(nailingSource => new { nailingSource = nailingSource, edgeVector = partEdge.EdgeCurve.GetVectorOfCurve() })
                                .Select(a => new { a = a, edgeOnPlane = partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane) })
                                .Select(a => new { a = a, beamOnPlane = a.a.nailingSource.ElementCurve.CurveProjectionOnPlane(facePlane) })
                                .Select(a => new { a = a, commonLine = LineUtils.GetCommonLine(a.a.edgeOnPlane as Line, a.beamOnPlane.MakeCurveGoDirection(a.a.a.edgeVector) as Line, partInfo.ProfileModel.Normal, vectorFrompartEdgeToInsidePart) })
                                .Where(a => a.commonLine != null)
                                .Select(a => new { a = a, distance = CurveUtils.GetDistanceBetweenParallelLines(a.a.a.a.nailingSource.ElementCurve.CurveProjectionOnPlane(facePlane), partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane)) })
                                .Select(a => new { DistanceFromEdge = a.distance, NailingSource = a.a.a.a.a.nailingSource, EdgeInfo = partEdge })
                                .OrderBy(a => a.DistanceFromEdge);
                                foreach (var di in beamsOnPlane)
                                {
                                    if (di != null)
                                    {
                                        try
                                        {
                                            // The beam's own face edges that run parallel to the
                                            // part edge, nearest to it first.
                                            var orderedBeamEdges = di.NailingSource.ElementFaceCurveModel.AllCurves.Where(beamsEdge => beamsEdge.AreParallel(partEdge.EdgeCurve))
                                                .Select(beamsEdge => new { beamsEdge = beamsEdge, distance = CurveUtils.GetDistanceBetweenParallelLines(beamsEdge.CurveProjectionOnPlane(facePlane), partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane)) })
                                                .OrderBy(a => a.distance);
                                            // When the beam has no edge parallel to the part edge,
                                            // FirstOrDefault gives 0, so the flush branch below
                                            // also handles that case.
                                            var closestEdgeDistance = orderedBeamEdges.Select(a => a.distance).FirstOrDefault();
                                            // A beam edge flush with the part edge. Every nailing
                                            // line of the beam is moved so its start lies at the
                                            // Nr1 offset inside the edge.
                                            if (closestEdgeDistance.IsDoublesEqual(0))
                                            {
                                                for (var i = 0; i < di.NailingSource.NailingCurves.Count; i++)
                                                {
                                                    // Target point: the start of the edge moved inward
                                                    // by the Nr1 offset, then flattened onto the face
                                                    // plane.
                                                    var point = partEdge.EdgeCurve.GetEndPoint(0) + (vectorFrompartEdgeToInsidePart * GetAppropriateSideOffsetNr1(frameHost, partEdge.EdgeCurve, di.NailingSource, currentConfig, vectorFrompartEdgeToInsidePart));
                                                    point = ProjectionUtils.PointProjectionOnPlane(facePlane, point);
                                                    var point2 = ProjectionUtils.PointProjectionOnPlane(facePlane, di.NailingSource.NailingCurves[i].GetEndPoint(0));
                                                    // The push runs along the inward vector and is the
                                                    // signed gap between the line's start and the
                                                    // target. If the target is 0.05 inside the edge and
                                                    // the line starts 0.20 inside, the line moves 0.15
                                                    // back toward the edge.
                                                    var pushVec = vectorFrompartEdgeToInsidePart * PointUtils.GetDistanceInVerctorWithSign(point2, point, vectorFrompartEdgeToInsidePart);
                                                    MoveLineParallelToBeam(di.NailingSource, i, pushVec, partInfo);
                                                    di.NailingSource.EdgeInfo = partEdge;
                                                }
                                            }
                                            else
                                            {
                                                // Signed distances from the part edge to each
                                                // parallel beam edge, taken along the inward vector.
                                                // They are sorted so the edges furthest outward come
                                                // first.
                                                var distances = di.NailingSource.ElementFaceCurveModel.AllCurves.Where(beamsEdge => beamsEdge.AreParallel(partEdge.EdgeCurve))
                                                    .Select(beamsEdge => new { beamsEdge = beamsEdge, partEdgeOnPlane = partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane) })
                                                    .Select(a => new { a = a, beamsEdgeOnPlane = a.beamsEdge.CurveProjectionOnPlane(facePlane) })
                                                    .Select(a => new { a = a, distanceFromPartEdgeToBeamEdge = CurveUtils.GetDistanceBetweenParallelLinesWithSign(a.beamsEdgeOnPlane, a.a.partEdgeOnPlane, vectorFrompartEdgeToInsidePart) })
                                                    .OrderBy(a => a.distanceFromPartEdgeToBeamEdge)
                                                    .Select(a => new { DistanceFromPartEdgeToBeamEdge = a.distanceFromPartEdgeToBeamEdge, partEdgeOnPlane = a.a.a.partEdgeOnPlane, beamsEdgeOnPlane = a.a.beamsEdgeOnPlane })
                                                    .ToList();
                                                // Beam edges on both sides means the part edge runs
                                                // across the beam.
                                                var one = distances.Any(z => z.DistanceFromPartEdgeToBeamEdge < 0) && distances.Any(z => z.DistanceFromPartEdgeToBeamEdge > 0);
                                                // All distances positive means the whole beam lies
                                                // inside the part, inward of the edge.
                                                var two = distances.All(z => z.DistanceFromPartEdgeToBeamEdge > 0);
                                                // The minimum distance a line must keep from this
                                                // edge, either from the Nr6 setting or half the
                                                // side-plane distance.
                                                var distanceToPartEdge = GetAppropriateSideOffsetNr6(frameHost, partEdge.EdgeCurve, di.NailingSource, currentConfig, vectorFrompartEdgeToInsidePart);
                                                if (one)
                                                {
                                                    // Only beam edges inside the part count. The longest
                                                    // comes first and then the nearest, so the main face
                                                    // edge of the beam decides.
                                                    var d = distances.FindAllExt(z => z.DistanceFromPartEdgeToBeamEdge > 0).OrderByDescending(e => e.beamsEdgeOnPlane.ApproximateLength).ThenBy(e => e.DistanceFromPartEdgeToBeamEdge); //если есть ребра с - и + расстоянием то ищем сначала  +, а потом сортируем по убыванию длины
                                                    var distance = d.FirstOrDefault(z => z.DistanceFromPartEdgeToBeamEdge > 0).DistanceFromPartEdgeToBeamEdge;
                                                    // The inner beam edge is further in than the
                                                    // required minimum, so a line at that minimum still
                                                    // lands on the beam.
                                                    if (distance > distanceToPartEdge)
                                                    {
                                                        // Existing lines are moved when there is no edge
                                                        // strip to test, or when at least one line crosses
                                                        // the strip near the edge.
                                                        if (partEdge.EdgeSolid == null || di.NailingSource.NailingCurves.Any(c => partEdge.EdgeSolid.TrimCurveBySolid(c).Count > 0))
                                                        {
                                                            //ok this edge has acceptable distance
                                                            for (var i = 0; i < di.NailingSource.NailingCurves.Count; i++)
                                                            {
                                                                var point = partEdge.EdgeCurve.GetEndPoint(0) + (vectorFrompartEdgeToInsidePart * distanceToPartEdge);
                                                                point = ProjectionUtils.PointProjectionOnPlane(facePlane, point);
                                                                var point2 = ProjectionUtils.PointProjectionOnPlane(facePlane, di.NailingSource.NailingCurves[i].GetEndPoint(0));
                                                                var pushVec = vectorFrompartEdgeToInsidePart * PointUtils.GetDistanceInVerctorWithSign(point2, point, vectorFrompartEdgeToInsidePart);
                                                                MoveLineParallelToBeam(di.NailingSource, i, pushVec, partInfo);
                                                                di.NailingSource.EdgeInfo = partEdge;
                                                            }
                                                        }
                                                        else if (partEdge.EdgeSolid != null)
                                                        {
                                                            // When no line runs along the edge, a new line is
                                                            // cut from the beam curve inside the edge strip. It
                                                            // is added at the front of the list, with its copy at
                                                            // the front of the originals, and then moved.
                                                            var curvesOnRegionSolid = di.NailingSource.ClipElementCurveToSolids(partEdge.EdgeSolid);
                                                            // Nothing is added when the beam curve has no piece
                                                            // inside the edge strip.
                                                            if (curvesOnRegionSolid != null)
                                                            {
                                                                var point = partEdge.EdgeCurve.GetEndPoint(0) + (vectorFrompartEdgeToInsidePart * distanceToPartEdge);
                                                                point = ProjectionUtils.PointProjectionOnPlane(facePlane, point);
                                                                var point2 = ProjectionUtils.PointProjectionOnPlane(facePlane, curvesOnRegionSolid.GetEndPoint(0));
                                                                var pushVec = vectorFrompartEdgeToInsidePart * PointUtils.GetDistanceInVerctorWithSign(point2, point, vectorFrompartEdgeToInsidePart);
                                                                // Inserting at index 0 in both lists keeps
                                                                // NailingCurves and NailingCurvesOriginal aligned.
                                                                // MoveLineParallelToBeam then re-clips index 0
                                                                // against its own original.
                                                                di.NailingSource.NailingCurves.Insert(0, curvesOnRegionSolid);
                                                                di.NailingSource.NailingCurvesOriginal.Insert(0, curvesOnRegionSolid.Clone());
                                                                MoveLineParallelToBeam(di.NailingSource, 0, pushVec, partInfo);
                                                                di.NailingSource.EdgeInfo = partEdge;
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (two)
                                                {
                                                    //у ребра только позитивные расстояния
                                                    var d = distances.First();
                                                    // The first distance is the smallest, from the beam
                                                    // edge nearest the part edge.
                                                    var distance = d.DistanceFromPartEdgeToBeamEdge;
                                                    // Lines are moved only when that beam edge is at or
                                                    // inside the minimum offset. A beam edge further in
                                                    // leaves the lines where they are.
                                                    if (distance.IsLessOrEqual(distanceToPartEdge))
                                                    {
                                                        for (var i = 0; i < di.NailingSource.NailingCurves.Count; i++)
                                                        {
                                                            // The target is measured from the beam edge, not the
                                                            // part edge. With a beam edge 0.02 inside and an
                                                            // offset of 0.04, the lines land 0.06 from the part
                                                            // edge.
                                                            var point = d.beamsEdgeOnPlane.GetEndPoint(0) + (vectorFrompartEdgeToInsidePart * distanceToPartEdge);
                                                            var point2 = ProjectionUtils.PointProjectionOnPlane(facePlane, di.NailingSource.NailingCurves[i].GetEndPoint(0));
                                                            var pushVec = vectorFrompartEdgeToInsidePart * PointUtils.GetDistanceInVerctorWithSign(point2, point, vectorFrompartEdgeToInsidePart);
                                                            MoveLineParallelToBeam(di.NailingSource, i, pushVec, partInfo);
                                                            di.NailingSource.EdgeInfo = partEdge;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        { }
                                    }
                                }
                            }
                            else if (partEdge.EdgeType == PartEdgeType.SideEdgeJoinsWithOtherPart)
                            {
                                // Same selection as for free edges: parallel beams overlapping the
                                // joint edge in the face plane, nearest first.
                                var beamsOnPlane = partNailingSources.Where(nailingSource => nailingSource.ElementCurve.AreParallel(partEdge.EdgeCurve)).Select(nailingSource => new { nailingSource = nailingSource, edgeVector = partEdge.EdgeCurve.GetVectorOfCurve() })
                                .Select(a => new { a = a, edgeOnPlane = partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane) })
                                .Select(a => new { a = a, beamOnPlane = a.a.nailingSource.ElementCurve.CurveProjectionOnPlane(facePlane) })
                                .Select(a => new { a = a, commonLine = LineUtils.GetCommonLine(a.a.edgeOnPlane as Line, a.beamOnPlane.MakeCurveGoDirection(a.a.a.edgeVector) as Line, partInfo.ProfileModel.Normal, vectorFrompartEdgeToInsidePart) })
                                .Where(a => a.commonLine != null)
                                .Select(a => new { a = a, distance = CurveUtils.GetDistanceBetweenParallelLines(a.a.a.a.nailingSource.ElementCurve.CurveProjectionOnPlane(facePlane), partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane)) })
                                .Select(a => new { DistanceFromEdge = a.distance, NailingSource = a.a.a.a.a.nailingSource, EdgeInfo = partEdge })
                                .OrderBy(a => a.DistanceFromEdge);
                                foreach (var di in beamsOnPlane)
                                {
                                    if (di != null)
                                    {
                                        var se = false;
                                        //обрежем те лииии гвоздей которые пересекают это ребро солидом
                                        if (!di.NailingSource.InfatedBeamSolid.TrimCurvesBySolid(new List<Curve>() { partEdge.EdgeCurve }).IsNullOrEmptyIList())
                                        {
                                            var ec = partEdge.EdgeCurve.Clone();
                                            // The unbounded copy lets lines project onto the
                                            // edge's full line, not just onto its segment.
                                            ec.MakeUnbound();
                                            var available = new List<Curve>();
                                            // Each nailing line is projected onto the edge line.
                                            // Lines whose projection is null are dropped from the
                                            // new list.
                                            foreach(var l in di.NailingSource.NailingCurves)
                                            {
                                                var d = l.LineProjectationOnLine(ec);
                                                if (d != null)
                                                {
                                                    available.Add(d);
                                                }
                                            }
                                            if(!available.IsNullOrEmptyIList())
                                            {
                                                // Only NailingCurves is replaced here.
                                                // NailingCurvesOriginal keeps its earlier curves.
                                                di.NailingSource.NailingCurves = available;
                                                se = true;
                                            }
                                        }
                                        // The single | evaluates both sides. Lines are pushed in
                                        // when the beam axis lies exactly on the joint edge or
                                        // when they were just snapped onto it.
                                        if(di.DistanceFromEdge.IsDoublesEqual(0) | se)
                                        {
                                            for (var i = 0; i < di.NailingSource.NailingCurves.Count; i++)
                                            {
                                                var distanceToPartEdge = GetAppropriateSideOffsetNr2(frameHost, partEdge.EdgeCurve, di.NailingSource, currentConfig, vectorFrompartEdgeToInsidePart);
                                                // Lines are moved inward from where they are by the
                                                // full Nr2 offset. Lines snapped onto the joint end
                                                // up exactly Nr2 inside the part.
                                                var pushVec = vectorFrompartEdgeToInsidePart * distanceToPartEdge;
                                                MoveLineParallelToBeam(di.NailingSource, i, pushVec, partInfo);
                                                di.NailingSource.EdgeInfo = partEdge;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                // Nr5 offsets trim line ends at joints between parts. Nr3 is the sideways shift
                // for lines still on a beam axis.
                var defaultDistance = currentConfig.GetOffset(NailingLineOffsetType.FromSplitingEdge_Nr5);
                var defaultDistanceVert = currentConfig.GetOffset(NailingLineOffsetType.FromSplitingEdgeVertical_Nr5);
                var defaultDistanceFromlineToSelf = currentConfig.GetOffset(NailingLineOffsetType.FromSelf_Nr3);
                //передвинем все линии на оси балки наружу параллельно плоскости панели
                foreach (var nailingSource in partNailingSources)
                {
                    try
                    {
                        for (var i = 0; i < nailingSource.NailingCurves.Count; i++)
                        {
                            // A line still lying on the beam axis was moved by none of the edge
                            // rules above.
                            if (CurveUtils.GetDistanceBetweenParallelLines(nailingSource.ElementLcCurve, nailingSource.NailingCurves[i]).IsDoublesEqual(0))
                            {
                                // Sideways direction in the part plane. Its sense depends on the
                                // line's direction, so lines on the axis of opposite beams can
                                // move to opposite sides.
                                var beamWidthDir = nailingSource.NailingCurves[i].GetVectorOfCurve().CrossProduct(partInfo.ProfileModel.Normal);
                                var pushVec = beamWidthDir * defaultDistanceFromlineToSelf;
                                MoveLineParallelToBeam(nailingSource, i, pushVec, partInfo);
                            }
                        }
                    }
                    catch
                    { }
                }
                //default
                foreach (var model in models)
                {
                    foreach (var partEdge in model.GetAllEdges())
                    {
                        var vectorFrompartEdgeToInsidePart = VectorFrompartEdgeToInsidePart(model, partEdge, partInfo.PartFrontFace);
                        // Sources whose beam is cut off by the part at either end, meaning
                        // IsElementEndInPart is false there, and which cross this edge rather than
                        // run along it.
                        var one = partNailingSources
                            .Select(nailingSource => new { nailingSourceStartIsClippedToPart = !nailingSource.IsElementEndInPart(0), nailingSourceEndIsClippedToPart = !nailingSource.IsElementEndInPart(1), nailingSource = nailingSource })
                            .Where(a => (a.nailingSourceStartIsClippedToPart || a.nailingSourceEndIsClippedToPart) && !a.nailingSource.ElementCurve.AreParallel(partEdge.EdgeCurve))
                            .Select(a => new { NailingSourceStartIsClippedToPart = a.nailingSourceStartIsClippedToPart, NailingSourceEndIsClippedToPart = a.nailingSourceEndIsClippedToPart, NailingSource = a.nailingSource });
                        foreach (var nailingSource in one)
                        {
                            try
                            {
                                // Reset for every edge. The trims for one edge apply only when a
                                // line end lies on that edge.
                                var endAddition = 0d;
                                var startAddition = 0d;
                                if (nailingSource.NailingSourceStartIsClippedToPart)
                                {
                                    // The start is tested with the first curve's start point and
                                    // the end with the last curve's end point, so only the outer
                                    // ends of a beam's lines are checked against the edge.
                                    var nailingLinePoint = ProjectionUtils.PointProjectionOnPlane(facePlane, nailingSource.NailingSource.NailingCurves.FirstOrDefault().GetEndPoint(0));
                                    if (CurveUtils.IsPointOnCurve(partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane), nailingLinePoint))
                                    {
                                        if (partEdge.EdgeType == PartEdgeType.FreeSideEdge)
                                        {
                                            // Negative values shorten in LegthenCurve. The start
                                            // is pulled back from a free edge by the Nr1 offset.
                                            startAddition = -GetAppropriateSideOffsetNr1(frameHost, partEdge.EdgeCurve, nailingSource.NailingSource, currentConfig, vectorFrompartEdgeToInsidePart);

                                            if (partEdge.EdgePositionByProfile == PartEdgePosition.SideEdge)
                                            {
                                                var proectedNail = nailingSource.NailingSource.ElementCurveMoved.CurveProjectionOnPlane(facePlane);
                                                // The start is trimmed by the Nr5 value instead
                                                // when the moved beam curve starts at least one
                                                // beam width away from where the line meets the
                                                // edge.
                                                if(proectedNail.GetEndPoint(0).DistanceTo(nailingLinePoint).IsMoreOrEqual(nailingSource.NailingSource.Width))
                                                {
                                                    // The Nr5 value is picked as vertical or horizontal
                                                    // from the first nailing line's direction.
                                                    startAddition = -GetAppropriateSideOffset(frameHost, nailingSource.NailingSource.NailingCurves.FirstOrDefault(), defaultDistance, defaultDistanceVert);
                                                }
                                            }
                                        }
                                        else if (partEdge.EdgeType == PartEdgeType.SideEdgeJoinsWithOtherPart)
                                        {
                                            // At a joint with another part, the horizontal Nr5
                                            // value is always used, whatever the line's direction.
                                            startAddition = -defaultDistance;
                                        }
                                    }
                                }
                                if (nailingSource.NailingSourceEndIsClippedToPart)
                                {
                                    var nailingLinePoint = ProjectionUtils.PointProjectionOnPlane(facePlane, nailingSource.NailingSource.NailingCurves.LastOrDefault().GetEndPoint(1));
                                    if (CurveUtils.IsPointOnCurve(partEdge.EdgeCurve.CurveProjectionOnPlane(facePlane), nailingLinePoint))
                                    {
                                        if (partEdge.EdgeType == PartEdgeType.FreeSideEdge)
                                        {
                                            endAddition = -GetAppropriateSideOffsetNr1(frameHost, partEdge.EdgeCurve, nailingSource.NailingSource, currentConfig, vectorFrompartEdgeToInsidePart);

                                            if (partEdge.EdgePositionByProfile == PartEdgePosition.SideEdge)
                                            {
                                                var proectedNail = nailingSource.NailingSource.ElementCurveMoved.CurveProjectionOnPlane(facePlane);
                                                // Width is set only in the fallback of
                                                // ClipToPartAndBeamSolid. Otherwise the source's own
                                                // value is used here.
                                                if (proectedNail.GetEndPoint(1).DistanceTo(nailingLinePoint).IsMoreOrEqual(nailingSource.NailingSource.Width))
                                                {
                                                    endAddition = -GetAppropriateSideOffset(frameHost, nailingSource.NailingSource.NailingCurves.FirstOrDefault(), defaultDistance, defaultDistanceVert);
                                                }
                                            }
                                        }
                                        else if (partEdge.EdgeType == PartEdgeType.SideEdgeJoinsWithOtherPart)
                                        {
                                            endAddition = -defaultDistance;
                                        }
                                    }
                                }
                                // The same start and end trims are applied to every curve of the
                                // source.
                                for (var i = 0; i < nailingSource.NailingSource.NailingCurves.Count; i++)
                                {
                                    nailingSource.NailingSource.NailingCurves[i] = LegthenCurve(nailingSource.NailingSource.NailingCurves[i], startAddition, endAddition);
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Builds a rectangle two units wide centred on the edge. One side is the edge moved 1
        /// inward, the other is the edge moved 1 outward and reversed so the four curves form a
        /// loop. The rectangle is extruded by 1 along the negated argument, which points from
        /// sheathing toward frame.
        /// </summary>
        private static Solid GetInflatedEdgeSolid(FramingHost frameHost, PartEdgeInfo partEdge, XYZ vectorFrompartEdgeToInsidePart, XYZ extrusionDir)
        {
            var curves = new List<Curve>();
            var insidePartEdgeCurve = partEdge.EdgeCurve.Clone().CreateTransformed(Transform.CreateTranslation(vectorFrompartEdgeToInsidePart * 1));
            var backOutsidePartEdgeCurve = partEdge.EdgeCurve.Clone().CreateTransformed(Transform.CreateTranslation(vectorFrompartEdgeToInsidePart.Negate() * 1)).CreateReversed();
            curves.Add(insidePartEdgeCurve);
            curves.Add(insidePartEdgeCurve.EndPoint(1).NewLine(backOutsidePartEdgeCurve.EndPoint(0)));
            curves.Add(backOutsidePartEdgeCurve);
            curves.Add(backOutsidePartEdgeCurve.EndPoint(1).NewLine(insidePartEdgeCurve.EndPoint(0)));
            return curves.GetSolid(1, extrusionDir.Negate());
        }

        /// <summary>
        /// мы предполагаем , что все гвозди находятся по обе стороны от панели, и если это верно - 
        /// то мы меряем расстояние от середины гвоздя до плоскости в 1) ака горизонтальное смещение
        /// и отдельно случай с  вертикальными гвоздями ака 2) вертикальное смещение
        /// </summary>
        public static double GetAppropriateSideOffsetNr1(FramingHost frameHost, Curve curve, PartNailingSource nailingSource, CurrentCncNailingConfiguration currentConfig, XYZ vectorFrompartEdgeToInsidePart)
        {
            // Picks the beam side plane that matches the inward direction. When no side plane is
            // found, the configured offset is always returned.
            var sidePlane = nailingSource.GetSidePlaneByVector(vectorFrompartEdgeToInsidePart);
            var calculated = 0d;
            if (sidePlane != null)
            {
                // Half the distance from the side plane to the middle of the curve. A plane 0.10
                // from the edge's middle gives 0.05.
                calculated = sidePlane.DistanceTo(curve.MiddlePoint()) / 2;
            }
            //по умолчанию - строка по середине линии грани
            var sideEdgeOffset = currentConfig.GetOffset(NailingLineOffsetType.FromSideEdge_Nr1);
            var sideEdgeLinePosition = currentConfig.GetNailingLinePosition(NailingLineOffsetType.FromSideEdge_Nr1);
            var sideEdgeOffsetVertical = currentConfig.GetOffset(NailingLineOffsetType.FromSideEdge_Nr1_Vertical);
            var sideEdgeLinePositionVertical = currentConfig.GetNailingLinePosition(NailingLineOffsetType.FromSideEdge_Nr1_Vertical);
            var borderPanelsVectorType = frameHost.Fv.BottomToTop;// отслеживаем панели слева и справа
            var curveDir = curve.Direction();

            // An edge parallel to the frame's bottom-to-top direction, in either sense, uses the
            // vertical setting. Any other direction uses the horizontal one.
            if (borderPanelsVectorType.AreEqualInAnyDirection(curveDir))
            {
               // A position set to NailingLinePosition.Calculated returns the configured vertical
               // offset. Any other position returns the halved plane distance.
               if(sideEdgeLinePositionVertical == NailingLinePosition.Calculated || sidePlane == null)
                {
                    return sideEdgeOffsetVertical;
                }
                else
                {
                    return calculated;
                }
            }
            else
            {
                if (sideEdgeLinePosition == NailingLinePosition.Calculated || sidePlane==null)
                {
                    return sideEdgeOffset;
                }
                else
                {
                    return calculated;
                }
            }
        }
        /// <summary>
        /// Offset from a joint edge between parts, resolved by the shared helper under rule Nr2.
        /// </summary>
        private static double GetAppropriateSideOffsetNr2(FramingHost frameHost, Curve edgeCurve, PartNailingSource nailingSource, CurrentCncNailingConfiguration currentConfig, XYZ vectorFrompartEdgeToInsidePart)
        {
            return GetAppropriateSideOffsetByNailingLinePositionOrOffset(NailingLineOffsetType.FromParallelSplitEdge_Nr2, frameHost, edgeCurve, nailingSource, currentConfig, vectorFrompartEdgeToInsidePart);
        }
        /// <summary>
        /// Minimum offset from a free edge, resolved by the shared helper under rule Nr6.
        /// </summary>
        private static double GetAppropriateSideOffsetNr6(FramingHost frameHost, Curve edgeCurve, PartNailingSource nailingSource, CurrentCncNailingConfiguration currentConfig, XYZ vectorFrompartEdgeToInsidePart)
        {
            return GetAppropriateSideOffsetByNailingLinePositionOrOffset(NailingLineOffsetType.MinimalFromSideEdge_Nr6, frameHost, edgeCurve, nailingSource, currentConfig, vectorFrompartEdgeToInsidePart);
        }
        /// <summary>
        /// Same choice as the Nr1 method without the vertical split. A Calculated position or a
        /// missing side plane returns the configured offset. Any other position returns half the
        /// distance from the side plane to the curve's middle point.
        /// </summary>
        private static double GetAppropriateSideOffsetByNailingLinePositionOrOffset(NailingLineOffsetType rule, FramingHost frameHost, Curve curve, PartNailingSource nailingSource, CurrentCncNailingConfiguration currentConfig, XYZ vectorFrompartEdgeToInsidePart)
        {
            var distance = currentConfig.GetOffset(rule);
            var position = currentConfig.GetNailingLinePosition(rule);
            var sidePlane = nailingSource.GetSidePlaneByVector(vectorFrompartEdgeToInsidePart);
            if (position == NailingLinePosition.Calculated || sidePlane==null)
            {
                return distance;
            }
            return sidePlane.DistanceTo(curve.MiddlePoint()) / 2;
        }
        /// <summary>
        /// Picks the vertical offset for curves parallel to the frame's bottom-to-top direction, in
        /// either sense, and the horizontal offset for every other direction.
        /// </summary>
        public static double GetAppropriateSideOffset(FramingHost frameHost, Curve curve, double horizontalOffset, double verticalOffset)
        {
            if (frameHost.Fv.BottomToTop.AreEqualInAnyDirection(curve.Direction()))
            {
                return verticalOffset;
            }
            return horizontalOffset;
        }

        /// <summary>
        /// Positive amounts lengthen an end and negative amounts shorten it. The curve changes only
        /// if it is longer than the total shortening plus 0.001. For a 0.5 line with -0.1 and -0.2
        /// the limit is 0.301, so a 0.2 line results. A 0.25 line would come back unchanged, as it
        /// also does on any exception.
        /// </summary>
        public static Curve LegthenCurve(Curve c, double lengthenStart, double lengthenEnd)
        {
            try
            {
                // The small margin keeps a full shortening from reducing the curve to zero length.
                var addtitionalLengthen = 0.001;
                if (lengthenStart < 0)
                {
                    addtitionalLengthen += -lengthenStart;
                }
                if(lengthenEnd < 0)
                {
                    addtitionalLengthen += -lengthenEnd;
                }
                if (c.ApproximateLength > addtitionalLengthen)
                {
                    return c.LenthenCurve(lengthenStart, lengthenEnd);
                }
            }
            catch
            { }
            return c;
        }
        /// <summary>
        /// Moves the line at index i by pushVec, then re-clips it to the solids using the original
        /// at the same index, so both lists must be aligned. ElementCurveMoved takes the same
        /// shift, so it builds up every move made to any line of this source. The later side-edge
        /// test reads it from there.
        /// </summary>
        private static void MoveLineParallelToBeam(PartNailingSource nailingSource, int i, XYZ pushVec, PartAnalysisInfo partInfo)
        {
            try
            {
                nailingSource.NailingCurves[i] = LineUtils.MoveLine(nailingSource.NailingCurves[i] as Line, pushVec);
                nailingSource.NailingCurves[i] = nailingSource.ClipToSolids(nailingSource.NailingCurves[i], nailingSource.NailingCurvesOriginal[i], partInfo);
                nailingSource.ElementCurveMoved = LineUtils.MoveLine(nailingSource.ElementCurveMoved as Line, pushVec);
            }
            catch
            { }
        }
        /// <summary>
        /// Returns the extent of the curves along measureVector, measured between the two points
        /// found furthest apart in that direction.
        /// </summary>
        public static double GetBeamSizeByDirection(Document doc, List<Curve> allCurves, XYZ measureVector)
        {
            XYZ p1 = null, p2 = null;
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfCurves(doc, allCurves, measureVector, ref p1, ref p2);
            return PointUtils.GetDistance(p1, p2, measureVector, 0);
        }

        /// <summary>
        /// First guess: the cross product of edge direction and profile normal, flipped for
        /// counterclockwise profiles. The guess is tested by stepping 0.003 along it from the
        /// points at 25%, 50% and 75% of the edge. If any such point lies on the face within
        /// 0.0001, the guess stands. Otherwise it is reversed, also when the test throws.
        /// </summary>
        public static XYZ VectorFrompartEdgeToInsidePart(PartProfileModel profileModel, PartEdgeInfo partEdge, Face profileFace, Document doc = null)
        {
            var vectorFrompartEdgeToInsidePart = partEdge.EdgeCurve.GetVectorOfCurve().CrossProduct(profileModel.Normal);
            if (profileModel.IsCounterClockWise)
            {
                vectorFrompartEdgeToInsidePart = vectorFrompartEdgeToInsidePart.Negate();
            }
            var inwardDirectionFound = false;
            try
            {
                for (var i = 1; i < 4; i++)
                {
                    // The true argument makes the parameters normalized, so the three samples sit
                    // at fixed fractions of the edge's length.
                    var midPointOnEdge = partEdge.EdgeCurve.Evaluate(0.25 * i, true);
                    if (midPointOnEdge != null)
                    {
                        var midPointOnStretchedEdgeInsideProfile = midPointOnEdge + vectorFrompartEdgeToInsidePart * 0.003;
                        if (profileFace.IsOnFace(midPointOnStretchedEdgeInsideProfile, 0.0001))
                        {
                            inwardDirectionFound = true;
                            break;
                        }
                    }
                }
            }
            catch
            { }
            if (!inwardDirectionFound)
            {
                vectorFrompartEdgeToInsidePart = vectorFrompartEdgeToInsidePart.Negate();
            }
            return vectorFrompartEdgeToInsidePart;
        }

        /// <summary>
        /// Gives each source two independent clones of every clipped curve. Later moves then change
        /// NailingCurves without touching the originals used for re-clipping. Both lists have the
        /// same length and order.
        /// </summary>
        public static void InitNailingCurves(List<PartNailingSource> partNailingSources)
        {
            foreach (var nailingSource in partNailingSources)
            {
                try
                {
                    var trimmedBeamCurves = new List<Curve>();
                    var trimmedBeamCurvesOriginal = new List<Curve>();
                    foreach (var curve in nailingSource.ElementCurvesClipedToPartAndElementSolid)
                    {
                        trimmedBeamCurves.Add(curve.Clone());
                        trimmedBeamCurvesOriginal.Add(curve.Clone());
                    }
                    nailingSource.NailingCurves = trimmedBeamCurves;
                    nailingSource.NailingCurvesOriginal = trimmedBeamCurvesOriginal;
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Shortens nailing lines at the beam ends that lie inside the part. Studs get the Nr4Studs
        /// value and other beams get Nr4. Ends where the part cuts the beam were already trimmed in
        /// the edge step, and are untouched here.
        /// </summary>
        public static void CalculateFinalNailingCurves(List<PartNailingSource> partNailingSources, CurrentCncNailingConfiguration currentConfig)
        {
            var addition = currentConfig.GetOffset(NailingLineOffsetType.FromSelfEnd_Nr4);
            var additionStud = currentConfig.GetOffset(NailingLineOffsetType.FromSelfEnd_Nr4Studs);
            foreach (var nailingSource in partNailingSources)
            {
                try
                {
                    for (var i = 0; i < nailingSource.NailingCurves.Count; i++)
                    {
                        // The end tests do not depend on i, so every curve of the source gets the
                        // same trims.
                        var isIntersectStart = nailingSource.IsElementEndInPart(0);
                        var isIntersectEnd = nailingSource.IsElementEndInPart(1);

                        if (isIntersectStart || isIntersectEnd)
                        {
                            // Studs are recognised by the beam's usage data through
                            // BeamAutoParameterFiller, and get their own end offset.
                            var add = BeamAutoParameterFiller.IsStudByContainsOrEmptyUsage(nailingSource.Element) ? additionStud : addition;
                            var start = isIntersectStart ? -add : 0;
                            var end = isIntersectEnd ? -add : 0;
                            nailingSource.NailingCurves[i] = LegthenCurve(nailingSource.NailingCurves[i], start, end);
                        }
                    }
                }
                catch
                { }
            }
        }
        /// <summary>
        /// опредляет перекрывающиеся панели между собой и устанавливает между ними связь
        /// </summary>
        public static void Analyse(List<PartAnalysisInfo> partInfos)
        {
            // Each unordered pair is analysed once, from the lower index. Four parts give 6 calls.
            // An exception stops all remaining pairs.
            try
            {
                for (var i = 0; i < partInfos.Count - 1; i++)
                {
                    for (var j = i + 1; j < partInfos.Count; j++)
                    {
                        partInfos[i].AnalyseWith(partInfos[j]);
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Builds one PartAnalysisInfo for each part that has a front face facing normal. The
        /// profile model is in the frame's left-to-right and bottom-to-top axes. The winding flag
        /// feeds the inward-vector guess.
        /// </summary>
        public static List<PartAnalysisInfo> GetPartInfos(List<Part> allParts, FramingHost frameHost, XYZ normal)
        {
            var partInfos = new List<PartAnalysisInfo>();

            foreach (var partx in allParts)
            {
                var front = PartUtilities.GetPartFrontFace(normal, partx);
                if (front != null)
                {
                    CurveArray profileCurveArray;
                    var model = ProfileCurveUtils.GetFaceProfileModel(front, frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop, out profileCurveArray);
                    var isCounterClockWise = false;
                    try
                    {
                        if (profileCurveArray != null)
                        {
                            // The winding is tested on a loop rebuilt from the front face,
                            // relative to the frame normal. profileCurveArray only decides whether
                            // the test runs. A failure leaves the flag false.
                            isCounterClockWise = Autodesk.Revit.DB.CurveLoop.Create(BaseProfileManager.CalculateProfileFromFace(front).ToList()).IsCounterclockwise(frameHost.Fv.Normal);
                        }
                    }
                    catch
                    { }

                    partInfos.Add(new PartAnalysisInfo(partx, model, front, frameHost.Fv, isCounterClockWise));
                }
            }
            return partInfos;
        }
        /// <summary>
        /// Extrudes all curves of the part profile. Returns null on any exception, so callers must
        /// check the result.
        /// </summary>
        public static Solid GetInflatedSolid(PartProfileModel profileModel, XYZ extrusionDir, double depth)
        {
            try
            {
                return profileModel.GetAllCurves().GetInflatedSolid(extrusionDir, depth);
            }
            catch
            { }
            return null;
        }
        /// <summary>
        /// Inflates a plain curve list along the extrusion direction for the beam solids. Returns
        /// null on any exception.
        /// </summary>
        public static Solid GetInflatedSolid(List<Curve> profileModel, XYZ extrusionDir, double depth)
        {
            try
            {
                return profileModel.GetInflatedSolidBothSidesOfExtrusionDir(extrusionDir, depth);
            }
            catch
            { }
            return null;
        }
    }
}
