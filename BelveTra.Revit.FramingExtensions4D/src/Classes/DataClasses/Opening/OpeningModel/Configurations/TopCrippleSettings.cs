/*
 * Top-cripple settings, adding to the shared cripple settings diagonal placement, header or sill
 * verticals, a panel type (Pratt by default) and a same-as-bottom flag (on by default).
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class TopCrippleSettings : CrippleSettingsBase
    {
        public bool DiagonalPlacing { get; set; }
        public double DiagonalOffset { get; set; }
        public bool CreateVerticalsInHeaderSill { get; set; }
        public CrippleType PanelType { get; set; } = CrippleType.Pratt;
        public bool TopAndBottomCripplesAreSame { get; set; } = true;
        public bool Rotate180 { get; set; }
    }
}
