/*
 * Delegates each call to a new SeatCutParserHundeggerNew1 and returns its result unchanged, or an
 * empty list if it throws.
 */
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Hundegger
{
    public class SeatCutParserHundegger : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // A fresh instance per call, so no parser state carries over between cuts.
                var parser = new SeatCutParserHundeggerNew1();
                return parser.Calculate(beamM, cut);
            }
            catch
            {
            }
            return new List<ICut>();
        }
    }
}
