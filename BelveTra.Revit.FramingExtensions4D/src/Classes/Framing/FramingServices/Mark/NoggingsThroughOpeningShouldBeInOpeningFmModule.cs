/*
 * Finds the noggings that belong with an opening's FM module, meaning noggings from managers that
 * insert noggings only on some kind of opening and whose segments name that opening in their
 * "NoggingIsOnlyThroughOpening" setting. A second check reports whether any such manager has a
 * segment tied to a preassembled opening. Errors are swallowed in both places, so callers get an
 * empty or partial list, or false.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    /// <summary>
    /// noggings through opening should be in fm module with opening
    /// </summary>
    public class NoggingsThroughOpeningShouldBeInOpeningFmModule
    {
        /// <summary>
        /// Matching compares the opening's UID with each segment's serialized setting. All beams of
        /// a matching segment are added, so one segment can contribute several instances.
        /// </summary>
        public static List<FamilyInstance> GetAttachedNoggingThroughOpening(FrameOpening fOpening, TotalFrame frame, Document doc)
        {
            List<FamilyInstance> attachedNoggings = new List<FamilyInstance>();

            try
            {
                // Managers that do not insert noggings, or that are not limited to openings, are
                // skipped before any segment is read.
                var nonogingManagersWithOpenings = frame.NoggingManagers.Managers.FindAll(nm => NoggingManagerShouldBeInModuleWithOpening(nm, frame));
                foreach (var nm in nonogingManagersWithOpenings)
                {
                    nm.GetAllSegments().ForEach(delegate (HorizontalFrameSegment x) {
                        // Segments without this setting are not tied to a single opening and are
                        // never attached.
                        if (x.GetSerializedSetting("NoggingIsOnlyThroughOpening", out string noggingIsOnlyThroughOpeningUid))
                        {
                            if (fOpening.OpeningInfo.OpeningUID == noggingIsOnlyThroughOpeningUid)
                            {
                                attachedNoggings.AddRange(x.GetAllBeams(doc));
                            }
                        }
                    });
                }
            }
            catch {}
            return attachedNoggings;
        }

        /// <summary>
        /// Both conditions must hold: the placement limits allow noggings only at openings, and
        /// insertion is switched on. The frame argument is not used.
        /// </summary>
        public static bool NoggingManagerShouldBeInModuleWithOpening(NoggingsManager nm, TotalFrame frame)
        {
            var r = NoggingPlacementLimitsUtils.AllowsOnlyOnSomeKindOfOpening(nm.Settings.Settings.Limits.PlacementLimits);
            return r && nm.Settings.Settings.InsertNoggings;
        }

        /// <summary>
        /// Returns true at the first segment whose referenced opening exists in the frame and is
        /// preassembled. Openings that cannot be found and any exceptions give false.
        /// </summary>
        public static bool NoggingManagerShouldBeInModuleWithOpening2(NoggingsManager nm, TotalFrame frame)
        {
            try
            {
                if (NoggingManagerShouldBeInModuleWithOpening(nm, frame))
                {
                    foreach (var hs in nm.GetAllSegments())
                    {
                        if (hs.GetSerializedSetting("NoggingIsOnlyThroughOpening", out string noggingIsOnlyThroughOpeningUid))
                        {
                            var opening = FrameOpeningUtils.FindOpening(frame, noggingIsOnlyThroughOpeningUid);
                            if (opening != null)
                            {
                                if (OpeningsFmModuleWriter.IsOpeningPreassembled(opening))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {}
            return false;
        }
    }
}
