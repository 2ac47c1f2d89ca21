/*
 * Deletes framing members that the user picks in Revit and records the deletion in the frame's own
 * data. The selection returns picks grouped by host and frame. Each pick is first tried as an
 * added external stud or an added vertical stud, which are removed through their own data.
 * Otherwise the matching profile curve's beams get the DeleteThisElement flag and the Revit
 * element is deleted. Each frame is then updated unless short update is on, and persisted after
 * all its picks.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
    /// <summary>
    ///     Сервис по удалению стоек.
    /// </summary>
    public class DeleteStudService
    {
        /// <summary>
        /// Setting key stored on FramingBeam settings: DeleteStudIfHasDeleteSetting reads it to
        /// remove beams, and TransferDeleteStudSettings copies it to another beam.
        /// </summary>
        public const string DeletedStudSettingKey = "DeleteThisElement";


        /// <summary>
        ///     Попросить пользователя выбрать стойку и удалить её
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static Result PromtToDeleteStuds(UIDocument uiDoc)
        {
            // Only vertical studs or joists can be picked, and the result groups the picks by
            // frame host and by frame.
            var selectedStudsByFrame = WallStudSelectionManager.GetSelectedStudsWithFramePairs(uiDoc,
                new OnlyVerticalStudOrJoistSelectionFilter(),
                FramingLocalizationUtils.GetString("messageSelectStud"));

            return DeleteElements(uiDoc, selectedStudsByFrame);
        }


        /// <summary>
        /// Uses the same deletion path as studs, but the picks are plates and noggings accepted by
        /// the filter in PromptToGetFrameElement.
        /// </summary>
        public static Result PromtToDeletePlatesAndBnb(UIDocument uiDoc)
        {
            var selectedStudsByFrame = PromptToGetFrameElement(uiDoc);

            return DeleteElements(uiDoc, selectedStudsByFrame);
        }


        /// <summary>
        /// Returns Succeeded when the selection list has any entry, even if no pick was deleted.
        /// Returns Cancelled when the list is empty or when a frame update returns true; that ends
        /// the loop without persisting the current frame or handling later ones.
        /// </summary>
        private static Result DeleteElements(UIDocument uiDoc,
            List<WallStudSelectionManager.FrameHostAndStudsWithFrame> selectedStudsByFrame)
        {
            foreach (var data in selectedStudsByFrame)
            foreach (var studsInFrame in data.StudsInFrames)
            {
                var studs = studsInFrame.Item1;
                var selectedFrame = studsInFrame.Item2;
                // Picks that could not be matched to a frame are skipped, and nothing is persisted
                // for them.
                if (selectedFrame == null)
                    continue;

                // Special cases are tried first; when they handle the pick, the generic
                // flag-and-delete steps below are skipped for it.
                foreach (var selectedStud in studs)
                {
                    //Получил сегмент в котором находится выбранная стойка
                    //Это могут быть: Вертикальные стойки, стойки перемычек, раскоски, dwall стойки, полукрипллы
                    if (SecialCasesDeleteElement(uiDoc, selectedFrame, selectedStud)) continue;


                    

                    var vFrameSegment = SegmentsInFameExtensions.FindAnySegmentByBeamUid(selectedFrame,
                        selectedStud.UniqueId);

                    if (vFrameSegment == null)
                        continue;

                    // If the picked element's UniqueId matches one framing beam, only that beam is
                    // flagged; otherwise every beam of the profile curve is flagged, so the whole
                    // segment counts as deleted.
                    var fb = vFrameSegment.ProfileCurve.FramingBeamsMngr.Find(selectedStud.UniqueId);

                    if (fb != null)
                        fb.SetSetting(DeletedStudSettingKey, true);
                    else
                        vFrameSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.ForEach(x =>
                            x.SetSetting(DeletedStudSettingKey, true));

                    // The flag is set before the element is deleted, so the frame data still
                    // records the removal once the element is gone.
                    uiDoc.Document.DeleteElement(selectedStud);

                    // With the short update setting on, the full frame update is skipped; the flag
                    // and the deletion are already done, and the frame is still persisted below.
                    if (GLOBAL_SETTINGS.UseShortUpdateWerePossible) continue;

                    //Обновляю рамку
                    if (FramingUpdater.GetUpdaterForFrame(data.FrameHost, selectedFrame).UpdateFrame(selectedFrame))
                        return Result.Cancelled;
                }

                // Persisted once per frame, after all of its picks, on the frame's main layer.
                selectedFrame.PersistOn(data.FrameHost, selectedFrame.LayerInfo.MainLayer);
            }

            if (selectedStudsByFrame.Any()) return Result.Succeeded;

            return Result.Cancelled;
        }


        /// <summary>
        /// Returns true when the pick is an added external free stud or a member of an added
        /// vertical stud group and has been removed through that data; false sends it to the
        /// generic path.
        /// </summary>
        private static bool SecialCasesDeleteElement(UIDocument uiDoc, TotalFrame selectedFrame,
            FamilyInstance selectedStud)
        {
            var addedExtStud = selectedFrame.SearchAddedExternalFreeStud(selectedStud.UniqueId,
                selectedFrame.ExternalAdditionalFrameElements?.CopiedFrameElements);

            if (addedExtStud != null)
            {
                // The stud is dropped from the copied element list before its beams are removed,
                // so the frame no longer carries it; a null element container is skipped.
                selectedFrame.ExternalAdditionalFrameElements?.CopiedFrameElements.Remove(selectedStud);
                addedExtStud.ProfileCurve.RemoveAllBeams(uiDoc.Document);
                return true;
            }

            var addedVerticalStudCreateData =
                selectedFrame.SearchAdditionalVerticalStudCreateData(selectedStud.UniqueId);

            if (addedVerticalStudCreateData != null)
            {
                // The whole group is deleted, not only the picked member. The group's main entry
                // gets DeleteGroup, all vertical entries sharing its GroupUid are collected, and
                // the updater deletes the group when that flag asks for it.
                var mainAddedVerticalStudCreateData =
                    AdditionalElementManager.GetMainGroupElementAdditionalStud(selectedFrame,
                        addedVerticalStudCreateData);

                mainAddedVerticalStudCreateData.DeleteGroup = true;

                var list = selectedFrame.AdditionalElementsManager?.Vertical?.FindAll(x =>
                    x.GroupUid == mainAddedVerticalStudCreateData.GroupUid);

                var groupPair = new MyGrouping<string, AdditionalVerticalCreateData>(addedVerticalStudCreateData.GroupUid,
                    list);

                DataClasses.AdditionalElement.Vertical.AdditionalStud.AdditionalStudUpdater.DeleteAdditionalVerticalGroupIfDeleteNeeded(selectedFrame,
                    groupPair, uiDoc.Document);

                return true;
            }

            return false;
        }


        private static List<WallStudSelectionManager.FrameHostAndStudsWithFrame> PromptToGetFrameElement(
            UIDocument uiDoc)
        {
            // A pick is accepted only when the frame finds it by UniqueId as a nogging or as a
            // plate segment.
            var selectedStudsByFrame = WallStudSelectionManager.GetSelectedStudsWithFramePairs(uiDoc,
                new CachedFramesFilterWithExistsInFramePredicate(
                    (frame, element) => frame.SearchNoggingsByBeamUid(element.UniqueId) != null ||
                                        frame.SearchAnyPlateSegment(element.UniqueId) != null),
                FramingLocalizationUtils.GetString("messageSelectPlate"));
            return selectedStudsByFrame;
        }


        /// <summary>
        ///     Получить сегмент в котором находится выбранная стойка
        ///     Это могут быть: Вертикальные стойки, стойки перемычек, раскоски, полукрипллы
        /// </summary>
        /// <param name="selectedFrame"></param>
        /// <param name="selectedStud"></param>
        /// <returns></returns>
        public static IProfileCurve GetVerticalFrameSegment(TotalFrame selectedFrame, FamilyInstance selectedStud,
            bool acceptSplitedStuds = false, bool acceptRidges = false, bool acceptVerticalNoggings = false)
        {
            // Forwards with support studs not accepted and the move-and-pin result discarded.
            return GetVerticalFrameSegment(selectedFrame, selectedStud, out _, acceptSplitedStuds, false, acceptRidges, acceptVerticalNoggings);
        }


        /// <summary>
        ///     Получить сегмент в котором находится выбранная стойка
        ///     Это могут быть: Вертикальные стойки, стойки перемычек, раскоски, dwall стойки, полукрипллы
        /// </summary>
        /// <param name="selectedFrame"></param>
        /// <param name="selectedStud"></param>
        /// <param name="isSimpleMoveAndPin"></param>
        /// <returns></returns>
        public static IProfileCurve GetVerticalFrameSegment(TotalFrame selectedFrame, FamilyInstance selectedStud,
            out bool isSimpleMoveAndPin,
            bool acceptSplitedStuds = false, bool acceptVerticalSupportStuds = false, bool acceptRidges = false,
            bool acceptVerticalNoggings = false)
        {
            // Lookups run in a fixed order and the first non-null result wins: vertical stud,
            // bottom cripple, top cripple, then, only if their flags are set, split studs, support
            // studs, ridges and vertical noggings. For example, a ridge stud is found only with
            // acceptRidges true and only when none of the earlier searches matched.
            isSimpleMoveAndPin = false;

            IProfileCurve vFrameSegment = selectedFrame.SearchVerticalStud(selectedStud.UniqueId);


            if (vFrameSegment == null) vFrameSegment = selectedFrame.SearchBottomCrippleStuds(selectedStud.UniqueId);

            if (vFrameSegment == null) vFrameSegment = selectedFrame.SearchTopCrippleStuds(selectedStud.UniqueId);


            if (vFrameSegment == null & acceptSplitedStuds)
            {
                var splitedStud = VerticalFreeNoggingsFromHorSplitter.GetSplitedBeamSegmentBySplitedBeamSplitUid(
                    selectedFrame,
                    selectedStud.UniqueId);

                if (splitedStud != null)
                {
                    // A split piece is wrapped as a vertical segment built from the picked
                    // instance and marked as simple move-and-pin, which FlipStud uses to pin the
                    // instance after rotating it.
                    vFrameSegment = VerticalFrameSegment.Convert(selectedStud, splitedStud, "");
                    isSimpleMoveAndPin = true;
                }
            }


            if (vFrameSegment == null & acceptVerticalSupportStuds)
            {
                vFrameSegment =
                    selectedFrame.SearchAdditionalVerticalSupportStud(selectedStud.UniqueId, true);
                if (vFrameSegment != null) vFrameSegment = VerticalFrameSegment.Convert(selectedStud, vFrameSegment, "");

                isSimpleMoveAndPin = true;
            }

            if (vFrameSegment == null & acceptRidges)
            {
                vFrameSegment = selectedFrame.SearchTopRidgeStudsByBeamUid(selectedStud.UniqueId);

                if (vFrameSegment == null)
                    vFrameSegment =
                        selectedFrame.SearchBottomRidgeStudsByBeamUid(selectedStud.UniqueId);

                // Ridge matches are wrapped with the picked instance's UniqueId, while split and
                // support studs pass an empty string.
                if (vFrameSegment != null)
                    vFrameSegment = VerticalFrameSegment.Convert(selectedStud, vFrameSegment, selectedStud.UniqueId);
            }


            if (vFrameSegment == null & acceptVerticalNoggings)
                vFrameSegment =
                    selectedFrame.SearchVerticalNoggingsByBeamUid(selectedStud.UniqueId);

            return vFrameSegment;
        }

        /// <summary>
        /// Acts only when fb carries a true delete flag: with onlyFramingBeam it removes just that
        /// beam, otherwise every beam of profileCurve. Returns false when nothing was removed,
        /// including a flagged beam with a null profileCurve and onlyFramingBeam false.
        /// </summary>
        public static bool DeleteStudIfHasDeleteSetting(FramingBeam fb, Document doc, ProfileCurve profileCurve, bool onlyFramingBeam = false)
        {
            if (fb != null && fb.GetBoolSetting(DeletedStudSettingKey))
            {
                if (onlyFramingBeam)
                {
                    fb.RemoveAll(doc);
                    return true;
                }

                if (profileCurve != null)
                {
                    profileCurve.RemoveAllBeams(doc);
                    return true;
                }
            }

            return false;
        }


        public static void TransferDeleteStudSettings(FramingBeam from, FramingBeam to)
        {
            // Copies only when the source has the key at all, so a stored false is copied too; the
            // target's settings dictionary is created first if it is null.
            if (from?.HasSetting(DeletedStudSettingKey) == true && to != null)
            {
                if (to.Settings == null) to.Settings = new SerializableDictionary<string, object>();

                to.SetSetting(DeletedStudSettingKey, from.GetBoolSetting(DeletedStudSettingKey));
            }
        }
    }
}
