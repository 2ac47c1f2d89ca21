/*
 * Derives bird's-mouth machining operations for a beam from the faces of a cut. Calculate requires
 * every face normal to be perpendicular to the first side-plane normal. It then pairs faces that
 * share a straight edge and meet at no more than π, keeps right-angle pairs that face along the
 * beam, and passes each pair to the pair-level CalculateBirdCut. That method finds where each
 * face's direction hits the host or the opposite bounding plane. It then builds one
 * MachineOperation per face through the single-face overload, which derives depth, position,
 * insertion point and bevel from the connection edge and the beam's frame vectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;

using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths
{
    public class BirdMouthCutWUP : ICutParser
    {
        /// <summary>
        /// Returns an empty list when a precondition fails or anything throws. Otherwise it returns
        /// the cuts from all qualifying face pairs, which may also be empty.
        /// </summary>
        public List<ICut> Calculate(IParsedElement BeamData, CutInfo cut)
        {
            try
            {
                // These are the positions the cut faces occupy on the host solid. The through-cut
                // check may replace curPos through its ref argument, so everything below uses the
                // updated position.
                List<CutPosition> cutPositions = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                CutPosition curPos = cut.Position;
                var goesThrough = CutInfo.CheckIfCutGoesThrough(cut, cutPositions, ref curPos, false);

                Plane cutSide1Plane = null;
                Plane cutSide2Plane = null;

                // Both side planes are filled by reference from the position and the beam's
                // bounding planes; only side 1 is used afterwards.
                CutParsingHelperUtils.GetCutSidePlanes(curPos, BeamData.BP, ref cutSide1Plane, ref cutSide2Plane);

                // If any face normal is not at a right angle to side plane 1's normal, the whole
                // cut yields an empty list.
                if (cut.CutFaces.All(cf => cf.N.GetRealAngle(cutSide1Plane.Normal).IsDoublesEqual(Math.PI / 2)))
                {
                    Document doc = BeamData.E.Document;

                    // This bounding plane on the cut's side is later intersected with each pair's
                    // first face plane.
                    Plane mainPlane = BeamData.BP.GetBoundingPlaneByPosition(curPos);

                    // Faces are sorted along the beam's right normal from the solid start point,
                    // so the pairing loop visits them in that order.
                    List<FaceInfo> orderedFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces, BeamData.Start_P_by_Solids(), BeamData.BP.Right.Normal, null);

                    // Pairing happens only for a through cut, or when every face passes the
                    // clean-cut check at the given tolerance.
                    if (goesThrough || orderedFaces.All(f => CutInfo.CheckIfFacePlaneCutIsClean(f, orderedFaces, 0.00985)))
                    {
                        // calculate directly,
                        List<ConnectedFaces> cfaces = new List<ConnectedFaces>();

                        // This list holds the GUIDs of faces already paired. A face joins at most
                        // one pair, and connection candidates exclude both the face itself and any
                        // face already paired.
                        List<string> analyzedGuids = new List<string>();
                        foreach (FaceInfo fi in orderedFaces)
                        {
                            if (!analyzedGuids.Any(x => x == fi.GUID))
                            {
                                FaceInfo connectedFace = FaceInfo.FindConnectedFace(fi, orderedFaces.FindAll(x => x.GUID != fi.GUID && !analyzedGuids.Any(g => g == x.GUID)));

                                if (connectedFace != null)
                                {
                                    Edge connectionLine = FaceInfo.GetConnectionEdge(fi, connectedFace);

                                    // Only straight connection edges are accepted; a curved shared
                                    // edge leaves the face unpaired.
                                    if (connectionLine != null && connectionLine.AsCurve() is Line)
                                    {
                                        // correct direction by beam
                                        List<FaceInfo> orderedConnectedFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(new List<FaceInfo>() { fi, connectedFace }, BeamData.Start_P_by_Solids(), BeamData.BP.Right.Normal, null);

                                        XYZ v1 = null;
                                        XYZ v2 = null;
                                        // The vectors are filled on the reordered pair, so v1
                                        // belongs to orderedConnectedFaces[0].
                                        FaceInfo.GetVectorsOnConnectedFaces(orderedConnectedFaces[0], orderedConnectedFaces[1], ref v1, ref v2, doc.Application.ShortCurveTolerance);

                                        if (v1 != null && v2 != null)
                                        {
                                            Plane realPlane = CutParsingHelperUtils.GetPlaneForAngle(BeamData, curPos);

                                            XYZ cross = VectorUtils.GetCrossProduct(v1, v2).Normalize();
                                            XYZ centerConnectionLeinMid = CurveUtils.GetMiddlePointOfCurve(connectionLine.AsCurve());
                                            // Measured counterclockwise about v1×v2, this angle
                                            // lies between 0 and π. When the side test fails it is
                                            // measured the other way, giving 2π minus that, so
                                            // perpendicular vectors give π/2 or 3π/2.
                                            double angle = v1.AngleOnPlaneTo(v2, cross);

                                            if (!VectorUtils.isOnTheLeftByCrossProduct(v1, cross, orderedConnectedFaces[0].N))
                                                angle = v2.AngleOnPlaneTo(v1, cross);

                                            // Pairs above π are dropped without marking their
                                            // faces, so those faces can still pair with a later
                                            // face.
                                            if (angle.IsLessOrEqual(Math.PI))
                                            {
                                                cfaces.Add(new ConnectedFaces() { FI1 = orderedConnectedFaces[0], FI2 = orderedConnectedFaces[1], V1 = v1, V2 = v2, V1ToV2Angle = angle });
                                                
                                                analyzedGuids.Add(fi.GUID);
                                                analyzedGuids.Add(connectedFace.GUID);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!cfaces.IsNullOrEmptyIList())
                        {

                            List<ICut> results = new List<ICut>();

                            foreach (ConnectedFaces cf in cfaces)
                            {
                                // start position of cut - projection from center of connection side on curPos Plane
                                Line intersectionLine = IntersectionUtils.PlanePlaneIntersection(cf.FI1.PlaneByCenter, mainPlane);

                                if (intersectionLine != null)
                                {
                                    // This is the foot of the perpendicular from the first face's
                                    // centre onto the line where its plane meets the main plane.
                                    XYZ intersectionWithV = ProjectionUtils.GetPointProjectedWith90Deg(intersectionLine, cf.FI1.C);

                                    if (intersectionWithV != null)
                                    {
                                        XYZ toIntersection = VectorUtils.GetVector(intersectionWithV, cf.FI1.C);

                                        // A pair qualifies only when two conditions hold: the
                                        // vector between that foot and the face centre is within
                                        // 90° of the beam's location-line direction, and the faces
                                        // meet at π/2 within tolerance.
                                        if (BeamData.LoctionLineDirection().GetRealAngle(toIntersection).IsLessOrEqual(Math.PI / 2) &&
                                            cf.V1ToV2Angle.IsDoublesEqual(Math.PI / 2))
                                        {
                                            // this pair of face is good for bird mouth cut!
                                            List<ICut> toInvert = CalculateBirdCut(BeamData, cf.FI1, cf.FI2, curPos);

                                            // A null or empty result from the pair builder is
                                            // skipped.
                                            if (!toInvert.IsNullOrEmptyIList())
                                                results.AddRange(toInvert);
                                        }
                                    }
                                }
                            }

                            // This is returned even when no pair qualified, so the caller can
                            // receive an empty list from here.
                            return results;
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached after an exception or any failed check.
            return new List<ICut>();
        }

        /// <summary>
        /// Builds the two operations for one face pair, or returns null on any failure or
        /// exception.
        /// </summary>
        private List<ICut> CalculateBirdCut(IParsedElement beamM, FaceInfo fi1, FaceInfo fi2, CutPosition currentCutPos)
        {
            try
            {
                Plane hostPlane = beamM.BP.GetBoundingPlaneByPosition(currentCutPos);

                if (hostPlane != null)
                {
                    // This is the bounding plane facing opposite to the host plane, used as the
                    // fallback target for the face rays.
                    Plane cutPlane = beamM.BP.FindPlaneByNormal(hostPlane.Normal.Negate(), false);

                    if (cutPlane != null)
                    {
                        Edge connectionLine = FaceInfo.GetConnectionEdge(fi1, fi2);
                        if (connectionLine != null)
                        {
                            // This acts only as a gate: the pair is rejected unless the connection
                            // edge runs along a beam frame axis. The single-face overload
                            // recomputes the vector itself.
                            XYZ depthV = CalculateDepthVectorByConnectiobEdge(connectionLine.AsCurve(), beamM);

                            if (depthV != null)
                            {
                                Document doc = beamM.E.Document;

                                XYZ v1 = null;
                                XYZ v2 = null;
                                FaceInfo.GetVectorsOnConnectedFaces(fi1, fi2, ref v1, ref v2, doc.Application.ShortCurveTolerance);

                                if (v1 != null && v2 != null)
                                {
                                    // hit points is required

                                    Line v1Line = LineUtils.NewLineBound(fi1.C, fi1.C + (v1 * 10000));

                                    Line v2Line = LineUtils.NewLineBound(fi2.C, fi2.C + (v2 * 10000));

                                    // Rays of length 10000 run from each face centre along its
                                    // face vector. Each ray is tested against the host plane first
                                    // and against the opposite plane only when that misses.
                                    Plane v1Plane = hostPlane;
                                    XYZ v1HitP = IntersectionUtils.CurvePlaneIntersection(v1Line, v1Plane, false);

                                    if (v1HitP == null)
                                    {
                                        v1Plane = cutPlane;
                                        v1HitP = IntersectionUtils.CurvePlaneIntersection(v1Line, v1Plane, false);
                                    }

                                    Plane v2Plane = hostPlane;
                                    XYZ v2HitP = IntersectionUtils.CurvePlaneIntersection(v2Line, v2Plane, false);

                                    if (v2HitP == null)
                                    {
                                        v2Plane = cutPlane;
                                        v2HitP = IntersectionUtils.CurvePlaneIntersection(v2Line, v2Plane, false);
                                    }

                                    // Both faces need a hit point, which becomes each operation's
                                    // insertion point.
                                    if (v1HitP != null && v2HitP != null)
                                    {
                                        MachineOperation d1 = CalculateBirdCut(beamM, fi1, v1, v1Plane, v1HitP, connectionLine.AsCurve());

                                        if (d1 != null)
                                        {
                                            d1.Order = 1;

                                            MachineOperation d2 = CalculateBirdCut(beamM, fi2, v2, v2Plane, v2HitP, connectionLine.AsCurve());

                                            if (d2 != null)
                                            {
                                                d2.Order = 2;

                                                // The default order is 1 then 2. When the two hits
                                                // fell on planes with different normals, both
                                                // operations get Order 1.
                                                if (!v1Plane.Normal.IsAlmostEqualTo(v2Plane.Normal))
                                                {
                                                    // if they cuts have different direction of cut plane, we need to invert cut order
                                                    d2.Order = 1;
                                                }

                                                return new List<ICut>() { d1, d2 };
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
        /// Builds the operation for a single face. fiVHitP is where the face-vector ray met
        /// cutPlane, and fiDepthCurve is the shared connection edge. Returns null when the depth
        /// vector, the hit or the position cannot be found.
        /// </summary>
        private MachineOperation CalculateBirdCut(IParsedElement beamM, FaceInfo fi, XYZ fiV, Plane cutPlane, XYZ fiVHitP, Curve fiDepthCurve)
        {
            try
            {
                Document doc = beamM.E.Document;

                XYZ depthV = CalculateDepthVectorByConnectiobEdge(fiDepthCurve, beamM);

                if (depthV != null)
                {
                    XYZ ccm = CurveUtils.GetMiddlePointOfCurve(fiDepthCurve);

                    // This line runs through the edge midpoint along the depth vector and is
                    // intersected with the cut plane to find which frame direction the cut goes
                    // into.
                    Line dirLine = LineUtils.NewLine(ccm, depthV, false);

                    // resoult is needed!
                    XYZ depthHitPoint = IntersectionUtils.CurvePlaneIntersection(dirLine, cutPlane, true);

                    if (depthHitPoint != null)
                    {
                        XYZ depVVectorToHit = VectorUtils.GetVector(ccm, depthHitPoint);
                        // The direction from the midpoint to that hit is mapped to a position. A
                        // None result produces no operation.
                        CutPosition cpp = DefinePositionByVectors(depVVectorToHit, beamM);

                        if (cpp != CutPosition.None)
                        {
                            CutInfo ci = new CutInfo()
                            {
                                Type = CutType.BirdsMouth,
                                CutFaces = new List<FaceInfo>() { fi },
                                Position = cpp
                            };

                            MachineOperation rval = new MachineOperation(ci);

                            XYZ pOnCutPlane = ProjectionUtils.PointProjectionOnPlane(cutPlane, ccm);
                            // The depth is the perpendicular distance from the edge midpoint to
                            // the cut plane.
                            rval.DepthV = ccm.DistanceTo(pOnCutPlane);
                            // The distance along the beam comes from the face ray's hit point, not
                            // from the edge midpoint.
                            rval.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(fiVHitP, beamM.BP.StartPlaneForDistance);
                            rval.InsertionPoint = fiVHitP;

                            var backV = fiV.Negate();
                            var refV = beamM.PV.Right;
                            var beamCross = VectorUtils.GetCrossProduct(refV, cutPlane.Normal).Normalize();
                            var leftCross = VectorUtils.GetCrossProduct(refV, backV).Normalize();

                            // The bevel is the angle from the beam's right vector to the reversed
                            // face vector, counterclockwise about their cross product, so it lies
                            // between 0 and π. For example, 60° between them gives π/3.
                            double angle = refV.AngleOnPlaneTo(backV, leftCross);

                            // When this side test holds, the angle is measured the other way,
                            // turning π/3 into 5π/3.
                            if (VectorUtils.isOnTheLeftByCrossProduct(refV, cutPlane.Normal, beamCross))
                                angle = backV.AngleOnPlaneTo(refV, leftCross);

                            rval.Bevel = angle;
                            // The operation angle is fixed at a right angle for every face.
                            rval.Angle = Math.PI / 2;

                            return rval;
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
        /// Picks the depth direction from the edge direction, in either sign, with tolerance
        /// 0.0001. An edge along Normal gives BottomToTop; an edge along LeftToRight or BottomToTop
        /// gives Normal; any other direction gives null.
        /// </summary>
        private XYZ CalculateDepthVectorByConnectiobEdge(Curve line, IParsedElement beamM)
        {
            try
            {
                var lineDir = line.Direction();

                if (lineDir.AreEqualInAnyDirection(beamM.FrameVectors().Normal, 0.0001))
                    return beamM.FrameVectors().BottomToTop;
                else if (lineDir.AreEqualInAnyDirection(beamM.FrameVectors().LeftToRight, 0.0001))
                    return beamM.FrameVectors().Normal;
                else if (lineDir.AreEqualInAnyDirection(beamM.FrameVectors().BottomToTop, 0.0001))
                    return beamM.FrameVectors().Normal;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Maps a direction to a cut position by comparing it with each frame vector and its
        /// negation. +Normal gives Right, −Normal gives TopSide, +BottomToTop gives Left, and
        /// −BottomToTop gives Left and Right combined. ±LeftToRight, no match or an exception gives
        /// None.
        /// </summary>
        private CutPosition DefinePositionByVectors(XYZ v, IParsedElement beamM)
        {
            try
            {
                if (v.IsAlmostEqualTo(beamM.FrameVectors().Normal))
                    return CutPosition.Right;
                else if (v.Negate().IsAlmostEqualTo(beamM.FrameVectors().Normal))
                    return CutPosition.TopSide;
                else if (v.IsAlmostEqualTo(beamM.FrameVectors().BottomToTop))
                    return CutPosition.Left;
                else if (v.Negate().IsAlmostEqualTo(beamM.FrameVectors().BottomToTop))
                    return CutPosition.Left | CutPosition.Right;
                else if (v.IsAlmostEqualTo(beamM.FrameVectors().LeftToRight))
                    return CutPosition.None;
                else if (v.Negate().IsAlmostEqualTo(beamM.FrameVectors().LeftToRight))
                    return CutPosition.None;
            }
            catch
            {
            }

            return CutPosition.None;
        }
    }
}
