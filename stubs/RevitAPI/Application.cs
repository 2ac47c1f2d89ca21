// Stand-in for the Revit host (RevitAPI): the running application (its geometry tolerances, in feet and radians)
// and its creation object.
namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType { Unknown = -1, English_USA = 0, German = 1, Spanish = 2, French = 3, Italian = 4, Dutch = 5, Chinese_Simplified = 6, Chinese_Traditional = 7, Japanese = 8, Korean = 9, Russian = 10, Czech = 11, Polish = 12, Hungarian = 13, Brazilian_Portuguese = 14, English_GB = 15 }

    public class Application
    {
        public double ShortCurveTolerance => Autodesk.Revit.DB.Line.ShortCurveTolerance;
        public double VertexTolerance => 0.0005233832795;
        public double AngleTolerance => 0.00174532925199433;
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        /// <summary>The path of the shared parameter file; OpenSharedParameterFile reads it (null when there is none).</summary>
        public string SharedParametersFilename { get; set; } = string.Empty;
        public Autodesk.Revit.DB.DefinitionFile OpenSharedParameterFile() => Autodesk.Revit.DB.DefinitionFile.Open(SharedParametersFilename);
        /// <summary>The open documents: the project and the models loaded as its links.</summary>
        public Autodesk.Revit.DB.DocumentSet Documents { get; } = new Autodesk.Revit.DB.DocumentSet();
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public Autodesk.Revit.DB.AddInId ActiveAddInId { get; set; } = new Autodesk.Revit.DB.AddInId(System.Guid.Empty);
        /// <summary>The open document with that path, or a new (empty) document opened from it.</summary>
        public Autodesk.Revit.DB.Document OpenDocumentFile(string filePath)
        {
            foreach (Autodesk.Revit.DB.Document d in Documents) if (d.PathName == filePath) return d;
            var document = new Autodesk.Revit.DB.Document(System.IO.Path.GetFileNameWithoutExtension(filePath), this) { PathName = filePath };
            return document;
        }

        public Autodesk.Revit.DB.Document OpenDocumentFile(Autodesk.Revit.DB.ModelPath modelPath, Autodesk.Revit.DB.OpenOptions openOptions) =>
            OpenDocumentFile(Autodesk.Revit.DB.ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));

        /// <summary>A new project from the template: an empty document named after it.</summary>
        public Autodesk.Revit.DB.Document NewProjectDocument(string templateFileName)
        {
            var document = new Autodesk.Revit.DB.Document(System.IO.Path.GetFileNameWithoutExtension(templateFileName));
            Documents.Insert(document);
            return document;
        }

        private System.Collections.Generic.Dictionary<string, string> _libraryPaths = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>The library paths (name -> folder); a copy: changes count only once handed back through SetLibraryPaths.</summary>
        public System.Collections.Generic.IDictionary<string, string> GetLibraryPaths() => new System.Collections.Generic.Dictionary<string, string>(_libraryPaths);
        public void SetLibraryPaths(System.Collections.Generic.IDictionary<string, string> paths) => _libraryPaths = new System.Collections.Generic.Dictionary<string, string>(paths);

        public event System.EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs> DocumentClosing;
        public event System.EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs> DocumentClosed;
        public event System.EventHandler<Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs> DocumentSavedAs;
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public Autodesk.Revit.DB.Options NewGeometryOptions() => new Autodesk.Revit.DB.Options();
        public Autodesk.Revit.DB.CategorySet NewCategorySet() => new Autodesk.Revit.DB.CategorySet();
        public Autodesk.Revit.DB.InstanceBinding NewInstanceBinding(Autodesk.Revit.DB.CategorySet categories) => new Autodesk.Revit.DB.InstanceBinding(categories);
        public Autodesk.Revit.DB.TypeBinding NewTypeBinding(Autodesk.Revit.DB.CategorySet categories) => new Autodesk.Revit.DB.TypeBinding(categories);
    }
}
