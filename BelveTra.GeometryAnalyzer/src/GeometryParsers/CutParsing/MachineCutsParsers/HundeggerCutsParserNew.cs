/*
 * Builds the cut-recognition pipeline for a Hundegger machine as a singly linked chain of rules,
 * each pairing a predicate over a parsed element and a CutInfo with the parser meant for it. Rules
 * are first collected in a list in a fixed order, then linked so that each rule's Next points to
 * the one added after it, and the chain's head is placed into a ChainedCutsParser. The order of
 * the Add calls is therefore the order of the chain. The document container is handed to the
 * parsers that take one, and the machine type only selects the start/end cut parser.
 */
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.AlongSideCutParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ArcCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BraceShoulderCuts;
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
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Hundegger;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.MachineCutsParsers
{
	/// <summary>
	/// Stateless holder of the factory method; it keeps no fields, so each call builds a fresh,
	/// unshared chain.
	/// </summary>
	public static class HundeggerCutsParserNew
	{
		/// <summary>
		/// Returns a new ChainedCutsParser whose ParserRules holds the first rule, with the others
		/// reachable through Next in the order they are added below.
		/// </summary>
		public static IChainedCutsParser CreateHundeggerCutsParser(
			ElementExtentions.DocumentContainer docH,
			CncType bririnexMachine
		)
		{
			// Holds the rules in chain order until the loop at the end links them.
			List<ChainedParser> parsers = new List<ChainedParser>();
			// One VoidParser instance is the placeholder Next for every rule. The linking loop
			// overwrites Next on every rule except the last, so only the final rule keeps it as
			// its successor.
			VoidParser next = new VoidParser();
			// This is the only place the machine type is read. Only BririnexCltPanels gets the panel
			// clean-cut parser; every other CncType value gets the beam one.
			ICutParser cutParser = (bririnexMachine != CncType.BririnexCltPanels)
				? ((ICutParser)new CleanCutParserHundegger())
				: ((ICutParser)new CleanCutParserBririnexClt());
			// The start/end cut rule is tested on the cut type alone, with no check of the cutting
			// element.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x.Type == CutType.StartCut || x.Type == CutType.EndCut,
				CutParser = cutParser,
				Next = next
			});
			// The by-detail rules first require a cutting element; the as cast then hands the
			// recognizer null when that element is not a FamilyInstance.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && BraceShoulderByDetailHundeger.IsBraceShoulderByDetail(x?.CuttingElement as FamilyInstance),
				CutParser = new BraceShoulderByDetailHundeger(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && HousingCutByDetailParser.IsHousingElement(x?.CuttingElement as FamilyInstance),
				CutParser = new HousingCutByDetailParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && SeatCutByDetailParser.IsLapElement(x?.CuttingElement as FamilyInstance),
				CutParser = new SeatCutByDetailParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && ShoulderSeatCutByDetailParser.IsShoulderLapElement(x?.CuttingElement as FamilyInstance),
				CutParser = new ShoulderSeatCutByDetailParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && MortiseShoulderCutByDetailParser.IsMortiseShoulderElement(x?.CuttingElement as FamilyInstance),
				CutParser = new MortiseShoulderCutByDetailParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && ProfileContourByDetailCutParserHundeger.IsProfileContourByDetail(x?.CuttingElement as FamilyInstance),
				CutParser = new ProfileContourByDetailCutParserHundeger(),
				Next = next
			});
			// A method group with the same (IParsedElement, CutInfo) signature can serve directly
			// as the predicate.
			parsers.Add(new ChainedParser
			{
				Predicate = ArcCutByDetailParser.IsPossibleArcCutByDetail,
				CutParser = new ArcCutByDetailParser(),
				Next = next
			});
			// From here several by-detail rules match only when both the CutType and the element
			// test agree.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.DrillByDetail && DrillCutByDetailParser.IsDrillElement(x?.CuttingElement as FamilyInstance),
				CutParser = new DrillCutByDetailParser(),
				Next = next
			});
			// Passes true as the second constructor argument of this slot parser, together with
			// the document container.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.SlotByDetail && SlotCutParserByDetail.IsSlotCutElement(x?.CuttingElement),
				CutParser = new SlotCutParserByDetail(docH, true),
				Next = next
			});
			// Both this rule and the next match CutType.RoundedTenonMortise: this one when the
			// element passes the rounded-tenon test, the next when it passes the mortise test.
			// Each rule builds its own DrillCutByDetailParser.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.RoundedTenonMortise && TenonByDetailCutParser.IsRoundedTenon(x?.CuttingElement as FamilyInstance),
				CutParser = new MortiseByTenonDetailCutParser(new DrillCutByDetailParser()),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.RoundedTenonMortise && MortiseByMortiseDetailCutParser.IsMortiseElement(x?.CuttingElement as FamilyInstance),
				CutParser = new MortiseByMortiseDetailCutParser(new DrillCutByDetailParser()),
				Next = next
			});
			// The mortise rule and the tenon rule that follows both use
			// IsDovtailRectangleMortiseElement; only the required CutType and the parser differ.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.DovetailRectangleMortise && DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(x?.CuttingElement as FamilyInstance),
				CutParser = new DovtailRectangleMortiseByDetailCutParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.DovetailRectangleTenon && DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(x?.CuttingElement as FamilyInstance),
				CutParser = new DovtailRectangleTenonByDetailCutParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.DovetailMortiseAlongSideByDetail && DovetailMortiseAlongSideByDetailCutParser.IsDovetailMortiseAlongSideCutElement(x?.CuttingElement),
				CutParser = new DovetailMortiseAlongSideByDetailCutParser(docH),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.DovetailMortiseOnSideByDetail && DovetailMortiseOnSideByDetailCutParser.IsDovetailMortiseOnSideCutElement(x?.CuttingElement),
				CutParser = new DovetailMortiseOnSideByDetailCutParser(docH),
				Next = next
			});
			// Matches RoundedTenonByTenonMortise using the mortise element test, and builds a
			// tenon parser with its own drill parser.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.RoundedTenonByTenonMortise && MortiseByMortiseDetailCutParser.IsMortiseElement(x?.CuttingElement as FamilyInstance),
				CutParser = new TenonByMortiseDetailCutParser(new DrillCutByDetailParser()),
				Next = next
			});
			// From here the predicates are recognizer methods that take the whole element and cut
			// info, not only the cutting element.
			parsers.Add(new ChainedParser
			{
				Predicate = TenonByDetailCutParser.IsPossibleRoundedTenonCuts,
				CutParser = new TenonByDetailCutParser(new DrillCutByDetailParser()),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = DovtailTenonByDovtailDetailCutParser.IsPossibleDovtailTenonCuts,
				CutParser = new DovtailTenonByDovtailDetailCutParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = TenonFromDovetailMortiseDetailParser.IsPossibleDovtailMortiseTenonCuts,
				CutParser = new TenonFromDovetailMortiseDetailParser(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = DovtailMortiseByDetailCutParser.IsPossibleDovtailMortiseCuts,
				CutParser = new DovtailMortiseByDetailCutParser(docH),
				Next = next
			});
			// Matches on cut type alone, like the start/end rule at the head of the chain.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x.Type == CutType.AlongSideCut,
				CutParser = new AlongSideCutParser(),
				Next = next
			});
			// This is the same one-face seat-cut parser used further down, but with tryProfileCut
			// false. The later rule uses true.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x?.CuttingElement != null && x.Type == CutType.LongitudinalRipCut && LongitudinalRipCutBtlParser.IsLongitudinalRipCutElement(x?.CuttingElement),
				CutParser = new LongitudinalRipCutHundegerParser(docH, new GeneralSeatCutHundeggerParser(new GeneralSeatCutByOneFaceParser(), tryProfileCut: false)),
				Next = next
			});
			// Round holes tagged by type use the cylindrical-face drill parser. The face-based
			// round-opening rule that follows is a separate entry later in the chain.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x.Type == CutType.RoundHole,
				CutParser = new DrillCutByCylindricalFacesInfoParser(),
				Next = next
			});
			// From here most rules identify the cut from its faces through CutsRecognizeUtils
			// rather than from a by-detail element or a cut type.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleRoundOpening,
				CutParser = new RoundCutParserHundeggerWithLeftRight(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleRectangularOpening,
				CutParser = new RectHoleCutParserHundeggerWithAngle(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleHousingCutTypeByFaces,
				CutParser = new HousingCutParserHundegger(),
				Next = next
			});
			// The front-slot parser gets the document container twice: directly and through a new
			// SlotBoundingProvider.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleRotatedAndBeveldFrontSlotOnEndCutTypeByFaces,
				CutParser = new FrontSlotHundeggerParser(docH, new SlotBoundingProvider(docH)),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleMortise,
				CutParser = new MortiseCutParserHundegger(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPossibleVEndCut,
				CutParser = new VCutParserFrontBackHundegger(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPossibleOneSidedBirdMouthHipValleyCut,
				CutParser = new HipValleyOneSideBirdMouthCutHundegger(),
				Next = next
			});
			// The two-sided hip/valley bird mouth follows the one-sided rule.
			parsers.Add(new ChainedParser
			{
				Predicate = HipValleyBirdMouthCutHundegger.BirdMouthHipValleyPossible,
				CutParser = new HipValleyBirdMouthCutHundegger(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleRotatedSeatCut,
				CutParser = new RotatedSeatCutParserHundegger(),
				Next = next
			});
			// IsPosibleLapOrBirdCutTypeByFaces is used here with BirdMouthCutHundegger, and again
			// two rules later with RotatedSeatCutParserHundegger. The same predicate therefore
			// appears at two positions in the chain with different parsers.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
				CutParser = new BirdMouthCutHundegger(),
				Next = next
			});
			// Same parser type as the neighbouring bird-mouth rules, but with CorrectPosition set
			// to false for the on-edge case.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPossibleBirdMouthOnEdge,
				CutParser = new BirdMouthCutHundegger
				{
					CorrectPosition = false
				},
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleLapOrBirdCutTypeByFaces,
				CutParser = new RotatedSeatCutParserHundegger(),
				Next = next
			});
			// The two-cut rule and the several-cut rule that follows both use the default
			// BirdMouthCutHundegger and differ only in their predicate.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPossibleTwoBirdCuts,
				CutParser = new BirdMouthCutHundegger(),
				Next = next
			});
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPossibleSeveralBirdCuts,
				CutParser = new BirdMouthCutHundegger(),
				Next = next
			});
			// Matches when there are three or more cut faces: 3 faces passes, 2 does not. A null
			// CutFaces makes the lifted comparison false, so the rule does not match.
			parsers.Add(new ChainedParser
			{
				Predicate = (IParsedElement _, CutInfo x) => x != null && x.CutFaces?.Count > 2,
				CutParser = new GeneralSeatCutHundeggerParser(new GeneralSeveralSimpleSeatCutsParser(), tryProfileCut: false),
				Next = next
			});
			// This is the only seat rule with tryProfileCut true. It also carries a profile contour
			// parser backed by an along-side parser.
			parsers.Add(new ChainedParser
			{
				Predicate = GeneralSeatCutByOneFaceParser.IsPossibleSeatCutsByOneFace,
				CutParser = new GeneralSeatCutHundeggerParser(new GeneralSeatCutByOneFaceParser(), tryProfileCut: true)
				{
					ProfileContourParser = new ProfileContourCutParser(new AlongSideCutParser())
				},
				Next = next
			});
			// Combined housing by one face comes after both general seat-cut rules.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPossibleCombinedHousingByOneFace,
				CutParser = new HousingCutByOneFaceParserHundeger(),
				Next = next
			});
			// The full-length profile rule builds its own along-side parser, separate from the one
			// held by the one-face seat rule above.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleProfileForFullLength,
				CutParser = new ProfileContourCutParser(new AlongSideCutParser()),
				Next = next
			});
			// Profile openings are the last rule added, so this rule keeps the shared VoidParser
			// as its Next.
			parsers.Add(new ChainedParser
			{
				Predicate = CutsRecognizeUtils.IsPosibleProfileOpening,
				CutParser = new ProfileOpeningCutParserHundeger(),
				Next = next
			});
			// Takes the first rule as the head. Removing it from the list before the loop keeps
			// the loop from setting its Next to itself, which would make a cycle.
			ChainedParser chainedParser = parsers[0];
			parsers.RemoveAt(0);
			// The returned object holds only the head; the rest of the chain is reached through
			// each rule's Next.
			ChainedCutsParser chainedCutsParser = new ChainedCutsParser();
			chainedCutsParser.ParserRules = chainedParser;
			// The loop walks the remaining rules in order. For rules A, B, C: A is the head, the
			// first pass sets A.Next = B, the second sets B.Next = C, and C keeps the VoidParser.
			foreach (ChainedParser item in parsers)
			{
				// Setting Next on the current tail replaces its VoidParser placeholder with the
				// following rule.
				chainedParser.Next = item;
				chainedParser = item;
			}
			// The chain is fully linked before it is returned, and nothing here keeps a reference
			// to the list of rules.
			return chainedCutsParser;
		}
	}
}
