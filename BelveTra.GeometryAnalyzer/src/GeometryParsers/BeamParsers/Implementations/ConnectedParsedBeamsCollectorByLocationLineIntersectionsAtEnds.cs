/*
 * Finds beams whose location curve ends on beamM's curve. A candidate is accepted when its
 * LC_by_Solids is not parallel to beamM's (tolerance 0.01) and either of its end points lies on
 * beamM's curve within 0.001. A beam that crosses beamM without ending on it is not found, because
 * only end points are tested.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ConnectedParsedBeamsCollectorByLocationLineIntersectionsAtEnds : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            var res = new List<ConnectedParsedBeamInfo>();
            var lc = beamM.LC_by_Solids;
            foreach (var otherBeam in otherBeams)
            {
                if (otherBeam.E.UniqueId != beamM.E.UniqueId)
                {
                    var lc1 = otherBeam.LC_by_Solids;
                    // The parallel test here is done in 3D on the unprojected curves.
                    if (!CurveUtils.AreParallel(lc, lc1, 0.01))
                    {
                        var endPoint1 = CurveUtils.GetEndPoint(lc1, 0);
                        var endPoint2 = CurveUtils.GetEndPoint(lc1, 1);
                        if (CurveUtils.IsOnCurve(lc, endPoint1, 0.001) || CurveUtils.IsOnCurve(lc, endPoint2, 0.001))
                        {
                            res.Add(new ConnectedParsedBeamInfo(otherBeam));
                        }
                    }
                }
            }
            return res;
        }
    }
}
