using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// Holds the project document for WPF windows and view models that are bound before a command's
    /// document container exists.
    /// </summary>
    public class WPF_DOC_HACk
    {
        public Document ProjectDocument { get; set; }
    }
}
