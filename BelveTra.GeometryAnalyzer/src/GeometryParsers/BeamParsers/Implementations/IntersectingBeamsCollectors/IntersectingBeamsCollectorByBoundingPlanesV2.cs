/*
 * Collects the beams connected to one beam, tagging each with the side of that beam (a
 * CutPosition) it attaches to. A first pass looks for the other beam's centreline or uncut lines
 * crossing an opposite pair of the beam's side planes, and resolves which side faces the other
 * beam. If that finds nothing and SolidUtilities does not report the elements as cut, a fallback
 * intersects the other beam's bounding planes with each of the beam's side planes. The fallback
 * can return several entries for one other beam, one per matching side plane and plane pair. Any
 * exception ends the loop and keeps what was already collected.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using BelveTra.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.IntersectingBeamsCollectors
{
    public class IntersectingBeamsCollectorByBoundingPlanesV2 : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            List<ConnectedParsedBeamInfo> result = new List<ConnectedParsedBeamInfo>();

            try
            {
                Curve beamCurveM = beamM.LC_by_Solids;

                Plane zPlane = PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero);
                Curve beamMCurveProj = ProjectionUtils.CurveProjectionOnPlane(beamCurveM, zPlane);

                foreach (var otherM in otherBeams)
                {
                    if (otherM.E.UniqueId != beamM.E.UniqueId)
                    {
                        Curve otherCurveM = otherM.LC_by_Solids;

                        // Beams that are parallel within 0.01 and touching are skipped, such as
                        // collinear continuations that would cross both end planes.
                        if (CurveUtils.AreParallel(beamCurveM, otherCurveM, 0.01) && IntersectionUtils.IsCurvesIntersectingInAnyWay(otherCurveM, beamCurveM))
                            continue;

                        var sidePair = FindIntersectingSidePair(beamM, otherM);

                        // The plane-intersection fallback runs only when the direct crossing test
                        // found nothing, and not at all for element pairs that SolidUtilities
                        // reports as cut.
                        if (CollectionUtils.IsNullOrEmptyIList(sidePair))
                        {
                            if (SolidUtilities.IsElementCutted(beamM.E, otherM.E))
                                continue;
                            sidePair = SearchByBoundingPlanesInstersections(beamM, otherM);
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(sidePair))
                            result.AddRange(sidePair);
                    }
                }
            }
            catch
            {
                // in slab reinf tool we dont need to log
            }

            return result;
        }

        public static List<ConnectedParsedBeamInfo> FindIntersectingSidePair(IParsedBeam beamM, IParsedBeam other)
        {
            List<ConnectedParsedBeamInfo> result = new List<ConnectedParsedBeamInfo>();

            try
            {
                Curve curveOtherLC = other.LC_by_Solids;

                List<Curve> curvesOtherM = other.BP.BeamUncutedLines;
                // The centreline is placed first, so it is tried before the uncut lines.
                curvesOtherM.Insert(0, curveOtherLC);

                foreach (Curve curveOtherM in curvesOtherM)
                {
                    var intersectingSidesPlanes = beamM.BP.FindIntersectingPlanes(curveOtherM, true, false, true);

                    if (!CollectionUtils.IsNullOrEmptyIList(intersectingSidesPlanes))
                        intersectingSidesPlanes.RemoveAll(x => PlaneUtils.IsPointOnPlane(x.Item3, beamM.BP.Left) || PlaneUtils.IsPointOnPlane(x.Item3, beamM.BP.Right));

                    if (!CollectionUtils.IsNullOrEmptyIList(intersectingSidesPlanes) && intersectingSidesPlanes.Count == 2 && CheckIfForSidesPairs(intersectingSidesPlanes))
                    {
                        // This builds a plane through the beam's centreline midpoint, using the
                        // normal of a plane the named helper finds from the first hit plane. The
                        // vector from the other beam's midpoint projected onto it, back to that
                        // midpoint, points toward the other beam.
                        var pl = beamM.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(intersectingSidesPlanes[0].Item2);

                        Plane p = PlaneUtils.NewPlane(pl.Normal, beamM.LC_by_Solids.GetMiddlePointOfCurve());
                        XYZ pOp = other.LC_by_Solids.GetMiddlePointOfCurve();

                        var pOpProj = p.PointProjectionOnPlane(pOp);
                        var v = VectorUtils.GetVector(pOpProj, pOp);

                        if (v == null)
                            continue;

                        // The beam's side plane chosen from v gives the CutPosition recorded for
                        // the other beam; a null vector or plane moves on to the next curve.
                        var pl1 = beamM.BP.FindPlaneByNormal(v, false);

                        if (pl1 == null)
                            continue;

                        CutPosition cp = beamM.BP.FindPositionByNormal(pl1.Normal);

                        Plane fL = null;
                        Plane fR = null;

                        // The other beam's centreline must cross both bounding planes returned for
                        // that side. The break then stops after the first accepted curve, so this
                        // method adds at most one entry.
                        beamM.BP.FindLeftRightSidePlanesForCutPossition(cp, ref fL, ref fR);

                        XYZ pL = IntersectionUtils.CurvePlaneIntersection(other.LC_by_Solids, fL, true);
                        XYZ pR = IntersectionUtils.CurvePlaneIntersection(other.LC_by_Solids, fR, true);

                        if (pL != null && pR != null)
                        {
                            result.Add(new ConnectedParsedBeamInfo(other, cp));
                            break;
                        }
                    }
                }
            }
            catch
            {
                // in slab reinf tool we dont need to log
            }

            // The method returns an empty list, not null, on no match or on error; the caller's
            // emptiness check treats both the same way.
            return result;
        }

        private static bool CheckIfForSidesPairs(List<Tuple<CutPosition, Plane, XYZ>> intersectingPlanes)
        {
            if ((intersectingPlanes.Any(x => x.Item1 == CutPosition.TableSide) && intersectingPlanes.Any(x => x.Item1 == CutPosition.TopSide)) ||
                (intersectingPlanes.Any(x => x.Item1 == CutPosition.FenceOpSide) && intersectingPlanes.Any(x => x.Item1 == CutPosition.FenceSide)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// For each side plane p, the other beam's fence and fence-opposite planes, then its table
        /// and top planes, are cut with p and trimmed to the beam's sides. Both lines of a pair
        /// must lie on some face of the other beam (tolerance 0.0001). A line through the mid-plane
        /// between them must also survive trimming. Both branches can add an entry for the same p.
        /// </summary>
        private List<ConnectedParsedBeamInfo> SearchByBoundingPlanesInstersections(IParsedBeam beamM, IParsedBeam other)
        {
            List<ConnectedParsedBeamInfo> result = new List<ConnectedParsedBeamInfo>();

            try
            {
                // Revit's ShortCurveTolerance is passed as the length threshold for
                // TrimCurveBySidePlanes.
                double shortCurveTolerance = beamM.E.Document.Application.ShortCurveTolerance;

                foreach (var p in beamM.BP.SidePlanes)
                {
                    var lFense = beamM.BP.TrimCurveBySidePlanes(IntersectionUtils.PlanePlaneIntersection(other.BP.FenceSide, p), p, shortCurveTolerance);
                    var lFenseOp = beamM.BP.TrimCurveBySidePlanes(IntersectionUtils.PlanePlaneIntersection(other.BP.FenceSideOp, p), p, shortCurveTolerance);

                    if (lFense != null && lFenseOp != null)
                    {
                        if (other.Faces.Any(f => FaceUtils.IsOnFace(f.F, lFense, 0.0001)) && other.Faces.Any(f => FaceUtils.IsOnFace(f.F, lFenseOp, 0.0001)))
                        {
                            XYZ fenseMid = CurveUtils.GetMiddlePointOfCurve(lFense);
                            // The midpoint lies halfway between the fence line and its projection
                            // onto FenceSideOp. For example, with those planes 0.5 apart, midPlane
                            // sits 0.25 from each, across the middle of the other beam.
                            XYZ midPoint = PointUtils.GetMiddlePoint(fenseMid, ProjectionUtils.PointProjectionOnPlane(other.BP.FenceSideOp, fenseMid));
                            Plane midPlane = PlaneUtils.NewPlane(other.BP.FenceSide.Normal, midPoint);
                            var lMid = beamM.BP.TrimCurveBySidePlanes(IntersectionUtils.PlanePlaneIntersection(midPlane, p), p, shortCurveTolerance);

                            if (lMid != null)
                            {
                                CutPosition pos = beamM.BP.FindPositionByNormal(p.Normal);
                                result.Add(new ConnectedParsedBeamInfo(other, pos));
                            }
                        }
                    }

                    var lTable = beamM.BP.TrimCurveBySidePlanes(IntersectionUtils.PlanePlaneIntersection(other.BP.TableSide, p), p, shortCurveTolerance);
                    var lTop = beamM.BP.TrimCurveBySidePlanes(IntersectionUtils.PlanePlaneIntersection(other.BP.TopSide, p), p, shortCurveTolerance);


                    if (lTable != null && lTop != null)
                    {
                        if (other.Faces.Any(f => FaceUtils.IsOnFace(f.F, lTable, 0.0001)) && other.Faces.Any(f => FaceUtils.IsOnFace(f.F, lTop, 0.0001)))
                        {
                            XYZ tableMid = CurveUtils.GetMiddlePointOfCurve(lTable);
                            XYZ midPoint = PointUtils.GetMiddlePoint(tableMid, ProjectionUtils.PointProjectionOnPlane(other.BP.TopSide, tableMid));
                            Plane midPlane = PlaneUtils.NewPlane(other.BP.TableSide.Normal, midPoint);
                            var lMid = beamM.BP.TrimCurveBySidePlanes(IntersectionUtils.PlanePlaneIntersection(midPlane, p), p, shortCurveTolerance);

                            // This branch also requires the mid line to lie on the beam's side
                            // plane, and it stores lMid in the result, which the fence branch does
                            // not.
                            if (lMid != null && beamM.BP.LineLiesOnSidePlane(lMid))
                            {
                                CutPosition pos = beamM.BP.FindPositionByNormal(p.Normal);
                                result.Add(new ConnectedParsedBeamInfo(other, pos, lMid));
                            }
                        }
                    }
                }
            }
            catch
            {
                // in slab reinf tool we dont  need to log
            }

            return result;
        }
    }
}
