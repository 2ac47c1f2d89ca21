/*
 * Bottom-cripple settings, adding to the shared cripple settings an alignment flag (on by default)
 * and a first-rotation flag.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class BottomCrippleSettings : CrippleSettingsBase
    {
        public bool AlignBottomCripplesWithTopCripples { get; set; } = true;
        public bool Rotate180First { get; set; }
    }
}
