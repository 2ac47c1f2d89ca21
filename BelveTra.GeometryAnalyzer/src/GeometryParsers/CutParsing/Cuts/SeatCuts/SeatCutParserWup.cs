/*
 * Picks a parser for a cut by its face count and face orientation, and returns the cuts that
 * parser produces. With two faces, it uses the BTL seat-cut parser when a face is parallel to the
 * cut position, and the WUP bird's-mouth parser otherwise. With three faces, it uses the BTL
 * seat-cut parser. If that yields nothing, CutInfo checks whether the cut goes through; if that
 * check changes the position, the same choice is retried once with the new position. Exceptions
 * are swallowed and give an empty list.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.BTL;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts
{
    public class SeatCutParserWup : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                var cuts = new List<ICut>();
                // Face counts other than 2 or 3 leave cuts empty and fall through to the
                // through-cut check.
                if (cut.CutFaces.Count == 2)
                {
                    if (CutInfo.IsAnyCutFaceParallelToCutPosition(beam, cut))
                    {
                        var parser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByPerpendcularFace), false);
                        cuts = parser.Calculate(beam, cut);
                    }
                    else
                    {
                        var parser = new BirdMouthCutWUP();
                        cuts = parser.Calculate(beam, cut);
                    }
                }
                else if (cut.CutFaces.Count == 3)
                {
                    var parser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByPerpendcularFace), false);
                    cuts = parser.Calculate(beam, cut);
                }
                if (cuts.IsNullOrEmptyIList())
                {
                    // Keeps the incoming position so it can be put back if no retry runs.
                    var oldPosition = cut.Position;
                    var position = cut.Position;
                    // The position is passed by ref, so the check may replace it with a different
                    // one.
                    if (CutInfo.CheckIfCutGoesThrough(cut, ref position))
                    {
                        // A retry is only worth doing on a changed position, since the same
                        // position would repeat the failed parse.
                        if (position != oldPosition)
                        {
                            // Written into cut before retrying because the parallel test and the
                            // parsers read the position from cut.
                            cut.Position = position;
                            if (cut.CutFaces.Count == 2)
                            {
                                if (CutInfo.IsAnyCutFaceParallelToCutPosition(beam, cut))
                                {
                                    var parser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByPerpendcularFace), false);
                                    // The retry result is returned as it is, even if empty, and
                                    // cut keeps the new position.
                                    return parser.Calculate(beam, cut);
                                }
                                else
                                {
                                    var parser = new BirdMouthCutWUP();
                                    return parser.Calculate(beam, cut);
                                }
                            }
                            else if (cut.CutFaces.Count == 3)
                            {
                                var parser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByPerpendcularFace), false);
                                return parser.Calculate(beam, cut);
                            }
                            // Reached only when the face count is neither 2 nor 3, so the original
                            // position is restored.
                            cut.Position = oldPosition;
                        }
                    }
                }
                else
                {
                    return cuts;
                }
            }
            catch
            {

            }
            // Reached after an exception, or when the first parse was empty and no retry ran.
            return new List<ICut>();
        }
    }
}
