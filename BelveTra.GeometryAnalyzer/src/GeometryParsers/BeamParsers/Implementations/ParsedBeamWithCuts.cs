/*
 * Pairs a parsed beam with its cuts and with hosted details that are themselves beams with cuts,
 * so details can nest; Cuts starts null, while HostedDetails starts empty.
 */
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ParsedBeamWithCuts : IParsedBeamWithCuts
    {
        public IParsedBeam ParsedBeam { get; set; }
        public List<ICut> Cuts { get; set; }
        public List<IParsedBeamWithCuts> HostedDetails { get; set; } = new List<IParsedBeamWithCuts>();
    }
}
