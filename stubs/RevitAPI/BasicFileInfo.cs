// Stand-in for the Revit host (RevitAPI): facts about a model file read without opening it, and the
// version stamp of the document (DocumentVersion, which has no text of its own).
namespace Autodesk.Revit.DB
{
    public class BasicFileInfo
    {
        private readonly DocumentVersion _documentVersion = new DocumentVersion();

        public DocumentVersion GetDocumentVersion() => _documentVersion;

        /// <summary>Model files here are the stand-in's plain XML form, always of the running version.</summary>
        public static BasicFileInfo Extract(string file) => System.IO.File.Exists(file) ? new BasicFileInfo() : null;
        public bool IsSavedInCurrentVersion => true;
    }

    public class DocumentVersion
    {
    }
}
