using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// The main frame's section of the advanced CNC export settings.
    /// </summary>
    public class MainFrameConfiguration : UiGroupCaption
    {
        public static MainFrameConfiguration InitNew()
        {
            return new MainFrameConfiguration();
        }
    }
}
