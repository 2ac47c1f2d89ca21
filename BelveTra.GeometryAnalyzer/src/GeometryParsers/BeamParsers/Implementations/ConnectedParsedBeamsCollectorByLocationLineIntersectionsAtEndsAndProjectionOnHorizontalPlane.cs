/*
 * Runs two parallel checks before the end-point test. Candidates are rejected first when their
 * curves are parallel in plan, after projection onto a horizontal plane through the origin, and
 * then when they are parallel in 3D; both checks use tolerance 0.01. The remaining beams are
 * accepted when either end of their LC_by_Solids lies on beamM's curve within 0.001.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ConnectedParsedBeamsCollectorByLocationLineIntersectionsAtEndsAndProjectionOnHorizontalPlane : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            var res = new List<ConnectedParsedBeamInfo>();
            var lc = beamM.LC_by_Solids;
            var horPlane = PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero);
            var objectProjected = ProjectionUtils.CurveProjectionOnPlane(lc, horPlane);
            foreach (var otherBeam in otherBeams)
            {
                if (otherBeam.E.UniqueId != beamM.E.UniqueId)
                {
                    var otherBeamLC = otherBeam.LC_by_Solids;
                    var lcProjected = ProjectionUtils.CurveProjectionOnPlane(otherBeamLC, horPlane);
                    // A pair that is not parallel in 3D but is parallel in plan, such as two beams
                    // at different heights or slopes running the same way, is dropped here.
                    if (CurveUtils.AreParallel(objectProjected, lcProjected, 0.01))
                        continue;
                    if (!CurveUtils.AreParallel(lc, otherBeamLC, 0.01))
                    {
                        var endPoint1 = CurveUtils.GetEndPoint(otherBeamLC, 0);
                        var endPoint2 = CurveUtils.GetEndPoint(otherBeamLC, 1);
                        // The end points are tested against the unprojected curve lc, so the beams
                        // have to meet in 3D, not just in plan.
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
