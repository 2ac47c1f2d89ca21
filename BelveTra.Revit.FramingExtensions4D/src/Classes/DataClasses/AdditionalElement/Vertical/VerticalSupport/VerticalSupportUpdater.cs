/*
 * Places the members of a support stud. A utility finds the stud's insert line, and a joint
 * analyzer lays out the main group stud's block from the line's start. Each resulting item moves a
 * copy of the line to where an existing member is placed again or a new member is created in the
 * segment's slot. ShortUpdate only recomputes the formula parameters of every stud in a group,
 * without moving anything. Both read the frame and its host from the WallFramingManager they are
 * given.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport
{
    /// <summary>
    /// Creates or updates the members of a support stud: the main stud's block is laid out along
    /// the wall from the stud's line (VerticalSupportUtility), one member per block item.
    /// </summary>
    public class VerticalSupportUpdater
    {
        private readonly WallFramingManager _frameManager;

        public VerticalSupportUpdater(WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            _frameManager = frameManager;
        }

        /// <summary>
        /// False when the stud has no place (nothing to support or no frame below); the caller
        /// then drops it. Locked members stay as they are.
        /// </summary>
        public bool CreateUpdateSupportStud(AdditionalVerticalAdditionalStudCreateData segment, AdditionalVerticalAdditionalStudCreateData mainGroupSegment)
        {
            try
            {
                Document doc = _frameManager.FrameHost.Document;
                TotalFrame frame = _frameManager.Frame;
                var fv = frame.CommonWallFrameInfo.FrameV;

                Line line = new VerticalSupportUtility(segment, _frameManager).GetVerticalSupportStudInsertLine();
                if (line == null)
                    return false;

                segment.InitAndSetCurve(line);
                // The block comes from the main group segment, so all studs of a group share one
                // block layout.
                var block = mainGroupSegment.Settings.Block;
                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.CreatedSegment, block.Definition.GetTotalBeamCount(), doc);

                var items = new CustomJoinAnalyzer(block, frame.GetCurrentLayerWidth(), doc)
                    .AnalyzeT(line.GetEndPoint(0), fv.LeftToRight, fv.Normal, fv.Normal, 0);
                var beamsManager = segment.CreatedSegment.ProfileCurve.FramingBeamsMngr;
                bool disallowJoins = frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins == true;

                // Items and slots are paired by index, and the loop stops at the shorter list:
                // items beyond the slot count get no member, and surplus slots are left as they
                // are.
                for (int i = 0; i < items.Count && i < beamsManager.FramingBeams.Count; i++)
                {
                    var item = items[i];
                    // Each member's line is the stud line moved by the sum of the item's two
                    // translations; translations (0.1,0,0) and (0,0.05,0) shift it by
                    // (0.1,0.05,0).
                    var insertLine = line.CreateTransformed(Transform.CreateTranslation(item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis)) as Line;
                    var beam = beamsManager.FramingBeams[i].GetBeam(doc) as FamilyInstance;
                    if (BeamCreator.IsBeamLocked(beam))
                        continue;

                    if (beam != null)
                    {
                        beam.AssignLocationCurve(insertLine, item.Symbol.Symbol, beamsManager, disallowJoins);
                    }
                    else
                    {
                        beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), _frameManager.FrameHost.UniqueId, doc, item.Symbol.Symbol,
                            _frameManager.FrameHostLevel, insertLine, disallowJoins, false);
                        // The new member is stored in slot i, so the next update places it again
                        // instead of creating another.
                        beamsManager.FramingBeams[i] = new FramingBeam(beam);
                    }
                }
                // True whenever the analyzer gave items, even if every member was locked; false
                // only when it gave none.
                return items.Any();
            }
            catch
            {
                // Any exception ends in false, like a stud with no place, and members placed
                // before the exception remain.
                return false;
            }
        }

        /// <summary>
        /// Marks and formula parameters of the group's members, without placing them again.
        /// </summary>
        public static void ShortUpdate(WallFramingManager frameManager, string groupUid)
        {
            // Takes every support stud of the group, main and grouped alike; a stud without a
            // created segment adds nothing.
            var beams = frameManager.Frame.AdditionalElementsManager.VerticalSupportStuds
                .FindAll(x => x.GroupUid == groupUid)
                .SelectMany(x => x.CreatedSegment?.GetAllBeams(frameManager.FrameHost.Document) ?? new List<FamilyInstance>())
                .ToList();

            BeamAutoParameterFiller.AutoCalculateFormulasIfNeeded(beams,
                frameManager.Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), frameManager.Frame, frameManager.FrameHost.Document);
        }
    }
}
