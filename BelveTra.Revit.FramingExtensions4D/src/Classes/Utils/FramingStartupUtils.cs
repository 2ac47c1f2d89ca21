using Autodesk.Revit.DB;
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

        /// <summary>
        /// Where the workshop's grid and gravity point families are: the component library folder.
        /// </summary>
        public static string GetWorkshopGridAndGravityPointMainLibraryFilesLocation()
        {
            return GetMainLibraryFilesLocation();
        }

        /// <summary>
        /// Makes the transaction's warnings go through the framing failures preprocessor.
        /// </summary>
        public static void InitFailureHandlingOptions(Transaction transaction)
        {
            FailureHandlingUtilities.SetFailureHandling(ref transaction, new FramingFailuresPreprocessor());
        }
    }
}
