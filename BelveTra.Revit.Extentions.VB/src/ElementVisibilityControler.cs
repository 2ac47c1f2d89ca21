/*
 * Hides and reveals elements in a Revit view and selects elements in the UI. IsolateElements hides
 * every other hideable, still-visible element of a view and records them in _hiddenElements.
 * UnhideHiddenElements later reveals that list and empties it. View changes run inside a
 * SubTransaction, so a transaction must already be open on the document. After each change the
 * document is regenerated and the active view refreshed. The selection overloads by id or by
 * element all end in the static overload that takes a UIDocument, and every method apart from the
 * constructor catches and discards exceptions.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.VB
{
    public class ElementVisibilityControler
    {
        private UIDocument _document;
        /// <summary>
        /// Elements this controller hid in its last isolate; it is shared state between isolating
        /// and unhiding, and it is emptied when it is unhidden.
        /// </summary>
        private List<Element> _hiddenElements;

        public int HiddenElementCount
        {
            get { return _hiddenElements.Count; }
        }

        public ElementVisibilityControler(UIDocument doc)
        {
            _hiddenElements = new List<Element>();
            _document = doc;
        }

        public void UnhideHiddenElements()
        {
            try
            {
                // The field itself is passed, so UnhideElements clears it once the elements are
                // shown again.
                this.UnhideElements(_hiddenElements);
            }
            catch (Exception ex)
            {               
            }
        }

        public void UnhideElements(List<Element> elements)
        {
            try
            {
                // An empty list starts no subtransaction and causes no regenerate or refresh.
                if (elements.Count > 0)
                {
                    SubTransaction sub = new SubTransaction(_document.Document);
                    if (sub.Start() == TransactionStatus.Started)
                    {
                        foreach (Element e in elements)
                        {
                            // Null entries and elements already visible in the active view are
                            // skipped.
                            if (e != null && e.IsHidden(_document.Document.ActiveView))
                                ViewUtils.UnHideElement(_document.Document.ActiveView, e);
                        }
                        // Clearing the list here also empties the caller's list, because it is the
                        // same object; for UnhideHiddenElements that means the controller forgets
                        // what it hid.
                        elements.Clear();
                        sub.Commit();
                        DocumentRefreshUtils.RegenerateDocument(_document.Document);
                        _document.RefreshActiveView();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void IsolateElements(List<Element> elementsToIsolate)
        {
            try
            {
                Autodesk.Revit.DB.View curView = _document.Document.ActiveView;

                this.IsolateElements(elementsToIsolate, curView);
            }
            catch (Exception ex)
            {               
            }
        }

        public void IsolateElements(List<Element> elementsToIsolate, Autodesk.Revit.DB.View view)
        {
            try
            {
                // A previous isolation is undone first, so its elements are not left hidden and
                // the list then holds only this run's elements.
                if (_hiddenElements.Count > 0)
                    this.UnhideHiddenElements();

                SubTransaction sub = new SubTransaction(_document.Document);
                if (sub.Start() == TransactionStatus.Started)
                {
                    FilteredElementCollector col = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType();
                    IList<Element> visibleInCurView = col.ToElements();
                    foreach (Element e in visibleInCurView)
                    {
                        // Candidates are every non-type element owned by the view that is not a
                        // target, can be hidden there and is still shown; targets are matched by
                        // id, since the collector may hand out other objects for the same elements.
                        if (!elementsToIsolate.Exists(t => t.Id == e.Id) && e.CanBeHidden(view) && !e.IsHidden(view))
                            _hiddenElements.Add(e);
                    }

                    try
                    {
                        // A failed hide is only logged, so the list can still be trimmed below and
                        // the subtransaction committed.
                        ViewUtils.HideElements(view, _hiddenElements);
                    }
                    catch (Exception ex) 
                    {
                        Debug.WriteLine("ERROR: " + ex.Message);
                    }

                    // Only elements that really ended up hidden stay recorded, so a later unhide
                    // touches just those.
                    _hiddenElements.RemoveAll(x => !x.IsHidden(view));
                    elementsToIsolate.RemoveAll(x => !x.IsHidden(view));

                    sub.Commit();
                    DocumentRefreshUtils.RegenerateDocument(_document.Document);
                    _document.RefreshActiveView();
                }
            }
            catch (Exception ex)
            {               
            }
        }

        public void SelectElementInModel(IEnumerable<int> ids)
        {
            try
            {
                // The ids are resolved against the document behind this controller's UIDocument.
                SelectElementInModel(ids, this._document.Document);
            }
            catch (Exception ex) 
            {               
            }
        }

        public void SelectElementInModel(IEnumerable<Element> elementsToSelect)
        {
            try
            {
                SelectElementInModel(elementsToSelect, this._document);
            }
            catch (Exception ex)
            {               
            }
        }

        public static void SelectElementInModel(IEnumerable<int> ids, Document doc)
        {
            try
            {
                ElementSet selectionSet = new ElementSet();
                foreach (int id in ids)
                {
                    // Each id is looked up separately and inserted into the set before the
                    // selection is made.
                    Element e = CollectorUtils.GetElement(doc, id);
                    selectionSet.Insert(e);
                }

                // A new UIDocument is wrapped around the plain Document, because the selection
                // call needs the UI-level object.
                ElementVisibilityControler.SelectElementInModel(selectionSet.Cast<Element>().ToList(), new UIDocument(doc));
            }
            catch (Exception ex) 
            {               
            }
        }

        public static void SelectElementInModel(IEnumerable<Element> elementsToSelect, UIDocument doc)
        {
            try
            {
                // A null or empty sequence changes no selection and triggers no refresh.
                if (!CollectionUtils.IsNullOrEmptyIList(elementsToSelect))
                {
                    SelectionUtils.SelectElements(doc, elementsToSelect.ToList(), true);
                    doc.RefreshActiveView();
                }
            }
            catch (Exception ex) 
            {               
            }
        }
    }
}
