/*
 * Finds end cutouts by running the rotated-hole parser with its perpendicularity check on and
 * relabelling each RectHoleCut it returns. Each becomes an EndRectCutout with a 90° bevel, and its
 * length is stretched so the cutout reaches the end plane named by its EndCutPosition. If no hole
 * is found or an exception is thrown, an empty list is returned.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.Enums;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularRotatedHoleCuts
{
    /// <summary>
    /// Reuses the rotated-hole parser and turns each result into an end cutout with a fixed 90°
    /// bevel.
    /// </summary>
    public class RectCutoutOnEndParserWup : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // Passing true makes the inner parser reject cuts whose paired faces are not
                // perpendicular to the position plane.
                GeneralRectRotatedHoleCutParser generalRectHoleCutParser = new GeneralRectRotatedHoleCutParser(true);
                var res = generalRectHoleCutParser.Calculate(beamM, cut);
                if (!CollectionUtils.IsNullOrEmptyIList(res))
                {

                    List<ICut> result = new List<ICut>();
                    foreach (var item in res)
                    {
                        // Results that are not RectHoleCut are skipped, so the returned list can
                        // be shorter than res.
                        RectHoleCut rectHoleCut = item as RectHoleCut;
                        if (rectHoleCut != null)
                        {
                            rectHoleCut.Type = CutType.EndRectCutout;
                            rectHoleCut.Bevel = Math.PI * 0.5;
                            // These are the centre-face line's ends on the position plane and on
                            // its opposite plane.
                            List<XYZ> endPoints = rectHoleCut.CenterFaceCenterLineFromCutPosToOposit.GetEndPoints();
                            foreach (var endP in endPoints)
                            {
                                // Length grows to the larger distance of either centre-line end
                                // from the end plane, so the cutout reaches the beam end.
                                var distanceToEndPlane = endP.DistanceTo(ProjectionUtils.PointProjectionOnPlane(beamM.BP.GetBoundingPlaneByPosition(rectHoleCut.EndCutPosition), endP));
                                // The length only ever grows: e.g. CutLenght 40 with end distances
                                // 55 and 30 ends as 55.
                                if (distanceToEndPlane > rectHoleCut.CutLenght)
                                {
                                    rectHoleCut.CutLenght = distanceToEndPlane;
                                }
                            }
                            result.Add(rectHoleCut);
                        }
                    }
                    return result;

                }
            }
            catch { }
            return new List<ICut>();
        }
    }
}
