using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D
{
    // The piece of GLOBAL_SETTINGS that builds without the framing engine (GLOBAL_SETTINGS.cs
    // waits for it): the shared document that the Smart Dimensions starts set.
    public static partial class GLOBAL_SETTINGS
    {
        public static Document DocumentStatic;
    }
}
