// Stand-in for the Revit host (RevitAPI): facts about a model file read without opening it, and the
// version stamp of the document (DocumentVersion, which has no text of its own).
namespace Autodesk.Revit.DB
{
    public class BasicFileInfo
    {
        private readonly DocumentVersion _documentVersion = new DocumentVersion();

        public DocumentVersion GetDocumentVersion() => _documentVersion;
    }

    public class DocumentVersion
    {
    }
}
