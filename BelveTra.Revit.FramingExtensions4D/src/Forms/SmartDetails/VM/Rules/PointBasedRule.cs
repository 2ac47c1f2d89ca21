/*
 * Derives from SDRule and enables the connection type settings group box.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    public class PointBasedRule : SDRule
    {
        public PointBasedRule()
        {
            ConnTypeSettings.EnabledGroupBox = true;
        }
    }
}
