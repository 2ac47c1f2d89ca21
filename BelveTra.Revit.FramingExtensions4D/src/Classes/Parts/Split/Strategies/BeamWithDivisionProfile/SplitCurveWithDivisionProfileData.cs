/*
 * Pairs a splitting curve with division profile data so they travel together as one split setting.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile
{
    public class SplitCurveWithDivisionProfileData
    {
        public SplittingCurve SplitCurve;
        public DivisionProfileData DivisionProfileData;

        public SplitCurveWithDivisionProfileData(SplittingCurve splitCurve, DivisionProfileData divisionProfileData)
        {
            SplitCurve = splitCurve;
            DivisionProfileData = divisionProfileData;
        }

        /// <summary>
        /// Copies both fields from other, which must not be null.
        /// </summary>
        public SplitCurveWithDivisionProfileData(SplitCurveWithDivisionProfileData other)
        {
            SplitCurve = other.SplitCurve;
            DivisionProfileData = other.DivisionProfileData;
        }
    }
}
