// Stand-in for the Revit host (RevitAPI): the arguments of the application's document events
// (Application.DocumentClosing, DocumentClosed, DocumentSavedAs).
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }
        public int DocumentId { get; }
    }

    public class DocumentSavedAsEventArgs : EventArgs
    {
        public DocumentSavedAsEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
