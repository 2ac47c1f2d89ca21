/*
 * Satisfies the cut-parser contract without inspecting its inputs, so a chain rule can route
 * cutouts here and get no cuts back.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    /// <summary>
    /// Placeholder parser that always returns an empty cut list.
    /// </summary>
    public class VoidCutParser : ICutParser
    {
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            // A new list is built on each call, so a caller adding to one result does not change
            // later results.
            return new List<ICut>();
        }
    }
}
