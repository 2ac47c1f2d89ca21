/*
 * Copies gap and division profile settings from a sheathing layout onto the volume division method
 * of a part maker, using either the vertical or the horizontal set of layout values. It can also
 * apply a division profile alone from its own data.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split
{
    /// <summary>
    /// Sets the gap and the division profile of a part division, as the sheathing layout gives them for
    /// vertical and for horizontal joints.
    /// </summary>
    public static class PartSplittingUtils
    {
        public static void SetVerticalGapAndDivisionProfile(PartMaker partMaker, SheathingLayout sheathingLayout)
        {
            // Vertical joints take VerticalGap; the mirror flag becomes the across flip, and the
            // along flip stays the along flip.
            SetGapAndDivisionProfile(partMaker, sheathingLayout.VerticalGap, sheathingLayout.GetVerticalDivisionSymbol(),
                sheathingLayout.VerticalDivisionProfileMirror, sheathingLayout.VerticalDivisionProfileAlongFlip);
        }

        public static void SetHorizontalGapAndDivisionProfile(PartMaker partMaker, SheathingLayout sheathingLayout)
        {
            // Horizontal joints use the layout's plain Gap value.
            SetGapAndDivisionProfile(partMaker, sheathingLayout.Gap, sheathingLayout.GetHorizontalDivisionSymbol(),
                sheathingLayout.HorizontalDivisionProfileMirror, sheathingLayout.HorizontalDivisionProfileAlongFlip);
        }

        /// <summary>
        /// An inactive profile leaves the division as it is.
        /// </summary>
        public static void SetDivisionProfile(PartMaker partMaker, DivisionProfileData divisionProfileData)
        {
            // The gap is never touched here, only the profile and its two flips.
            PartMakerMethodToDivideVolumes method = PartUtils.GetPartMakerMethodToDivideVolumeFW(partMaker);
            if (method == null || divisionProfileData == null || !divisionProfileData.HasActiveDivisionProfile())
                return;
            method.ProfileType = divisionProfileData.DivisionProfile;
            method.ProfileFlipAcross = divisionProfileData.FlipAcross;
            method.ProfileFlipAlong = divisionProfileData.FlipAlong;
        }

        private static void SetGapAndDivisionProfile(PartMaker partMaker, double gap, FamilySymbol divisionProfile, bool flipAcross, bool flipAlong)
        {
            PartMakerMethodToDivideVolumes method = PartUtils.GetPartMakerMethodToDivideVolumeFW(partMaker);
            // Without a volume division method nothing is written, not even the gap.
            if (method == null)
                return;
            method.DivisionGap = gap;
            // The gap is always written, but a null profile symbol leaves the current profile and
            // flips as they were.
            if (divisionProfile != null)
            {
                method.ProfileType = divisionProfile.Id;
                method.ProfileFlipAcross = flipAcross;
                method.ProfileFlipAlong = flipAlong;
            }
        }
    }
}
