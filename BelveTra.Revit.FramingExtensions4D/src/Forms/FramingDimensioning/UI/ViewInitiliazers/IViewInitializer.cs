using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers
{
    /// <summary>
    /// Sets up a window (position, size) before it is shown.
    /// </summary>
    public interface IViewInitializer
    {
        void InitializeView(Window view);
    }
}
