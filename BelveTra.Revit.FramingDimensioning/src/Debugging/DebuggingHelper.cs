/*
 * Holds the Revit UI application statically, and Document reads the active document on each
 * access, so UIApplication must be set first.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Debugging
{
    public static class DebuggingHelper
    {
        public static UIApplication UIApplication { get; set; }

        public static Document Document { get { return UIApplication.ActiveUIDocument.Document; } }
    }
}
