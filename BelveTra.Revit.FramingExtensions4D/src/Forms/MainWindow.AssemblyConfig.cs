using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// Piece of MainWindow for the workshop drawing configurations (cbConfigsA).
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Shows the configuration chosen in cbConfigsA: the window's view model
        /// (ConfigManagerWithCommands) rebuilds its list of views; false when there is none.
        /// </summary>
        public bool PreviewAssemblyConfig()
        {
            return (DataContext as ConfigManagerWithCommands)?.RefreshAssemblyViews() != null;
        }
    }
}
