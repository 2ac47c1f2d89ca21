using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations
{
    /// <summary>
    /// Assembly view configuration repository read from the library.
    /// </summary>
    public class AssemblyViewConfigRepositoryFromLibrary : AssemblyViewConfigRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyViewConfigRepositoryFromLibrary" /> class.
        /// </summary>
        /// <param name="doc">The revit document.</param>
        /// <param name="path">The path to configuration.</param>
        public AssemblyViewConfigRepositoryFromLibrary(Document doc, string path) : base(path, doc, false)
        {

        }
    }
}
