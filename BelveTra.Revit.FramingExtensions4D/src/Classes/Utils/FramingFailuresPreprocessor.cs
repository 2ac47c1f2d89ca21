using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Deletes the warnings raised while assemblies and parts of a frame are made (joins, parts
    /// created from divided layers), so the work does not stop on each; errors are left to Revit.
    /// </summary>
    public class FramingFailuresPreprocessor : BelveTra.ElementExtentions.AssemblyDisassembleFailuresPreprocessor
    {
    }
}
