/*
 * Selects and zooms to the model elements of the grid's selected rows, and isolates elements in
 * the active view by hiding everything else. Isolating and unhiding share _hiddenElements: each
 * isolation first unhides what the previous one hid, then records the ids it hides, so unhiding
 * restores exactly those and leaves elements hidden beforehand untouched. Every hide or unhide
 * runs in its own transaction on the view's document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

namespace BelveTra.Revit.Extentions.BIDGUI.ElementViewController
{
    /// <summary>Shows the elements of the selected rows in the model (selects them and zooms to them).</summary>
    public class ElementViewControl
    {
        public const string menuItemShowElements = "menuItemShowElements";
        readonly UcBidData _bidData;
        readonly string _elementColumn;
        readonly DocumentContainer _docHolder;
        /// <summary>
        /// Ids hidden by the last isolation; emptied after unhiding, so a repeated unhide does
        /// nothing.
        /// </summary>
        readonly List<ElementId> _hiddenElements = new List<ElementId>();

        public ElementViewControl(UcBidData bidData, string elementColumn, DocumentContainer docHolder)
        {
            _bidData = bidData;
            _elementColumn = elementColumn;
            _docHolder = docHolder;
        }

        /// <summary>Adds its command to the grid's commands.</summary>
        public void InitializeConroller()
        {
            _bidData.CommandsController?.AddCommand(menuItemShowElements, (s, e) => ShowSelectedElements());
        }

        public void ShowSelectedElements()
        {
            var ids = BidDataUtils.GetSelectedElements(_bidData.dataGridView).Select(el => el.Id).ToList();
            // With no row selected it returns, leaving the current model selection unchanged.
            if (ids.Count == 0)
                return;
            _docHolder.ActiveUiDocument.Selection.SetElementIds(ids);
            _docHolder.ActiveUiDocument.ShowElements(ids);
        }

        /// <summary>Hides the other elements of the active view; what it hides is kept to be unhidden.</summary>
        public void InitIsolateElements(List<Element> elementsToIsolate)
        {
            // Undoing the previous isolation first keeps the list to one isolation's ids and makes
            // the elements it hid candidates again.
            UnhideHiddenElementsWithoutTask();
            var view = _docHolder.ActiveUiDocument.ActiveView;
            var ids = elementsToIsolate.Select(e => e.Id).ToList();
            // Only elements of this view that are not element types, not to be isolated, hideable
            // and still visible are collected.
            var toHide = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType()
                .Where(e => !ids.Contains(e.Id) && e.CanBeHidden(view) && !e.IsHidden(view)).Select(e => e.Id).ToList();
            SetHidden(view, toHide, true);
            _hiddenElements.AddRange(toHide);
        }

        /// <summary>Unhides what the isolation hid, at once.</summary>
        public void UnhideHiddenElementsWithoutTask()
        {
            if (_hiddenElements.Count == 0)
                return;
            SetHidden(_docHolder.ActiveUiDocument.ActiveView, _hiddenElements, false);
            // Cleared only after SetHidden returns, so if the transaction throws the ids stay for
            // another attempt.
            _hiddenElements.Clear();
        }

        /// <summary>The same, handed to the modeless task executor where a modeless window registered one.</summary>
        public void UnhideHiddenElementsWithTask()
        {
            TaskExecutor.ExecuteTaskModalOrModless(UnhideHiddenElementsWithoutTask);
        }

        private static void SetHidden(View view, List<ElementId> ids, bool hide)
        {
            using (var transaction = new Transaction(view.Document, hide ? "Isolate" : "Unhide"))
            {
                // One transaction per call gives a single undo step named Isolate or Unhide.
                transaction.Start();
                if (hide) view.HideElements(ids); else view.UnhideElements(ids);
                transaction.Commit();
            }
        }
    }
}
