/*
 * Interactive Revit commands that align framing members (studs, vertical siding, cripples and
 * noggings) with a reference the user picks, such as another stud, an external element, a planar
 * face or a pair of faces, and then rebuild the frame involved. Most commands run the same path:
 * clear the selection, prompt for the reference, prompt for the member to move, resolve its host
 * and frames through the selection managers, stop when the frame's main layer is missing, and pass
 * the geometry to a FramingUpdater or to the nogging helpers. Nogging alignment changes array
 * offsets by the measured distance folded into one spacing, and the updater then rebuilds the
 * noggings. The global short-update setting decides between a partial rebuild and a full frame
 * rebuild. Every command catches all exceptions and returns its own starting Result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using System;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using Ac.Mui;
using BelveTra.Utilities.GenericUtils;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    /// <summary>
    /// Stateless holder of the commands: every member is static and keeps no field, so each call
    /// works only on the current picks and on the frame objects the selection managers return.
    /// </summary>
    public static class MultiHostAllignService
    {
        //*******************************************************************************************************
        // Select one stud and then align other studs in its frame with this stud
        //
        public static Autodesk.Revit.UI.Result AllignStudsBySelectedStud(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Succeeded stays the answer when no stud is picked, when the update returns false
            // with short update on, when the full rebuild returns false, or when an exception is
            // swallowed; only the guarded early returns give Cancelled.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                // Every step runs inside a catch that swallows all exceptions, so any failure
                // falls through to the starting result.
                WallAndFrames wallAndFrames;
                // One prompt gives both the stud and, through the out parameter, the host with its
                // frames; the checks below treat a null stud or a null wrapper as no pick and fall
                // through to Succeeded.
                FamilyInstance studToAllignByIt = StudSelectionManager.GetSingleStud(uiDoc, out wallAndFrames);
                // The selection is cleared right after the pick, so the stud is no longer selected
                // while the frame is updated.
                SelectionUtils.ClearSelection(uiDoc);
                // Frames[0] is used as the frame of the stud; an empty list ends the command
                // quietly.
                if (studToAllignByIt != null && wallAndFrames != null && wallAndFrames.Frames != null && wallAndFrames.Frames.Count > 0)
                {
                    // A frame whose main layer is gone no longer matches the structure of its
                    // host; the host is reported as changed and the command stops.
                    if (wallAndFrames.Frames[0].LayerInfo.MainLayer == null)
                    {
                        FrameActionUtils.FrameHostStructureChanged(wallAndFrames.FrameHost);
                        return Result.Cancelled;
                    }

                    // The updater receives the stud as its UniqueId string rather than as the
                    // element.
                    string stubStubGuid = studToAllignByIt.UniqueId;
                    // The updater is bound to the host and the first frame, and the same wrapper
                    // is passed again into the update call so it can reach the host data.
                    FramingUpdater framingUpdater = new FramingUpdater(wallAndFrames.FrameHost, wallAndFrames.Frames[0]);
                    // The third argument is null here, as it is in every stud alignment call in
                    // this class.
                    bool ok = framingUpdater.UpdateStudAlignmentBySelectedStud(uiDoc.Document, wallAndFrames, null, stubStubGuid);
                    // A true result from the updater is returned as Cancelled, not Succeeded.
                    if (ok)
                        return Result.Cancelled;
                    else
                    {
                        // If the alignment update returns false and short update is off, a full
                        // frame rebuild is done.
                        if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                        {
                            // The rebuild uses the updater from GetUpdaterForFrame, not the one
                            // built above, and a true return from UpdateFrame also ends as
                            // Cancelled.
                            if (FramingUpdater.GetUpdaterForFrame(wallAndFrames.FrameHost, wallAndFrames.Frames[0]).UpdateFrame(wallAndFrames.Frames[0], true))
                                return Result.Cancelled;
                        }
                    }
                }
            }
            catch { }
            // Any path that neither returned early nor threw reaches this point with Succeeded.
            return result;
        }
        //*******************************************************************************************************
        // Select external stud and then align stud of frame with external stud
        //
        public static Autodesk.Revit.UI.Result AllignStudsByExternalStud(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Same result scheme as AllignStudsBySelectedStud: Succeeded unless a guard or a true
            // update result returns Cancelled.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                // The selection is cleared before the first prompt and again after the stud pick,
                // so no earlier selection stays active during the update.
                SelectionUtils.ClearSelection(uiDoc);

                // The reference is picked first, through PromptToSelectStudForAlign, and may be a
                // column or a location-line element outside any frame.
                Element studToAllignTo = PromptToSelectStudForAlign(uiDoc);
                if (studToAllignTo != null)
                {
                    WallAndFrames wallAndFrames;
                    // The second pick is the stud that moves; its prompt text comes from the
                    // localization table, and the out parameter gives its host and frames.
                    FamilyInstance studToAllign = StudSelectionManager.GetSingleStud(uiDoc, out wallAndFrames, Localization.GetString("messageSelectStudAllign"));
                    SelectionUtils.ClearSelection(uiDoc);
                    if (studToAllign != null && wallAndFrames != null && wallAndFrames.Frames != null && wallAndFrames.Frames.Count > 0)
                    {
                        // Same main-layer guard as the other stud commands: a frame out of step
                        // with its host structure reports the change and cancels.
                        if (wallAndFrames.Frames[0].LayerInfo.MainLayer == null)
                        {
                            FrameActionUtils.FrameHostStructureChanged(wallAndFrames.FrameHost);
                            return Result.Cancelled;
                        }

                        // The updater is bound to the host and to the first frame of the stud that
                        // moves.
                        FramingUpdater framingUpdater = new FramingUpdater(wallAndFrames.FrameHost, wallAndFrames.Frames[0]);

                        // The reference element itself goes to the updater, unlike the
                        // selected-stud command, which passes only a UniqueId string.
                        bool ok = framingUpdater.UpdateStudAllignementByExternalStud(uiDoc.Document, wallAndFrames, null, studToAllignTo);
                        if (ok)
                            return Result.Cancelled;
                        else
                        {
                            if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                            {
                                if (FramingUpdater.GetUpdaterForFrame(wallAndFrames.FrameHost, wallAndFrames.Frames[0]).UpdateFrame(wallAndFrames.Frames[0], true))
                                    return Result.Cancelled;
                            }
                        }
                    }

                }
            }
            catch { }
            // No reference, no stud, empty frames or a swallowed exception all end here with
            // Succeeded.
            return result;
        }
        /// <summary>
        /// Only structural columns, columns or elements with a location line can be picked to align
        /// to.
        /// </summary>
        private static Element PromptToSelectStudForAlign(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // LogicalOrSelectionFilter accepts an element when either inner filter accepts it;
            // callers treat a null return as no pick and stop the command.
            return SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element,
                new LogicalOrSelectionFilter(new ISelectionFilter[]
                {
                    new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] {BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_Columns}),
                    new LocationLineSelectionFilter() {OnlyFamilyInstance = false },
                }), FramingLocalizationUtils.GetString("messageSelectAnyToAllign"));




        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result AllignStudsByExternalFaceAndStudFace(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Succeeded unless the parallel check, the main-layer guard or a true update result
            // returns Cancelled; a false update result gets no full rebuild here.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                // Starting direction only; it is replaced by the frame left-to-right direction
                // once the stud frame is found.
                XYZ directionOfStudToAlign = XYZ.BasisY;
                // First pick: the target planar face with its transform; a null result skips the
                // rest of the command and returns Succeeded.
                FaceAndTransfom faceToAlignTo = GetFaceToAlignTo(uiDoc);
                if (faceToAlignTo != null)
                {
                    {
                        // StudByFaceSelectionFilter wraps a planar face filter, so the second pick
                        // must be a planar face that belongs to a frame element.
                        StudByFaceSelectionFilter studToAligntSelectionFilter = new StudByFaceSelectionFilter(new PlanarFaceSelectionFilter(uiDoc.Document));
                        Reference faceOfStudTaken = SelectionUtils.PromptUserToSelectInModelReference(uiDoc, ObjectType.Face, studToAligntSelectionFilter, FramingLocalizationUtils.GetString("messageSelectFrameElementFace"));
                        if (faceOfStudTaken != null)
                        {
                            // The cast gives null when the face owner is not a family instance;
                            // the later null check then skips the update.
                            FamilyInstance studToAllign = uiDoc.Document.GetElement(faceOfStudTaken) as FamilyInstance;
                            // The face and its transform are read from the picked reference, so
                            // its normal and origin can be compared with those of the target face.
                            FaceAndTransfom faceOfStudToAlign = FaceUtils.GetFaceFromReference(faceOfStudTaken, uiDoc.Document);

                            // The normal serves only the parallel test below; the face's position
                            // is used later through its origin.
                            XYZ normalOfStudToAllign = faceOfStudToAlign.GetNormal();
                            // The stud face and the target face must be parallel, facing either
                            // way.
                            if (!VectorUtils.IsVectorsEqualAnySide(normalOfStudToAllign, faceToAlignTo.GetNormal()))
                            {
                                MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageSelectedElementsAreNotParallel"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                                return Result.Cancelled;
                            }

                            // The frame data is looked up from the stud element itself rather than
                            // through a selection prompt.
                            WallAndFrames wallAndFramesStud = ExtractFrameRelatedDataFromElement.GetSingleWallAndFrameFromStud(studToAllign);

                            // The selection is cleared before the update, whatever the frame
                            // lookup returned.
                            SelectionUtils.ClearSelection(uiDoc);
                            if (studToAllign != null && wallAndFramesStud?.Frames != null && wallAndFramesStud.Frames.Count > 0)
                            {
                                if (wallAndFramesStud.Frames[0].LayerInfo.MainLayer == null)
                                {
                                    FrameActionUtils.FrameHostStructureChanged(wallAndFramesStud.FrameHost);
                                    return Result.Cancelled;
                                }

                                // Because the updater call lies inside this block, the BasisY
                                // starting value never reaches the updater; it always gets a frame
                                // direction or its negation.
                                directionOfStudToAlign = wallAndFramesStud.Frames[0].CommonWallFrameInfo.FrameV.LeftToRight;

                                // Bound line 10 units long along the X vector of the face, used as
                                // the external reference line.
                                Line lcExternalLine = LineUtils.NewLineBound(faceToAlignTo.GetOrigin(), faceToAlignTo.GetOrigin() + faceToAlignTo.GetXVector() * 10);
                                {
                                    // The unflipped direction is kept so that the negation below
                                    // always starts from the frame direction, not from a value
                                    // already changed.
                                    XYZ originalDirection = directionOfStudToAlign;
                                    XYZ pointingDirection = directionOfStudToAlign;
                                    // The direction is flipped when needed so that it points from
                                    // the chosen stud face toward the start point of the stud
                                    // location curve.
                                    if (!VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(faceOfStudToAlign.GetOrigin(), LocationUtils.GetLocationCurvesStartPoint(studToAllign)), pointingDirection))
                                        pointingDirection = originalDirection.Negate();

                                    directionOfStudToAlign = pointingDirection;
                                }
                                // The updater is bound to the host and the first frame of the stud
                                // that owns the picked face.
                                FramingUpdater framingUpdater = new FramingUpdater(wallAndFramesStud.FrameHost, wallAndFramesStud.Frames[0]);
                                // Only the external line and the signed direction reach the
                                // updater; the stud face is used only for the parallel test and
                                // the side choice above.
                                bool ok = framingUpdater.AlignStudsBySelectedStudFaceAndExternalFace(uiDoc.Document, wallAndFramesStud, null, 
                                    lcExternalLine, directionOfStudToAlign);

                                // A true update result is reported as Cancelled; any other outcome
                                // falls through to Succeeded.
                                if (ok)
                                    return Result.Cancelled;
                            }

                        }
                    }

                }
            }
            catch { }
            // Reached with Succeeded when a pick is missing, the frame lookup fails, the update
            // returns false, or an exception is swallowed.
            return result;
        }
        //*******************************************************************************************************
        private static FaceAndTransfom GetFaceToAlignTo(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Shared target-face prompt for the face-based stud and nogging commands; callers
            // treat a null face as no pick.
            return SelectionUtils.PromptToSelectPlanarFace(uiDoc, FramingLocalizationUtils.GetString("globalMessageSelectFaceToAllignTo"));
        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result AllignStudsByTwoFaces(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // This command starts from Failed and returns Succeeded only when the update ran to
            // its end (the update returns true when it was stopped), unlike the other commands.
            Autodesk.Revit.UI.Result result = Result.Failed;
            // Every check that fails, and every swallowed exception, leaves the Failed starting
            // value.
            try
            {
                // The selection is cleared so the three prompts below start from an empty
                // selection.
                SelectionUtils.ClearSelection(uiDoc);

                // One filter instance handles the first prompt and turns both picked references
                // into faces with transforms.
                PlanarFaceSelectionFilter pfsf = new PlanarFaceSelectionFilter(uiDoc.Document);
                Reference reference1 = SelectionUtils.PromptUserToSelectInModelReference(uiDoc, ObjectType.Face, pfsf, FramingLocalizationUtils.GetString("globalMessageSelectFace"));
                // A missing first face ends the command with Failed.
                FaceAndTransfom faceToAlignTo = pfsf.GetFaceFromReference(reference1);
                if (faceToAlignTo != null)
                {
                    // The second prompt is limited by LocationLineBasedElementFaceByDirection,
                    // which is given the first face's normal, so the second face is tied to that
                    // direction on a location-line element.
                    Reference reference2 = SelectionUtils.PromptUserToSelectInModelReference(uiDoc, ObjectType.Face, 
                        new LocationLineBasedElementFaceByDirection(uiDoc.Document, 
                        faceToAlignTo.GetNormal()), FramingLocalizationUtils.GetString("globalMessageSelectFace"));
                    if (reference2 != null)
                    {
                        // The second reference is turned into a face with the same planar face
                        // filter that served the first pick.
                        FaceAndTransfom faceToAlign = pfsf.GetFaceFromReference(reference2);
                        WallAndFrames wallAndFrames;
                        // The third pick names the stud whose frame is updated; the two faces may
                        // belong to other elements.
                        FamilyInstance stud = StudSelectionManager.GetSingleStud(uiDoc, out wallAndFrames);
                        // Only null is checked here; Frames[0] throws when Frames is empty, and
                        // the outer catch then returns Failed.
                        if (stud != null && wallAndFrames != null)
                        {
                            // frameDest is the first frame of the picked stud; its vectors and
                            // symbols drive every step below.
                            TotalFrame frameDest = wallAndFrames.Frames[0];

                            // The first face must be square to the frame left-to-right direction,
                            // which means parallel to the studs.
                            if (!VectorUtils.IsVectorsEqualAnySide(faceToAlignTo.GetNormal(), frameDest.CommonWallFrameInfo.FrameV.LeftToRight))
                            {
                                MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageSelectedElementsAreNotParallel"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                                return result;
                            }
                            // The updater is bound to the picked stud's host and frame.
                            FramingUpdater framingUpdater = new FramingUpdater(wallAndFrames.FrameHost, frameDest);

                            // The frame manager supplies the framing symbols, whose vertical stud
                            // width B sets the offsets below.
                            WallFramingManager wfManager = WallFramingManager.GetFrameManager(wallAndFrames.FrameHost, frameDest);
                            // Both lines run 10 units along the frame bottom-to-top direction from
                            // their face origins, so they are parallel and their midpoints can be
                            // compared across the frame.
                            Line lcExternalLine = LineUtils.NewLineBound(faceToAlignTo.GetOrigin(), faceToAlignTo.GetOrigin() + frameDest.CommonWallFrameInfo.FrameV.BottomToTop * 10);
                            Line lcStudLine = LineUtils.NewLineBound(faceToAlign.GetOrigin(), faceToAlign.GetOrigin() + frameDest.CommonWallFrameInfo.FrameV.BottomToTop * 10);
                            {
                                // The lines are swapped when needed so that the stud line lies on
                                // the left-to-right side of the external line.
                                if (!VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(lcExternalLine.GetMiddlePointOfCurve(), lcStudLine.GetMiddlePointOfCurve()),
                                    frameDest.CommonWallFrameInfo.FrameV.LeftToRight))
                                {
                                    // After the swap, the external line lies on the right side of
                                    // the direction check and the stud line on the other,
                                    // whichever order the faces were picked in.
                                    SwapUtills.Swap<Line>(ref lcExternalLine, ref lcStudLine);
                                }
                            }
                            // Each line is moved by half the stud width B toward the other line,
                            // so that faces are turned into stud centre lines.
                            lcExternalLine = lcExternalLine.CreateTransformed(
                                    Transform.CreateTranslation(frameDest.CommonWallFrameInfo.FrameV.LeftToRight * wfManager.FramingSymbols.VerticalStudSymbol.B / 2)) as Line;
                            lcStudLine = lcStudLine.CreateTransformed(
                                    Transform.CreateTranslation(frameDest.CommonWallFrameInfo.FrameV.LeftToRight.Negate() * wfManager.FramingSymbols.VerticalStudSymbol.B / 2)) as Line;

                            // A false result from the updater is treated as a finished update and
                            // turned into Succeeded; a true result keeps Failed.
                            if (!framingUpdater.UpdateStudAlignmentByTwoExternalStuds(uiDoc.Document, frameDest, null, wfManager, lcStudLine, lcExternalLine, false, ""))
                                return Result.Succeeded;
                        }
                    }
                }
            }
            catch { }
            // Only the successful update path above returns Succeeded; every other path returns
            // Failed.
            return result;
        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result AllignStudsByTwoExternalStuds(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Succeeded unless the main-layer guard or a true update result returns Cancelled.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                SelectionUtils.ClearSelection(uiDoc);

                // Stays null when the first pick fails, so the combined check below then skips the
                // whole update.
                Element studToAllignTo = null;
                // The second reference is asked for only after the first was picked; both must
                // exist before the stud to align is asked for.
                Element studToAllignTo1 = PromptToSelectStudForAlign(uiDoc);
                if (studToAllignTo1 != null)
                {
                    studToAllignTo = PromptToSelectStudForAlign(uiDoc);
                }
                // The selection is cleared after the reference prompts, whether or not both picks
                // were made.
                SelectionUtils.ClearSelection(uiDoc);
                if (studToAllignTo1 != null && studToAllignTo != null)
                {
                    // A second clear comes right before the stud prompt, inside the branch that
                    // runs only when both references exist.
                    SelectionUtils.ClearSelection(uiDoc);
                    WallAndFrames wallAndFrames;
                    // The third pick is the stud that moves; its host and frames come through the
                    // out parameter.
                    FamilyInstance studToAllign = StudSelectionManager.GetSingleStud(uiDoc, out wallAndFrames, Localization.GetString("messageSelectStudAllign"));
                    if (studToAllign != null && wallAndFrames != null && wallAndFrames.Frames != null && wallAndFrames.Frames.Count > 0)
                    {
                        if (wallAndFrames.Frames[0].LayerInfo.MainLayer == null)
                        {
                            FrameActionUtils.FrameHostStructureChanged(wallAndFrames.FrameHost);
                            return Result.Cancelled;
                        }

                        // The updater is bound to the moving stud's host and its first frame.
                        FramingUpdater framingUpdater = new FramingUpdater(wallAndFrames.FrameHost, wallAndFrames.Frames[0]);

                        // The two references are passed in pick order, after the wrapper and the
                        // null argument.
                        bool ok = framingUpdater.UpdateStudAllignementByTwoExternalStud(uiDoc.Document, wallAndFrames, null, studToAllignTo1, studToAllignTo);
                        if (ok)
                            return Result.Cancelled;
                        else
                        {
                            // As in the other stud commands, a full rebuild follows a false update
                            // only when short update is off.
                            if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                            {
                                if (FramingUpdater.GetUpdaterForFrame(wallAndFrames.FrameHost, wallAndFrames.Frames[0]).UpdateFrame(wallAndFrames.Frames[0], true))
                                    return Result.Cancelled;
                            }
                        }
                    }

                }
            }
            catch { }
            // Missing picks, empty frames or a swallowed exception all end here with Succeeded.
            return result;
        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result AllignVerticalSiding(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // This command starts from Cancelled; only a successful Allign followed by the rebuild
            // returns Succeeded.
            Autodesk.Revit.UI.Result result = Result.Cancelled;
            try
            {
                SelectionUtils.ClearSelection(uiDoc);

                FamilyInstance flexVerticalSidingInFrameToAllignTo = null;

                // Each returned entry holds a frame host and a list of tuples whose Item1 is the
                // picked studs and whose Item2 is their frame; only the first entry, tuple and
                // stud are used.
                var sidingToAlignWith = WallStudSelectionManager.GetSelectedStudsWithFramePairs(uiDoc, new OnlyVerticalSidingSelectionFilter(), "Select Vertical Siding to Align with");
                if (sidingToAlignWith != null)
                {
                    // The second filter accepts vertical siding in a frame but rejects any element
                    // in the first pick's frame. Example: if the first siding lies in frame A,
                    // siding in frame A is refused and siding in frame B is accepted.
                    var sidingToAlign = WallStudSelectionManager.GetSelectedStudsWithFramePairs(uiDoc, 
                        new OnlyVerticalSidingSelectionFilter((frame, element) =>
                        OnlyVerticalSidingSelectionFilter.ExistInFrame.Invoke(frame, element) && !OnlyVerticalSidingSelectionFilter.ExistInFrame.Invoke(sidingToAlignWith[0].StudsInFrames[0].Item2, element)), 
                        "Select Vertical Siding to Align");
                    if (sidingToAlign != null)
                    {
                        // Siding can only be aligned between frames whose left-to-right directions
                        // are parallel, within a tolerance of 0.0001.
                        if (VectorUtils.IsParallel(sidingToAlignWith[0].FrameHost.Fv.LeftToRight, sidingToAlign[0].FrameHost.Fv.LeftToRight, 0.0001))
                        {
                            // The aligner receives the first siding and frame of each pick: the
                            // reference pair first, then the pair that moves.
                            VerticalSidingAllignerBetweenTwoFrames verticalSidingAllignerBetweenTwoFrames = new VerticalSidingAllignerBetweenTwoFrames(sidingToAlignWith[0].StudsInFrames[0].Item1[0], sidingToAlignWith[0].StudsInFrames[0].Item2, sidingToAlign[0].StudsInFrames[0].Item1[0], sidingToAlign[0].StudsInFrames[0].Item2);
                            // When Allign returns false, no frame is rebuilt and the result stays
                            // Cancelled.
                            if (verticalSidingAllignerBetweenTwoFrames.Allign())
                            {
                                // Only the second frame, which holds the siding that was moved, is
                                // rebuilt.
                                FramingUpdater.GetUpdaterForFrame(sidingToAlign[0].FrameHost, sidingToAlign[0].StudsInFrames[0].Item2).UpdateFrame(sidingToAlign[0].StudsInFrames[0].Item2, true);
                                return Result.Succeeded;
                            }
                        }
                        else
                            MessageBoxUtilities.ShowMessage1("Frames are not parallel!", System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
            catch { }
            // Missing picks, non-parallel frames, a failed Allign or a swallowed exception all
            // return Cancelled.
            return result;
        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result AllignCripples(Autodesk.Revit.UI.UIDocument uiDoc, bool allign)
        {
            // Succeeded unless the main-layer guard or a progress-bar stop returns Cancelled; a
            // disallowed mode also returns Succeeded with nothing changed.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                WallAndFrames wallAndFrames;
                // The picked element serves only to locate the frame; it is not passed to any
                // later call.
                FamilyInstance criple = StudSelectionManager.GetSingleStud(uiDoc, out wallAndFrames);
                SelectionUtils.ClearSelection(uiDoc);
                if (criple != null && wallAndFrames != null && wallAndFrames.Frames != null && wallAndFrames.Frames.Count > 0)
                {
                    if (wallAndFrames.Frames[0].LayerInfo.MainLayer == null)
                    {
                        FrameActionUtils.FrameHostStructureChanged(wallAndFrames.FrameHost);
                        return Result.Cancelled;
                    }

                    // IsAllignByCripplesAllowed receives the requested mode and the frame; when it
                    // refuses, no setting changes and no rebuild runs.
                    if (FrameAllignUtils.IsAllignByCripplesAllowed(allign, wallAndFrames.Frames[0]))
                    {
                        // The two automatic cripple settings are always set as opposites: align
                        // with studs, or else align with the nearest left stud.
                        wallAndFrames.Frames[0].CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds = allign;
                        wallAndFrames.Frames[0].CommonWallFrameInfo.ToolsSettings.AutoAllignCriplesWithNearestLeftStud = !allign;
                        // A new updater is built directly from the host and the frame instead of
                        // being taken from GetUpdaterForFrame.
                        FramingUpdater framingUpdater = new FramingUpdater(wallAndFrames.FrameHost, wallAndFrames.Frames[0]);
                        // The new cripple settings reach the model only through this full rebuild;
                        // its return value is not checked, and the outcome comes from the progress
                        // state below.
                        framingUpdater.UpdateFrame(wallAndFrames.Frames[0], true);
                        // A rebuild stopped by the user from the progress bar is reported as
                        // Cancelled.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                    }
                }
            }
            catch { }
            // Reached with Succeeded whenever the command was not stopped or cancelled by a guard.
            return result;
        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result AllignNoggings(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Succeeded unless the direction check, the main-layer guard or a progress-bar stop
            // returns Cancelled.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                // The selection is cleared before the reference prompt so no earlier selection
                // stays active.
                SelectionUtils.ClearSelection(uiDoc);
                // The reference is any element with a location line; the cast gives null for
                // elements that are not family instances, and that ends the command.
                FamilyInstance noggingToAllignTo = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element,
                    new LocationLineSelectionFilter(), FramingLocalizationUtils.GetString("messageSelectAnyToAllign")) as FamilyInstance;
                if (noggingToAllignTo != null)
                {
                    FamilyInstance noggingToAllign;
                    // The filter combination here matches what GetNoggingToAlignSelectionFilter
                    // builds: a stud inside a horizontal additional element, or a nogging.
                    StudInAdditionalSelectionFilter studInHorAdditionalSelectionFilter
                        = new StudInAdditionalSelectionFilter(new StudSelectionFilter(), true, AdditionalElementType.Horizontal);
                    OnlyNoggingsSelectionFilter onlyNoggingsSelectionFilter = new OnlyNoggingsSelectionFilter();
                    LogicalOrSelectionFilter logicalOrSelectionFilter = new LogicalOrSelectionFilter(new ISelectionFilter[] { studInHorAdditionalSelectionFilter, onlyNoggingsSelectionFilter });
                    // The second pick outputs the nogging that moves and returns the host with its
                    // frames.
                    WallAndFrames wallAndFrames = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, out noggingToAllign, FramingLocalizationUtils.GetString("messageSelectNoggingForAllign"), logicalOrSelectionFilter, true);
                    if (noggingToAllign != null && wallAndFrames?.Frames != null && wallAndFrames.Frames.Count > 0)
                    {
                        // frameDest is the first frame of the moving nogging; its vectors and
                        // settings are used for every step below.
                        TotalFrame frameDest = wallAndFrames.Frames[0];
                        if (frameDest.LayerInfo.MainLayer == null)
                        {
                            FrameActionUtils.FrameHostStructureChanged(wallAndFrames.FrameHost);
                            return Result.Cancelled;
                        }

                        // The reference direction comes from its location curve and is compared
                        // only up to sign with the frame vectors.
                        XYZ directionNoggingToAlign = LocationUtils.GetVectorOfElementLocationCurve(noggingToAllignTo);
                        // The element aligned to must run along the frame normal or along its
                        // left-to-right direction; any other direction is rejected.
                        bool inDirection = VectorUtils.IsVectorsEqualAnySide(directionNoggingToAlign, frameDest.CommonWallFrameInfo.FrameV.Normal) ||
                            VectorUtils.IsVectorsEqualAnySide(directionNoggingToAlign, frameDest.CommonWallFrameInfo.FrameV.LeftToRight);
                        if (!inDirection)
                        {
                            MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageFramesAreNotParallel"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return Result.Cancelled;
                        }


                        // A nogging from a nogging array has a manager; if there is none, the
                        // nogging is looked up as a horizontal additional element and the main
                        // element of its group is aligned instead.
                        NoggingsManager nmDest = NoggingsManagerUtils.GetNoggingManagerByBeam(frameDest, noggingToAllign);
                        if (nmDest != null)
                        {
                            // The reference's location curve is passed on; its midpoint is the
                            // point the array offset is shifted toward.
                            AllignNoggings(uiDoc, nmDest, noggingToAllign, frameDest, wallAndFrames.FrameHost, noggingToAllignTo.GetLocationCurveCurve());
                        }
                        else
                        {
                            AdditionalElementType type;
                            // FindAdditionalElementByStud returns an untyped object; only an
                            // AdditionalElementCreateData result is handled, and any other result
                            // leaves the frame unchanged.
                            object additionalElement = frameDest.FindAdditionalElementByStud(noggingToAllign.UniqueId, out type);
                            if (additionalElement is AdditionalElementCreateData)
                            {
                                AdditionalElementCreateData additionalElementCreateData = additionalElement as AdditionalElementCreateData;
                                // The group's main element replaces the found element because the
                                // group's offsets live on it; a null result means nothing is
                                // aligned.
                                additionalElementCreateData = AdditionalHorizontalGroupUpdater.GetMainGroupElementAdditionHorizontal(additionalElementCreateData, frameDest);
                                if (additionalElementCreateData != null)
                                    AlignHorAdditional(additionalElementCreateData, frameDest, wallAndFrames.FrameHost, noggingToAllign.GetLocationCurveCurve(), noggingToAllignTo.GetLocationCurveCurve());
                            }
                        }

                        // The rebuild inside the helpers may show a progress bar; a stop from the
                        // user there is reported as Cancelled.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                    }

                }
            }
            catch { }
            // Reached with Succeeded when a pick is missing, the alignment finished, or an
            // exception was swallowed.
            return result;
        }
        public static Autodesk.Revit.UI.Result AlignNoggingsWithFace(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Same result scheme as AllignNoggings, but the reference is a picked planar face
            // instead of an element.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                // The face is picked first, and the nogging that moves second.
                FaceAndTransfom faceToAlignTo = GetFaceToAlignTo(uiDoc);
                if (faceToAlignTo != null)
                {
                    // The nogging pick uses the shared filter, so a stud inside a horizontal
                    // additional element is also accepted.
                    WallAndFrames wallAndFrames = GetNoggingToAligntAndItsFrame(uiDoc, out FamilyInstance noggingToAllign);
                    if (noggingToAllign != null && wallAndFrames?.Frames != null && wallAndFrames.Frames.Count > 0)
                    {
                        // frameDest is the first frame of the picked nogging and gives the plane,
                        // vectors and settings used below.
                        TotalFrame frameDest = wallAndFrames.Frames[0];
                        if (frameDest.LayerInfo.MainLayer == null)
                        {
                            FrameActionUtils.FrameHostStructureChanged(wallAndFrames.FrameHost);
                            return Result.Cancelled;
                        }

                        // Fallback plane through the origin with the frame normal, used when no
                        // layer profile plane can be got for the main layer; a failure there is
                        // swallowed and the fallback is kept.
                        Plane planeFrame = Plane.CreateByNormalAndOrigin(frameDest.CommonWallFrameInfo.FrameV.Normal, XYZ.Zero);                        
                        // The profile lookup has its own catch, so a failure there keeps the
                        // fallback plane instead of ending the command.
                        try
                        {
                            // The main layer's profile on the frame host gives a frame plane that
                            // follows the layer position instead of passing through the origin.
                            HostObjectProfileInLayer profileInLayer = HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(frameDest.CommonWallFrameInfo.GetFrameHost(uiDoc.Document), frameDest.LayerInfo.MainLayer, false, null);
                            if (profileInLayer != null)
                            {
                                planeFrame = profileInLayer.ProfilePlane.FramePlane;
                            }
                        }
                        catch { }
                        // The line where the frame plane meets the chosen face gives the reference
                        // line the nogging is aligned to.
                        Line lineTmp = IntersectionUtils.PlanePlaneIntersection(planeFrame, faceToAlignTo.GetPlane()).MakeBoundLineFromUnbound();
                        // The direction of the cut line stands in for the reference element's
                        // direction in the check below.
                        XYZ directionNoggingToAlign = lineTmp.Direction;
                        // Noggings can only be aligned to a line that runs along the frame normal
                        // or along the left-to-right direction of the frame.
                        bool inDirection = VectorUtils.IsVectorsEqualAnySide(directionNoggingToAlign, frameDest.CommonWallFrameInfo.FrameV.Normal) ||
                            VectorUtils.IsVectorsEqualAnySide(directionNoggingToAlign, frameDest.CommonWallFrameInfo.FrameV.LeftToRight);
                        if (!inDirection)
                        {
                            MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageFramesAreNotParallel"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return Result.Cancelled;
                        }


                        // As in AllignNoggings, an array nogging is aligned through its manager,
                        // and any other nogging through its horizontal group.
                        NoggingsManager nmDest = NoggingsManagerUtils.GetNoggingManagerByBeam(frameDest, noggingToAllign);
                        if (nmDest != null)
                        {
                            // The cut line takes the place of the reference element's location
                            // curve, so its midpoint becomes the point the offset is shifted
                            // toward.
                            AllignNoggings(uiDoc, nmDest, noggingToAllign, frameDest, wallAndFrames.FrameHost, lineTmp);
                        }
                        else
                        {
                            AdditionalElementType type;
                            // The lookup goes by the nogging's UniqueId; only an
                            // AdditionalElementCreateData result is aligned.
                            object additionalElement = frameDest.FindAdditionalElementByStud(noggingToAllign.UniqueId, out type);
                            if (additionalElement is AdditionalElementCreateData)
                            {
                                AdditionalElementCreateData additionalElementCreateData = additionalElement as AdditionalElementCreateData;
                                additionalElementCreateData = AdditionalHorizontalGroupUpdater.GetMainGroupElementAdditionHorizontal(additionalElementCreateData, frameDest);
                                // For a horizontal group, the nogging's own curve and the cut line
                                // give the two midpoints measured against each other.
                                if (additionalElementCreateData != null)
                                    AlignHorAdditional(additionalElementCreateData, frameDest, wallAndFrames.FrameHost, noggingToAllign.GetLocationCurveCurve(), lineTmp);
                            }
                        }

                        // A rebuild stopped from the progress bar is reported as Cancelled.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                    }
                }
            }
            catch { }
            // Missing picks, a finished alignment or a swallowed exception return Succeeded.
            return result;
        }
        public static Autodesk.Revit.UI.Result AlignNoggingsFaceWithFace(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Succeeded unless a parallel, direction or main-layer check, or a progress-bar stop,
            // returns Cancelled.
            Autodesk.Revit.UI.Result result = Result.Succeeded;
            try
            {
                XYZ directionOfStudToAlign = XYZ.BasisY;
                // The target face is picked first; a null face skips everything and returns
                // Succeeded.
                FaceAndTransfom faceToAlignTo = GetFaceToAlignTo(uiDoc);
                if (faceToAlignTo != null)
                {
                    {
                        // NoggingByFaceSelectionFilter wraps a planar face filter, so the second
                        // pick must be a planar face on a nogging.
                        NoggingByFaceSelectionFilter studToAligntSelectionFilter = new NoggingByFaceSelectionFilter(new PlanarFaceSelectionFilter(uiDoc.Document));
                        Reference faceOfStudTaken = SelectionUtils.PromptUserToSelectInModelReference(uiDoc, ObjectType.Face, studToAligntSelectionFilter, FramingLocalizationUtils.GetString("messageSelectFrameElementFace"));
                        if (faceOfStudTaken != null)
                        {
                            // The element owning the picked face is cast to FamilyInstance; a null
                            // result is caught by the check below.
                            FamilyInstance studToAllign = uiDoc.Document.GetElement(faceOfStudTaken) as FamilyInstance;
                            FaceAndTransfom faceOfStudToAlign = FaceUtils.GetFaceFromReference(faceOfStudTaken, uiDoc.Document);

                            XYZ normalOfStudToAllign = faceOfStudToAlign.GetNormal();
                            // The two faces must be parallel, facing either way, before any
                            // distance between them is measured.
                            if (!VectorUtils.IsVectorsEqualAnySide(normalOfStudToAllign, faceToAlignTo.GetNormal()))
                            {
                                MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageSelectedElementsAreNotParallel"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                                return Result.Cancelled;
                            }

                            // The frame data comes from the nogging element itself, not from a
                            // selection prompt.
                            WallAndFrames wallAndFramesStud = ExtractFrameRelatedDataFromElement.GetSingleWallAndFrameFromStud(studToAllign);

                            // The selection is cleared before the update whatever the lookup
                            // found.
                            SelectionUtils.ClearSelection(uiDoc);
                            if (studToAllign != null && wallAndFramesStud?.Frames != null && wallAndFramesStud.Frames.Count > 0)
                            {
                                TotalFrame frameDest = wallAndFramesStud.Frames[0];
                                if (frameDest.LayerInfo.MainLayer == null)
                                {
                                    FrameActionUtils.FrameHostStructureChanged(wallAndFramesStud.FrameHost);
                                    return Result.Cancelled;
                                }

                                // Same fallback plane and layer-profile lookup as in
                                // AlignNoggingsWithFace.
                                Plane planeFrame = Plane.CreateByNormalAndOrigin(frameDest.CommonWallFrameInfo.FrameV.Normal, XYZ.Zero);
                                try
                                {
                                    HostObjectProfileInLayer profileInLayer = HostObjectProfileInLayerUtils.GetFrameHostsProfileInLayer(frameDest.CommonWallFrameInfo.GetFrameHost(uiDoc.Document), frameDest.LayerInfo.MainLayer, false, null);
                                    if (profileInLayer != null)
                                    {
                                        planeFrame = profileInLayer.ProfilePlane.FramePlane;
                                    }
                                }
                                catch { }
                                // The target face's cut line serves the direction check and the
                                // horizontal-group branch; the array branch uses the distance
                                // measured below.
                                Line lineTmp = IntersectionUtils.PlanePlaneIntersection(planeFrame, faceToAlignTo.GetPlane()).MakeBoundLineFromUnbound();
                                XYZ directionNoggingToAlign = lineTmp.Direction;
                                bool inDirection = VectorUtils.IsVectorsEqualAnySide(directionNoggingToAlign, frameDest.CommonWallFrameInfo.FrameV.Normal) ||
                                    VectorUtils.IsVectorsEqualAnySide(directionNoggingToAlign, frameDest.CommonWallFrameInfo.FrameV.LeftToRight);
                                if (!inDirection)
                                {
                                    MessageBoxUtilities.ShowMessage1(FramingLocalizationUtils.GetString("globalMessageFramesAreNotParallel"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    return Result.Cancelled;
                                }

                                // This plane distance is overwritten a few lines below by the
                                // distance measured along the frame bottom-to-top direction.
                                double deltaBetweenSelectedBySlope = PlaneUtils.GetDistanceBetweenPlanes(faceOfStudToAlign.GetPlane(), faceToAlignTo.GetPlane());

                                // The origin of each plane-plane intersection gives one point on
                                // each face's cut line inside the frame plane.
                                XYZ interSectionPoint1 = IntersectionUtils.PlanePlaneIntersection(planeFrame, faceOfStudToAlign.GetPlane()).Origin;
                                XYZ interSectionPoint2 = IntersectionUtils.PlanePlaneIntersection(planeFrame, faceToAlignTo.GetPlane()).Origin;
                                // Both faces are cut with the frame plane and the gap between the
                                // two cut lines is measured along the frame bottom-to-top
                                // direction.
                                double deltaBetweenPointsZ = PointUtils.GetDistance(interSectionPoint1, interSectionPoint2, frameDest.CommonWallFrameInfo.FrameV.BottomToTop);
                                deltaBetweenSelectedBySlope = deltaBetweenPointsZ;
                                // This vector only decides whether the target lies above or below
                                // the nogging face in the sign choice below.
                                XYZ vDirectionOfIntersectionPoints = VectorUtils.PickVector(frameDest.CommonWallFrameInfo.FrameV.BottomToTop, VectorUtils.GetVector(interSectionPoint1, interSectionPoint2));

                                NoggingsManager nmDest = NoggingsManagerUtils.GetNoggingManagerByBeam(frameDest, studToAllign);
                                if (nmDest != null)
                                {
                                    ArrayNoggings settings = NoggingsManagerUtils.GetArraySettingsByBeam(nmDest, studToAllign);
                                    if (settings != null)
                                    {
                                        // The sign is set so that it agrees with the array
                                        // direction: if the target lies above and the array runs
                                        // from the top, or it lies below and the array runs from
                                        // the bottom, the delta is negated.
                                        bool isUsingTop = VectorUtils.IsVectorPointingToSide(vDirectionOfIntersectionPoints, frameDest.CommonWallFrameInfo.FrameV.BottomToTop);
                                        // Example: with a gap of 0.4 and the target above, an
                                        // array from the bottom keeps +0.4, and any direction that
                                        // is not from the bottom gives -0.4.
                                        if (isUsingTop)
                                        {
                                            if (!settings.ArrayDirection.IsFromBottom())
                                                deltaBetweenSelectedBySlope = -deltaBetweenSelectedBySlope;
                                        }
                                        else
                                        {
                                            if (settings.ArrayDirection.IsFromBottom())
                                                deltaBetweenSelectedBySlope = -deltaBetweenSelectedBySlope;
                                        }
                                    }
                                    // The overload that takes a distance is used here, because the
                                    // gap was already measured between the two faces.
                                    AllignNoggings(nmDest, studToAllign, frameDest, wallAndFramesStud.FrameHost, deltaBetweenSelectedBySlope);
                                }
                                else
                                {
                                    AdditionalElementType type;
                                    // Without an array manager, the nogging is looked up by
                                    // UniqueId as a horizontal additional element.
                                    object additionalElement = frameDest.FindAdditionalElementByStud(studToAllign.UniqueId, out type);
                                    if (additionalElement is AdditionalElementCreateData)
                                    {
                                        AdditionalElementCreateData additionalElementCreateData = additionalElement as AdditionalElementCreateData;
                                        additionalElementCreateData = AdditionalHorizontalGroupUpdater.GetMainGroupElementAdditionHorizontal(additionalElementCreateData, frameDest);
                                        // The horizontal-group branch measures again, midpoint to
                                        // midpoint, between the nogging's location curve and the
                                        // target face's cut line.
                                        if (additionalElementCreateData != null)
                                            AlignHorAdditional(additionalElementCreateData, frameDest, wallAndFramesStud.FrameHost, studToAllign.GetLocationCurveCurve(), lineTmp);
                                    }
                                }

                                // A rebuild stopped from the progress bar is reported as
                                // Cancelled.
                                if (Progress.IsShown && Progress.WasTerminatedByUser)
                                {
                                    return Result.Cancelled;
                                }
                            }
                        }
                    }

                }
            }
            catch { }
            // Missing picks, a finished alignment or a swallowed exception return Succeeded.
            return result;
        }
        //*******************************************************************************************************
        private static WallAndFrames GetNoggingToAligntAndItsFrame(Autodesk.Revit.UI.UIDocument uiDoc, out FamilyInstance noggingToAllign)
        {
            // Same pick as in AllignNoggings: a stud in a horizontal additional element or a
            // nogging.
            LogicalOrSelectionFilter logicalOrSelectionFilter = GetNoggingToAlignSelectionFilter();
            // The boolean argument and the prompt text are the same as in the inline pick in
            // AllignNoggings.
            WallAndFrames wallAndFrames = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, out noggingToAllign, FramingLocalizationUtils.GetString("messageSelectNoggingForAllign"), logicalOrSelectionFilter, true);

            // The picked nogging leaves through the out parameter; the return value carries the
            // host and its frames.
            return wallAndFrames;
        }
        /// <summary>
        /// Builds a new filter instance on every call, so each caller gets its own filter objects.
        /// </summary>
        public static LogicalOrSelectionFilter GetNoggingToAlignSelectionFilter()
        {
            StudInAdditionalSelectionFilter studInHorAdditionalSelectionFilter
                            = new StudInAdditionalSelectionFilter(new StudSelectionFilter(), true, AdditionalElementType.Horizontal);
            OnlyNoggingsSelectionFilter onlyNoggingsSelectionFilter = new OnlyNoggingsSelectionFilter();
            LogicalOrSelectionFilter logicalOrSelectionFilter = new LogicalOrSelectionFilter(new ISelectionFilter[] { studInHorAdditionalSelectionFilter, onlyNoggingsSelectionFilter });
            return logicalOrSelectionFilter;
        }

        /// <summary>
        /// The nogging is not moved directly: the offset of its array is changed and the frame
        /// rebuilt, so every nogging in that array moves together; nothing happens without a
        /// manager or array settings for the beam.
        /// </summary>
        private static void AllignNoggings(Autodesk.Revit.UI.UIDocument uiDoc, NoggingsManager nmDest, FamilyInstance noggingToAlign, TotalFrame destFrame, FramingHost frameHost, Curve noggingToAlignToLc)
        {
            if (nmDest != null)
            {
                ArrayNoggings settings = NoggingsManagerUtils.GetArraySettingsByBeam(nmDest, noggingToAlign);
                if (settings != null)
                {
                    // The measuring direction starts as bottom-to-top and is reversed for arrays
                    // laid out from the top.
                    XYZ directionOfArray = destFrame.CommonWallFrameInfo.FrameV.BottomToTop;

                    // An array laid out from the top counts its offset downward, so the measuring
                    // direction is flipped to keep the offset sign consistent.
                    if (settings.ArrayDirection.IsFromTop())
                        directionOfArray = directionOfArray.Negate();

                    // Signed distance between the two midpoints, measured along the direction the
                    // array is laid out in, so a positive value always means moving with the
                    // array.
                    double deltaBetweenAllign = PointUtils.GetDistanceInVerctorWithSign(
                        LocationUtils.GetLocationCurveCurve(noggingToAlign).GetMiddlePointOfCurve(),
                        noggingToAlignToLc.GetMiddlePointOfCurve(),
                        directionOfArray);
                    // Fold the shift into one spacing period so the offset moves by less than one
                    // spacing; C# % keeps the sign of the dividend. With spacing 600 and a
                    // distance of 1450 the offset grows by 250; with -1450 it shrinks by 250.
                    deltaBetweenAllign %= settings.Spacing;
                    // The offset changes on the settings object found for the beam; the change
                    // reaches the model only through the rebuild below.
                    settings.Offset += deltaBetweenAllign;

                    FramingUpdater framingUpdater = new FramingUpdater(frameHost, destFrame);
                    // This always rebuilds the whole frame, whatever the short-update setting is.
                    framingUpdater.UpdateFrame(destFrame, true);
                }
            }
        }
        /// <summary>
        /// Overload for a distance already measured and signed by the caller; it converts that
        /// distance, folds it into one spacing and adds it to the array offset.
        /// </summary>
        private static void AllignNoggings(NoggingsManager nmDest, FamilyInstance noggingToAlign, TotalFrame destFrame, FramingHost frameHost, double deltaBetweenSelectedBySlope)
        {
            if (nmDest != null)
            {
                ArrayNoggings settings = NoggingsManagerUtils.GetArraySettingsByBeam(nmDest, noggingToAlign);
                if (settings != null)
                {
                    XYZ directionOfArray = destFrame.CommonWallFrameInfo.FrameV.BottomToTop;

                    if (settings.ArrayDirection.IsFromTop())
                        directionOfArray = directionOfArray.Negate();

                    // The distance was measured straight up the frame; it is converted into the
                    // offset calculation type of the array for the frame host slope before it is
                    // folded by the spacing.
                    deltaBetweenSelectedBySlope = settings.ConvertOffsetBySlopeToOffsetCalculationType(deltaBetweenSelectedBySlope, destFrame.CommonWallFrameInfo.FrameHostSlope);
                    // Fold into one spacing period as in the other overload; the sign follows the
                    // dividend.
                    deltaBetweenSelectedBySlope %= settings.Spacing;

                    // As in the curve-based overload, the folded delta is added to the array
                    // offset, which moves the whole array together.
                    settings.Offset += deltaBetweenSelectedBySlope;

                    FramingUpdater framingUpdater = new FramingUpdater(frameHost, destFrame);
                    // The whole frame is rebuilt whatever the short-update setting is, so the new
                    // offset takes effect.
                    framingUpdater.UpdateFrame(destFrame, true);
                }
            }
        }

        /// <summary>
        /// Aligns a horizontal additional group by shifting the offset of Array1 in its main
        /// element's nogging settings, then rebuilding the group or the frame.
        /// </summary>
        private static void AlignHorAdditional(AdditionalElementCreateData mainGroupElement, TotalFrame destFrame, FramingHost frameHost, Curve noggingToAlignLc, Curve noggingAlignToLc)
        {
            #region Allign
            // Only Array1's direction decides the sign: the measuring direction is reversed for an
            // array laid out from the top.
            XYZ directionOfArray = destFrame.CommonWallFrameInfo.FrameV.BottomToTop;
            if (mainGroupElement.NoggingSettings.Settings.Array1.ArrayDirection.IsFromTop())
                directionOfArray = directionOfArray.Negate();

            // The signed distance runs from the moving nogging's midpoint to the reference
            // midpoint along the array direction.
            double deltaBetweenAllign = PointUtils.GetDistanceInVerctorWithSign(
                noggingToAlignLc.GetMiddlePointOfCurve(), noggingAlignToLc.GetMiddlePointOfCurve(),
                directionOfArray);
            // Only the shift within one spacing period is added to the offset of the first array
            // of the main group element, so every member of the group moves together.
            deltaBetweenAllign %= mainGroupElement.NoggingSettings.Settings.Array1.Spacing;

            // Only Array1's offset changes; any other array in the settings keeps its offset.
            mainGroupElement.NoggingSettings.Settings.Array1.Offset += deltaBetweenAllign;
            #endregion
            // With short update on, only this one horizontal additional group is rebuilt;
            // otherwise the whole frame is rebuilt.
            bool isShortUpdate = GLOBAL_SETTINGS.UseShortUpdateWerePossible;
            // The updater comes from GetUpdaterForFrame and is shared by both update paths below.
            FramingUpdater framingUpdater = FramingUpdater.GetUpdaterForFrame(frameHost, destFrame);
            if (isShortUpdate)
                AdditionalHorizontalElementModify.UpdateSingleHorAdditionalGroup(framingUpdater, mainGroupElement, destFrame, frameHost);
            else
                framingUpdater.UpdateFrame(destFrame, true);
        }
        //*******************************************************************************************************
        public static Autodesk.Revit.UI.Result SetFrameMaxSpacing(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // The boolean argument is passed on unchanged to the selection manager; the pick
            // returns a host with its frames.
            WallAndFrames wallAndFrames = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, false);
            // Exactly one frame must come from the pick; none or several cancel the command.
            if (wallAndFrames != null && wallAndFrames.Frames != null && wallAndFrames.Frames.Count == 1)
            {
                TotalFrame totalWallFrame = wallAndFrames.Frames[0];
                // The single frame and its host go to the private overload, which does the spacing
                // work.
                return SetFrameMaxSpacing(totalWallFrame, wallAndFrames.FrameHost, uiDoc);
            }
            return Autodesk.Revit.UI.Result.Cancelled;
        }
        //*******************************************************************************************************
        private static Autodesk.Revit.UI.Result SetFrameMaxSpacing(TotalFrame totalWallFrame, FramingHost frameHost, Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // The spacing calculation is delegated to MultiHostMaxSpacingService, built with the
            // document, the frame and its host.
            MultiHostMaxSpacingService mhms = new MultiHostMaxSpacingService(uiDoc.Document, totalWallFrame, frameHost);
            // The service's Result is returned unchanged, with no catch around it, unlike the
            // alignment commands.
            return mhms.CalulateMaxSpacing();
        }
    }
}
