/*
 * Defines a profile-opening parser whose Calculate returns an empty cut list whatever beam and cut
 * info it receives, so this parser produces no cuts.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ProfileCutParsers
{
    public class ProfileOpeningCutParserHundeger : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beam, BelveTra.GeometryAnalyzer.Models.CutInfo cut)
        {
            return new List<ICut>();
        }
    }
}
