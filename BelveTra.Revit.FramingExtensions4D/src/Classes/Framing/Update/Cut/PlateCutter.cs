/*
 * Cuts top and bottom plates against the frame's vertical members. The vertical list is collected
 * once and shared by both passes. For each plate segment, it first removes earlier cuts through
 * BeamsUnCuterWithCNCInverse when the segment's cut type is not None or separate end cuts are
 * allowed. It then applies new cuts from the cutter that PlateCutterFactory creates for that cut
 * type and plate type. A separate method cuts bottom plates with opening voids and lists the
 * plates it cut. Exceptions are swallowed at each level.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.FrameCutters;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class PlateCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        /// <summary>
        /// This plain uncutter serves only the sill and header path, while plates get a CNC-aware
        /// uncutter for each segment.
        /// </summary>
        private readonly ICutBeamsWithBeamEndCutter _unCutter = new BeamsUnCuter();

        public PlateCutter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        public void Cut()
        {
            try
            {
                FetchVerticalLinesAndBeamsSettings fetchSettings = GetFetchSettings();

                var collectedVertical = _frame.GetVerticalLinesAndBeams(_doc, fetchSettings: fetchSettings).Select(x => x.SegmentBeam).ToList();

                // Top plates are cut before bottom plates. Each pass catches its own exceptions,
                // so a failure on top plates does not block the bottom pass.
                CutTopPlates(collectedVertical);
                CutBottomPlates(collectedVertical);
            }
            catch { }
        }

        private static FetchVerticalLinesAndBeamsSettings GetFetchSettings()
        {
            return FetchVerticalLinesAndBeamsSettings.GetAllVerticalSettings(true);
        }

        private void CutTopPlates(IEnumerable<FamilyInstance> vertical)
        {
            CutPlateBeams(_frame?.GetTopPlateSegments(), vertical, StudType.TopStud);
        }

        private void CutBottomPlates(IEnumerable<FamilyInstance> vertical)
        {
            CutPlateBeams(_frame?.GetBottomPlateSegments(true), vertical, StudType.BottomStud);
        }

        private void CutPlateBeams(List<ProfileSegment> segments, IEnumerable<FamilyInstance> vertical, StudType plateType)
        {
            try
            {
                // The catch sits outside the loop, so an exception ends all remaining segments of
                // this plate type. A null segment list ends the pass at once.
                foreach (ProfileSegment segment in segments)
                {
                    List<FamilyInstance> plates = segment.GetAllBeams(_doc);

                    PlateSettings plateSettings = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, _frame, plateType);
                    // Both is passed here, and for plate types the constructor swaps it for End or
                    // Start through GetCutEndPoint.
                    BeamsUnCuterWithCNCInverse unCutter = new BeamsUnCuterWithCNCInverse(plateType, _frame, EndPointType.Both);
                    if (plateSettings.Settings.CutType != BridgingCutType.None || GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
                    {
                        // Under separate end cuts, each plate is marked as inversed at both ends
                        // before the uncut runs.
                        if (GLOBAL_SETTINGS.AllowSeparateCutsOnEnd) { plates.ForEach(plate => FramingCutsCncInverseCommands.SetInversedParameters(plate, EndPointType.Both, true)); }
                        // Old cuts are removed before new cuts are applied, so the factory cutter
                        // starts from uncut plates.
                        plates.ForEach(plate => unCutter.Cut(plate, vertical));
                    }

                     var cutter = PlateCutterFactory.Create(plateSettings.Settings.CutType, plateType, _frame);
                    // A null factory result means no new cut for this type, and the plates stay
                    // uncut.
                    if (cutter != null)
                    {
                        plates.ForEach(topPlate => cutter.Cut(topPlate, vertical));
                    }
                }
            }
            catch { }
        }

        private void CutOpeningSillsHeaders(IEnumerable<FamilyInstance> vertical)
        {
            var allSills = _frame.FrameOpenings.SelectMany(x => x.GetSillBeams(_doc, true)).ToList();
            // Sills and headers both take their cut type from BottomPlateSettings, and
            // CutSillOrHeader cuts both with the SillStud type.
            var cutType = _frame.DefaultFrameInfo.BottomPlateSettings.Settings.CutType;

            CutSillOrHeader(vertical, cutType, allSills);

            var allHeaders = _frame.FrameOpenings.SelectMany(x => x.GetHeaderBeams(_doc, true)).ToList();
            cutType = _frame.DefaultFrameInfo.BottomPlateSettings.Settings.CutType;

            CutSillOrHeader(vertical, cutType, allHeaders);
        }

        private void CutSillOrHeader(IEnumerable<FamilyInstance> vertical, BridgingCutType cutType, List<FamilyInstance> sillsOrHeaders)
        {
            if (cutType != BridgingCutType.None)
            {
                sillsOrHeaders.ForEach(plate => _unCutter.Cut(plate, vertical));
            }

            var cutter = PlateCutterFactory.Create(cutType, StudType.SillStud, _frame);

            if (cutter != null)
            {
                sillsOrHeaders.ForEach(topPlate => cutter.Cut(topPlate, vertical));
            }
        }

        /// <summary>
        /// Returns null when CutNoggingsWithOpenings is off, and an empty list when no openings
        /// come back. A plate is added once per opening, so 2 plates and 3 openings give 6 entries.
        /// </summary>
        public List<FamilyInstance> CutBottomPlatesWithOpeningAdditonalVoids()
        {
            if (!_frame.CommonWallFrameInfo.ToolsSettings.CutNoggingsWithOpenings)
                return null;

            List<FamilyInstance> cutBottomPlates = new List<FamilyInstance>();

            var openings = NoggingCutter.GetOpeningElementsToCutWithVoid(_frame, _doc);
            if (openings != null)
            {
                List<FamilyInstance> bottomPlateBeams = _frame.GetAllBottomPlateBeams(_doc, true);

                foreach (var plate in bottomPlateBeams)
                {
                    foreach (var opening in openings)
                    {
                        CutUtils.CutWithVoid(plate, opening);
                        cutBottomPlates.Add(plate);
                    }
                }
            }
            return cutBottomPlates;
        }
    }
}
