/*
 * Finds Revit references on beam and stud faces, or on their edges, by casting an unbound line
 * through a member along FrameHostBottomToTopDirection and keeping the faces it hits. It then
 * builds a horizontal dimension across wall ends and opening studs. The two top/bottom finders
 * share SortBy, which orders hits and drops non-planar faces, and IsPlanar, which decides between
 * a face reference and an edge reference from GetMostDistantEdge. Both depend on the shared
 * USE_EDGE flag, FrameHostBottomToTopDirection and _hostObject.Fv. CretateDimensionsEndEndOpenings
 * gathers the end references first, appends the opening stud references after them, and creates a
 * dimension only when more than two references exist.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions {
    public partial class AssemblyDimensionManager {

        /// <summary>
        /// Returns at most one reference for the beam, or an empty array if every attempt fails.
        /// Each pass of the loop casts a line, collects the faces it hits and picks one of them. Up
        /// to four lines are tried: the curve midpoint, then a quarter of the beam height to each
        /// side along _hostObject.Fv.Normal, and then a face midpoint. Any exception ends the
        /// search and returns whatever has been collected so far.
        /// </summary>
        private ReferenceArray GetTopBottomReferences1(Document doc, FamilyInstance beamBottom, XYZ vector) {
            var references = new ReferenceArray();
            try {
                var iterations = 0;
                // The first attempt crosses the beam at the midpoint of its location curve, in the
                // host's bottom-to-top direction.
                var line = LineUtils.NewLineUnbound(CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(beamBottom)), FrameHostBottomToTopDirection);
                while (true) {
                    var frames = new List<Face>();
                    List<XYZ> intersectionPoinst = new List<XYZ>();
                    if (beamBottom == null) {
                        break;
                    }
                    // Intersections are computed only when the cast line is perpendicular to the
                    // beam curve, or whenever USE_EDGE is set. Otherwise intersectionPoinst stays
                    // empty and the pass counts as a failed attempt.
                    if (LineUtils.IsLinesPerpendicular(line, LocationUtils.GetLocationCurveCurve(beamBottom)) || USE_EDGE) {
                        intersectionPoinst = IntersectionUtils.FindIntersectionsMethod(line, beamBottom, ref frames);
                        Transform faceTransform = null;
                        if (intersectionPoinst != null && intersectionPoinst.Count > 1) {
                            // If the first hit face's reference resolves to a FamilySymbol, the
                            // faces belong to the symbol geometry. The EPP variant is then run
                            // instead, and it also returns faceTransform, which IsPlanar and
                            // GetMostDistantEdge need to map symbol coordinates into the model.
                            if (doc.GetElement(frames[0].Reference) is FamilySymbol) {
                                intersectionPoinst = IntersectionUtils.FindIntersectionsMethodEPP(line, beamBottom, ref frames, beamBottom.Document.Application, ref faceTransform);
                            }
                        }
                        // SortBy orders hits along vector and removes non-planar faces, so the
                        // counts are checked again after it; fewer than two remaining hits means
                        // no reference is taken.
                        SortBy(ref intersectionPoinst, ref frames, vector, doc);
                        if (intersectionPoinst != null && intersectionPoinst.Count > 1) {
                            // The steel tool takes the first sorted face in both directions. Only
                            // the edge direction changes: vector when the first two hits run along
                            // vector, and its negation otherwise.
                            if (GLOBAL_STATE.IsSteelTool()) {
                                // Tests whether the step from the first hit to the second matches
                                // vector, which decides which side of the beam the first face lies
                                // on.
                                if (VectorUtils.GetVector(intersectionPoinst[0], intersectionPoinst[1]).IsAlmostEqualTo(vector)) {
                                    if (!USE_EDGE) {
                                        references.Append(frames.First().Reference);
                                    } else {
                                        // When USE_EDGE is set and the face normal is neither
                                        // parallel nor antiparallel to vector, the face itself
                                        // cannot serve as the reference. The edge of that face
                                        // lying farthest along the given direction is used
                                        // instead.
                                        if (!IsPlanar(frames.First(), vector, faceTransform)) {
                                            references.Append(GetMostDistantEdge(frames.First(), vector, faceTransform));
                                        } else {
                                            references.Append(frames.First().Reference);
                                        }
                                    }
                                } else {
                                    if (!USE_EDGE) {
                                        references.Append(frames[0].Reference);
                                    } else {
                                        if (!IsPlanar(frames[0], vector, faceTransform)) {
                                            references.Append(GetMostDistantEdge(frames[0], vector.Negate(), faceTransform));
                                        } else {
                                            references.Append(frames[0].Reference);
                                        }
                                    }
                                }
                            } else {
                                // Outside the steel tool, the face is chosen by direction: the
                                // first sorted face when the hits run along vector, and the second
                                // face when they do not. Edges are always searched along the
                                // negated vector.
                                if (VectorUtils.GetVector(intersectionPoinst[0], intersectionPoinst[1]).IsAlmostEqualTo(vector)) {
                                    if (!USE_EDGE) {
                                        references.Append(frames[0].Reference);
                                    } else {
                                        if (!IsPlanar(frames[0], vector, faceTransform)) {
                                            references.Append(GetMostDistantEdge(frames[0], vector.Negate(), faceTransform));
                                        } else {
                                            references.Append(frames[0].Reference);
                                        }
                                    }
                                } else {
                                    if (!USE_EDGE) {
                                        references.Append(frames[1].Reference);
                                    } else {
                                        if (!IsPlanar(frames[1], vector, faceTransform)) {
                                            references.Append(GetMostDistantEdge(frames[1], vector.Negate(), faceTransform));
                                        } else {
                                            references.Append(frames[1].Reference);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Retries while nothing has been found, up to three extra passes. After the
                    // third retry the next pass breaks out of the loop even if references is still
                    // empty.
                    if (references.IsEmpty && iterations < 3) {
                        iterations++;
                        // The third retry moves the line only if the previous pass produced no
                        // intersections. It then passes through the midpoint of the first face
                        // selected by vector, so a beam missed by the offset lines can still be
                        // hit. If there were hits, the line is left as it is and the same line is
                        // tried once more.
                        if (iterations == 3) {
                            try {
                                // If intersectionPoinst is null, or no face is found, the
                                // exception is swallowed here and the line is left unchanged.
                                if (!intersectionPoinst.Any()) {
                                    var f = FaceUtils.FindFacesByDirectionAndNegate(vector, null, beamBottom.GetFacesAll()).FirstOrDefault();
                                    var point = FaceUtils.GetMiddlePointOfFace(f);
                                    line = LineUtils.NewLineUnbound(point, FrameHostBottomToTopDirection);
                                }
                            } catch {
                            }
                        } else {
                            // Retries one and two shift the curve midpoint by a quarter of GetH()
                            // along the host face normal, first in the positive direction and then
                            // in the negative one. For example, with H = 0.5 the line moves 0.125
                            // to one side and then 0.125 to the other, both measured from the
                            // midpoint.
                            var P1 = CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(beamBottom));
                            var P2 = _hostObject.Fv.Normal * beamBottom.GetH() * 0.25;
                            if (iterations > 1) {
                                P2 = _hostObject.Fv.Normal.Negate() * beamBottom.GetH() * 0.25;
                            }
                            line = LineUtils.NewLineUnbound(P1 + P2, FrameHostBottomToTopDirection);
                        }
                    } else {
                        break;
                    }
                }
            } catch {
            }
            return references;
        }

        /// <summary>
        /// Works like GetTopBottomReferences1, but has no steel-tool branch and makes at most three
        /// attempts: the midpoint, then plus and minus a quarter of the height. It picks the last
        /// sorted face when the hits run along vector, and the first face otherwise. Edges are
        /// always searched along vector itself, never its negation.
        /// </summary>
        private ReferenceArray GetTopBottomReferences2(Document doc, FamilyInstance beam2, XYZ vector) {
            var references = new ReferenceArray();
            try {
                var iterations = 0;
                var line = LineUtils.NewLineUnbound(CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(beam2)), FrameHostBottomToTopDirection);
                while (true) {
                    var frames = new List<Face>();
                    List<XYZ> intersectionPoinst = new List<XYZ>();
                    if (beam2 == null) {
                        break;
                    }
                    // faceTransform is reset on every pass, so a transform from an earlier EPP
                    // call cannot leak into a later pass that did not use EPP.
                    Transform faceTransform = null;
                    if (LineUtils.IsLinesPerpendicular(line, LocationUtils.GetLocationCurveCurve(beam2)) || USE_EDGE) {
                        intersectionPoinst = IntersectionUtils.FindIntersectionsMethod(line, beam2, ref frames);
                        if (intersectionPoinst != null && intersectionPoinst.Count > 1) {
                            if (doc.GetElement(frames[0].Reference) is FamilySymbol) {
                                intersectionPoinst = IntersectionUtils.FindIntersectionsMethodEPP(line, beam2, ref frames, beam2.Document.Application, ref faceTransform);
                            }
                        }
                        SortBy(ref intersectionPoinst, ref frames, vector, doc);
                        if (intersectionPoinst != null && intersectionPoinst.Count > 1) {
                            if (VectorUtils.GetVector(intersectionPoinst[0], intersectionPoinst[1]).IsAlmostEqualTo(vector)) {
                                if (!USE_EDGE) {
                                    references.Append(frames.Last().Reference);
                                } else {
                                    if (!IsPlanar(frames.Last(), vector, faceTransform)) {
                                        references.Append(GetMostDistantEdge(frames.Last(), vector, faceTransform));
                                    } else {
                                        references.Append(frames.Last().Reference);
                                    }
                                }
                            } else {
                                if (!USE_EDGE) {
                                    references.Append(frames[0].Reference);
                                } else {
                                    if (!IsPlanar(frames[0], vector, faceTransform)) {
                                        references.Append(GetMostDistantEdge(frames[0], vector, faceTransform));
                                    } else {
                                        references.Append(frames[0].Reference);
                                    }
                                }
                            }
                        }
                    }
                    // Two retries are allowed. The first offsets the line along Fv.Normal and the
                    // second along its negation; a third failure ends the loop with an empty
                    // array.
                    if (references.IsEmpty && iterations < 2) {
                        iterations++;
                        var P1 = CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(beam2));
                        var P2 = _hostObject.Fv.Normal * beam2.GetH() * 0.25;
                        if (iterations > 1) {
                            P2 = _hostObject.Fv.Normal.Negate() * beam2.GetH() * 0.25;
                        }
                        line = LineUtils.NewLineUnbound(P1 + P2, FrameHostBottomToTopDirection);
                    } else {
                        break;
                    }
                }
            } catch {
            }
            return references;
        }

        /// <summary>
        /// Pairs each point with the face at the same index, sorts the pairs with
        /// PointAndElementComaparer along vector, and then drops pairs whose face is not a
        /// PlanarFace. Both lists are rebuilt from the surviving pairs, so their order and count
        /// stay matched. Both ref arguments are replaced only at the end. If the lists are null, or
        /// if there are fewer faces than points, the exception is swallowed and the caller keeps
        /// its unsorted lists unchanged.
        /// </summary>
        private void SortBy(ref List<XYZ> intersectionPoints, ref List<Face> intersectionFaces, XYZ vector, Document doc) {
            try {
                var list = new List<Tuple<XYZ, Face>>();
                for (int i = 0; i < intersectionPoints.Count; i++) {
                    list.Add(new Tuple<XYZ, Face>(intersectionPoints[i], intersectionFaces[i]));
                }
                var co = new PointAndElementComaparer(vector, doc);
                list.Sort(co);
                // Pairs are removed after sorting, so the remaining pairs keep their sorted order.
                list.RemoveAll(x => !(x.Item2 is PlanarFace));
                intersectionPoints = list.Select(x => x.Item1).ToList();
                intersectionFaces = list.Select(x => x.Item2).ToList();
            } catch {
            }
        }

        /// <summary>
        /// Returns false only for a PlanarFace whose normal is neither parallel nor antiparallel to
        /// vector. The normal is first mapped through t when a transform is given. Non-planar faces
        /// and any exception give true, which makes callers keep the face reference instead of
        /// looking for an edge.
        /// </summary>
        private static bool IsPlanar(Face face, XYZ vector, Transform t) {
            try {
                if (face is PlanarFace) {
                    var plF = face as PlanarFace;
                    var PlaneNormal = plF.FaceNormal;
                    if (t != null) {
                        PlaneNormal = t.OfVector(PlaneNormal);
                    }
                    if (PlaneNormal.IsAlmostEqualTo(vector) || PlaneNormal.IsAlmostEqualTo(vector.Negate())) {
                        return true;
                    } else {
                        return false;
                    }
                }
            } catch {
            }
            return true;
        }

        /// <summary>
        /// Builds one horizontal dimension from the wall-end references plus one reference set per
        /// opening stud group. Returns null if fewer than three references are collected or if
        /// anything throws.
        /// </summary>
        public Dimension CretateDimensionsEndEndOpenings(FramingHost frameHost, Document doc, List<TotalFrame> totalWallFrames, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, XYZ topBiggestZPoint, XYZ bottomLowestZPoint, FamilyInstance bottomLowestZBeam, FamilyInstance topBiggestZBeam) {
            var ret = (Dimension)null;
            try {
                FamilyInstance beam2, beam1;
                // beam1 and beam2 are the wall-end members; beam1 later supplies default top and
                // bottom points when the caller passes none.
                GetWallEndBeams(doc, totalWallFrames, frameHost.Fv, out beam1, out beam2);
                var references = GetWallEndsReferences(doc, beam1, beam2, vector);
                // Passes the same ReferenceArray that holds the end references, together with the
                // lowest and highest beams, to GetLenghtenedReferences.
                GetLenghtenedReferences(doc, vector, bottomLowestZBeam, topBiggestZBeam, references);
                foreach (var tF in totalWallFrames) {
                    if (tF.HasFrameOpenings()) {
                        foreach (FrameOpening fo in tF.FrameOpenings) {
                            int index = 0;
                            // index counts every single opening, including null entries, so it
                            // keeps matching the position that
                            // GetLeftRightTrimmersOrKingsOfSingleOpening expects.
                            foreach (var fform in fo.GetSingleFrameOpenings(false)) {
                                if (fform != null) {
                                    var q = new List<List<FamilyInstance>>();
                                    if (fo.IsJoinedOpening()) {
                                        var t = fo.JoinedOpening.GetLeftRightTrimmersOrKingsOfSingleOpening(index, null, doc, tF);
                                        if (t != null) {
                                            List<FamilyInstance> trimmers, kings;
                                            t.GetMostInsideTrimmerOrKingStuds(doc, out trimmers, out kings);
                                            // For a joined opening, the first trimmer that yields
                                            // exactly one reference contributes it and the loop
                                            // stops; kings are then handled the same way. Each
                                            // stud reference is looked up along the negated
                                            // vector.
                                            foreach (var ttrimmer in trimmers) {
                                                var tReferences = GetWallEndsReferences1(doc, ttrimmer, vector.Negate());
                                                if (tReferences != null) {
                                                    if (tReferences.Size == 1) {
                                                        foreach (Reference r in tReferences) {
                                                            references.Append(r);
                                                        }

                                                        break;
                                                    }
                                                }
                                            }
                                            foreach (var king in kings) {
                                                var tReferences = GetWallEndsReferences2(doc, king, vector.Negate());
                                                if (tReferences != null) {
                                                    if (tReferences.Size == 1) {
                                                        foreach (Reference r in tReferences) {
                                                            references.Append(r);
                                                        }

                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    } else {
                                        // For a separate opening, the first stud pair with exactly
                                        // two members that yields exactly two references
                                        // contributes both, and the remaining pairs are skipped.
                                        q = fform.GetMostInsideTrimmerOrKingStuds(doc);
                                        foreach (var t in q) {
                                            if (t != null) {
                                                if (t.Count == 2) {
                                                    var tReferences = GetWallEndsReferences(doc, t[0], t[1], vector.Negate());
                                                    if (tReferences != null) {
                                                        if (tReferences.Size == 2) {
                                                            foreach (Reference r in tReferences) {
                                                                references.Append(r);
                                                            }

                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }
                // More than two references are required before a dimension is made. Missing top
                // and bottom points fall back to the end and start points of beam1's location
                // curve.
                if (references.Size > 2) {
                    if (topBiggestZPoint == null) {
                        topBiggestZPoint = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 1);
                    }
                    if (bottomLowestZPoint == null) {
                        bottomLowestZPoint = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0);
                    }
                    var horizDimensionDirection = GetHorizontalDimensionDirection(view);
                    // The default line sits INTERSECTION_OFFSET above the top point. It is kept
                    // when the configuration lookup fails or when the position type is neither
                    // Bottom nor Top.
                    var dimensionLine = LineUtils.NewLineUnbound(topBiggestZPoint + FrameHostBottomToTopDirection * INTERSECTION_OFFSET, horizDimensionDirection);
                    var config = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);
                    DimensionType dimType = null;
                    try {
                        dimType = config.GetDimensionType(doc);
                        // The offset distance comes from the horizontal dimension configuration
                        // and is measured against this default line and the collected references.
                        // Bottom places the line that far below the lowest point, and Top places
                        // it that far above the highest point.
                        var dimDistance = config.GetDimensionDistanceFromFrame(doc, dimType, view, dimensionLine, references);
                        switch (config.PositionType) {
                            case FrameDimensionPositionType.Bottom:
                                dimensionLine = LineUtils.NewLineUnbound(bottomLowestZPoint + FrameHostBottomToTopDirection.Negate() * dimDistance, horizDimensionDirection);
                                break;
                            case FrameDimensionPositionType.Top:
                                dimensionLine = LineUtils.NewLineUnbound(topBiggestZPoint + FrameHostBottomToTopDirection * dimDistance, horizDimensionDirection);
                                break;
                        }
                    } catch {
                    }
                    // A dimension type is used when one could be resolved; otherwise the dimension
                    // is created with Revit's default type. If the type was found but the distance
                    // lookup failed, the type is still applied to the default line.
                    if (dimType != null) {
                        ret = doc.Create.NewDimension(view, dimensionLine, references, dimType);
                    } else {
                        ret = doc.Create.NewDimension(view, dimensionLine, references);
                    }
                }
            } catch {
            }
            return ret;
        }
    }
}
