/*
 * Decorates another cut parser. It runs the wrapped parser on a beam and a cut, then sets each
 * returned Tenon's DistanceFromReferenceSide to the distance from its RightSidePlane to its Point.
 * The list it returns is never null: a null or empty result, or any exception from the wrapped
 * parser or the distance step, gives an empty list.
 */
using System.Collections.Generic;
using BelveTra.ElementExtentions;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts
{
    /// <summary>
    /// Wraps a general tenon parser for BTL: each Tenon it returns gets its distance from the
    /// reference (right) side plane; drillings and other cuts pass through unchanged.
    /// </summary>
    public class TenonByDetailCutParserBTL : ICutParser
    {
        private DocumentContainer _docH;
        private ICutParser _generalTenonCutParser;

        public TenonByDetailCutParserBTL(DocumentContainer docH, ICutParser generalTenonCutParser)
        {
            _docH = docH;
            _generalTenonCutParser = generalTenonCutParser;
        }

        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                List<ICut> cuts = _generalTenonCutParser.Calculate(beam, cut);
                if (!CollectionUtils.IsNullOrEmptyIList(cuts))
                {
                    // The Tenon objects are changed in place, so the returned list holds the same
                    // instances, now updated.
                    foreach (Tenon tenon in cuts.FindAll(c => c is Tenon))
                    {
                        // A tenon missing either the point or the plane keeps whatever
                        // DistanceFromReferenceSide it already had.
                        if (tenon.Point != null && tenon.RightSidePlane != null)
                        {
                            tenon.DistanceFromReferenceSide = tenon.RightSidePlane.DistanceTo(tenon.Point);
                        }
                    }
                    return cuts;
                }
            }
            catch
            { }
            return new List<ICut>();
        }
    }
}
