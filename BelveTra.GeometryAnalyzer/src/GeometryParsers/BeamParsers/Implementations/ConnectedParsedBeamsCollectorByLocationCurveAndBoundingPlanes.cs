/*
 * Counts another beam as connected when its LC_by_Solids, projected onto a horizontal plane, is
 * not parallel to beamM's projection and at least one of its end points lies inside beamM.BP
 * within 0.017. beamM's projection is computed once before the loop and reused for every
 * candidate.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ConnectedParsedBeamsCollectorByLocationCurveAndBoundingPlanes : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            var res = new List<ConnectedParsedBeamInfo>();
            // A plane through the origin with normal BasisZ. Projecting onto it drops heights, so
            // beams that run the same way in plan are skipped even when they lie at different
            // levels.
            var horPlane = PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero);
            var objectProjected = ProjectionUtils.CurveProjectionOnPlane(beamM.LC_by_Solids, horPlane);
            foreach (var beamOther in otherBeams)
            {
                if (beamOther.E.UniqueId != beamM.E.UniqueId)
                {
                    var lc = beamOther.LC_by_Solids;
                    var lcProjected = ProjectionUtils.CurveProjectionOnPlane(lc, horPlane);
                    // Parallel tolerance is 0.01. A parallel pair is skipped even if its ends
                    // touch beamM.
                    if (CurveUtils.AreParallel(objectProjected, lcProjected, 0.01))
                        continue;
                    var point0 = CurveUtils.GetEndPoint(lc, 0);
                    var point1 = CurveUtils.GetEndPoint(lc, 1);
                    // The end points are tested where they actually are, not as projected.
                    if (beamM.BP.IsPointInside(point0, true, 0.017) ||
                        beamM.BP.IsPointInside(point1, true, 0.017))
                    {
                        res.Add(new ConnectedParsedBeamInfo(beamOther));
                    }
                }
            }
            return res;
        }
    }
}
