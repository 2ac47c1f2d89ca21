/*
 * Holds the division-profile settings read for one element, and pairs a part with its split-curve
 * data; neither class does more than store values.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile
{
    public class DivisionProfileData
    {
        public bool ApplyDivisionProfile;
        public ElementId DivisionProfile = ElementId.InvalidElementId;
        public bool FlipAcross;

        public bool FlipAlong;

        /// <summary>
        /// True only when the switch is on and a profile id has been set.
        /// </summary>
        public bool HasActiveDivisionProfile() => ApplyDivisionProfile && DivisionProfile != ElementId.InvalidElementId;
    }

    public class PartAndSplitCurveWithDivisionProfileData
    {
        public Part Part;
        public SplitCurveWithDivisionProfileData Data;

        public PartAndSplitCurveWithDivisionProfileData(Part part, SplitCurveWithDivisionProfileData data)
        {
            this.Part = part;
            this.Data = data;
        }
    }
}
