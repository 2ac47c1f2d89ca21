/*
 * Declares a parser that turns a parsed element into its list of cuts, configured through
 * ParserRules with a chain of cut parser rules.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing
{
    public interface IChainedCutsParser
    {
        GeometryParsers.Cuts.IChainedCutParser ParserRules { get; set; }
        List<ICut> AnalyzeElementForCuts(IParsedElement parsedElement);
    }
}
