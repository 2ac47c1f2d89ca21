/*
 * Builds the rule chain used to recognise machinable cuts for the RCS output, from the plain start
 * and end cuts through joints, openings, housings, mortises and V cuts to several bird-mouth and
 * seat-cut variants. Each rule pairs a predicate over the beam and the cut information with the
 * cut parser meant to handle that cut. Rules are first collected in a list and then linked in list
 * order, so the position of an entry in the list is its position in the chain. The head of the
 * chain is handed to a new ChainedCutsParser, and each call builds fresh parser instances.
 */
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.AlongSideCutParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularRotatedHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.BTL;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Wup;
using System.Collections.Generic;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.MachineCutsParsers
{
    public static class RCSCutsParserNew
    {

        /// <summary>
        /// The document container is passed on only to the dovetail mortise parser. Every other
        /// rule is built without it.
        /// </summary>
        public static IChainedCutsParser CreateRCSCutsParser(DocumentContainer docH)
        {
            List<ChainedParser> parsers = new List<ChainedParser>();
            // This one VoidParser is the placeholder Next for every rule. The linking loop below
            // overwrites it on every rule except the last, so it ends up only as the tail of the
            // chain.
            VoidParser ender = new VoidParser();

            // Start and end cuts are matched by their CutType alone, with no check of the faces.
            parsers.Add(new ChainedParser()
            {
                Predicate = (x, y) => y.Type == CutType.StartCut || y.Type == CutType.EndCut,
                CutParser = new CleanCutParserRCS(),
                Next = ender
            });

            // The tenon and dovetail-mortise rules use static predicate methods that live on their
            // own parser classes. The tenon rule comes first in the list.
            parsers.Add(new ChainedParser()
            {
                Predicate = TenonFromDovetailMortiseDetailParser.IsPossibleDovtailMortiseTenonCuts,
                CutParser = new TenonFromDovetailMortiseDetailParser(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = DovtailMortiseByDetailCutParser.IsPossibleDovtailMortiseCuts,
                CutParser = new DovtailMortiseByDetailCutParser(docH),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = (x, y) => y.Type == CutType.AlongSideCut,
                CutParser = new AlongSideCutParser(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleRoundOpening,
                CutParser = new RoundCutParserGeneral(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleRectangularOpening,
                CutParser = new RectHoleCutParserBTL(),
                Next = ender
            });

            // The housing parser is built with both constructor arguments set to null.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleHousingCutTypeByFaces,
                CutParser = new HousingCutParserBTL(null, null),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleMortise,
                CutParser = new MortiseCutParserBTL(new GeneralMortiseCutParser()), 
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleVEndCut,
                CutParser = new VCutParserFrontBackBTLX(), 
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleOneSidedBirdMouthHipValleyCut,
                CutParser = new HipValleyOneSideBirdMouthCutHundegger(), 
                Next = ender
            });

            // Unlike most rules, this predicate is a static member of the parser class itself
            // rather than of CutsRecognizeUtils.
            parsers.Add(new ChainedParser()
            {
                Predicate = HipValleyBirdMouthCutHundegger.BirdMouthHipValleyPossible,
                CutParser = new HipValleyBirdMouthCutHundegger(),
                Next = ender
            });

            // This rule and the lap/seat rule further down both wrap GeneralSeatCutParser. They
            // differ only in the centre-face strategy passed in, grouping here and perpendicular
            // face there.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleRotatedSeatCut,
                CutParser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByGrouping), false),
                Next = ender
            });

            // The same predicate guards the seat-cut rule further down. Only their order in the
            // list decides which parser the chain reaches first.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
                CutParser = new BirdMouthCutBTLx(),
                Next = ender
            });

            // This rule reuses the bird-mouth parser for cuts on an edge, with CorrectPosition
            // switched off.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleBirdMouthOnEdge,
                CutParser = new BirdMouthCutBTLx() { CorrectPosition = false },
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
                CutParser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByPerpendcularFace), false),
                Next = ender
            });

            // The two-bird-cut and several-bird-cut rules both use a plain BirdMouthCutBTLx and
            // differ only in their predicate.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleTwoBirdCuts,
                CutParser = new BirdMouthCutBTLx(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleSeveralBirdCuts,
                CutParser = new BirdMouthCutBTLx(),
                Next = ender
            });

            // This predicate accepts any beam and cut pair. It is the last entry, so its Next
            // keeps the VoidParser.
            parsers.Add(new ChainedParser()
            {
                Predicate = (beamM, cutInfo) => true,
                CutParser = new SeatCutParserBTL(new GeneralSeveralSimpleSeatCutsParser(), false),
                Next = ender
            });

            // The first rule becomes the head. It is removed from the list so the loop does not
            // set its Next to itself.
            var ret = parsers[0];
            var lastRule = ret;
            parsers.RemoveAt(0);

            var chainedCutsParser = new ChainedCutsParser();
            chainedCutsParser.ParserRules = ret;

            // Each remaining rule is appended behind the current tail. With 18 rules, 17 remain
            // after the removal, so the loop runs 17 times and leaves the fallback seat rule as
            // the tail.
            foreach (var item in parsers)
            {
                lastRule.Next = item;
                lastRule = item;
            }
            // The caller gets the wrapper. The rules can be reached only through its ParserRules
            // head.
            return chainedCutsParser;
        }
    }
}
