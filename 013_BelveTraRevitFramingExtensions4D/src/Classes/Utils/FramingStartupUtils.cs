using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Locations the framing tools set up at start: the installed component library.
    /// </summary>
    public static class FramingStartupUtils
    {
        /// <summary>
        /// The component library folder stored for the session; empty until a start stores it.
        /// </summary>
        public static string GetMainLibraryFilesLocation()
        {
            return ConfigAppDomain.GetComponentLibaryPath();
        }
    }
}
