/*
 * Drives the replace-window, replace-door and replace-curtain-wall commands and filters the
 * element browser's selection. Each replace task reads the browser's selected elements and turns
 * them into ids. It then initializes a CategoryBrowserController and passes that controller to a
 * CategoryBrowserForm, which it shows modally. The controller's replace and keep-dimensions
 * methods are registered as the form's callbacks. The two visibility predicates decide from the
 * selection's document and categories whether a replace command applies. FilterSelectedElements
 * rebuilds the browser's selected set from the Revit selection and then refreshes the grid and
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using DocumentUtils = BelveTra.ElementUtils.DocumentUtils;
using GeneralUtils = BelveTra.ElementUtils.GeneralUtils;
using SelectionUtils = BelveTra.ElementUtils.SelectionUtils;
using Form = System.Windows.Forms.Form;
using TreeNode = System.Windows.Forms.TreeNode;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, IModifyElementsController2
    {
        #region Replace Window / Door Common

        private void ReplaceWindowClickTask(object sender, EventArgs e)
        {
            var eids = _elementBrowser.GetSelectedElements();

            var elementIds = GeneralUtils.GetElementIds(eids);

            ElementId categoryId = new ElementId(BuiltInCategory.OST_Windows);

            // The same new Form instance is handed to both the controller and the category form.
            Form mForm = new Form();
            CategoryBrowserForm cbf = new CategoryBrowserForm(null);
            // An all-skylight selection gets the skylight replace callback and keeps only families
            // with an integer WINDOW_TYPE_ID. Any other selection gets the window callback,
            // excludes those families and shows the type-name configuration button, so the two
            // branches list opposite family sets.
            if (SelectionUtils.isAllSelectedSkylights(elementIds, _elementBrowser.uiApp))
            {
                CategoryBrowserController cbc = new CategoryBrowserController();
                // The controller is initialized before the form so that it can be passed into
                // cbf.Initialize and its methods registered as callbacks.
                cbc.Initialize(_elementBrowser.uiApp, categoryId, elementIds, mForm);

                cbf.buttonOkCallBack(cbc.replaceWithSkylightCall);
                cbf.cbKeepOldDimensionsCallBack(cbc.cbKeepOldDimensionsCheckedChanged);
                cbf.Initialize(_elementBrowser.uiApp, categoryId, elementIds, mForm, cbc);

                int found_str = 4;
                cbf.IncludeOnlyCategoryFamilyHavingBuiltinParameter(categoryId, BuiltInParameter.WINDOW_TYPE_ID, StorageType.Integer, found_str);
            }
            else
            {
                CategoryBrowserController cbc = new CategoryBrowserController();
                cbc.Initialize(_elementBrowser.uiApp, categoryId, elementIds, mForm);

                cbf.buttonOkCallBack(cbc.replaceWithWindowCall);
                cbf.cbKeepOldDimensionsCallBack(cbc.cbKeepOldDimensionsCheckedChanged);

                cbf.Initialize(_elementBrowser.uiApp, categoryId, elementIds, mForm, cbc);
                cbf.buttonTypeNameConfigurationVisible(true);

                int found_str = 4;
                cbf.ExcludeCategoryFamilyHavingBuiltinParameter(categoryId, BuiltInParameter.WINDOW_TYPE_ID, StorageType.Integer, found_str);
            }

            cbf.SetFormCaption(Localization.GetString("menuItemReplaceWindow"));

            cbf.ShowDialog();
        }



        /// <summary>
        /// Returns false as soon as any non-null element belongs to a document that is not the
        /// active UI document.
        /// </summary>
        public bool SetReplaceWindowVisible(List<Element> selectedElements, UIApplication uiApp)
        {
            int catFilter = 0;
            int selCount = selectedElements.Count;

            foreach (var el in selectedElements)
            {
                if (el == null)
                {
                    continue;
                }
                Document doc = el.Document;
                if (!DocumentUtils.IsActiveUIDocument(uiApp, doc))
                {
                    return false;
                }
            }

            // The first element's category picks the path; a null first element or null category
            // gives id 0 and falls through to the counting loop.
            var e0 = selectedElements.FirstOrDefault();
            var cat = e0?.Category;

            int cat_Id = cat?.Id.IntegerValue ?? 0;
            bool windowCat = cat_Id == -2000014; // Windows category

            if (windowCat)
            {
                List<int> elementIds = GeneralUtils.GetElementIds(selectedElements);

                // Returns false when SelectionUtils reports skylights mixed with regular windows;
                // the all-skylight and regular-window branches both return true.
                if (SelectionUtils.isAtLeastOneSkylightAndOneWindow(elementIds, _uiApp))
                {
                    return false;
                }

                if (SelectionUtils.isAllSelectedSkylights(elementIds, _uiApp))
                {
                    return true;
                }
                else // regular window
                {
                    return true;
                }
            }

            // Every element must have a category and be in Windows; a null category returns false
            // at once.
            foreach (Element el in selectedElements)
            {
                if (el.Category == null)
                {
                    return false;
                }
                if (el.Category.Id.IntegerValue == -2000014) // windows
                {
                    catFilter++;
                }
            }

            // The count check rejects empty and partial selections: 3 windows out of 3 gives true,
            // 2 out of 3 gives false, and an empty list gives 0, which is false.
            if (catFilter == selCount && catFilter != 0) //filter windows and > 0
            {
                return true;
            }

            return false;
        }

        //doors
        public bool SetReplaceDoorVisible(List<Element> selectedElements, UIApplication uiApp)
        {
            // Same rule as the window check but for the Doors category, with no null-element skip.
            // For example, 2 doors out of 2 gives true, while 2 doors plus a wall gives 2 != 3,
            // which is false.
            int selCount = selectedElements.Count;
            int catFilter = 0;

            foreach (var el in selectedElements)
            {
                Document doc = el.Document;
                if (!DocumentUtils.IsActiveUIDocument(uiApp, doc))
                {
                    return false;
                }
                if (el.Category == null)
                {
                    return false;
                }
                if (el.Category.Id.IntegerValue == -2000023) // doors
                {
                    catFilter++;
                }
            }

            if (catFilter == selCount && catFilter != 0) //filter doors and > 0
            {
                return true;
            }
            return false;
        }

        private void ReplaceDoorClick(object sender, EventArgs e)
        {
            // Runs the door task through TaskExecutor rather than directly from the click handler.
            TaskExecutor.ExecuteTaskModalOrModless(() => ReplaceDoorClickTask(sender, e), "");
        }


        private void ReplaceDoorClickTask(object sender, EventArgs e)
        {
            var eids = _elementBrowser.GetSelectedElements();
            // Elements with a null Location are dropped before their ids are collected, so they
            // are never passed to the replace dialog.
            eids.RemoveAll(x => x.Location == null);
            var elementIds = GeneralUtils.GetElementIds(eids);
            ElementId categoryId = new ElementId(BuiltInCategory.OST_Doors);

            Form mForm = new Form();
            CategoryBrowserForm cbf = new CategoryBrowserForm(null);

            CategoryBrowserController cbc = new CategoryBrowserController();
            cbc.Initialize(_uiApp, categoryId, elementIds, mForm);

            cbf.buttonOkCallBack(cbc.replaceWithDoorCall);
            cbf.cbKeepOldDimensionsCallBack(cbc.cbKeepOldDimensionsCheckedChanged);
            cbf.Initialize(_uiApp, categoryId, elementIds, mForm, cbc);

            // Unlike the window task, this task explicitly shows the keep-old-dimensions checkbox.
            cbf.ShowKeepOldDimensionsCheckBox(true);
            cbf.buttonTypeNameConfigurationVisible(true);
            cbf.SetFormCaption(Localization.GetString("menuItemReplaceDoor"));
            cbf.ShowDialog();
        }


        private void ReplaceCurtainWallClick(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => ReplaceCurtainWallClickTask(sender, e), "");
        }

        private void ReplaceCurtainWallClickTask(object sender, EventArgs e)
        {

            var eids = _elementBrowser.GetSelectedElements();

            var elementIds = GeneralUtils.GetElementIds(eids);

            // Curtain walls are replaced by windows, so the form browses the Windows category. It
            // uses the same family exclusion as the regular window branch.
            ElementId categoryId = new ElementId(BuiltInCategory.OST_Windows);

            Form mForm = new Form();
            CategoryBrowserForm cbf = new CategoryBrowserForm(null);

            CategoryBrowserController cbc = new CategoryBrowserController();
            cbc.Initialize(_uiApp, categoryId, elementIds, mForm);

            cbf.buttonOkCallBack(cbc.replaceCurtainWallWithWindowCall);
            cbf.cbKeepOldDimensionsCallBack(cbc.cbKeepOldDimensionsCheckedChanged);
            cbf.Initialize(_uiApp, categoryId, elementIds, mForm, cbc);
            int found_str = 4;
            cbf.ExcludeCategoryFamilyHavingBuiltinParameter(categoryId, BuiltInParameter.WINDOW_TYPE_ID, StorageType.Integer, found_str);
            cbf.ShowKeepOldDimensionsCheckBox(true);
            cbf.buttonTypeNameConfigurationVisible(true);
            cbf.SetFormCaption(Localization.GetString("menuItemReplaceCurtainWallWithWindow"));
            cbf.ShowDialog();
        }


        #endregion

        #region FilterSelectedElements

        /// <summary>
        /// Rebuilds the browser selection from es, or from the current Revit selection when es is
        /// null or empty.
        /// </summary>
        public void FilterSelectedElements(List<Element> es = null)
        {
            TreeNode root = null;
            // Any exception while reading the first tree node leaves root null, and the method
            // then does nothing.
            try
            {
                root = _elementBrowser.bidBrowser.treeView.Nodes[0];
            }
            catch
            {
            }
            if (root == null) return;

            var allElements = _elementBrowser._allElements;
            // The selected set is replaced before the empty check, so an empty input clears the
            // selection without refreshing the grid.
            _elementBrowser.selectedElements = new HashSet<ElementInfoCS>();

            if (CollectionUtils.IsNullOrEmptyIList(es))
                es = GetSelectedElementsOfBrowserCategories();

            if (CollectionUtils.IsNullOrEmptyIList(es)) return;

            foreach (Element element in es)
            {
                var ei = new ElementInfoCS(element, true);

                var selectedEis = allElements
                    .Where(item => item.FullId == ei.FullId)
                    .ToList();

                // Only an exact single match by FullId is added; zero matches or duplicate matches
                // are skipped.
                if (selectedEis.Count != 1) continue;

                var eiSelected = selectedEis.FirstOrDefault();
                _elementBrowser.selectedElements.Add(eiSelected);
            }

            // The temporary table is filled for the root node and shown, then the tree's
            // after-select handler is invoked with null arguments to update the view.
            var tTable = _elementBrowser.bidBrowser.GetTmpTable();
            _elementBrowser.bidBrowser.ViewGridRows(tTable, root);

            _elementBrowser.bidBrowser.ShowTmpTable(tTable);

            _elementBrowser.bidBrowser_TreeAfterSelect(null, null);
        }
		/// <summary>
		/// Returns the current selection minus elements whose category id is not a key among the
		/// browser's categories.
		/// </summary>
		public List<Element> GetSelectedElementsOfBrowserCategories()
        {
            var es = SelectionUtils.GetSelectionElements(_elementBrowser.uiApp.ActiveUIDocument);
            var buildInCategories = _elementBrowser.GetAllElementsCategories();

            bool removed = true;
            // After each removal the scan restarts, because a List cannot be changed while a
            // foreach enumerates it. For example, [wall, door, wall] with only doors browsed
            // removes one wall per pass, and the third pass removes nothing and ends the loop.
            while (removed)
            {
                removed = false;
                foreach (var e in es)
                {
                    bool stop = false;
                    foreach (var cat in buildInCategories)
                    {
                        if (cat.Key != e.Category.Id.IntegerValue) continue;
                        stop = true;
                        break;
                    }

                    if (!stop)
                    {
                        es.Remove(e);
                        removed = true;
                        break;
                    }
                }
            }

            return es;
        }

        #endregion FilterSelectedElements

        #region fields


        #endregion

        /// <summary>
        /// An empty virtual hook that derived controllers can override.
        /// </summary>
        public virtual void AfterInitalizeMenuCommands()
        {
        }

        public Modify2CommonCommandsCntroller() : base()
        {
        }
    }
}
