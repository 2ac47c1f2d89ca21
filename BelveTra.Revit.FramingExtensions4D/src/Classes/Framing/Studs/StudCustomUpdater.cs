/*
 * Places the members of one vertical segment from the analysed items of a custom block. Each item
 * i uses framing-beam slot i of the segment's profile curve. For each slot, the segment center
 * line is shifted by the item's offsets and cut between the plates. It is then checked, and the
 * slot's beam is moved onto it, created on it, or removed. The stud updater supplies the geometry,
 * placement checks and beam creation. The protected virtual hooks let subclasses change which
 * items are placed, how the line is cut, what is allowed and how parameters are set.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    /// <summary>
    /// Updates the members of one vertical segment from a block: one member slot per block item,
    /// existing members are moved onto their new lines, missing ones created, and members whose
    /// line is not allowed are removed. The placement rules come from the stud updater and can be
    /// changed by subclasses.
    /// </summary>
    public class StudCustomUpdater
    {
        private readonly StudsUpdaterCustom _updater;
        private readonly WallFramingManager _manager;
        private readonly CustomConnectionBase _customBlock;

        public StudCustomUpdater(StudsUpdaterCustom updater, WallFramingManager frameManager, CustomConnectionBase block)
        {
            _updater = updater;
            _manager = frameManager;
            _customBlock = block;
        }

        public void UpdateVertical(VerticalFrameSegment segment)
        {
            var doc = _manager.FrameHost.Document;
            // The document is read before this check, so the manager must already have a frame
            // host.
            if (segment?.ProfileCurve == null || _customBlock == null) return;
            // Any exception ends the update silently, and the slots after the failing one are left
            // as they were.
            try
            {
                var items = GetItemsToPlace(doc);
                // Makes the slot list match the item count, so the index i used below is valid for
                // every item.
                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, doc);
                var centerLine = _updater.GetSegmentCenterLine(segment);
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var framingBeam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
                    // A slot whose beam carries a delete setting is handled by that service, and
                    // its item is skipped.
                    if (DeleteStudService.DeleteStudIfHasDeleteSetting(framingBeam, doc, segment.ProfileCurve)) continue;
                    var beam = framingBeam.GetBeam(doc) as FamilyInstance;
                    // Locked beams keep their current line and parameters.
                    if (BeamCreator.IsBeamLocked(beam)) continue;

                    // The first offset moves the center line away from the zero X axis before it
                    // is cut, so the cut finds the plates at the shifted position.
                    IInsertLineData line = new StudInsertLineData(centerLine).Transform(Transform.CreateTranslation(item.TranslationFromZeroXAxis));
                    var insertLine = GetInsertLine(segment, line, out ProfileSegment top, out ProfileSegment bottom);
                    // When no line fits between the plates, every beam of this slot is removed.
                    if (insertLine?.InsertLine == null)
                    {
                        framingBeam.RemoveAll(doc);
                        continue;
                    }
                    // The Y offset is applied after the cut and the line is then recomputed
                    // against the same plates. After that, any move setting of the slot is applied
                    // along the frame's left-to-right direction.
                    insertLine = insertLine.Transform(Transform.CreateTranslation(item.TranslationFromXAxisToYAxis));
                    insertLine.InsertLine = _updater.ReCalculateYTranslatedLine(insertLine.InsertLine, item.TranslationFromXAxisToYAxis, bottom, top);
                    insertLine.InsertLine = MoveStudService.MoveStudLineIfHasSettings(insertLine.InsertLine, framingBeam, _manager.Frame.CommonWallFrameInfo.FrameV.LeftToRight);

                    // The placement check may change the line through ref. The cut-length check
                    // then sees the changed line.
                    if (IsAllowedToPlace(ref insertLine, item.Symbol.Symbol) && _updater.IsCutLengthValid(segment, insertLine.InsertLine))
                    {
                        if (beam != null)
                        {
                            UtilsWallPlus.AssignLocationCurve(beam, insertLine.InsertLine, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr,
                                _manager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
                        }
                        else
                        {
                            // The new beam replaces slot i so later steps and updates find it. If
                            // creation returns null, the old slot stays.
                            beam = _updater.CreateBeam(item, insertLine.InsertLine);
                            if (beam != null)
                                segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                        }
                        // Parameters are updated with the slot as it is after any replacement.
                        UpdateParameters(beam, item, segment, top, bottom, segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i]);
                    }
                    else
                    {
                        // A line that fails either check removes the slot's beams, including an
                        // existing beam.
                        framingBeam.RemoveAll(doc);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        protected virtual List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
        {
            return _updater.GetItemsToPlace(doc);
        }

        /// <summary>
        /// The stud's line cut between the plates; the out segments are the top and the bottom
        /// plate it joins.
        /// </summary>
        protected virtual IInsertLineData GetInsertLine(VerticalFrameSegment verticalSegment, IInsertLineData line,
            out ProfileSegment joinsToTopSegment, out ProfileSegment joinsToBottomSegment)
        {
            // The updater returns bottom before top, the reverse of this method's out parameters.
            // This call maps them back.
            var insertLine = _updater.GetInsertLine(verticalSegment, line.InsertLine, out joinsToBottomSegment, out joinsToTopSegment);
            // The cut line keeps the move-on-intersection flag of the input line.
            return insertLine == null ? null : new StudInsertLineData(insertLine, line.ElementIsMovedWhenIntersectsWithOtherElement);
        }

        protected virtual bool IsAllowedToPlace(ref IInsertLineData insertLine, FamilySymbol fs)
        {
            // The line is copied to a local variable so it can be passed by ref. The result is
            // then written back, so the caller's data sees any change.
            var line = insertLine.InsertLine;
            var allowed = _updater.IsAllowedToPlace(ref line, fs);
            insertLine.InsertLine = line;
            return allowed;
        }

        protected virtual void UpdateParameters(FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment segment,
            ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment, FramingBeam fb)
        {
            // The shared stud parameter update is always called with false as its final flag here.
            StudCreatorUpdaterBase.UpdateParameters(_manager, beam, item, segment, joinsToTopSegment, joinsToBottomSegment, fb, false);
        }
    }
}
