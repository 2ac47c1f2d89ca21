// Stand-in for the Revit host (RevitAPI): the running application (its geometry tolerances, in feet and radians)
// and its creation object.
namespace Autodesk.Revit.ApplicationServices
{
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
        /// <summary>The open document with that path, or a new (empty) document opened from it.</summary>
        public Autodesk.Revit.DB.Document OpenDocumentFile(string filePath)
        {
            foreach (Autodesk.Revit.DB.Document d in Documents) if (d.PathName == filePath) return d;
            var document = new Autodesk.Revit.DB.Document(System.IO.Path.GetFileNameWithoutExtension(filePath)) { PathName = filePath };
            Documents.Insert(document);
            return document;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public Autodesk.Revit.DB.Options NewGeometryOptions() => new Autodesk.Revit.DB.Options();
        public Autodesk.Revit.DB.CategorySet NewCategorySet() => new Autodesk.Revit.DB.CategorySet();
    }
}
