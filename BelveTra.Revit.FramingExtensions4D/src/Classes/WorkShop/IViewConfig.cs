using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// A workshop view configuration, as the dimensioning, tagging and view placement read it.
    /// </summary>
    public interface IViewConfig
    {
        /// <summary>The configuration item of a created view; null when no item fits it.</summary>
        IViewConfigItem GetIViewParameters(View view);
        bool GetReverseFrontBackViews(FramingHost frameHost);
    }
}
