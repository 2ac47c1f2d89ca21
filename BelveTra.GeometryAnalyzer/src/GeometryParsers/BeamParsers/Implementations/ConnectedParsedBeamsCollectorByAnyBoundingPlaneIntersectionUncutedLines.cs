/*
 * Works like the bounding-plane collector, but tests several curves for each other beam instead of
 * one: the lines from GetSideCenterLines with a small negative offset. For each line, exactly one
 * of beamM.BP.AllPlanes must be hit at a point inside beamM.BP within 0.017. The first line that
 * yields a usable CutPosition adds the beam and ends the search for it, so each other beam appears
 * at most once in the result.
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
    public class ConnectedParsedBeamsCollectorByAnyBoundingPlaneIntersectionUncutedLines : IConnectedParsedBeamsCollector
    {
        bool _includeLeftRightPositions = false;
        public ConnectedParsedBeamsCollectorByAnyBoundingPlaneIntersectionUncutedLines(bool includeLeftRightPositions = false)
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
                    // The lines are tried in the order GetSideCenterLines returns them, so that
                    // order decides which line's plane sets the recorded cut position.
                    var lines = otherBeam.GetSideCenterLines(-0.0032808398950131233, true);
                    foreach (var lc in lines)
                    {
                        if (beamM.BP.AllPlanes.Any(x => IntersectionUtils.CurvePlaneIntersection(lc, x, false) != null &&
                         beamM.BP.IsPointInside(IntersectionUtils.CurvePlaneIntersection(lc, x, false), true, 0.017)))
                        {
                            var intersectingPlanes = beamM.BP.AllPlanes.FindAll(x => IntersectionUtils.CurvePlaneIntersection(lc, x, false) != null &&
                            beamM.BP.IsPointInside(IntersectionUtils.CurvePlaneIntersection(lc, x, false), true, 0.017));
                            if (!CollectionUtils.IsNullOrEmptyIList(intersectingPlanes) && intersectingPlanes.Count == 1)
                            {
                                var cutPosition = beamM.BP.FindPositionByNormal(intersectingPlanes[0].Normal);
                                // These continue statements only skip the current line, so the
                                // next side line of the same beam is still tested.
                                if (cutPosition == CutPosition.Unset)
                                    continue;
                                if (CutParsingHelperUtils.GetRederenceSide(cutPosition, _includeLeftRightPositions) == -1)
                                    continue;
                                res.Add(new ConnectedParsedBeamInfo(otherBeam, cutPosition));
                                // Stops after the first accepted line, so a beam matched by
                                // several side lines is added only once.
                                break;
                            }
                        }
                    }
                }
            }
            return res;
        }
    }
}
