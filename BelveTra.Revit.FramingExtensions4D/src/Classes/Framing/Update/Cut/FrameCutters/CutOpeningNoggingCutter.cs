/*
 * Cuts nogging beams against the frame's other beams and openings through custom connection
 * cutters, one cutter per horizontal segment. CutOpeningNoggingCutter handles the managers picked
 * by its GetNoggingManagers flags. It sets every join item in the manager's block to
 * BridgingElementCutsOtherElements and cuts with CutOpeningCutterWithExcludedBraces, which can
 * leave bracing out. NoggingCutter handles another selection of managers and rebuilds the list of
 * target beams for each manager. Both zero the beam extensions under the steel tool before
 * cutting, and both return every nogging beam they fetched.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.SortAndCope.Utilities;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.FrameCutters
{
    public class CutOpeningNoggingCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly List<FamilyInstance> _allFrameBeamsToCutAgainstNoggings;

        public CutOpeningNoggingCutter(TotalFrame frame, Document doc, List<FamilyInstance> allFrameBeamsToCutAgainstNoggings)
        {
            _frame = frame;
            _doc = doc;
            _allFrameBeamsToCutAgainstNoggings = allFrameBeamsToCutAgainstNoggings;
        }

        public List<FamilyInstance> Cut()
        {
            var allCutOpeningBeams = new List<FamilyInstance>();
            var nms = _frame.GetNoggingManagers(false, false, true, false);

            // Each manager's beams are appended in turn, so the result holds the beams of all
            // selected managers, including those that had no segments.
            foreach (NoggingsManager nm in nms)
            {
                allCutOpeningBeams.AddRange(CutNoggingBeams(nm));
            }
            return allCutOpeningBeams;
        }

        private List<FamilyInstance> CutNoggingBeams(NoggingsManager nm)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            if (nm != null)
            {
                // A null manager yields an empty list, and an empty beam list skips all cutting
                // but is still returned.
                beams = nm.GetAllBeams(_doc);

                if (beams.Any())
                {
                    // Despite its name, this list holds opening elements and is passed as
                    // elementsCuttingNoggingsWithVoid. It stays null when the option is off or
                    // fetching throws.
                    List<FamilyInstance> beamsToCut = null;
                    if (_frame.CommonWallFrameInfo.ToolsSettings.CutNoggingsWithOpenings)
                    {
                        try { beamsToCut = _frame.GetFrameOpeningElements(_doc); } catch { }
                    }

                    try
                    {
                        // Extensions are zeroed and the document regenerated before any cut, so
                        // the cutters work on beams without extensions.
                        if (GLOBAL_STATE.IsSteelTool())
                        {
                            beams.ForEach(x => x.SetStartExtension(0));
                            beams.ForEach(x => x.SetEndExtension(0));
                            _doc.RegenerateDocument();
                        }
                    }
                    catch { }

                    try
                    {
                        // The cut setting is changed on the block definition before the segment
                        // loop, so every segment cutter below reads
                        // BridgingElementCutsOtherElements. A missing block or any failure is
                        // ignored.
                        CustomConnectionBaseBase block = nm.Settings.Block.Block.Definition;
                        block?.Items.ForEachExt(x => x.JoinItemDefinition.CutSettings.SetForAll(BridgingCutType.BridgingElementCutsOtherElements));
                    }
                    catch { }

                    foreach (HorizontalFrameSegment segment in nm.GetAllSegments())
                    {
                        var segmentBeams = segment.GetAllBeams(_doc);

                        // Segment beams are the connection beams, and the frame-wide list passed
                        // to the constructor is the set of beams they may cut.
                        var customConnectionBeamCutterDoubleCutSettings = new CutOpeningCutterWithExcludedBraces(_frame, nm, nm.Settings.Block.Block,
                            segmentBeams, _allFrameBeamsToCutAgainstNoggings,
                            beamsToCut, false);
                        customConnectionBeamCutterDoubleCutSettings.Cut();
                    }
                }
            }

            return beams;
        }
    }

    public class CutOpeningCutterWithExcludedBraces : CustomConnectionDoubleCutSettingsCutter
    {
        private TotalFrame _frame;
        private NoggingsManager _nm;
        /// <summary>
        /// By default every candidate beam may be cut, and the constructor narrows this only when
        /// bracing must be spared.
        /// </summary>
        private Func<FamilyInstance, bool> _canCutElement = (x) => true;
        public CutOpeningCutterWithExcludedBraces(TotalFrame frame, NoggingsManager nm, CustomConnectionBase customConnection, List<FamilyInstance> customConnectionBeams,
            IEnumerable<FamilyInstance> beamsToCut, List<FamilyInstance> elementsCuttingNoggingsWithVoid = null, bool useUnCut = false)
            : base(customConnection, customConnectionBeams, beamsToCut, elementsCuttingNoggingsWithVoid, useUnCut)
        {
            _nm = nm;
            _frame = frame;
            // With CutBracing off, any element whose stud type counts as bracing is dropped from
            // the targets.
            if (!_nm.Settings.Settings.CutBracing)
            {
                _canCutElement = (x) => !_frame.GetStudTypeOfElement(x).IsAnyKindOfBracing();
            }
        }

        protected override IEnumerable<FamilyInstance> GetBeamsToCut(IEnumerable<FamilyInstance> beamsToCut, FamilyInstance cuttingElement)
        {
            // Filters the base selection for each cutting element instead of replacing it, so the
            // base rules still apply first.
            return base.GetBeamsToCut(beamsToCut, cuttingElement).Where(_canCutElement);
        }
    }

    public class NoggingCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly List<FamilyInstance> _allFrameBeamsToCutAgainstNoggings;
        /// <summary>
        /// A working list that Cut recomputes for each manager from the unchanged full list, so an
        /// exclusion made for one manager never carries over to the next.
        /// </summary>
        private List<FamilyInstance> _allFrameBeamsToCutAgainstNoggingsCurrent;

        public NoggingCutter(TotalFrame frame, Document doc, List<FamilyInstance> allFrameBeamsToCutAgainstNoggings)
        {
            _frame = frame;
            _doc = doc;
            _allFrameBeamsToCutAgainstNoggings = allFrameBeamsToCutAgainstNoggings;
            _allFrameBeamsToCutAgainstNoggingsCurrent = allFrameBeamsToCutAgainstNoggings;
        }

        public List<FamilyInstance> Cut()
        {
            var allCutterBeams = new List<FamilyInstance>();
            var nms = _frame.GetNoggingManagers(true, true, false, false);

            foreach (NoggingsManager nm in nms)
            {
                if (nm.Settings.Settings.StudsType.IsHorizontalNogging())
                {
                    // Horizontal nogging managers do not cut other horizontal noggings. Matching
                    // uses ElementComparer. For example, 10 beams with 3 horizontal noggings among
                    // them leave 7 targets.
                    _allFrameBeamsToCutAgainstNoggingsCurrent = _allFrameBeamsToCutAgainstNoggings.Except(_frame.GetHorizontalNoggingBeams(_doc), new ElementComparer<FamilyInstance>()).ToList();
                }
                else
                {
                    _allFrameBeamsToCutAgainstNoggingsCurrent = _allFrameBeamsToCutAgainstNoggings;
                }
                allCutterBeams.AddRange(CutNoggingBeams(nm));
            }
            return allCutterBeams;
        }

        private List<FamilyInstance> CutNoggingBeams(NoggingsManager nm)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            if (nm != null)
            {
                beams = nm.GetAllBeams(_doc);

                if (beams.Any())
                {
                    // The manager's own beams are removed so that noggings never cut themselves.
                    List<FamilyInstance> beamsToCut = _allFrameBeamsToCutAgainstNoggingsCurrent.Except(beams, new ElementComparer<FamilyInstance>()).ToList();

                    // If either array attaches to the top or bottom plate side, horizontal
                    // noggings are removed from the targets as well.
                    if (nm.Settings.Settings.Array1.AttachToTopBottomPlateSide || nm.Settings.Settings.Array2.AttachToTopBottomPlateSide)
                    {
                        beamsToCut = beamsToCut.Except(_frame.GetHorizontalNoggingBeams(_doc), new ElementComparer<FamilyInstance>()).ToList();
                    }

                    NullifyExtensionsIfSteelTool(beams);

                    List<FamilyInstance> openings = GetOpeningElementsToCutWithVoid(_frame, _doc);

                    // The same AllowSeparateCutsOnEnd value feeds both trailing flags of the
                    // split-beams cutter.
                    bool allowEndExtensions = GLOBAL_SETTINGS.AllowSeparateCutsOnEnd;

                    foreach (HorizontalFrameSegment segment in nm.GetAllSegments())
                    {
                        var segmentBeams = segment.GetAllBeams(_doc);
                        var customConnectionBeamCutterDoubleCutSettings = new CustomConnectionDoubleCutSettingsCutterWithSplitBeams(_frame, _doc, nm.Settings.Block.Block,
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams, segmentBeams,
                            beamsToCut, openings, allowEndExtensions, allowEndExtensions);
                        customConnectionBeamCutterDoubleCutSettings.Cut();
                    }
                }
            }

            return beams;
        }

        public static List<FamilyInstance> GetOpeningElementsToCutWithVoid(TotalFrame frame, Document doc)
        {
            List<FamilyInstance> openings = null;
            // The null-conditional chain yields null when the option is off or any link is
            // missing. Callers such as PlateCutter treat null as having no openings.
            if (frame?.CommonWallFrameInfo?.ToolsSettings?.CutNoggingsWithOpenings == true)
            {
                openings = frame.GetFrameOpeningElements(doc);
            }
            return openings;
        }

        public static void NullifyExtensionsIfSteelTool(List<FamilyInstance> beams)
        {
            // Every failure is swallowed, including a null list, so extension cleanup never stops
            // the cutting that follows.
            try
            {
                if (GLOBAL_STATE.IsSteelTool())
                {
                    beams.ForEach(x => x.SetStartExtension(0));
                    beams.ForEach(x => x.SetEndExtension(0));
                    // Regeneration uses the document of the first beam in the list.
                    DocumentRefreshUtils.RegenerateDocument(beams?.FirstOrDefault()?.Document);
                }
            }
            catch { }

        }
    }
}
