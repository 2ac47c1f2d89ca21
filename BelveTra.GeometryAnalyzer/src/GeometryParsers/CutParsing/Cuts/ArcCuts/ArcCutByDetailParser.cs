/*
 * Builds an arc cut from a separate cutting element instead of from the beam's faces. The
 * element's "CNC Depth", "CNC Width" and "CNC Length" parameters must all be positive, and the
 * element must have a location point. The beam side plane nearest that point sets the position,
 * and the depth point lies depth units inward from it along the plane's reversed normal.
 * IsPossibleArcCutByDetail and IsArcCutByDetail decide whether a cut is routed here, using the cut
 * type and the element's detail command name.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ArcCuts
{
    #region Arc Cut by Detail
    public class ArcCutByDetailParser : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beam, CutInfo cutInfo)
        {
            try
            {
                if (cutInfo?.CuttingElement != null)
                {
                    double depth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double width = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double length = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable() ?? 0;
                    // Width must be positive for the cut to be built, but it is not stored on the
                    // resulting arc.
                    if (depth > 0 && width > 0 && length > 0)
                    {
                        XYZ co = cutInfo.CuttingElement.GetLocationPointPoint();
                        if (co != null)
                        {
                            // The side plane closest to the element's location point decides the
                            // cut position, so an element placed nearer another side is assigned
                            // to that side.
                            Plane p = beam.BP.FindNearestSidePlaneToPoint(co);
                            if (p != null)
                            {
                                CutPosition position = beam.BP.FindPositionByNormal(p.Normal);
                                var arc = new ArcCut(cutInfo);
                                arc.Position = position;
                                arc.CutLenght = length;
                                arc.CutPositionPlane = p;
                                arc.CutDepth = depth;
                                arc.InsertionPoint = co;
                                // Steps depth units from the location point along the reversed
                                // plane normal.
                                arc.DepthPoint = co + p.Normal.Negate() * depth;
                                arc.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(co, beam.BP.StartPlaneForDistance);

                                return new List<ICut>() { arc };
                            }
                        }
                    }
                }
            }
            catch { }
            
            return new List<ICut>();
        }

        /// <summary>
        /// True only for cuts typed ArcCut whose cutting element is a family instance passing
        /// IsArcCutByDetail; an element that is not a FamilyInstance becomes null and fails.
        /// </summary>
        public static bool IsPossibleArcCutByDetail(IParsedElement beam, CutInfo cut)
        {
            try
            {
                if (cut != null)
                {
                    return cut.CuttingElement != null && IsArcCutByDetail(cut.CuttingElement as FamilyInstance) && cut.Type == CutType.ArcCut;
                }
            }
            catch { }
            
            return false;
        }

        /// <summary>
        /// Compares the lowercased detail command name with "arch cut"; a null instance, or an
        /// exception such as ToLower on a null name, gives false.
        /// </summary>
        public static bool IsArcCutByDetail(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    return e.GetDetailCommandName(false, "bririnex").ToLower() == "arch cut";
                }
            }
            catch { }
            
            return false;
        }
    }
    #endregion
}
