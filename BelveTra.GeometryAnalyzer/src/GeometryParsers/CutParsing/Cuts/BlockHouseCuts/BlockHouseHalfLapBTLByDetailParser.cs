/*
 * Builds at most one block-house half-lap cut from a detail family instance placed on a parsed
 * element. The connector point of the detail must lie inside element.BP (tolerance 0.017), or the
 * detail must be a subcomponent of element.E. The detail normal then selects a side plane, which
 * gives the cut position and a pair of left and right planes. From these the cut gets its
 * insertion point and its distances from the start plane and from the right plane. The shape
 * values come from named parameters on the detail. Any mismatch, missing geometry or exception
 * ends in an empty list.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BlockHouseCuts
{
    /// <summary>
    /// Cut parser for details whose cut info type is BlockHouseHalfLapBTLByDetail; details of other
    /// types are not handled here.
    /// </summary>
    public class BlockHouseHalfLapBTLByDetailParser : ICutParser
    {
        /// <summary>
        /// Returns a list of zero or one cut. It is empty when cutInfo is null, the type differs,
        /// the cutting element is not a FamilyInstance, any lookup along the chain yields null or
        /// CutPosition.None, or an exception occurs.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            try
            {
                // The "as" cast yields null for any other element kind, and the check below then
                // rejects it.
                var detail = cutInfo?.CuttingElement as FamilyInstance;
                if (cutInfo != null && cutInfo.Type == CutType.BlockHouseHalfLapBTLByDetail && detail != null)
                {
                    var cuts = new List<ICut>();
                    var point = CutsByDetailsHelperUtils.GetLocationPointByConnector(detail);
                    // Either test is enough. The subcomponent test can accept a detail even when
                    // its connector point falls outside element.BP. If element.E is not a
                    // FamilyInstance, the test receives null.
                    if (point != null && (
                        element.BP.IsPointInside(point, true, 0.017) ||
                        SubComponentsUtils.IsSubcomponent(element.E as FamilyInstance, detail)))
                    {
                        var plane = CutsByDetailsHelperUtils.GetDetailNormal(detail);
                        // Picks a side plane of element.BP from the detail normal, with
                        // element.BP.Right.Normal passed as the reference direction. A null result
                        // means no cut.
                        var planeSide = element.BP.FindSidePlaneBySmallestAngleToDir(plane, element.BP.Right.Normal);
                        if (planeSide != null)
                        {
                            var position = element.BP.FindPositionByNormal(planeSide.Normal);
                            if (position != CutPosition.None)
                            {
                                Plane pLeft = null;
                                Plane pRight = null;
                                // Both planes come back through ref arguments. The cut is built
                                // only when both are found.
                                element.BP.FindLeftRightSidePlanesForCutPossition(planeSide, ref pLeft, ref pRight);
                                if (pLeft != null && pRight != null)
                                {
                                    var co = new BlockHouseHalfLapBTL(null);
                                    co.CutData = cutInfo;
                                    co.Type = CutType.BlockHouseHalfLapBTLByDetail;
                                    co.Position = position;
                                    co.InsertionPoint = point;
                                    co.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(point, element.BP.StartPlaneForDistance);
                                    // Perpendicular distance from the insertion point to pRight,
                                    // found by projecting the point onto the plane and measuring
                                    // to the projection. For example, a point 0.25 from pRight
                                    // gives 0.25 in the same internal length units.
                                    co.DistanceFromReferenceSide = point.DistanceTo(ProjectionUtils.PointProjectionOnPlane(pRight, point));

                                    // Each value is read by name from the instance or its type.
                                    // P04, P05 and P19 are read as integers and the others as
                                    // doubles. A missing parameter or missing cutting element
                                    // falls back to 0 through the ?? operator.
                                    co.P03 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P03")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P04 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P04")?.GetParameterValueAsInteger() ?? 0;
                                    co.P05 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P05")?.GetParameterValueAsInteger() ?? 0;
                                    co.P08 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P08")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P09 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P09")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P10 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P10")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P11 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P11")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P12 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P12")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P13 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P13")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P14 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P14")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P15 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P15")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P16 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P16")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P17 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P17")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P18 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P18")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.P19 = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("P19")?.GetParameterValueAsInteger() ?? 0;
                                    co.Lap3Shift = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("Lap 3 Shift")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    co.Lap4Shift = cutInfo?.CuttingElement?.GetParameter_InstanceOrType("Lap 4 Shift")?.GetParameterValueAsDoubleNotNullable() ?? 0;
                                    cuts.Add(co);
                                }
                            }
                        }
                    }
                    // Returned even when empty, so callers of a matching detail get an empty list
                    // rather than null.
                    return cuts;
                }
            }
            catch { }
            // Reached after a caught exception or when the type check fails.
            return new List<ICut>();
        }
    }
}
