/*
 * Adapts the rotated rectangular hole result for this machine variant. It runs
 * GeneralRectRotatedHoleCutParser with the perpendicularity check on, then sets each RectHoleCut's
 * Angle from the direction of its LengthCurve. That curve was rebuilt from sorted end points, so
 * its direction is repeatable. Results that are not RectHoleCut are dropped, and exceptions or
 * empty input give an empty list.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.Enums;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularRotatedHoleCuts
{
    public class RectRotatedHoleCutParserHundeggerWithAngle : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                GeneralRectRotatedHoleCutParser generalRectHoleCutParser = new GeneralRectRotatedHoleCutParser(true);
                var res = generalRectHoleCutParser.Calculate(beamM, cut);
                if (!CollectionUtils.IsNullOrEmptyIList(res))
                {

                    List<ICut> result = new List<ICut>();
                    foreach (var item in res)
                    {
                        RectHoleCut rectHoleCut = item as RectHoleCut;
                        if (rectHoleCut != null)
                        {
                            XYZ newL_Line = rectHoleCut.LengthCurve.GetVectorOfCurve();
                            // Angle comes from the length direction, with the left side plane
                            // normal and the position plane normal as reference. It is kept apart
                            // from Rotation, which the general parser already set.
                            rectHoleCut.Angle = AngleUtils.GetAngleOnPlane(newL_Line, rectHoleCut.LeftSidePlane.Normal, rectHoleCut.CutPositionPlane.Normal, false, false, false);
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
