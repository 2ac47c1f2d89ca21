using Autodesk.Revit.DB;

namespace BelveTra.Revit.SortAndCope.Classes
{
    /// <summary>
    /// Deletes the warnings raised in the transaction it is attached to, so that coping many
    /// members does not stop on each warning; errors are left to the host.
    /// </summary>
    public class FailuresPreprocessor : BelveTra.ElementExtentions.AssemblyDisassembleFailuresPreprocessor
    {
    }
}
