using System.Collections.Generic;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    /// <summary>
    /// Hundegger form of the longitudinal rip cut: the rip faces of a detail are handed to the seat
    /// cut parser, which adds the RipCut as alternative cut. The RipCut is measured at the face
    /// center.
    /// </summary>
    public class LongitudinalRipCutHundegerParser : LongitudinalRipCutBtlParser
    {
        ICutParser _seatCutParser;

        public LongitudinalRipCutHundegerParser(DocumentContainer docH, ICutParser seatCutParser) : base(docH)
        {
            _seatCutParser = seatCutParser;
        }

        public override List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            var ripCut = RipCutInfoByDetail(beam, cut);
            return ripCut != null ? _seatCutParser.Calculate(beam, ripCut) : new List<ICut>();
        }

        public static new List<ICut> CalculateForOneFace(IParsedElement beam, CutInfo cut) => CalculateForOneFace(beam, cut, true);
    }
}
