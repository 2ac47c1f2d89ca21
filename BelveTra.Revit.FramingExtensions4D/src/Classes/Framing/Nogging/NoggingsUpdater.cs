using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    /// <summary>
    /// Creates and updates the noggings of one blocking row: the rows of both arrays are laid out
    /// by TwoArrayNoggingsManager, the row's segments keep the members they had, and the members
    /// of the row's block are placed on every segment.
    /// </summary>
    public static class NoggingsUpdater
    {
        /// <summary>
        /// Vertical noggings that split other noggings go in before the horizontal ones.
        /// </summary>
        public static bool ShouldVerticalNoggingsBePlacedPriorToHorizontal(NoggingManagers verticalManagers)
        {
            return verticalManagers?.Managers?.Any(x => IsSplittingOthers(x?.Settings?.Settings)) == true;
        }

        public static bool ShouldVerticalNoggingsBePlacedPriorToHorizontal(NoggingsConfiguration verticalConfiguration)
        {
            return verticalConfiguration?.Noggings?.Any(x => IsSplittingOthers(x?.Settings)) == true;
        }

        private static bool IsSplittingOthers(NoggingInfo info) => info != null && info.InsertNoggings && info.ThisElementsSplitsOtherNoggings;

        /// <summary>
        /// Inserted noggings run through the studs, which are split at them; the free vertical
        /// noggings are the pieces of the frame's split studs.
        /// </summary>
        public static bool IsSplitingStuds(TotalFrame frame, NoggingInfo info) => info != null && (info.InsertNoggings || IsStudPieces(frame, info));

        private static bool IsStudPieces(TotalFrame frame, NoggingInfo info) =>
            info.StudsType == Mark.StudType.VerticalFreeNoggingStud && VerticalFreeNoggingsFromHorSplitter.HasSplitingHorizontals(frame);

        /// <summary>
        /// A bay between two crossings holds a nogging unless the crossings coincide, are the two
        /// sides of one opening, run from a plate to a stud where that is not allowed, or the bay's
        /// middle lies outside the frame.
        /// </summary>
        public static bool IsNoggingBetweenSegmentsValid(CurveAndSegmentInfo current, CurveAndSegmentInfo next, bool crossTopBottomToStud,
            FramePolygon framePolygon, Document doc, FrameDatumPlane datumPlane, NoggingInfo noggingInfo)
        {
            if (current?.Point == null || next?.Point == null || current.Point.IsAlmostEqualTo(next.Point) || current.IsEqualOpenings(next))
                return false;

            if (!crossTopBottomToStud && (current.Seg?.IsBottomOrTopPlate() == true) != (next.Seg?.IsBottomOrTopPlate() == true))
                return false;

            return framePolygon == null || framePolygon.IsPointInFrame((current.Point + next.Point) / 2);
        }

        /// <summary>
        /// A nogging may not pass an opening it has to skip; where noggings are allowed only in
        /// some places (through openings), it must lie in one of them, whose opening is handed
        /// back.
        /// </summary>
        public static bool IsNoggingBetweenSegmentsValid(Nogging.Profile.FrameAsCurveModel frameCurveModel, Curve noggingCenterLine, Curve noggingBottomLine, Document doc, out string segmentName)
        {
            segmentName = null;
            if (noggingCenterLine == null)
                return false;
            if (frameCurveModel == null)
                return true;

            var lines = new[] { noggingCenterLine, noggingBottomLine }.Where(x => x != null).ToList();
            if (frameCurveModel.ProtectionBoxesOpenings.Any(box => lines.Any(line => box.IsIntersecting(line, false))))
                return false;

            if (frameCurveModel.AllowedBoxes.Any())
            {
                var allowed = frameCurveModel.AllowedBoxes.FirstOrDefault(box => box.IsIntersecting(noggingCenterLine, true));
                if (allowed == null)
                    return false;
                segmentName = allowed.OpeningUID;
            }
            return true;
        }

        public static void CreateUpdateNoggings(NoggingsManager nm, FramePolygon framePolygon, Document doc, TotalFrame frame, FramingHost frameHost,
            HostObjectProfileInLayer frameHostProfile, FramingUpdater framingUpdater, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight,
            bool isCutOpenings, FamilySymbol verticalSymbol, List<OrientedBoundingBoxFromElements> openingBoxesFromElements, AutoNoggingSplitter autoNoggingSplitter = null,
            bool isLastRound = false)
        {
            var info = nm?.Settings?.Settings;
            var block = nm?.Settings?.Block?.Block;
            if (info == null || block == null) return;

            var arrays = new TwoArrayNoggingsManager(nm, frameHost, framePolygon, frame, frame.GetConfigurationType());
            arrays.InitData(frameHostProfile, openingBoxes, openingBoxesRealHeight, framingUpdater._frameManager, framingUpdater);

            // Free vertical noggings are the pieces of the studs split by the stud splits and the
            // splitting horizontals; they are kept in the second list.
            var isStudPieces = IsStudPieces(frame, info);
            nm.Noggings = Sync(nm.Noggings, isStudPieces ? new List<HorizontalFrameSegment>() : Calculate(arrays, info.Array1, 0), doc);
            nm.Noggings2 = Sync(nm.Noggings2, isStudPieces ? arrays.CalculateNeededNoggings(new VerticalFreeNoggingsFromHorSplitter(frameHost, frame, framingUpdater._frameManager.DatumPlane.FramePlane))
                : Calculate(arrays, info.Array2, 1), doc);
            // The splits picked with the nogging split tool cut the members into pieces.
            SplitNoggingUtils.CalculateSplits(doc, frameHost, nm, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ());

            // The pieces of a split stud take its parameters and its place (the stud is deleted).
            var parametersUpdater = isStudPieces ? new NoggingParametersUpdater(framingUpdater._frameManager, info, verticalSymbol, false, new List<OrientedBoundingBoxFromElements>()) : null;
            foreach (var segment in nm.GetAllSegments())
            {
                PlaceBlock(block, segment, doc, framingUpdater._frameManager, openingBoxesFromElements, parametersUpdater, info.Array1);
            }
        }

        private static List<HorizontalFrameSegment> Calculate(TwoArrayNoggingsManager arrays, ArrayNoggings array, int arrayNumber)
        {
            if (array == null || array.ArrayDirection == ArrayFromTopBottom.None) return new List<HorizontalFrameSegment>();
            return arrays.CalculateNeededNoggings(array, arrayNumber) ?? new List<HorizontalFrameSegment>();
        }

        /// <summary>
        /// The needed segments take over the members of the existing ones in order; members of
        /// surplus segments are deleted.
        /// </summary>
        private static List<HorizontalFrameSegment> Sync(List<HorizontalFrameSegment> existing, List<HorizontalFrameSegment> needed, Document doc)
        {
            existing = existing ?? new List<HorizontalFrameSegment>();
            needed = needed.Where(x => x?.ProfileCurve?.GetCurve() != null).ToList();
            for (int i = 0; i < existing.Count; i++)
            {
                if (existing[i]?.ProfileCurve == null) continue;
                if (i < needed.Count)
                    needed[i].ProfileCurve.FramingBeamsMngr = existing[i].ProfileCurve.FramingBeamsMngr;
                else
                    existing[i].ProfileCurve.RemoveAllBeams(doc);
            }
            return needed;
        }

        /// <summary>
        /// One member per block item along the segment's line, shifted by the item's offsets;
        /// a member that can't pass the openings' members is removed.
        /// </summary>
        private static void PlaceBlock(CustomConnectionBase block, HorizontalFrameSegment segment, Document doc, WallFramingManager frameManager,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements, NoggingParametersUpdater parametersUpdater = null, ArrayNoggings array = null)
        {
            var frame = frameManager.Frame;
            var fv = frame.CommonWallFrameInfo.FrameV;
            var items = new CustomJoinAnalyzer(block, frame.GetCurrentLayerWidth(), doc).AnalyzeT(XYZ.Zero, fv.BottomToTop, fv.Normal, fv.Normal, 0);
            UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, doc);
            bool disallowJoins = frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.HasValue && frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
            var centerLine = segment.ProfileCurve.GetLine();
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var framingBeam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
                var beam = framingBeam.GetBeam(doc) as FamilyInstance;
                if (BeamCreator.IsBeamLocked(beam)) continue;

                var line = centerLine.CreateTransformed(Transform.CreateTranslation(item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis)) as Line;
                if (OrientedBoundingBoxFromElements.IsIntersectingAndCantFix(frame.Get180(), ref line, openingBoxesFromElements, item.Symbol.Symbol, ElementIntersectsBoundingBoxResolveType.Delete))
                {
                    framingBeam.RemoveAll(doc);
                    continue;
                }
                if (framingBeam.SplittedBeams?.Count > 0)
                {
                    // A split member is placed as its pieces, each on the item's line.
                    framingBeam.RemoveBeam(doc);
                    foreach (var piece in framingBeam.SplittedBeams)
                    {
                        var pieceLine = Update.TopBottomPlates.CreateUpdate.PlateSplitUpdater.GetSplitInsertCurve(line, piece, fv);
                        var pieceBeam = piece.GetBeam(doc) as FamilyInstance;
                        if (pieceBeam != null)
                            UtilsWallPlus.AssignLocationCurve(pieceBeam, pieceLine, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr, disallowJoins);
                        else
                            piece.Initalize(pieceBeam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), frameManager.FrameHost.UniqueId, doc, item.Symbol.Symbol, frameManager.FrameHostLevel, pieceLine, disallowJoins), "");
                        if (pieceBeam != null)
                            BeamCreator.SetCenterAndOtherCommonParameters(pieceBeam, frame.GetCreateBeamData(), false);
                    }
                    continue;
                }
                if (beam != null)
                {
                    UtilsWallPlus.AssignLocationCurve(beam, line, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr, disallowJoins);
                }
                else
                {
                    beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), frameManager.FrameHost.UniqueId, doc, item.Symbol.Symbol, frameManager.FrameHostLevel, line, disallowJoins);
                    if (beam == null) continue;
                    segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                }
                BeamCreator.SetCenterAndOtherCommonParameters(beam, frame.GetCreateBeamData(), false);
                parametersUpdater?.UpdateSetParametersValues(item, array, beam, segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i], new List<OrientedBoundingBoxFromElements>(),
                    segment, false, false, false, false, line, 0);
            }
        }
    }
}
