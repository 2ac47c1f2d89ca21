// Stand-in for the Revit host (RevitAPIUI): an open document with its active view and the user's selection.
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        /// <summary>The type whose placement was last asked for; the user places it after the command.</summary>
        public ElementType PostedElementTypePlacement { get; private set; }
        public void PostRequestForElementTypePlacement(ElementType elementType) => PostedElementTypePlacement = elementType;

        public Document Document { get; }
        /// <summary>The user's selection in the document: every UIDocument of one document shares it.</summary>
        public Selection.Selection Selection => Selections.GetValue(Document, d => new Selection.Selection { Document = d });
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Document, Selection.Selection> Selections =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Document, Selection.Selection>();
        /// <summary>The view the document shows: the same as Document.ActiveView.</summary>
        public View ActiveView { get => Document.ActiveView; set { Document.ActiveView = value; GetOpenUIViews(); } }
        public void RequestViewChange(View view) => ActiveView = view;
        public void RefreshActiveView() { }
        /// <summary>The views open in windows: the active view, and each view made active since, until closed.</summary>
        public System.Collections.Generic.IList<UIView> GetOpenUIViews()
        {
            var open = OpenViews.GetValue(Document, d => new System.Collections.Generic.List<UIView>());
            open.RemoveAll(v => v.Closed);
            if (ActiveView != null && !open.Any(v => v.ViewId == ActiveView.Id)) open.Add(new UIView(ActiveView.Id));
            return open.ToList();
        }
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Document, System.Collections.Generic.List<UIView>> OpenViews =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Document, System.Collections.Generic.List<UIView>>();
        /// <summary>Zooms the view to the elements; the stand-in has no screen, so nothing changes.</summary>
        public void ShowElements(ElementSet elements) { }
        public void ShowElements(ElementId elementId) { }
        public void ShowElements(Element element) { }
        public void ShowElements(System.Collections.Generic.ICollection<ElementId> elementIds) { }
        private UIApplication _application;
        public UIApplication Application => _application ?? (_application = new UIApplication { ActiveUIDocument = this });
    }
}
