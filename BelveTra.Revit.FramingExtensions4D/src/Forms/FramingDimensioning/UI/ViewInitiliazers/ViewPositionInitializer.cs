/*
 * Positions a window with the shared Common.UI WindowAtCursorInitializer. Any exception it raises
 * is caught and discarded, so opening the window never fails at this step.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers
{
    public class ViewPositionInitializer : IViewInitializer
    {
        public void InitializeView(Window view)
        {
            try
            {
                Common.UI.WindowAtCursorInitializer.Init(view);
            }
            catch
            {
                // keep initial position
            }
        }
    }
}
