/*
 * Finds the beams that meet beamM by checking where each other beam's LC_by_Solids crosses the
 * planes in beamM.BP.AllPlanes. A crossing counts only when the intersection point also lies
 * inside beamM.BP within tolerance 0.017. A beam is kept only when exactly one plane qualifies.
 * That plane's normal is mapped to a CutPosition, which is then checked by
 * CutParsingHelperUtils.GetRederenceSide using the flag given to the constructor.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ConnectedParsedBeamsCollectorByAnyBoundingPlaneIntersection : IConnectedParsedBeamsCollector
    {
        /// <summary>
        /// Set once by the constructor and passed unchanged to GetRederenceSide for every
        /// candidate.
        /// </summary>
        bool _includeLeftRightPositions = false;
        public ConnectedParsedBeamsCollectorByAnyBoundingPlaneIntersection(bool includeLeftRightPositions = false)
        {
            _includeLeftRightPositions = includeLeftRightPositions;
        }
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            var res = new List<ConnectedParsedBeamInfo>();
            foreach (var otherBeam in otherBeams)
            {
                if (otherBeam.E.UniqueId != beamM.E.UniqueId)
                {
                    var lc = otherBeam.LC_by_Solids;
                    // The Any pass is only a gate. FindAll below repeats the same test to count
                    // the qualifying planes, so each plane's intersection can be computed several
                    // times per beam.
                    if (beamM.BP.AllPlanes.Any(x => IntersectionUtils.CurvePlaneIntersection(lc, x, false) != null &&
                     beamM.BP.IsPointInside(IntersectionUtils.CurvePlaneIntersection(lc, x, false), true, 0.017)))
                    {
                        var intersectingPlanes = beamM.BP.AllPlanes.FindAll(x => IntersectionUtils.CurvePlaneIntersection(lc, x, false) != null &&
                        beamM.BP.IsPointInside(IntersectionUtils.CurvePlaneIntersection(lc, x, false), true, 0.017));
                        // A count of 0, or of 2 or more (as when the curve enters through one
                        // plane and leaves through another), adds nothing for this beam.
                        if (!CollectionUtils.IsNullOrEmptyIList(intersectingPlanes) && intersectingPlanes.Count == 1)
                        {
                            var cutPosition = beamM.BP.FindPositionByNormal(intersectingPlanes[0].Normal);
                            // When no position matches the normal, or the reference side comes
                            // back as -1, this beam is dropped and the loop moves to the next one.
                            if (cutPosition == CutPosition.Unset || CutParsingHelperUtils.GetRederenceSide(cutPosition, _includeLeftRightPositions) == -1)
                                continue;

                            res.Add(new ConnectedParsedBeamInfo(otherBeam, cutPosition));
                        }
                    }
                }
            }
            return res;
        }
    }
}
