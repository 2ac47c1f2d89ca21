/*
 * For one beam, collects the other beams whose centreline or one of whose uncut edge lines crosses
 * a pair of the beam's opposite side planes: table and top, or fence and fence-opposite. The beam
 * itself is skipped by UniqueId. A beam that is parallel to it and also touches it is skipped as
 * well. Any exception ends the loop, and the beams found up to that point are returned.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Models;
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Utilities;
using BelveTra.Geometry;
using System.Linq;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.IntersectingBeamsCollectors
{
    public class IntersectingBeamsCollectorByBoundingPlanesV1 : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            List<ConnectedParsedBeamInfo> result = new List<ConnectedParsedBeamInfo>();

            try
            {
                Curve beamCurveM = beamM.LC_by_Solids;

                foreach (var otherM in otherBeams)
                {
                    if (otherM.E.UniqueId != beamM.E.UniqueId)
                    {
                        Curve otherCurveM = otherM.LC_by_Solids;

                        // A parallel test with tolerance 0.01 plus an intersection test drops
                        // beams lying along this one, such as a collinear continuation; these
                        // would otherwise cross both end planes.
                        if (CurveUtils.AreParallel(beamCurveM, otherCurveM, 0.01) && IntersectionUtils.IsCurvesIntersectingInAnyWay(otherCurveM, beamCurveM))
                            continue;

                        // Only a non-empty side pair counts as a connection; a null result (no
                        // match, or an exception) adds nothing.
                        var sidePair = FindIntersectingSidePair(beamM, otherM);

                        if (!CollectionUtils.IsNullOrEmptyIList(sidePair))
                            result.Add(new ConnectedParsedBeamInfo(otherM));
                    }
                }
            }
            catch
            {
                // in slab reinf tool we dont need to log
            }

            return result;
        }

        public static List<Tuple<CutPosition, Plane, XYZ>> FindIntersectingSidePair(IParsedBeam beamM, IParsedBeam other)
        {
            try
            {
                Curve curveOtherLC = other.LC_by_Solids;

                List<Curve> curvesOtherM = other.BP.BeamUncutedLines;
                // The centreline goes to index 0, so it is tested before the uncut edge lines; the
                // first curve that yields a valid pair wins.
                curvesOtherM.Insert(0, curveOtherLC);

                foreach (var curveOtherM in curvesOtherM)
                {
                    var intersectingSidesPlanes = beamM.BP.FindIntersectingPlanes(curveOtherM, true, false, true);

                    // The curve must hit exactly two planes, and they must form an opposite pair.
                    // For example, [TableSide, TopSide] passes, while [TableSide, FenceSide] or
                    // three hits fail.
                    if (!CollectionUtils.IsNullOrEmptyIList(intersectingSidesPlanes) && intersectingSidesPlanes.Count == 2 && CheckIfForSidesPairs(intersectingSidesPlanes))
                            return intersectingSidesPlanes;
                }
            }
            catch
            {
                // in slab reinf tool we dont need to log
            }

            // The method returns null, not an empty list, when no curve qualifies or when an
            // exception occurs.
            return null;
        }

        private static bool CheckIfForSidesPairs(List<Tuple<CutPosition, Plane, XYZ>> intersectingPlanes)
        {
            // Returns true only when both TableSide and TopSide are present, or both FenceOpSide
            // and FenceSide are present.
            if (intersectingPlanes.Any(x => x.Item1 == CutPosition.TableSide) && intersectingPlanes.Any(x => x.Item1 == CutPosition.TopSide) ||
                intersectingPlanes.Any(x => x.Item1 == CutPosition.FenceOpSide) && intersectingPlanes.Any(x => x.Item1 == CutPosition.FenceSide))
                return true;
            else
                return false;
        }
    }
}
