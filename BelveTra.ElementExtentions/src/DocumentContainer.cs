using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// The document a command works on, taken from the running session, with its linked documents
    /// and their placements, and the transaction and sub-transaction the command keeps open on it.
    /// </summary>
    public class DocumentContainer
    {
        private Transaction _transaction;
        private SubTransaction _subTransaction;

        /// <param name="includeCopyPastedLinkInstances">List every placement of a linked model, not only the first.</param>
        public DocumentContainer(UIApplication uiApp, bool includeCopyPastedLinkInstances = false)
        {
            UiApp = uiApp;
            UiDoc = uiApp.ActiveUIDocument;
            Doc = UiDoc.Document;
            AllDocumentsInfo = DocumentInfo.GetAllDocumentsInformation(Doc, includeCopyPastedLinkInstances) ?? new List<DocumentInfo>();
        }

        public UIApplication UiApp { get; }
        public UIDocument UiDoc { get; }
        public Document Doc { get; }
        /// <summary>The document active in the session now, which may have changed since this was made.</summary>
        public UIDocument ActiveUiDocument => UiApp.ActiveUIDocument;
        public Document CurrentProjectDocument => ActiveUiDocument?.Document ?? Doc;
        /// <summary>The name in the project information of the document, or null.</summary>
        public string ProjectInformationName => CurrentProjectDocument?.ProjectInformation?.Name;
        /// <summary>The linked documents, each with its placement, and the document itself last.</summary>
        public List<DocumentInfo> AllDocumentsInfo { get; }
        public List<DocumentInfo> LinkedDocumentsInfo => AllDocumentsInfo.Where(x => x.LinkDocInst != null).ToList();
        public List<Document> AllDocuments => AllDocumentsInfo.Select(x => x.Doc).ToList();
        public DisplayUnit DisplayUnitSystem => Doc.DisplayUnitSystem;
        public double ShortCurveTolerance => Doc.Application.ShortCurveTolerance;

        public bool DocumentIsCurrentDocument(Document document) => document != null && document.Equals(Doc);
        public bool IsElementLinked(Element element) => element != null && !DocumentIsCurrentDocument(element.Document);

        /// <summary>Finds the element in the document or its links; transform places a linked one in the document, null otherwise.</summary>
        public Element GetElement(string uniqueId, ref Transform transform)
        {
            foreach (DocumentInfo info in AllDocumentsInfo)
            {
                Element element = info.Doc.GetElement(uniqueId);
                if (element != null)
                {
                    transform = info.LinkDocInst?.GetTransform();
                    return element;
                }
            }
            return null;
        }

        public void RegenerateDocument() => Doc.Regenerate();
        public void RefreshActiveView() => ActiveUiDocument?.RefreshActiveView();
        public void RegenerateWithRefreshActiveView()
        {
            RegenerateDocument();
            RefreshActiveView();
        }

        public Transaction StartTransaction(string name, IFailuresPreprocessor failuresPreprocessor = null, Document document = null)
        {
            _transaction = new Transaction(document ?? Doc, name);
            if (failuresPreprocessor != null)
                _transaction.SetFailureHandlingOptions(_transaction.GetFailureHandlingOptions().SetFailuresPreprocessor(failuresPreprocessor));
            _transaction.Start();
            return _transaction;
        }

        /// <summary>Commits (or rolls back) the open transaction; with dispose it is then forgotten.</summary>
        public void CommitTransaction(bool rollback = false, bool dispose = true)
        {
            if (_transaction == null) return;
            if (_transaction.HasStarted())
            {
                if (rollback) _transaction.RollBack();
                else _transaction.Commit();
            }
            if (dispose)
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        public SubTransaction StartSubTransaction(Document document = null)
        {
            _subTransaction = new SubTransaction(document ?? Doc);
            _subTransaction.Start();
            return _subTransaction;
        }

        public void CommitSubTransaction(bool rollback = false, bool dispose = true)
        {
            if (_subTransaction == null) return;
            if (_subTransaction.HasStarted())
            {
                if (rollback) _subTransaction.RollBack();
                else _subTransaction.Commit();
            }
            if (dispose)
            {
                _subTransaction.Dispose();
                _subTransaction = null;
            }
        }
    }
}
