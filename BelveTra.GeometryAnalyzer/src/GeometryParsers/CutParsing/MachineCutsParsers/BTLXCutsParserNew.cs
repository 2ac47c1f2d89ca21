/*
 * Builds the ordered chain of cut-recognition rules used for BTLX output. Each rule pairs a
 * predicate over a beam and its cut info with the parser that handles that cut shape. The rules
 * are first written as a list, each with its Next set to one shared VoidParser. They are then
 * linked in list order into a singly linked chain, and its head is wrapped in a ChainedCutsParser.
 * The sheet variant returns the same chain, built afresh on each call.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.AlongSideCutParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ArcCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BlockHouseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts.CltPanelsConnectionDovetailMortises;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ProfileCutParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.BTL;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SimpleScarfCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.MachineCutsParsers
{
    /// <summary>
    /// Holds only factory methods; no state survives between calls, so each caller gets its own
    /// freshly built parser instances.
    /// </summary>
    public static class BTLXCutsParserNew
    {
        /// <summary>
        /// Returns a new chain on every call, so parsers that keep state are not shared between
        /// chains. docH is passed into several parsers, such as the longitudinal rip, shoulder
        /// seat, tenon, slot and dovetail parsers. btlMachine reaches only the front-slot parser
        /// nested inside the housing rule. The result is the head ChainedCutsParser, and the rest
        /// of the chain hangs off its ParserRules.
        /// </summary>
        public static IChainedCutsParser CreateBTLXCutsParser(DocumentContainer docH, CncType btlMachine)
        {
            // A single VoidParser instance serves as the provisional Next of every rule. After
            // linking, only the last rule in the list still points to it, so it marks the end of
            // the chain.
            var voidParser = new VoidParser();
            // The order of this list becomes the order of the chain. Typed, element-based checks
            // come first, then face-based recognisers from CutsRecognizeUtils, then a catch-all,
            // so moving an entry changes which rule sits ahead of another. Most element predicates
            // test cutInfo?.CuttingElement != null first; when cutInfo or the element is null, the
            // && stops before any Is… helper runs. Where an element is cast with "as
            // FamilyInstance", a non-FamilyInstance element reaches the helper as null. Some
            // predicates appear twice, for example IsPosibleLapOrBirdCutTypeByFaces, first with
            // BirdMouthCutBTLx and then with a seat parser, so the same cut can match more than
            // one rule. The rule whose predicate is (beamM, cutInfo) => true accepts every input,
            // and three more rules follow it.
            var parserRules = new List<ChainedParser>()
            {
                new ChainedParser
                {
                    // The head rule matches on cut type alone, for start and end cuts, and does
                    // not check the cutting element. Unlike most later rules, it reads
                    // cutInfo.Type directly, with no null-conditional.
                    Predicate = (beamM, cutInfo) => (cutInfo.Type == CutType.StartCut || cutInfo.Type == CutType.EndCut),
                    CutParser = new CleanCutParserBTL(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.SlotByStructuralFramingDetail && SlotCutParserByDetail.IsSlotCutElement(cutInfo?.CuttingElement),
                    CutParser = new SlotCutParserByFramingElementUsingCutFaces(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.LongitudinalRipCut && LongitudinalRipCutBtlParser.IsLongitudinalRipCutElement(cutInfo?.CuttingElement),
                    CutParser = new LongitudinalRipCutBtlParser(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null &&cutInfo.Type == CutType.SimpleScarf && SimpleScarfByDetailBtl.IsSimpleScarfByDetail(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new SimpleScarfByDetailBtl(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.BlockHouseHalfLapBTLByDetail && CutParsing.CutTypes.BlockHouseHalfLapBTL.IsBlockHouseHalfLapElement(cutInfo?.CuttingElement),
                    CutParser = new BlockHouseHalfLapBTLByDetailParser(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = ArcCutByDetailParser.IsPossibleArcCutByDetail,
                    CutParser = new ArcCutByDetailParser(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && HousingCutByDetailParser.IsHousingElement(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new HousingCutParserBTL(new HousingCutByDetailParser(), new FrontSlotCutParserByHousingOnEndDetail(docH, btlMachine)),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && SeatCutByDetailParser.IsLapElement(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new SeatCutParserByDetailBTL(new SeatCutByDetailParser()),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && ShoulderSeatCutByDetailParser.IsShoulderLapElement(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new ShoulderSeatCutParserByDetailBTL(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && MortiseShoulderCutByDetailParser.IsMortiseShoulderElement(cutInfo?.CuttingElement as FamilyInstance),
                                      CutParser = new MortiseShoulderCutByDetailParserBTL(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && ProfileContourByDetailCutParserHundeger.IsProfileContourByDetail(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new ProfileContourByDetailCutParserHundeger(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.RoundedTenonMortise && TenonByDetailCutParser.IsRoundedTenon(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new MortiseCutParserBTL(new MortiseByTenonDetailCutParser(new DrillCutByDetailParser())),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.RoundedTenonByTenonMortise && MortiseByMortiseDetailCutParser.IsMortiseElement(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new TenonByMortiseDetailCutParserBTL(docH, new TenonByDetailCutParserBTL(docH, new TenonByMortiseDetailCutParser(new DrillCutByDetailParser())), new DrillCutByDetailParser()),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = TenonByDetailCutParser.IsPossibleRoundedTenonCuts,
                    CutParser = new TenonByDetailCutParserBTL(docH, new TenonByDetailCutParser(new DrillCutByDetailParser())),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.RoundedTenonMortise && MortiseByMortiseDetailCutParser.IsMortiseElement(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser = new MortiseCutParserBTL(new MortiseByMortiseDetailCutParser(new DrillCutByDetailParser())),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.DrillByDetail && DrillCutByDetailParser.IsDrillElement(cutInfo?.CuttingElement as FamilyInstance),
                    CutParser =  new DrillCutByDetailParser(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (part, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.SlotByDetail && SlotCutParserByDetail.IsSlotCutElement(cutInfo?.CuttingElement),
                    CutParser = new SlotCutParserByDetail(docH, false),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (part, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.DovetailMortiseOnSideByDetail && DovetailMortiseOnSideByDetailCutParser.IsDovetailMortiseOnSideCutElement(cutInfo?.CuttingElement),
                    CutParser = new DovetailMortiseOnSideByDetailCutParser(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (part, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.DovetailMortiseAlongSideByDetail && DovetailMortiseAlongSideByDetailCutParser.IsDovetailMortiseAlongSideCutElement(cutInfo?.CuttingElement),
                    CutParser = new DovetailMortiseAlongSideByDetailCutParser(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = TenonFromDovetailMortiseDetailParser.IsPossibleDovtailMortiseTenonCuts,
                    CutParser = new TenonFromDovetailMortiseDetailParser(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = DovtailMortiseByDetailCutParser.IsPossibleDovtailMortiseCuts,
                    CutParser = new DovtailMortiseByDetailCutParserBTL(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => cutInfo?.CuttingElement != null && cutInfo.Type == CutType.DovetailRectangleMortise && DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(cutInfo?.CuttingElement  as FamilyInstance),
                    CutParser = new DovtailMortiseByDetailCutParserBTL(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (x,y) => y.Type == CutType.AlongSideCut,
                    CutParser = new AlongSideCutParser(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (x,y) => y.Type == CutType.RoundHole,
                    CutParser = new DrillCutByCylindricalFacesInfoParser(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleRoundOpening,
                    CutParser = new RoundCutParserGeneral(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleRectangularOpening,
                    CutParser = new RectHoleCutParserBTL(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleRotatedAndBeveldFrontSlotOnEndCutTypeByFaces,
                    CutParser = new FrontSlotBTLCutParser(docH, new SlotBoundingProvider(docH)),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleMortise,
                    CutParser = new MortiseCutParserBTL(new GeneralMortiseCutParser()),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPossibleVEndCut,
                    CutParser = new VCutParserFrontBackBTLX(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPossibleOneSidedBirdMouthHipValleyCut,
                    CutParser = new HipValleyOneSideBirdMouthCutHundegger(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = HipValleyBirdMouthCutHundegger.BirdMouthHipValleyPossible,
                    CutParser = new HipValleyBirdMouthCutHundegger(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleRotatedSeatCut,
                    CutParser = new SeatCutParserBTL(new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByGrouping), false),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
                    CutParser = new CutParsing.Cuts.BirdMouths.BirdMouthCutBTLx(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPossibleBirdMouthOnEdge,
                    CutParser = new CutParsing.Cuts.BirdMouths.BirdMouthCutBTLx{ CorrectPosition = false},
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
                    CutParser = new CutParsing.Cuts.SeatCuts.BTL.SeatCutParserBTL(new CutParsing.Cuts.SeatCuts.GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByPerpendcularFace), false),
                    Next = voidParser
                },

                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPossibleTwoBirdCuts,
                    CutParser = new CutParsing.Cuts.BirdMouths.BirdMouthCutBTLx(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPossibleSeveralBirdCuts,
                    CutParser = new CutParsing.Cuts.BirdMouths.BirdMouthCutBTLx(),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = (beamM, cutInfo) => true,
                    CutParser = new CutParsing.Cuts.SeatCuts.BTL.SeatCutParserBTL(new CutParsing.Cuts.SeatCuts.GeneralSeveralSimpleSeatCutsParser(), false),
                    Next = voidParser
                },

                new ChainedParser
                {
                    Predicate = GeneralSeatCutByOneFaceParser.IsPossibleSeatCutsByOneFace,
                    CutParser = new SeatCutParserBTL(new GeneralSeatCutByOneFaceParser())
                    {
                        ProfileContourParser = new ProfileContourCutParser(new AlongSideCutParser())
                    },
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPossibleCombinedHousingByOneFace,
                    CutParser = new HousingCutByOneFaceParserBTL(docH),
                    Next = voidParser
                },
                new ChainedParser
                {
                    Predicate = CutsRecognizeUtils.IsPosibleProfileForFullLength,
                    CutParser = new ProfileContourCutParser(new AlongSideCutParser()),
                    Next = voidParser
                },
            };

            // The first rule becomes the head of the chain. Every other rule is reached from it
            // through Next links.
            var rule = parserRules[0];
            // Removing the head keeps the loop from reaching it again. Without this line, the
            // first pass would set rule.Next = rule, and the head would point to itself.
            parserRules.RemoveAt(0);
            // The wrapper keeps only the head reference. The links set in the loop below make the
            // rest of the list reachable from it.
            ChainedCutsParser cutParser = new ChainedCutsParser() { ParserRules = rule };

            // Walks the remaining rules in list order, keeping rule as the tail of the chain built
            // so far. Example with rules A, B, C: the head is A. Visiting B sets A.Next = B, and
            // the tail becomes B. Visiting C sets B.Next = C. C is the last rule and keeps Next =
            // voidParser.
            foreach (var nextRule in parserRules)
            {
                // Overwrites the VoidParser placeholder that the tail rule was given in its
                // initializer, attaching the next rule after it.
                rule.Next = nextRule;
                // Advances the tail so the next pass attaches to this rule rather than to the
                // head.
                rule = nextRule;
            }

            // The list itself is dropped here. Only the linked chain, reached through cutParser,
            // stays in use.
            return cutParser;
        }

        /// <summary>
        /// Sheets get exactly the same rule chain as beams, with the same order, predicates and
        /// parsers. Any difference in their results has to come from the inputs passed to the
        /// chain, not from how it is built here.
        /// </summary>
        public static IChainedCutsParser CreateBTLXCutsParserForSheats(DocumentContainer docH, CncType btlMachine)
        {
            // Delegates with the same docH and btlMachine, so each call still yields a separate,
            // newly linked chain.
            return CreateBTLXCutsParser(docH, btlMachine);
        }
    }
}
