using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers
{
    /// <summary>
    /// Usage example in a case when <see cref="IViewInitializer"/> is obvligent param in a view.
    /// </summary>
    public class EmptyViewInitializer : IViewInitializer
    {
        public void InitializeView(Window view) { }
    }
}
