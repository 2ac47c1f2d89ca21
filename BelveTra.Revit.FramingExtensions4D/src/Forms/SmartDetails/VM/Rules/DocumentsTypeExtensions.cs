/*
 * Maps a DocumentsType to whether linked documents, the current document or both are included.
 * LikedAndCurrentDocuments is true for both checks, and any other value is false for both.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    public static class DocumentsTypeExtensions
    {
        public static bool IncludesLinkedDocuments(this DocumentsType docType)
        {
            return docType == DocumentsType.LinkedDocuments || docType == DocumentsType.LikedAndCurrentDocuments;
        }

        public static bool IncludesCurrentDocument(this DocumentsType docType)
        {
            return docType == DocumentsType.CurrentDocument || docType == DocumentsType.LikedAndCurrentDocuments;
        }
    }
}
