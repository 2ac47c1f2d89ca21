// Stand-in for the Revit host (RevitAPI): linked models. A RevitLinkInstance places another document in
// the host with a transform (its type, a RevitLinkType, carries the link's file name); placing one loads
// the linked document into the host's application, as Revit does. DocumentSet lists open documents.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> _items = new List<Document>();
        public int Size => _items.Count;
        public bool Insert(Document document) { if (_items.Contains(document)) return false; _items.Add(document); return true; }
        internal bool Remove(Document document) => _items.Remove(document);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class RevitLinkType : ElementType
    {
        public RevitLinkType(Document host, Document linkDocument) : base(host)
        {
            Name = linkDocument.Title + ".rvt";
            Category = Category.GetCategory(host, BuiltInCategory.OST_RvtLinks);
        }
    }

    public class RevitLinkInstance : Instance
    {
        private readonly Document _linkDocument;

        public RevitLinkInstance(Document host, Document linkDocument, Transform transform) : base(host)
        {
            _linkDocument = linkDocument;
            linkDocument.IsLinked = true;
            host.Application.Documents.Insert(linkDocument);
            TypeId = new RevitLinkType(host, linkDocument).Id;
            Category = Category.GetCategory(host, BuiltInCategory.OST_RvtLinks);
            Name = linkDocument.Title + ".rvt";
            Transform = transform;
        }

        public Document GetLinkDocument() => _linkDocument;
    }
}
