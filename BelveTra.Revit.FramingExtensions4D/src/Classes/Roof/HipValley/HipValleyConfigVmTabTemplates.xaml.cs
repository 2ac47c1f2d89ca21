/*
 * Code-behind for the XAML templates class, and its constructor adds no behavior.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public partial class HipValleyConfigVmTabTemplates
    {
        public HipValleyConfigVmTabTemplates()
        {
        }
    }
}
