/*
 * Derives from SDRule and adds no members of its own.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    public class LineBasedRule : SDRule
    {
        public LineBasedRule()
        {
        }
    }
}
