/*
 * Decides connection by searching the Revit document around the other beam's end points rather
 * than by the geometry of beamM. For each other beam, elements within 10 mm of the start of its
 * LC_by_Solids are collected through FilteredElementCollectorUtils and narrowed to columns and
 * structural framing. If that does not match, the end point is searched the same way. Each beam is
 * added at most once per call, with no cut position.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ConnectedParsedBeamsCollectorByBoundingBox : IConnectedParsedBeamsCollector
    {
        public List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams)
        {
            var res = new List<ConnectedParsedBeamInfo>();
            foreach (var otherBeam in otherBeams)
            {
                if (otherBeam.E.UniqueId != beamM.E.UniqueId)
                {
                    var bbox = beamM.E.get_BoundingBox(null);
                    var point = CurveUtils.GetEndPoint(otherBeam.LC_by_Solids, 0);
                    var epoint = CurveUtils.GetEndPoint(otherBeam.LC_by_Solids, 1);
                    // The radius is 10 mm converted to feet by MillimetersToFeet. beamM.E.Id is
                    // passed to the helper in a list together with the document and the point.
                    var fec = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(beamM.E.Document, point, 10.0.MillimetersToFeet(), new List<ElementId>() { beamM.E.Id });
                    // Cast<FamilyInstance> throws if any element passing the category filter is
                    // not a FamilyInstance.
                    var columns = fec.WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_Columns, BuiltInCategory.OST_StructuralFraming })).Cast<FamilyInstance>().ToList();
                    // The start point matches only when columns or framing elements are found and
                    // each one is beamM itself; any other element in the radius rejects it.
                    if (!CollectionUtils.IsNullOrEmptyIList(columns) && columns.All(x => x.UniqueId == beamM.E.UniqueId))
                    {
                        res.Add(new ConnectedParsedBeamInfo(otherBeam));
                    }
                    else
                    {
                        // The end point is tried only if the start did not match, and it filters only
                        // structural framing.
                        var fec1 = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(beamM.E.Document, epoint, 10.0.MillimetersToFeet(), new List<ElementId>() { beamM.E.Id });
                        // Only OST_StructuralFraming is collected here, so a column alone at the
                        // end point gives an empty list and no match.
                        var framingAtEnd = fec1.OfCategory(BuiltInCategory.OST_StructuralFraming).Cast<FamilyInstance>().ToList();
                        // Same rule as at the start point: the list must be non-empty and made up
                        // only of beamM.
                        if (!CollectionUtils.IsNullOrEmptyIList(framingAtEnd) && framingAtEnd.All(x => x.UniqueId == beamM.E.UniqueId))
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
