/*
 * Rebuilds the beams of one additional vertical segment from its group's block definition. Update
 * hands the block's total beam count to a helper first, because CreateUpdate indexes the segment's
 * FramingBeams list by item position. It then finds a zero point from the lock-to-element settings
 * and asks a CustomJoinAnalyzer for the placed items. Each item goes to CreateUpdate with its
 * running index. CreateUpdate moves the existing beam in that slot, creates a new one, or clears
 * the slot when the line crosses an opening; a locked beam is left untouched. The static
 * ShortUpdate refreshes marks and formula parameters for every beam of one group.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud
{
    public class AdditionalStudBlockUpdater : VerticalBlockBase
    {
        readonly Document _doc;
        readonly TotalFrame _frame;
        readonly Framing.FramingServices.FramingHost _frameHost;
        readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;
        readonly Level _level;
        private readonly FramingUpdater _updater;
        readonly FramePolygon _framePolygon;
        readonly double _currentLayerWidth;
        readonly List<OrientedXYZBox> _openingBoxes;
        private readonly List<OrientedBoundingBoxFromElements> _openingBoxesFromElements;

        public AdditionalStudBlockUpdater(
            WallFramingManager frameManager,
            FramePolygon framePolygon,
            List<OrientedXYZBox> openingBoxes,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements) : base(frameManager, framePolygon)
        {
            _frame = _frameManager.Frame;
            _frameHost = _frameManager.FrameHost;
            _doc = _frameHost.Document;
            _level = _frameManager.FrameHostLevel;

            // Layer width is read once here and handed to the join analyzer on each Update call.
            _currentLayerWidth = _frame.GetCurrentLayerWidth();

            // Frame vectors give the left-to-right direction and normal used to lay items out from
            // the zero point.
            _fv = _frame.CommonWallFrameInfo.FrameV;

            _openingBoxes = openingBoxes;
            _openingBoxesFromElements = openingBoxesFromElements;
        }

        /// <summary>
        /// Returns true when at least one item was placed or found locked. Returns false when no
        /// zero point exists or every item crossed an opening, and the group updater then queues
        /// the segment for removal. Exceptions are swallowed and return whatever was gathered so
        /// far.
        /// </summary>
        public bool Update(AdditionalVerticalCreateData currentSegment, AdditionalVerticalCreateData mainGroupSegment, bool isFullUpdate = true)
        {
            var anythingWasDoing = false;
            try
            {
                currentSegment.InitAndSetCurve(null);

                // The count comes from the main segment's block, so every member of the group gets
                // the same number of beam slots as the main one.
                UtilsWallPlus.RemoveAddSegmentFramingBeams(
                    currentSegment.CreatedSegment,
                    mainGroupSegment.Settings.Block.Definition.GetTotalBeamCount(),
                    _doc);

                // Both the current and main lock settings are used, but the main segment supplies
                // the reference; a null point aborts with false.
                var zero = GetZeroPoint(
                    mainGroupSegment,
                    currentSegment.Settings.LockToElementSettings, 
                    mainGroupSegment.Settings.LockToElementSettings);
                if (zero == null) return false;

                double useAdditionalTranslation = 0;

                var itemNumberInG = 0;

                var analyzer = new CustomJoinAnalyzer(mainGroupSegment.Settings.Block, _currentLayerWidth, _doc);

                // The normal is passed for both trailing vector arguments, and the extra
                // translation is always zero here.
                var analyzedItems = analyzer.AnalyzeT(
                    zero, _fv.LeftToRight, _fv.Normal, _fv.Normal, useAdditionalTranslation);

                foreach (var item in analyzedItems)
                {
                    // The running index ties each analyzed item to a fixed beam slot, e.g. the
                    // third item always writes FramingBeams[2].
                    var wdff = CreateUpdate(item, currentSegment.CreatedSegment, itemNumberInG, zero);
                    // A single success is enough to keep the segment alive.
                    anythingWasDoing |= wdff;

                    itemNumberInG++;
                }

                // Runs after all items, whatever their individual results.
                CustomJoinUpdaterUtils.SetBuildInPlaceParameter(currentSegment.CreatedSegment, _doc, mainGroupSegment.Settings.Block);
            }
            catch
            {
                // ignored
            }

            return anythingWasDoing;
        }

        /// <returns>True if created, false if not</returns>
        public bool CreateUpdate(CustomJoinItemAnalyzed item, FrameSegment segment, int index, XYZ zero)
        {
            var toRet = false;

            try
            {
                // The X-axis offset moves the insertion point before the line is built. The Y-axis
                // offset is applied afterwards to the finished line, and only when it is non-zero.
                var translated = zero.Add(item.TranslationFromZeroXAxis);
                VerticalFrameSegment orientation;
                var insertLine = GetInsertLine(translated, out orientation, item.Symbol.Symbol);
                if (insertLine == null) return false;
                if (!item.TranslationFromXAxisToYAxis.IsZeroLength())
                    insertLine = insertLine.CreateTransformed(Transform.CreateTranslation(item.TranslationFromXAxisToYAxis)) as Line;


                // The slot may hold no beam yet, in which case newI is null and a new beam is
                // created below.
                var newI = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[index].GetBeam(_doc) as FamilyInstance;
                // A locked beam is neither moved nor removed but still counts as success.
                if (!BeamCreator.IsBeamLocked(newI))
                {
                    if (DoesNotCrossOpening(item, ref insertLine))
                    {
                        toRet = true;
                        // Joins are disallowed only when the nullable setting is present and true.
                        var disallowJoins = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.HasValue
                                            && _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;

                        if (newI != null)
                            UtilsWallPlus.AssignLocationCurve(newI, insertLine, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr, disallowJoins);
                        else
                        {
                            newI = BeamCreator.CreateBeam(
                                _frame.GetCreateBeamData(),
                                _frameHost.UniqueId,
                                _doc,
                                item.Symbol.Symbol,
                                _level,
                                insertLine,
                                disallowJoins,
                                false);

                            // The new beam replaces the slot's wrapper so the next update finds it
                            // at the same index.
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[index] =
                                new FramingBeam(newI);
                        }
                        // Parameters are set after the location, for both moved and newly created
                        // beams.
                        UpdateParameters(newI, item, orientation, segment.ProfileCurve.FramingBeamsMngr.FramingBeams[index]);
                    }
                    else
                    {
                        // A crossing line clears the slot and leaves the result false for this
                        // item.
                        segment.ProfileCurve.FramingBeamsMngr.FramingBeams[index].RemoveAll(_doc);
                    }
                }
                else toRet = true;
            }
            catch
            {
                // ignored
            }

            return toRet;
        }

        /// <summary>
        /// Gathers every beam of every member sharing the group id, then runs the short refresh on
        /// them.
        /// </summary>
        public static void ShortUpdate(WallFramingManager frameManager, string groupUid)
        {
            var all = frameManager.Frame.AdditionalElementsManager.Vertical
                      .FindAll(x => x.GroupUid == groupUid);

            var beams = all
                        //Select all beams of current group
                        .SelectMany(x => x.CreatedSegment.GetAllBeams(frameManager.FrameHost.Document))
                        .ToList();

            ShortUpdate(frameManager, beams, all);
        }

        private static void ShortUpdate(WallFramingManager frameManager, List<FamilyInstance> beams, List<AdditionalVerticalCreateData> additionalStuds)
        {
            // Marks are set for the group's data before formulas are recalculated on its beams.
            Framing.FramingServices.Mark.FrameMarker
                .GetFrameMarker(frameManager.Frame, frameManager.FrameHost)
                .SetAdditionalStudFramingMark(additionalStuds);
            
            BeamAutoParameterFiller.AutoCalculateFormulasIfNeeded(
                beams,
                frameManager.Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                frameManager.Frame,
                frameManager.FrameHost.Document);
        }

        /// <summary>
        /// Both checks must report no intersection; the second runs only when the plain box check
        /// passes. insertLine is passed by ref, so the line used for placement is whatever the
        /// element-box check leaves in it.
        /// </summary>
        private bool DoesNotCrossOpening(
            CustomJoinItemAnalyzed item,
            ref Line insertLine)
        {
            return
                OrientedXyzBoxUtils.IsLineIntersectingBoxes((Curve)insertLine, _openingBoxes, true) == false &&
                OrientedBoundingBoxFromElements.IsIntersectingAndCantFix(
                    _frameManager.Frame.Get180(),
                    ref insertLine,
                    _openingBoxesFromElements,
                    item.Symbol.Symbol,
                    ElementIntersectsBoundingBoxResolveType.Delete,
                    deSplit: false, useCurveLine:false) == false;
        }
    }
}
