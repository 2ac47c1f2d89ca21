/*
 * Flips picked studs and keeps the flip in the frame data. Each pick is found through
 * DeleteStudService.GetVerticalFrameSegment with split studs accepted. Its framing beams get the
 * FlipThisElement flag, and the Revit instance is rotated at once through FlipRotate.
 * CalculateFlipIfHasSettings lets beam creation invert its 180 degree rotation for flagged beams,
 * and UnflipStudIfFlipped clears the flag and rotates the stud back.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DefaultConfig = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using FramingHost = BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
    public class FlipStudService
    {
        private const string FlipStudSettingKey = "FlipThisElement";

        /// <summary>
        ///     Попросить пользователя выбрать стойку и перевернуть её
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static Result PromtToFlipStuds(UIDocument uiDoc)
        {
            var selectedStudsByFrame = WallStudSelectionManager.GetSelectedStudsWithFramePairs(uiDoc,
                new VerticalJoistOrStudLineSelectionFilter(uiDoc.Document),
                FramingLocalizationUtils.GetString("messageSelectStud"));

            foreach (var data in selectedStudsByFrame)
            foreach (var studsInFrame in data.StudsInFrames)
            {
                var studs = studsInFrame.Item1;
                var selectedFrame = studsInFrame.Item2;
                if (selectedFrame == null)
                    continue;

                foreach (var selectedStud in studs)
                {
                    // persistFrame is false here because the frame is persisted once, after all of
                    // its picks.
                    FlipStud(selectedFrame, selectedStud, data.FrameHost, false);

                    // In short update mode only the element's steel rotation is refreshed instead
                    // of updating the whole frame; a true result from UpdateFrame ends the command
                    // as Cancelled.
                    if (GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                    {
                        selectedStud.RefreshSteelElementRotate();
                        continue;
                    }

                    //Обновляю рамку
                    if (FramingUpdater.GetUpdaterForFrame(data.FrameHost, selectedFrame).UpdateFrame(selectedFrame))
                        return Result.Cancelled;
                }

                selectedFrame.PersistOn(data.FrameHost, selectedFrame.LayerInfo.MainLayer);
            }

            if (selectedStudsByFrame.Any()) return Result.Succeeded;

            return Result.Cancelled;
        }

        /// <summary>
        /// Returns false when frame is null or the pick matches no vertical segment; otherwise it
        /// flags, rotates, optionally persists and returns true. Split stud pieces are pinned after
        /// the rotation.
        /// </summary>
        public static bool FlipStud(TotalFrame frame, FamilyInstance selectedStud, FramingHost frameHost, bool persistFrame=true)
        {
            if (frame != null)
            {
                var gotIt = DeleteStudService.GetVerticalFrameSegment(frame, selectedStud, out var isSimpleMoveAndPin, true);

                if (gotIt != null)
                {
                    var fb = gotIt.ProfileCurve.FramingBeamsMngr.Find(selectedStud.UniqueId);

                    // Same rule as deletion: only the matching beam is flagged, or every beam of
                    // the profile curve when none matches by UniqueId.
                    if (fb != null)
                        fb.SetSetting(FlipStudSettingKey, true);
                    else
                        gotIt.ProfileCurve.FramingBeamsMngr.FramingBeams.ForEach(x => x.SetSetting(FlipStudSettingKey, true));

                    FlipRotate(frame.GetCreateBeamData(), selectedStud);

                    if (persistFrame)
                    {
                        frame.PersistOn(frameHost, frame.LayerInfo.MainLayer);
                    }

                    if (isSimpleMoveAndPin) selectedStud.Pinned = true;

                    return true;
                }
            }


            return false;
        }


        //Клонировал для FBS
        private static void FlipRotate(TotalFrame.CreateBeamSettings settings, FamilyInstance selectedStud, bool unFlip=false)
        {
            // The direction passed depends on RotateFacingLeftToRight, and unflipping passes the
            // opposite one. With it true, flipping uses the negated facing orientation and
            // unflipping uses the facing orientation itself.
            if (unFlip == false)
            {
                if (settings.RotateFacingLeftToRight)
                    DefaultConfig.CommonTypeInfoBase.RotateBeam(selectedStud, selectedStud.FacingOrientation.Negate(),
                        settings);
                else
                    DefaultConfig.CommonTypeInfoBase.RotateBeam(selectedStud, selectedStud.FacingOrientation, settings);
            }
            else
            {
                if (settings.RotateFacingLeftToRight)
                    DefaultConfig.CommonTypeInfoBase.RotateBeam(selectedStud, selectedStud.FacingOrientation, settings);
                else
                    DefaultConfig.CommonTypeInfoBase.RotateBeam(selectedStud, selectedStud.FacingOrientation.Negate(), settings);
            }
        }

        //Клонировал для FBS
        public static bool CalculateFlipIfHasSettings(FramingBeam fb, bool originalRotate180)
        {
            // The flag inverts the stored rotation: with originalRotate180 true, a flagged beam
            // gets false and an unflagged beam keeps true.
            if (fb != null && fb.GetBoolSetting(FlipStudSettingKey))
                return !originalRotate180;

            return originalRotate180;
        }
        
        //Клонировал для FBS
        public static bool UnflipStudIfFlipped(FamilyInstance stud, TotalFrame frame)
        {
            var gotIt = DeleteStudService.GetVerticalFrameSegment(frame, stud, true);

            if (gotIt != null)
            {
                // Checks only that the key exists, not its value; it then removes the key from
                // every beam of the segment and rotates the instance back.
                if (gotIt.ProfileCurve.FramingBeamsMngr.FramingBeams.Any(x => x.HasSetting(FlipStudSettingKey)))
                {
                    gotIt.ProfileCurve.FramingBeamsMngr.FramingBeams.ForEach(x => x.RemoveSetting(FlipStudSettingKey));
                    FlipRotate(frame.GetCreateBeamData(), stud, true);
                    return true;
                }
            }


            return false;
        }
    }
}
