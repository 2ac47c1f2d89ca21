/*
 * Lets the user pick copied frame elements and registers each one with the frame that owns the
 * beam it was copied from. A selection filter plus CopiedElementBelongsToFrame limit the pick to
 * such elements; then each frame is persisted and, unless short updates are enabled, fully
 * updated. In short-update mode a message reports the count instead.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
    public class AddCopiedElementService
    {
        /// <summary>
        /// Returns Cancelled when nothing is selected or when a frame update asks to cancel; frames
        /// handled before that stay persisted and updated.
        /// </summary>
        public static Autodesk.Revit.UI.Result PromtToAddCopiedElement(UIDocument uiDoc)
        {
            var studsWithFramePairs = WallStudSelectionManager.GetSelectedStudsWithFramePairs(
                uiDoc,
                new CopiedFrameElementFilter(),
                Localization.GetString("globalMessageSelectCopiedElement"), CopiedElementBelongsToFrame, false, true);

            if (studsWithFramePairs.Any())
            {
                int count = 0;
                foreach (var studsWithFramePair in studsWithFramePairs)
                {
                    foreach (var studsWithFrame in studsWithFramePair.StudsInFrames)
                    {
                        var frame = studsWithFrame.Item2;
                        if (frame != null)
                        {
                            foreach (FamilyInstance copiedFrameElement in studsWithFrame.Item1)
                            {
                                AddCopiedElement(frame, copiedFrameElement);
                                // Counted even when AddCopiedElement finds no owning segment and
                                // skips the element.
                                count++;
                            }

                            // Persisted after all its copied elements are added, so the stored
                            // frame includes them.
                            frame.PersistOn(studsWithFramePair.FrameHost, frame.LayerInfo.MainLayer);
                            if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                            {
                                bool cancelOperation = FramingUpdater.GetUpdaterForFrame(studsWithFramePair.FrameHost, frame)
                                    .UpdateFrame(frame, true, null, false, null, false);
                                if (cancelOperation)
                                {
                                    return Autodesk.Revit.UI.Result.Cancelled;
                                }
                            }
                        }
                    }
                }

                if (GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                {
                    BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(string.Format(FramingLocalizationUtils.GetString("messageCopiedElementsAddedToFrame", ""), count),
                        MessageBoxIcon.Information, true, false);
                }

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            else
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }
        }
        /// <summary>
        /// The copy still carries the source beam's StudUid, so the owning segment must be looked
        /// up before the uid is rewritten to the copy's own UniqueId and persisted on it; with no
        /// owning segment nothing changes.
        /// </summary>
        static void AddCopiedElement(TotalFrame frame, FamilyInstance copiedFrameElement)
        {
            StudInfo studInfo = StudInfo.GetStudInfoFromElement(copiedFrameElement);

            if (frame.FindAnySegmentByBeamUid(studInfo.StudUid, out StudType type) != null)
            {
                frame.ExternalAdditionalFrameElements.CopiedFrameElements.Add(copiedFrameElement, type);
                studInfo.StudUid = copiedFrameElement.UniqueId;
                studInfo.PersistOn(copiedFrameElement);
            }
        }

        /// <summary>
        /// Any exception, such as missing stud info, yields false.
        /// </summary>
        public static bool CopiedElementBelongsToFrame(TotalFrame frame, Element element)
        {
            try
            {
                return frame.FindAnySegmentByBeamUid(StudInfo.GetStudInfoFromElement(element).StudUid, out StudType _) != null;
            }
            catch { }
            return false;
        }
    }
}
