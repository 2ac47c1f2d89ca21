/*
 * Settings shared by top and bottom cripples; a new instance means one stud, spacing 2.0,
 * distribution by spacing and centered spacing.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class CrippleSettingsBase
    {
        public int StudCount { get; set; } = 1;
        public double StartOffset { get; set; }  // topcrippleofset or bottom cripple offset
        public double Spacing { get; set; } = 2.0;
        public bool DistributeBySpacing { get; set; } = true;
        public CrippleSpacingType SpacingType { get; set; } = CrippleSpacingType.Centered;
        public bool UseTrimmerFamilyForTopCripples { get; set; }
    }
}
