/*
 * Declares one link in a chain of cut parsers. Each link holds a predicate over an element and a
 * cut candidate, a cut parser, and the Next link, and Calculate returns the cuts found for a beam
 * and a candidate.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    public interface IChainedCutParser
    {
        Func<IParsedElement, CutInfo, bool> Predicate { get; set; }
        IChainedCutParser Next { get; set; }
        ICutParser CutParser { get; set; }
        List<ICut> Calculate(IParsedElement beam, CutInfo cutInfo);
    }
}
