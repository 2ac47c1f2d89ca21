/*
 * Builds the rule chain used to recognise cuts for the WUP output. Each rule pairs a predicate
 * over the beam and the cut information with a parser, mostly WUP-specific, though some BTL and
 * general parsers are reused. Rules are first collected in a list and then linked in list order,
 * with the first entry as the head of a new ChainedCutsParser. The document container is shared by
 * the front-slot parser and its bounding provider.
 */
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.AlongSideCutParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularRotatedHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.BTL;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Wup;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.MachineCutsParsers
{
    public static class WupCutsParserNew
    {

        public static IChainedCutsParser CreateWupCutsParser(DocumentContainer docH)
        {
            List<ChainedParser> parsers = new List<ChainedParser>();
            // This one VoidParser is the placeholder Next for every rule. Only the last rule in
            // the list keeps it after linking.
            VoidParser ender = new VoidParser();

            // Start and end cuts are matched by their CutType alone and go to the WUP clean-cut
            // parser.
            parsers.Add(new ChainedParser()
            {
                Predicate = (x, y) => y.Type == CutType.StartCut || y.Type == CutType.EndCut,
                CutParser = new CleanCutParserWUP(),
                Next = ender
            });

            // The front-slot parser and its SlotBoundingProvider both receive the same document
            // container.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleRotatedAndBeveldFrontSlotOnEndCutTypeByFaces,
                CutParser = new FrontSlotWupParser(docH, new SlotBoundingProvider(docH)),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleCutoutOnEndWup,
                CutParser = new RectCutoutOnEndParserWup(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleVEndCut,
                CutParser = new VCutParserFrontBackWup(),
                Next = ender
            });

            // Along-side cuts are matched by their type alone, as with the clean cuts.
            parsers.Add(new ChainedParser()
            {
                Predicate = (x, y) => y.Type == CutType.AlongSideCut,
                CutParser = new AlongSideCutParserWUP(),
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
                CutParser = new RectHoleCutParserWUP(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleMortise,
                CutParser = new MortiseCutParserBTL(new GeneralMortiseCutParser()),
                Next = ender
            });

            // The same predicate guards the seat-cut rule that follows. Their order in the list
            // decides which parser the chain reaches first.
            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
                CutParser = new BirdMouthCutWUP(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
                CutParser = new SeatCutParserWup(),
                Next = ender
            });

            parsers.Add(new ChainedParser()
            {
                Predicate = CutsRecognizeUtils.IsPossibleTwoBirdCuts,
                CutParser = new BirdMouthCutWUP(),
                Next = ender
            });

            // This predicate accepts any beam and cut pair. It wraps the BTL seat-cut parser
            // around the parser for several simple seat cuts.
            parsers.Add(new ChainedParser()
            {
                Predicate = (beamM, cutInfo) => true,
                CutParser = new SeatCutParserBTL(new GeneralSeveralSimpleSeatCutsParser(), false),
                Next = ender
            });

            // This is the last entry in the list, so its Next stays the VoidParser after linking.
            parsers.Add(new ChainedParser()
            {
                Predicate = GeneralSeatCutByOneFaceParser.IsPossibleSeatCutsByOneFace,
                CutParser = new SeatCutByOneFaceAsRectParser(),
                Next = ender
            });

            // The first rule becomes the head. It is removed from the list so the loop does not
            // set its Next to itself.
            var ret = parsers[0];
            var lastRule = ret;
            parsers.RemoveAt(0);

            var chainedCutsParser = new ChainedCutsParser();
            chainedCutsParser.ParserRules = ret;

            // With 13 rules, 12 remain after the removal, so the loop runs 12 times and joins them
            // in list order behind the head.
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
