/*
 * Tests connection with solids. Each other beam gets two proximity cylinders, built by
 * SolidUtilities.GetProximityCylinder at the start and end of its LC_by_Solids. beamM counts as
 * connected to that beam when beamM.E passes an ElementIntersectsSolidFilter on either cylinder.
 * The cylinders are cached in the other beam's AdditionalCachedProperties, so later calls with the
 * same parsed beams reuse them.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ConnectedParsedBeamsCollectorBySolids : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            var res = new List<ConnectedParsedBeamInfo>();
            foreach (var otherBeam in otherBeams)
            {
                if (otherBeam.E.UniqueId != beamM.E.UniqueId)
                {
                    // A cached entry is used only if the key exists and its value is a Solid.
                    // Otherwise a cylinder is built from H_by_Solids / 1.5 and W_by_Solids / 1.5;
                    // for example, 0.9 and 0.6 give 0.6 and 0.4.
                    var proximityStart = otherBeam.AdditionalCachedProperties.ContainsKey("proximityStart") &&
                        otherBeam.AdditionalCachedProperties["proximityStart"] as Solid != null ?
                         otherBeam.AdditionalCachedProperties["proximityStart"] as Solid :
                        SolidUtilities.GetProximityCylinder(CurveUtils.GetEndPoint(otherBeam.LC_by_Solids, 0), otherBeam.H_by_Solids/1.5, otherBeam.W_by_Solids / 1.5);
                    var proximityEnd = otherBeam.AdditionalCachedProperties.ContainsKey("proximityEnd") &&
                        otherBeam.AdditionalCachedProperties["proximityEnd"] as Solid != null ?
                         otherBeam.AdditionalCachedProperties["proximityEnd"] as Solid :
                        SolidUtilities.GetProximityCylinder(CurveUtils.GetEndPoint(otherBeam.LC_by_Solids, 1), otherBeam.H_by_Solids / 1.5, otherBeam.W_by_Solids / 1.5);
                    // Both entries are written back on every pass, so a key that held a non-Solid
                    // value is replaced with the cylinder.
                    otherBeam.AdditionalCachedProperties["proximityStart"] = proximityStart;
                    otherBeam.AdditionalCachedProperties["proximityEnd"] = proximityEnd;
                    var filterByPointStart = new ElementIntersectsSolidFilter(proximityStart);
                    var filterByPointEnd = new ElementIntersectsSolidFilter(proximityEnd);
                    // The OR filter passes when beamM.E intersects either cylinder. Only beamM's
                    // element is tested, not the whole document.
                    var filterByBoth = new LogicalOrFilter(filterByPointStart, filterByPointEnd);
                    if (filterByBoth.PassesFilter(beamM.E))
                    {
                        res.Add(new ConnectedParsedBeamInfo(otherBeam));
                    }
                }
            }
            return res;
        }
    }
}
