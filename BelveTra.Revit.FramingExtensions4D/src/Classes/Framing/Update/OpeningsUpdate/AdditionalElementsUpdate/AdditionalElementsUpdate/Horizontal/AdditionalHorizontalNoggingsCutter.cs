/*
 * Cuts the beams of horizontal additional noggings against the frame beams running along the
 * frame's bottom-to-top direction and against opening elements that need void cuts. The full Cut
 * collects both lists once and cuts every horizontal entry with them; the single-segment overload
 * collects them again unless told to reuse the ones already stored. Each segment is cut on its
 * own, with the connection block of its group's main entry, by a
 * CustomConnectionDoubleCutSettingsCutterWithSplitBeams.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.FrameCutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.OpeningsUpdate.AdditionalElementsUpdate.AdditionalElementsUpdate.Horizontal
{
    public class AdditionalHorizontalNoggingsCutter
    {
        #region private

        private readonly TotalFrame _frame;
        private readonly Document _doc;

        /// <summary>
        /// Cached between calls: filled by either Cut overload and reused when initBeams is false.
        /// </summary>
        private List<FamilyInstance> _toCutAgainst;
        private List<FamilyInstance> _openingElementsToCuttingWithVoid;

        #endregion

        public AdditionalHorizontalNoggingsCutter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        #region public

        /// <summary>
        /// Does nothing when the frame has no horizontal additional entries; any exception is
        /// caught and ignored.
        /// </summary>
        public void Cut()
        {
            try
            {
                if (_frame.AdditionalElementsManager?.Horizontal?.Any() == true)
                {
                    _toCutAgainst = GetBeamsToCutAgainst(_frame, _doc);
                    _openingElementsToCuttingWithVoid =
                        NoggingCutter.GetOpeningElementsToCutWithVoid(_frame, _doc);

                    // Passing false reuses the lists collected just above instead of querying the
                    // document again for every segment.
                    foreach (AdditionalElementCreateData currentSegment in
                        _frame.AdditionalElementsManager.GetAllHorizontal())
                        Cut(currentSegment, false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With initBeams false the lists must already be filled by an earlier call; otherwise no
        /// cut is made, as the error is caught inside the cutting method.
        /// </summary>
        public void Cut(AdditionalElementCreateData currentSegment, bool initBeams = true)
        {
            if (initBeams)
            {
                _toCutAgainst = GetBeamsToCutAgainst(_frame, _doc);
                _openingElementsToCuttingWithVoid =
                    NoggingCutter.GetOpeningElementsToCutWithVoid(_frame, _doc);
            }

            CutHorizontalAdditionalNoggings(currentSegment, _toCutAgainst);
        }

        #endregion

        #region private

        /// <summary>
        /// NOTE THIS ONE CUTS EACH ADDITIONAL NOGGING SEPARATELY
        /// WITHOUT JOINING IT INTO THE FULLY CUT-UP GROUP.
        /// </summary>
        /// <param name="currentSegment"></param>
        /// <param name="allFrameBeamsToCutAgainstNoggings"></param>
        private void CutHorizontalAdditionalNoggings
            (AdditionalElementCreateData currentSegment, List<FamilyInstance> allFrameBeamsToCutAgainstNoggings)
        {
            try
            {
                // Cut horizontal nogging segment against supports and stud structure...
                List<FamilyInstance> segmentBeamInstances = currentSegment?.GetAllBeams(_doc, false);

                // A null segment or one without beams is skipped.
                if (segmentBeamInstances?.Any() == true)
                {
                    List<FamilyInstance> cutAgainstTemp = allFrameBeamsToCutAgainstNoggings.Except
                        (segmentBeamInstances, new ElementComparer<FamilyInstance>()).ToList();

                    NoggingCutter.NullifyExtensionsIfSteelTool(segmentBeamInstances);

                    // Every entry of a group uses the main entry's connection block, so copies are
                    // cut the same way as the main entry.
                    CustomConnectionBase connectionBlock = GetCustomConnectionBlock(currentSegment);

                    // The same global setting is passed for both of the cutter's last two flags.
                    bool cutPlumbShortBays = GLOBAL_SETTINGS.AllowSeparateCutsOnEnd;

                    CustomConnectionDoubleCutSettingsCutterWithSplitBeams custCutter =
                        new CustomConnectionDoubleCutSettingsCutterWithSplitBeams
                        (_frame,
                            _doc,
                            connectionBlock,
                            currentSegment.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams,
                            segmentBeamInstances,
                            allFrameBeamsToCutAgainstNoggings,
                            _openingElementsToCuttingWithVoid,
                            cutPlumbShortBays, cutPlumbShortBays);

                    custCutter.Cut();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the block from the group's main entry; for an entry without a group the lookup
        /// returns the entry itself, so its own block is used.
        /// </summary>
        private CustomConnectionBase GetCustomConnectionBlock(AdditionalElementCreateData currentSegment)
        {
            AdditionalElementCreateData mainGroupSegment =
                AdditionalHorizontalGroupUpdater.GetMainGroupElementAdditionHorizontal(currentSegment, _frame);

            if (mainGroupSegment != null)
                return mainGroupSegment.NoggingSettings.Block.Block;

            return currentSegment.NoggingSettings.Block.Block;
        }

        /// <summary>
        /// Keeps frame beams whose location-curve direction matches the frame's bottom-to-top
        /// vector in either sense, that is members running up the wall; returns null when frame or
        /// its beam list is null.
        /// </summary>
        private static List<FamilyInstance> GetBeamsToCutAgainst(
            TotalFrame frame, Document doc)
        {
            return frame?.GetAllFrameBeams(doc, true, false)?.
                FindAll(x => x.GetVectorOfElementLocationCurve().
                    IsVectorsEqualAnySide(frame.CommonWallFrameInfo.FrameV.BottomToTop));
        }

        #endregion
    }
}
