/*
 * Turns a cut made of two or three Revit faces on a beam into one SeatCut carrying depth, length,
 * width, angle, rotation and insertion point, or into an empty list. Calculate picks a routine by
 * face count. For two faces it runs the general routine and, when that yields nothing, a variant
 * that can rebuild side curves by projection. For three faces it runs a routine built on plane
 * intersections. If nothing is built, CutInfo.CheckIfCutGoesThrough may propose another position;
 * Calculate writes it into the shared cut.Position, retries the same dispatch, and puts the
 * original position back if the retry also returns nothing.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Hundegger
{
        /// <summary>
        /// Seat-cut parser used through ICutParser; it holds no fields, so every call works only
        /// from the beam and the cut passed in.
        /// </summary>
        public class SeatCutParserHundeggerNew1 : ICutParser
        {
            /// <summary>
            /// Returns a list that holds either exactly one SeatCut or nothing. The catch-all below
            /// swallows every exception, so callers never see a throw, only an empty list.
            /// </summary>
            public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
            {
                try
                {
                    // Only two-face and three-face cuts are tried; any other count skips straight
                    // to the through-cut retry, where the same counts are checked again, so such
                    // cuts always end in an empty list.
                    if (cut.CutFaces.Count == 2)
                    {
                        var seatCut = CalculateSeatCutFor2Faces(beam, cut);
                        if (seatCut==null)
                        {
                            // The second two-face routine repeats the first one's checks, but when
                            // no inner-face edge lies on either side plane it can still build a
                            // side curve by projecting edges onto the main side plane.
                            seatCut = CalculateSeatCutFor2ForIBeam(beam, cut);
                        }
                        if (seatCut != null)
                        {
                            return new List<ICut>() { seatCut };
                        }
                    }
                    else if (cut.CutFaces.Count == 3)
                    {
                        var seatCut = CalculateSeatCutFor3Faces(beam, cut);
                        if(seatCut!=null)
                        {
                            return new List<ICut>() { seatCut };
                        }
                    }
                    // Two copies are kept: one is passed by ref and may be rewritten by the check,
                    // the other is needed to undo the change on cut later.
                    var originalCutPosition = cut.Position;
                    var currentCutPosition = cut.Position;
                    // The retry only runs when the check returns true and also moves the position;
                    // a true result that leaves the position unchanged would just repeat the
                    // attempt above.
                    if (CutInfo.CheckIfCutGoesThrough(cut, ref currentCutPosition))
                    {
                        if (currentCutPosition != originalCutPosition)
                        {
                            // The position is written into cut itself because every Calculate*
                            // routine reads cut.Position to find the bounding plane and the edges
                            // it uses.
                            cut.Position = currentCutPosition;
                            if (cut.CutFaces.Count == 2)
                            {
                                var seatCut = CalculateSeatCutFor2Faces(beam, cut);
                                if (seatCut == null)
                                {
                                    seatCut = CalculateSeatCutFor2ForIBeam(beam, cut);
                                }
                                if (seatCut != null)
                                {
                                    return new List<ICut>() { seatCut };
                                }
                            }
                            else if (cut.CutFaces.Count == 3)
                            {
                                var seatCut = CalculateSeatCutFor3Faces(beam, cut);
                                if (seatCut != null)
                                {
                                    return new List<ICut>() { seatCut };
                                }
                            }
                            // Restores the caller's position when the retry also fails. A
                            // successful retry returns earlier and leaves the changed position on
                            // cut.
                            cut.Position = originalCutPosition;
                        }
                    }
                }
                catch
                {

                }
                // Reached for unsupported face counts, for null results from every routine, and
                // after any swallowed exception.
                return new List<ICut>();
            }

            /// <summary>
            /// Builds a seat cut from two perpendicular faces. One face (surfFace) touches the
            /// beam's outer surface, and the other (innerFace) is the seat. Depth, length and
            /// insertion point come from innerFace's edge that lies on a beam side plane. Each
            /// precondition that fails returns null rather than throwing.
            /// </summary>
            private SeatCut CalculateSeatCutFor2Faces(IParsedElement beamM, CutInfo cut)
            {
                var doc = beamM.E.Document;

                // cutTypes lists the beam sides this cut reaches; further down, Right flips the
                // angle reference direction and Left flips the insertion offset direction.
                var cutTypes = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                var cutPossition = cut.Position;
                // The bool result is ignored here; the call is used only because it may rewrite
                // cutPossition through the ref parameter.
                CutInfo.CheckIfCutGoesThrough(cut, cutTypes, ref cutPossition, false);

                Plane planeLeft = null;
                Plane planeRight = null;
                // Both side planes are filled in by ref according to the cut position; their
                // normals then select which of the beam's bounding faces count as left and right.
                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPossition, ref planeLeft, ref planeRight);

                var cutTypesL = beamM.BP.FindPositionByNormal(planeLeft.Normal);
                var cutTypesR = beamM.BP.FindPositionByNormal(planeRight.Normal);

                // surface is the beam's bounding plane on the side of the cut; depth is measured
                // to it and it is the axis for the cut angle.
                var surface = beamM.BP.GetBoundingPlaneByPosition(cutPossition);

                // Edges of the cut faces that lie on the beam's bounding face at the cut position.
                // When there are several, they are sorted along the location-line direction, so
                // grouping below works on them in that order.
                var surfaceEdges = CutParsingHelperUtils.FindEdgesOnBoundigFacesByPosition(beamM.BF, cutPossition, cut.CutFaces);
                if (!CollectionUtils.IsNullOrEmptyIList(surfaceEdges) && surfaceEdges.Count > 1)
                {
                    var comparer = new Geometry.Comparers.EdgeByDirectionComparer(beamM.LoctionLineDirection(), doc);
                    surfaceEdges.Sort(comparer);
                }

                // The left and right edge lists are used only as non-empty preconditions at the
                // checks below; their contents are never read.
                var edgesOnLeftPlane = CutParsingHelperUtils.FindEdgesOnBoundigFacesByPosition(beamM.BF, cutTypesL, cut.CutFaces);
                var edgesOnRightPlane = CutParsingHelperUtils.FindEdgesOnBoundigFacesByPosition(beamM.BF, cutTypesR, cut.CutFaces);

                if (!CollectionUtils.IsNullOrEmptyIList(surfaceEdges))
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(edgesOnLeftPlane))
                    {
                        if (!CollectionUtils.IsNullOrEmptyIList(edgesOnRightPlane) && planeRight != null && planeLeft != null)
                        {
                            // Accepts only faces whose normals are a right angle apart when
                            // measured on the right side plane, after RecalculateAngle normalises
                            // the value. Any other pair falls through to return null.
                            if (AngleUtils.RecalculateAngle(cut.CutFaces[0].N.AngleOnPlaneTo(cut.CutFaces[1].N, planeRight.Normal)).IsDoublesEqual(AngleUtils.HalfPiAngle))
                            {
                                // Connected surface edges are grouped, and the first group picks
                                // which cut face is on the surface; with exactly two faces, Find
                                // then yields the other one as innerFace.
                                var surfaceSeparatedEdges = EdgeUtils.GroupConnectedEdges(surfaceEdges);
                                var surfaceSeparatedEdgesFirst = surfaceSeparatedEdges[0];

                                if (!CollectionUtils.IsNullOrEmptyIList(surfaceSeparatedEdgesFirst))
                                {
                                    var surfFace = FaceInfo.FindFaceByEdge(cut.CutFaces, surfaceSeparatedEdgesFirst[0]);
                                    var innerFace = cut.CutFaces.Find(x => (x.GUID != surfFace.GUID));
                                    // The edge shared by the two faces gives the cut width further
                                    // down.
                                    var connectionDepthEdge = FaceInfo.GetConnectionEdge(surfFace, innerFace);

                                    // The surface face normal is the reference for the cut angle;
                                    // it is reversed for cuts that reach the right side, so left
                                    // and right cuts are measured from the same side.
                                    var directionToRight = surfFace.N;
                                    if (cutTypes.Contains(CutPosition.Right))
                                    {
                                        directionToRight = surfFace.N.Negate();
                                    }

                                    // cutAngle is the angle from that reference to the right plane
                                    // normal, measured about the surface normal and normalised by
                                    // RecalculateAngle.
                                    var cutAngle = AngleUtils.RecalculateAngle(directionToRight.AngleOnPlaneTo(planeRight.Normal, surface.Normal));

                                    var sideMain = CutPosition.None;
                                    // sideMain is filled by ref with the side the distance plane
                                    // belongs to, and that side then selects the opposite plane.
                                    var secondarySidePlane = CutParsingHelperUtils.GetPlaneForLapCutForDistanceCalculation(beamM, cutPossition, ref sideMain);
                                    
                                    var sideOposite = CutPosition.None;
                                    var secondarySideOpositePlane = CutParsingHelperUtils.GetOpositePlane(beamM, sideMain, ref sideOposite);

                                    if (secondarySidePlane != null && secondarySideOpositePlane != null)
                                    {
                                        // Edges of the seat face lying on each side plane; the
                                        // longer set decides where the depth curve comes from.
                                        var mainSideEdges = EdgeUtils.FindEdgesOnPlane(innerFace.EdgesAll, secondarySidePlane);
                                        var oposideSideEdges = EdgeUtils.FindEdgesOnPlane(innerFace.EdgesAll, secondarySideOpositePlane);
                                        if (!CollectionUtils.IsNullOrEmptyIList(mainSideEdges) || !CollectionUtils.IsNullOrEmptyIList(oposideSideEdges))
                                        {
                                            #region Get curves by mainSideEdges

                                            Curve mainSideCrv = null;
                                            bool isCutDepthGoesFromOposideSide = false;

                                            if (!CollectionUtils.IsNullOrEmptyIList(mainSideEdges))
                                            {
                                                // Starts from the first main-side edge, then joins
                                                // each later edge that is parallel within a
                                                // tolerance of 0.01. An exception while joining
                                                // keeps whatever curve was built before it.
                                                mainSideCrv = mainSideEdges[0].AsCurve();
                                                if (mainSideEdges.Count > 1)
                                                {
                                                    try
                                                    {
                                                        for (int i = 1; i < mainSideEdges.Count; i++)
                                                        {
                                                            if (CurveUtils.AreParallel(mainSideCrv, mainSideEdges[i].AsCurve(), 0.01))
                                                            {
                                                                var connect = CurveUtils.ConnectCurves(mainSideCrv, mainSideEdges[i].AsCurve());
                                                                if (connect != null)
                                                                {
                                                                    mainSideCrv = connect;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }

                                            if (!CollectionUtils.IsNullOrEmptyIList(oposideSideEdges))
                                            {
                                                // The opposite side wins only when there is no main
                                                // curve, or when its first edge is strictly longer
                                                // and not equal within tolerance. Example: main 0.5
                                                // and opposite 0.8 switch to the opposite side; 0.8
                                                // and 0.8 keep the main side.
                                                if (mainSideCrv == null || (mainSideCrv != null && mainSideCrv.ApproximateLength < oposideSideEdges[0].ApproximateLength && !mainSideCrv.ApproximateLength.IsDoublesEqual(oposideSideEdges[0].ApproximateLength)))
                                                {
                                                    mainSideCrv = oposideSideEdges[0].AsCurve();
                                                    isCutDepthGoesFromOposideSide = true;
                                                }
                                                // Further opposite edges are joined onto mainSideCrv
                                                // whichever side that curve came from, so a kept
                                                // main curve can still be extended by parallel
                                                // opposite edges.
                                                if (oposideSideEdges.Count > 1)
                                                {
                                                    try
                                                    {
                                                        for (int i = 1; i < oposideSideEdges.Count; i++)
                                                        {
                                                            if (CurveUtils.AreParallel(mainSideCrv, oposideSideEdges[i].AsCurve(), 0.01))
                                                            {
                                                                var connect = CurveUtils.ConnectCurves(mainSideCrv, oposideSideEdges[i].AsCurve());
                                                                if (connect != null)
                                                                {
                                                                    mainSideCrv = connect;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }

                                            #endregion Get curves by mainSideEdges

                                            XYZ insertionPoint = null;
                                            // When the curve lies on the main side, its midpoint
                                            // is already on that face and serves as the insertion
                                            // point.
                                            if (!isCutDepthGoesFromOposideSide)
                                            {
                                                insertionPoint = mainSideCrv.GetMiddlePointOfCurve();
                                            }
                                            else
                                            {
                                                var cutAngleInv = cutAngle;
                                                // Folds an obtuse angle to its acute supplement, so
                                                // the tangent below is positive; for example 120°
                                                // becomes 60°.
                                                if (!cutAngleInv.IsDoublesEqual(AngleUtils.HalfPiAngle) && cutAngleInv > AngleUtils.HalfPiAngle)
                                                {
                                                    cutAngleInv = Math.PI - cutAngle;
                                                }

                                                var mCrvMidPoint = mainSideCrv.GetMiddlePointOfCurve();
                                                var mCrvMidPointProjection = ProjectionUtils.PointProjectionOnPlane(secondarySidePlane, mCrvMidPoint);
                                                // Converts the midpoint's distance from the main
                                                // side plane into a shift along the beam. Example:
                                                // distance 0.4 at 45° gives 0.4, and at 60° gives
                                                // about 0.231. At 90° the tangent is huge, so the
                                                // shift is close to zero.
                                                var mCrvPointOffset = mCrvMidPoint.DistanceTo(mCrvMidPointProjection) / Math.Tan(cutAngleInv);

                                                // The shift runs along the location line, reversed
                                                // for cuts on the left, so the insertion point moves
                                                // toward the cut's opening.
                                                var mDir = beamM.LoctionLineDirection();
                                                if (cutTypes.Contains(CutPosition.Left))
                                                {
                                                    mDir = beamM.LoctionLineDirection().Negate();
                                                }

                                                // The insertion point is the midpoint projected onto
                                                // the main side plane and shifted by the computed
                                                // offset.
                                                insertionPoint = mCrvMidPointProjection + (mDir * mCrvPointOffset);
                                            }
                                            if (mainSideCrv != null)
                                            {
                                                var result = new SeatCut(cut);
                                                result.Position = cutPossition;
                                                // Depth is the distance from the curve midpoint, at
                                                // normalised parameter 0.5, to its projection on the
                                                // outer surface plane.
                                                var surfStPoint = ProjectionUtils.PointProjectionOnPlane(surface, mainSideCrv.Evaluate(0.5, true));
                                                result.CenterFace = innerFace;
                                                result.CutDepth = mainSideCrv.Evaluate(0.5, true).DistanceTo(surfStPoint);
                                                result.Angle = cutAngle;
                                                // Rotation is the real angle between the surface
                                                // normal and the seat face normal.
                                                result.RotationAngle = AngleUtils.GetRealAngle(surface.Normal, innerFace.N);
                                                result.Type = CutType.SeatCut;
                                                // A fixed constant is added to the curve length
                                                // before the sine scaling below.
                                                result.CutLenght = mainSideCrv.ApproximateLength + 0.0032808398950131233;
                                                result.CutWidth = connectionDepthEdge.ApproximateLength;

                                                // The angle is folded to its acute value only for
                                                // the scaling; result.Angle keeps the unfolded
                                                // value. Example: length 1.0 at 150° folds to 30°
                                                // and gives a length of 0.5.
                                                if (!cutAngle.IsDoublesEqual(AngleUtils.HalfPiAngle) && cutAngle > AngleUtils.HalfPiAngle)
                                                {
                                                    cutAngle = Math.PI - result.Angle;
                                                }
                                                result.CutLenght = result.CutLenght * Math.Sin(cutAngle);

                                                if (insertionPoint != null)
                                                {
                                                    result.InsertionPoint = insertionPoint;
                                                    // The distance is measured from the insertion point
                                                    // to the beam's start plane for distances.
                                                    result.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionPoint, beamM.BP.StartPlaneForDistance);
                                                    return result;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Null means some precondition failed, and Calculate then tries the next routine
                // or the retry.
                return null;
            }
            /// <summary>
            /// Same steps as the general two-face routine, except that side curves are collected as
            /// Curve lists. When no seat-face edge lies on either side plane, edges are projected
            /// onto the main side plane instead; the name suggests profiled sections, but the code
            /// checks no section shape.
            /// </summary>
            private SeatCut CalculateSeatCutFor2ForIBeam(IParsedElement beamM, CutInfo cut)
            {
                var doc = beamM.E.Document;

                var cutTypes = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                var cutPossition = cut.Position;
                CutInfo.CheckIfCutGoesThrough(cut, cutTypes, ref cutPossition, false);

                Plane planeLeft = null;
                Plane planeRight = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPossition, ref planeLeft, ref planeRight);

                var cutTypesL = beamM.BP.FindPositionByNormal(planeLeft.Normal);
                var cutTypesR = beamM.BP.FindPositionByNormal(planeRight.Normal);

                var surface = beamM.BP.GetBoundingPlaneByPosition(cutPossition);

                var surfaceEdges = CutParsingHelperUtils.FindEdgesOnBoundigFacesByPosition(beamM.BF, cutPossition, cut.CutFaces);
                if (!CollectionUtils.IsNullOrEmptyIList(surfaceEdges) && surfaceEdges.Count > 1)
                {
                    var comparer = new Geometry.Comparers.EdgeByDirectionComparer(beamM.LoctionLineDirection(), doc);
                    surfaceEdges.Sort(comparer);
                }

                var edgesOnLeftPlane = CutParsingHelperUtils.FindEdgesOnBoundigFacesByPosition(beamM.BF, cutTypesL, cut.CutFaces);
                var edgesOnRightPlane = CutParsingHelperUtils.FindEdgesOnBoundigFacesByPosition(beamM.BF, cutTypesR, cut.CutFaces);

                if (!CollectionUtils.IsNullOrEmptyIList(surfaceEdges))
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(edgesOnLeftPlane))
                    {
                        if (!CollectionUtils.IsNullOrEmptyIList(edgesOnRightPlane) && planeRight != null && planeLeft != null)
                        {
                            if (AngleUtils.RecalculateAngle(cut.CutFaces[0].N.AngleOnPlaneTo(cut.CutFaces[1].N, planeRight.Normal)).IsDoublesEqual(AngleUtils.HalfPiAngle))
                            {
                                var surfaceSeparatedEdges = EdgeUtils.GroupConnectedEdges(surfaceEdges);
                                var surfaceSeparatedEdgesFirst = surfaceSeparatedEdges[0];

                                if (!CollectionUtils.IsNullOrEmptyIList(surfaceSeparatedEdgesFirst))
                                {
                                    var surfFace = FaceInfo.FindFaceByEdge(cut.CutFaces, surfaceSeparatedEdgesFirst[0]);
                                    var innerFace = cut.CutFaces.Find(x => (x.GUID != surfFace.GUID));
                                    var connectionDepthEdge = FaceInfo.GetConnectionEdge(surfFace, innerFace);

                                    var directionToRight = surfFace.N;
                                    if (cutTypes.Contains(CutPosition.Right))
                                    {
                                        directionToRight = surfFace.N.Negate();
                                    }

                                    var cutAngle = AngleUtils.RecalculateAngle(directionToRight.AngleOnPlaneTo(planeRight.Normal, surface.Normal));

                                    var sideMain = CutPosition.None;
                                    var secondarySidePlane = CutParsingHelperUtils.GetPlaneForLapCutForDistanceCalculation(beamM, cutPossition, ref sideMain);
                                    
                                    var sideOposite = CutPosition.None;
                                    var secondarySideOpositePlane = CutParsingHelperUtils.GetOpositePlane(beamM, sideMain, ref sideOposite);

                                    if (secondarySidePlane != null && secondarySideOpositePlane != null)
                                    {
                                        // Curve lists replace edge lists so that projected curves,
                                        // which have no edge, can sit next to curves taken from
                                        // edges.
                                        List<Curve> mainSideCurves = new List<Curve>();
                                        List<Curve> secondarySideCurves = new List<Curve>();

                                        var mainSideEdges = EdgeUtils.FindEdgesOnPlane(innerFace.EdgesAll, secondarySidePlane);
                                        var oposideSideEdges = EdgeUtils.FindEdgesOnPlane(innerFace.EdgesAll, secondarySideOpositePlane);

                                        if (!CollectionUtils.IsNullOrEmptyIList(mainSideEdges))
                                        {
                                            mainSideEdges.ForEach(x => mainSideCurves.Add(x.AsCurve()));
                                        }
                                        if (!CollectionUtils.IsNullOrEmptyIList(oposideSideEdges))
                                        {
                                            oposideSideEdges.ForEach(x => secondarySideCurves.Add(x.AsCurve()));
                                        }

                                        if (CollectionUtils.IsNullOrEmptyIList(mainSideCurves) && CollectionUtils.IsNullOrEmptyIList(secondarySideCurves))
                                        {
                                            // Fallback: each seat-face edge is projected onto the
                                            // main side plane and kept only if its length is
                                            // unchanged, which means it runs parallel to that
                                            // plane. Duplicates within 0.0001 are dropped in
                                            // either direction. Only the main list is filled, so
                                            // the insertion point is then the projected curve's
                                            // midpoint.
                                            foreach (var edge in innerFace.EdgesAll)
                                            {
                                                var projected = ProjectionUtils.CurveProjectionOnPlane(edge.AsCurve(), secondarySidePlane);
                                                if (projected != null && projected.ApproximateLength.IsDoublesEqual(edge.AsCurve().ApproximateLength))
                                                {
                                                    if (!mainSideCurves.Any(x => x.IsCurvesEqualAnyDirection(projected, 0.0001)))
                                                    {
                                                        mainSideCurves.Add(projected);
                                                    }
                                                }
                                            }
                                        }

                                        // Both lists empty even after the projection means there
                                        // is no depth curve, and the method returns null.
                                        if (!CollectionUtils.IsNullOrEmptyIList(mainSideCurves) || !CollectionUtils.IsNullOrEmptyIList(secondarySideCurves))
                                        {
                                            #region Get curves by mainSideEdges

                                            Curve mainSideCrv = null;
                                            bool isCutDepthGoesFromOposideSide = false;

                                            if (!CollectionUtils.IsNullOrEmptyIList(mainSideCurves))
                                            {
                                                // Joins parallel curves within tolerance 0.01, as
                                                // the edge-based version does; a failed join keeps
                                                // the curve built so far.
                                                mainSideCrv = mainSideCurves[0];
                                                if (mainSideCurves.Count > 1)
                                                {
                                                    try
                                                    {
                                                        for (int i = 1; i < mainSideCurves.Count; i++)
                                                        {
                                                            if (CurveUtils.AreParallel(mainSideCrv, mainSideCurves[i], 0.01))
                                                            {
                                                                var connect = CurveUtils.ConnectCurves(mainSideCrv, mainSideCurves[i]);
                                                                if (connect != null)
                                                                {
                                                                    mainSideCrv = connect;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }

                                            if (!CollectionUtils.IsNullOrEmptyIList(secondarySideCurves))
                                            {
                                                // Same strict "longer and not equal" rule as in the
                                                // edge-based routine decides whether the opposite
                                                // side supplies the curve.
                                                if (mainSideCrv == null || (mainSideCrv != null && mainSideCrv.ApproximateLength < secondarySideCurves[0].ApproximateLength && !mainSideCrv.ApproximateLength.IsDoublesEqual(secondarySideCurves[0].ApproximateLength)))
                                                {
                                                    mainSideCrv = secondarySideCurves[0];
                                                    isCutDepthGoesFromOposideSide = true;
                                                }
                                                if (secondarySideCurves.Count > 1)
                                                {
                                                    try
                                                    {
                                                        for (int i = 1; i < secondarySideCurves.Count; i++)
                                                        {
                                                            if (CurveUtils.AreParallel(mainSideCrv, secondarySideCurves[i], 0.01))
                                                            {
                                                                var connect = CurveUtils.ConnectCurves(mainSideCrv, secondarySideCurves[i]);
                                                                if (connect != null)
                                                                {
                                                                    mainSideCrv = connect;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }

                                            #endregion Get curves by mainSideEdges

                                            XYZ insertionPoint = null;
                                            if (!isCutDepthGoesFromOposideSide)
                                            {
                                                insertionPoint = mainSideCrv.GetMiddlePointOfCurve();
                                            }
                                            else
                                            {
                                                // Folds to the acute angle and shifts the projected
                                                // midpoint along the beam axis by distance divided
                                                // by the tangent, exactly as in the edge-based
                                                // routine.
                                                var cutAngleInv = cutAngle;
                                                if (!cutAngleInv.IsDoublesEqual(AngleUtils.HalfPiAngle) && cutAngleInv > AngleUtils.HalfPiAngle)
                                                {
                                                    cutAngleInv = Math.PI - cutAngle;
                                                }

                                                var mCrvMidPoint = mainSideCrv.GetMiddlePointOfCurve();
                                                var mCrvMidPointProjection = ProjectionUtils.PointProjectionOnPlane(secondarySidePlane, mCrvMidPoint);
                                                var mCrvPointOffset = mCrvMidPoint.DistanceTo(mCrvMidPointProjection) / Math.Tan(cutAngleInv);

                                                var mDir = beamM.LoctionLineDirection();
                                                if (cutTypes.Contains(CutPosition.Left))
                                                {
                                                    mDir = beamM.LoctionLineDirection().Negate();
                                                }

                                                insertionPoint = mCrvMidPointProjection + (mDir * mCrvPointOffset);
                                            }
                                            if (mainSideCrv != null)
                                            {
                                                var result = new SeatCut(cut);
                                                result.Position = cutPossition;
                                                // Depth, rotation, width and the length scaled by
                                                // the folded sine are all computed as in the
                                                // edge-based routine.
                                                var surfStPoint = ProjectionUtils.PointProjectionOnPlane(surface, mainSideCrv.Evaluate(0.5, true));
                                                result.CenterFace = innerFace;
                                                result.CutDepth = mainSideCrv.Evaluate(0.5, true).DistanceTo(surfStPoint);
                                                result.Angle = cutAngle;
                                                result.RotationAngle = AngleUtils.GetRealAngle(surface.Normal, innerFace.N);
                                                result.Type = CutType.SeatCut;
                                                result.CutLenght = mainSideCrv.ApproximateLength + 0.0032808398950131233;
                                                result.CutWidth = connectionDepthEdge.ApproximateLength;

                                                if (!cutAngle.IsDoublesEqual(AngleUtils.HalfPiAngle) && cutAngle > AngleUtils.HalfPiAngle)
                                                {
                                                    cutAngle = Math.PI - result.Angle;
                                                }
                                                // Example: length 0.9 at an angle of 90° keeps 0.9,
                                                // because the sine is 1.
                                                result.CutLenght = result.CutLenght * Math.Sin(cutAngle);

                                                if (insertionPoint != null)
                                                {
                                                    result.InsertionPoint = insertionPoint;
                                                    result.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionPoint, beamM.BP.StartPlaneForDistance);
                                                    return result;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Null sends Calculate on to the through-cut retry.
                return null;
            }
            /// <summary>
            /// Handles a notch made of three faces: two flanks with opposite normals and a centre
            /// face between them. Its ends, length and depth come from where the face planes cross
            /// a plane perpendicular to the outer surface; the angle comes from the left flank's
            /// line on that surface. Any exception or failed intersection gives null.
            /// </summary>
            private SeatCut CalculateSeatCutFor3Faces(IParsedElement BeamData, CutInfo cut)
            {
                try
                {
                    if (cut.CutFaces.Count == 3)
                    {
                        // Faces are sorted by their centres along the right plane normal, starting
                        // from the beam's start point, so index 1 is the centre face and indices 0
                        // and 2 are the flanks.
                        var orderededFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces, BeamData.Start_P_by_Solids(), BeamData.BP.Right.Normal);
                        // Requires the outer faces to face each other, with one normal the reverse
                        // of the other; otherwise this is not handled as a three-face seat cut.
                        if (orderededFaces[0].N.IsAlmostEqualTo(orderededFaces[2].N.Negate()))
                        {
                            var cutTypes = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                            var cutPossition = cut.Position;
                            CutInfo.CheckIfCutGoesThrough(cut, cutTypes, ref cutPossition, false);

                            Plane planeLeft = null;
                            Plane planeRight = null;

                            CutParsingHelperUtils.GetCutSidePlanes(cutPossition, BeamData.BP, ref planeLeft, ref planeRight);

                            var surface = BeamData.BP.GetBoundingPlaneByPosition(cutPossition);
                            if (surface != null)
                            {
                                // Only these four cut positions are handled; any other position
                                // returns null.
                                if (cutPossition == CutPosition.FenceOpSide || cutPossition == CutPosition.FenceSide || cutPossition == CutPosition.TableSide || cutPossition == CutPosition.TopSide)
                                {
                                    // The depth plane is the bounding plane at 90° to the surface,
                                    // found with respect to the right plane. The following Find
                                    // looks up the bounding plane whose normal is its reverse.
                                    var planeForDepthByCenterFacePlaneInstersetion = BeamData.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(surface);
                                    if (planeForDepthByCenterFacePlaneInstersetion != null)
                                    {
                                        var planeForDepthByCenterFacePlaneInstersetionOp = BeamData.BP.AllPlanes.Find(x => x.Normal.Negate().IsAlmostEqualTo(planeForDepthByCenterFacePlaneInstersetion.Normal));
                                        if (planeForDepthByCenterFacePlaneInstersetionOp != null)
                                        {
                                            // The centre face's plane meets the depth plane along
                                            // a line. The flank planes meet it along two more
                                            // lines, and where those cross the centre line are the
                                            // two end points of the seat.
                                            var planeForDepthByCenterFacePlaneInstersetionLine = IntersectionUtils.PlanePlaneIntersection(orderededFaces[1].PlaneByCenter, planeForDepthByCenterFacePlaneInstersetion);
                                            if (planeForDepthByCenterFacePlaneInstersetionLine != null)
                                            {
                                                var planeForDepthByLeftFacePlaneInstersetionLine = IntersectionUtils.PlanePlaneIntersection(orderededFaces[0].PlaneByCenter, planeForDepthByCenterFacePlaneInstersetion);
                                                var planeForDepthByRightFacePlaneInstersetionLine = IntersectionUtils.PlanePlaneIntersection(orderededFaces[2].PlaneByCenter, planeForDepthByCenterFacePlaneInstersetion);

                                                if (planeForDepthByLeftFacePlaneInstersetionLine != null && planeForDepthByRightFacePlaneInstersetionLine != null)
                                                {
                                                    var planeForDepthByCenterFaceLeftPlaneIntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(planeForDepthByLeftFacePlaneInstersetionLine, planeForDepthByCenterFacePlaneInstersetionLine);
                                                    var planeForDepthByCenterFaceRightPlaneIntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(planeForDepthByRightFacePlaneInstersetionLine, planeForDepthByCenterFacePlaneInstersetionLine);

                                                    if (planeForDepthByCenterFaceLeftPlaneIntersectionPoint != null && planeForDepthByCenterFaceRightPlaneIntersectionPoint != null)
                                                    {
                                                        // The left flank's plane is cut by the opposite
                                                        // depth plane and by the surface. The two points
                                                        // where the surface line meets these lines span the
                                                        // flank's trace across the beam.
                                                        var surfacePlaneIntersectionLine2 = IntersectionUtils.PlanePlaneIntersection(orderededFaces[0].PlaneByCenter, planeForDepthByCenterFacePlaneInstersetionOp);
                                                        var planeForDepthByCenterFaceLeftPlaneIntersectionLine = IntersectionUtils.PlanePlaneIntersection(orderededFaces[0].PlaneByCenter, surface);

                                                        if (surfacePlaneIntersectionLine2 != null && planeForDepthByCenterFaceLeftPlaneIntersectionLine != null)
                                                        {
                                                            var surfacePlaneLeftPlanePointOffseted1 = IntersectionUtils.GetCurvesIntersectionPoint(planeForDepthByLeftFacePlaneInstersetionLine, planeForDepthByCenterFaceLeftPlaneIntersectionLine);
                                                            var surfacePlaneLeftPlanePointOffseted2 = IntersectionUtils.GetCurvesIntersectionPoint(surfacePlaneIntersectionLine2, planeForDepthByCenterFaceLeftPlaneIntersectionLine);

                                                            if (surfacePlaneLeftPlanePointOffseted1 != null && surfacePlaneLeftPlanePointOffseted2 != null)
                                                            {
                                                                // The cross product of the two normals points along
                                                                // the line where the depth plane meets the surface,
                                                                // and the cut angle is measured from it to the flank
                                                                // trace about the reversed surface normal.
                                                                var n = VectorUtils.GetCrossProduct(planeForDepthByCenterFacePlaneInstersetion.Normal, surface.Normal).Normalize();
                                                                var v = VectorUtils.GetVector(surfacePlaneLeftPlanePointOffseted1, surfacePlaneLeftPlanePointOffseted2);

                                                                var cutAngle = n.AngleOnPlaneTo(v, surface.Normal.Negate());

                                                                // The caller's cut is given the seat-cut type and
                                                                // the resolved position before the SeatCut is
                                                                // created from it; these writes stay on the CutInfo
                                                                // after this method returns.
                                                                cut.Type = CutType.SeatCut;
                                                                cut.Position = cutPossition;

                                                                var result1 = new SeatCut(cut);
                                                                result1.Type = CutType.SeatCut;
                                                                result1.CenterFace = orderededFaces[1];

                                                                // Width comes from the edge the centre face shares
                                                                // with the right flank, or with the left flank when
                                                                // there is none. With neither, CutWidth is left as
                                                                // the constructor set it.
                                                                var connectionToOtherFace = FaceInfo.GetConnectionEdge(orderededFaces[1], orderededFaces[2]);
                                                                if (connectionToOtherFace == null)
                                                                {
                                                                    connectionToOtherFace = FaceInfo.GetConnectionEdge(orderededFaces[1], orderededFaces[0]);
                                                                }

                                                                if (connectionToOtherFace != null)
                                                                {
                                                                    result1.CutWidth = connectionToOtherFace.ApproximateLength;
                                                                }
                                                                result1.Angle = cutAngle;

                                                                // Bevel and rotation are computed only when the
                                                                // centre face is not parallel to the surface.
                                                                // Otherwise both keep the values the constructor
                                                                // gave them.
                                                                if (!surface.Normal.IsAlmostEqualTo(orderededFaces[1].N))
                                                                {
                                                                    var myProj1 = VectorUtils.GetVectorOnPlane(orderededFaces[1].N, BeamData.BP.Left).Normalize();
                                                                    // Bevel angles below 90° are stored as they are, and
                                                                    // those from 270° to 360° are shifted down by a full
                                                                    // turn; 350° becomes -10°. Angles in between leave
                                                                    // Bevel unset.
                                                                    var bevel = surface.Normal.AngleOnPlaneTo(myProj1, BeamData.BP.Left.Normal);

                                                                    if (bevel < AngleUtils.HalfPiAngle)
                                                                    {
                                                                        result1.Bevel = bevel;
                                                                    }
                                                                    else if (bevel.IsMoreOrEqual(1.5 * Math.PI) && bevel.IsLessOrEqual(AngleUtils.FullCircle))
                                                                    {
                                                                        bevel = bevel - AngleUtils.FullCircle;
                                                                        result1.Bevel = bevel;
                                                                    }

                                                                    // q1 is the left flank normal flattened onto the
                                                                    // depth plane and q2 is q1 flattened onto the
                                                                    // surface; the angle between them, measured about
                                                                    // the depth plane normal, is folded like the bevel.
                                                                    var q1 = VectorUtils.GetVectorOnPlane(orderededFaces[0].N, planeForDepthByCenterFacePlaneInstersetion).Normalize();
                                                                    var q2 = VectorUtils.GetVectorOnPlane(q1, surface).Normalize();
                                                                    var rotationAngle = q1.AngleOnPlaneTo(q2, planeForDepthByCenterFacePlaneInstersetion.Normal);

                                                                    if (rotationAngle < AngleUtils.HalfPiAngle)
                                                                    {
                                                                        result1.RotationAngle = rotationAngle;
                                                                    }
                                                                    else if (rotationAngle.IsMoreOrEqual(1.5 * Math.PI) && rotationAngle.IsLessOrEqual(AngleUtils.FullCircle))
                                                                    {
                                                                        rotationAngle = rotationAngle - AngleUtils.FullCircle;
                                                                        result1.RotationAngle = rotationAngle;
                                                                    }
                                                                }

                                                                // Length is the distance between the two end points
                                                                // scaled by the sine of the unfolded angle. Example:
                                                                // 0.6 at 60° gives about 0.52.
                                                                result1.CutLenght = planeForDepthByCenterFaceLeftPlaneIntersectionPoint.DistanceTo(planeForDepthByCenterFaceRightPlaneIntersectionPoint);
                                                                result1.CutLenght = result1.CutLenght * Math.Sin(result1.Angle);

                                                                var mid = PointUtils.GetMiddlePoint(planeForDepthByCenterFaceLeftPlaneIntersectionPoint, planeForDepthByCenterFaceRightPlaneIntersectionPoint);
                                                                // The midpoint of the two end points is both the
                                                                // insertion point and the base of the depth, which
                                                                // is its distance to the surface plane.
                                                                result1.CutDepth = mid.DistanceTo(ProjectionUtils.PointProjectionOnPlane(surface, mid));
                                                                result1.InsertionPoint = mid;
                                                                result1.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(mid, BeamData.BP.StartPlaneForDistance);

                                                                return result1;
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
                    }
                }
                catch { }
                // Null is returned when any check fails or an exception is swallowed, and
                // Calculate then moves on to its retry.
                return null;
            }
        }
    }
