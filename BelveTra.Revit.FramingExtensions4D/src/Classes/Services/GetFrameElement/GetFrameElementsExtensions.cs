/*
 * Gathers a frame's family instances for a list of stud kinds into one list. A switch sends each
 * kind to a frame-level getter, or loops over every frame opening for opening-based kinds. Options
 * decide whether additional studs, support studs, vertical blocks and copied frame elements are
 * folded into the vertical and additional stud kinds. This folding uses a one-kind recursive call.
 * Exceptions are caught per kind, so one failing kind doesn't stop the others.
 */
using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement
{
    public static class GetFrameElementsExtensions
    {
        public static List<FamilyInstance> GetBeams(this TotalFrame frame, Document doc, List<StudType> studTypes, FrameBeamsOptions options = null)
        {
            // Missing options are replaced by defaults, so the option flags read in the stud cases
            // never meet a null options object.
            if (options == null) options = FrameBeamsOptions.GetDefaultOptions();
            var result = new List<FamilyInstance>();
            // The outer catch covers the loop itself. A null studTypes makes the foreach throw,
            // and the method then returns an empty list instead of failing.
            try
            {
                // Kinds are handled in the given order without de-duplication, so repeating a kind
                // adds the same instances again.
                foreach (var type in studTypes)
                {
                    // A failure for one kind, such as a null FrameOpenings in an opening case, is
                    // caught here and the loop moves to the next kind. Instances already added
                    // stay in the result.
                    try
                    {
                        switch (type)
                        {
                            case StudType.BottomCripleStud:
                                // Opening-based kinds take the beams of that kind from every
                                // opening of the frame in turn.
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetBottomCrippleBeams(doc));
                                break;

                            case StudType.BottomStud:
                                result.AddRange(frame.GetAllBottomPlateBeams(doc, false));
                                break;

                            case StudType.BottomPad:
                                result.AddRange(frame.GetAllBottomPadBeams(doc));
                                break;

                            case StudType.BottomTrimmerStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetBottomTrimerBeams(doc));
                                break;

                            case StudType.BracingStud:
                                result.AddRange(frame.GetBracingBeams(doc));
                                break;

                            case StudType.BracingGroupStud:
                                result.AddRange(frame.GetBracingGroupBeams(doc));
                                break;

                            case StudType.HeaderStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetHeaderBeams(doc));
                                break;

                            case StudType.TopSupportHeaderStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetTopSupportHeaderBeams(doc));
                                // get also all beams from the nogging managers if Nogging is TopSupport
                                foreach (var grMan in frame.GetNoggingManagers())
                                {
                                    // Each nogging manager has two nogging sets with separate
                                    // settings. Array1 decides whether Noggings counts as top
                                    // support and Array2 decides for Noggings2, so a manager adds
                                    // one set, both or neither.
                                    if (FrameMarker.IsNoggingConsideredAsTopSupport(grMan?.Settings?.Settings?.Array1))
                                        result.AddRange(FrameMarker.GetTopSupportsFromNoggings(grMan.Noggings, doc));
                                    if (FrameMarker.IsNoggingConsideredAsTopSupport(grMan?.Settings?.Settings?.Array2))
                                        result.AddRange(FrameMarker.GetTopSupportsFromNoggings(grMan.Noggings2, doc));
                                }
                                break;

                            case StudType.HeaderFrameBottom:
                                // Openings without a header frame are skipped. An exception from
                                // any opening ends this kind early and keeps the header frame
                                // beams gathered so far.
                                try
                                {
                                    foreach (var opening in frame.FrameOpenings)
                                        if (opening.HeaderFrame != null)
                                            result.AddRange(opening.HeaderFrame.GetAllBeams(doc));
                                }
                                catch { }
                                break;

                            // Same pattern as the header frame case, using each opening's sill
                            // frame.
                            case StudType.SillFrameBottom:
                                try
                                {
                                    foreach (var opening in frame.FrameOpenings)
                                        if (opening.SillFrame != null)
                                            result.AddRange(opening.SillFrame.GetAllBeams(doc));
                                }
                                catch { }
                                break;

                            case StudType.KingStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetKingBeams(doc));
                                break;

                            case StudType.NoggingStud:
                                result.AddRange(frame.GetHorizontalNoggingBeams(doc));
                                break;

                            // Uses the same getter as NoggingStud, so asking for both kinds
                            // returns the horizontal nogging beams twice.
                            case StudType.NoggingStud2:
                                result.AddRange(frame.GetHorizontalNoggingBeams(doc));
                                break;

                            case StudType.VerticalNoggingStud:
                                result.AddRange(frame.GetVerticalNoggingBeams(doc));
                                break;

                            case StudType.VerticalFreeNoggingStud:
                                result.AddRange(frame.GetVerticalFreeNoggingBeams(doc));
                                break;

                            case StudType.RidgeStud:
                                // The frame is passed both as receiver and as argument, with
                                // RidgeType.Any as the ridge filter.
                                result.AddRange(frame.GetAllRidgeBeams(doc, frame, RidgeType.Any));
                                break;

                            case StudType.SillStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetSillBeams(doc));
                                break;

                            case StudType.TJoinStud:
                                result.AddRange(frame.GetTJoinBeams(doc));
                                break;

                            case StudType.TopCrippleStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetTopCrippleBeams(doc));
                                break;

                            case StudType.TopStud:
                                result.AddRange(frame.GetAllTopPlateBeams(doc, false));
                                break;

                            case StudType.TopCover:
                                result.AddRange(frame.GetAllTopCoverBeams(doc));
                                break;

                            case StudType.TopTrimmerStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetTopTrimerBeams(doc));
                                break;

                            case StudType.TrimmerStud:
                                foreach (var opening in frame.FrameOpenings)
                                    result.AddRange(opening.GetTrimerBeams(doc));
                                break;

                            case StudType.VerticalStud:
                                result.AddRange(frame.GetStudBeams(doc));

                                // The recursive call asks only for VerAdditionalElementStud with
                                // the same options, so that case's option checks apply too. For
                                // example, with GetAdditionalStudsAsStuds and
                                // GetVerticalAdditionalSupportStudsAsAdditionalStuds both true, a
                                // VerticalStud request returns studs, additional vertical beams
                                // and additional support beams. The recursion stops after one
                                // level because that case does not recurse.
                                if (options.GetAdditionalStudsAsStuds)
                                    result.AddRange(GetBeams(frame, doc, new List<StudType> { StudType.VerAdditionalElementStud }, options));

                                // Copied studs are added only when the frame has external
                                // additional elements with a copied set. The null-conditional
                                // check turns a missing set into a skip instead of a caught
                                // exception.
                                if (options.GetCopiedFrameStudsAsStuds &&
                                    frame.ExternalAdditionalFrameElements?.CopiedFrameElements != null)
                                    result.AddRange(frame.ExternalAdditionalFrameElements.CopiedFrameElements.GetAllBeams(doc, StudType.VerticalStud));
                                break;

                            case StudType.WallEndStud:
                                result.AddRange(frame.GetWallEndBeams(doc));
                                break;

                            case StudType.WallStartSegmentStud:
                                result.AddRange(frame.GetWallStartSegmentBeams(doc));
                                break;

                            case StudType.WallEndSegmentStud:
                                result.AddRange(frame.GetWallEndSegmentBeams(doc));
                                break;

                            case StudType.HorAdditionalElementStud:
                                result.AddRange(frame.GetAdditionalHorizontalBeams(doc, frame));
                                break;

                            case StudType.VerAdditionalElementStud:
                                // The blocks flag is passed on, so the getter itself decides
                                // whether vertical blocks go in with the additional vertical
                                // beams.
                                result.AddRange(frame.GetAdditionalVerticalBeams(doc, frame, options.GetVerticalBlocksAsAdditionalStuds));

                                //additional support studs are included in additional stud selection
                                if (options.GetVerticalAdditionalSupportStudsAsAdditionalStuds)
                                {
                                    // Support beams join this kind only when the support flag is
                                    // set. Asking for VerAdditionalElementSupportStud in the same
                                    // call then adds them a second time.
                                    result.AddRange(frame.GetAdditionalVerticalSupportBeams(doc, frame));

                                    if (options.GetCopiedFrameStudsAsStuds &&
                                    frame.ExternalAdditionalFrameElements?.CopiedFrameElements != null)
                                        result.AddRange(frame.ExternalAdditionalFrameElements.CopiedFrameElements.GetAllBeams(doc, StudType.VerAdditionalElementSupportStud));
                                }

                                // Copied vertical blocks need both the copied flag and the blocks
                                // flag, so they follow the same blocks flag that was passed to the
                                // getter above.
                                if (options.GetCopiedFrameStudsAsStuds &&
                                    options.GetVerticalBlocksAsAdditionalStuds &&
                                    frame.ExternalAdditionalFrameElements?.CopiedFrameElements != null)
                                    result.AddRange(frame.ExternalAdditionalFrameElements.CopiedFrameElements.GetAllBeams(doc, StudType.AdditionalVerticalBlock));

                                break;
                            // The standalone block and support stud kinds read no options and add
                            // no copied frame elements, unlike the same beams folded into
                            // VerAdditionalElementStud.
                            case StudType.AdditionalVerticalBlock:
                                result.AddRange(frame.GetAdditionalVerticalBlockBeams(doc, frame));
                                break;
                            case StudType.VerAdditionalElementSupportStud:
                                result.AddRange(frame.GetAdditionalVerticalSupportBeams(doc, frame));
                                break;
                            // Kinds without a case add nothing.
                            default:
                                break;
                        }
                    }
                    catch { }
                }
            }
            catch { }
            // Always a new list, never null. It is empty when every kind failed or found nothing.
            return result;
        }
    }
}
