/*
 * Filters rectangular hole cuts for this variant by running GeneralRectHoleCutParser and keeping
 * only RectHoleCut results that carry a non-empty opening loop on the position plane. Any
 * exception, or an empty result from the general parser, yields an empty list, never null.
 */
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts
{
    public class RectHoleCutParserWUP: ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                GeneralRectHoleCutParser rectHoleCutParserForWUP = new GeneralRectHoleCutParser();
                var res = rectHoleCutParserForWUP.Calculate(beamM, cut);
                if (!CollectionUtils.IsNullOrEmptyIList(res))
                {
                    
                    List<ICut> result = new List<ICut>();
                    foreach (var item in res)
                    {
                        RectHoleCut rectHoleCut = item as RectHoleCut;
                        // Results that are not RectHoleCut, or whose opening loop is null or
                        // empty, are dropped rather than returned half-built.
                        if (rectHoleCut != null && !CollectionUtils.IsNullOrEmptyIList(rectHoleCut.OpeningLoopOnPositionPlane))
                        {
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
