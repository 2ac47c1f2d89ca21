/*
 * Builds the grid context-menu entries for coordinate and elevation calculation and routes their
 * clicks, along with wall explode, host mark copy, framing location mark and ReplaceWindowClick
 * handlers, into element-editing work. Each _Click handler only hands a lambda for its matching
 * _ClickTask to the shared task executor. Each task then either forwards a fixed code or enum
 * value to one worker method or does the work itself. Most worker methods share one flow: read the
 * parameter name, element list and category from the browser grid, then open a modeless
 * transaction. Next they resolve a parameter name when the whole column is selected, widen the
 * element set, run the calculation, and register and refresh that parameter column in the browser.
 * Menu items live in fields of the partial class, and the visibility setters skip any that the
 * Initalize methods have not built yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Common.Interfaces;

using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls;
using BelveTra.Revit.Extentions.ExplodeWall;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, IModifyElementsController2
    {
        #region Menu items    
        /// <summary>
        /// Creates six leaf items (Shared, then Project, each for the start, middle and end point),
        /// nests them under one parent and inserts that parent at position index of
        /// GridContextMenu. Each leaf's Text key equals its Name, and every item gets the same 203
        /// by 22 size. Calling it twice builds a second parent and rebinds the fields to the newest
        /// items, so the visibility setter would then reach only the second set.
        /// </summary>
        public void InitalizeCalculateCoordinatesMenuItem(int index)
        {
            menuItemCalculateCoordinatesSharedByStartPoint = new ToolStripMenuItem();
            menuItemCalculateCoordinatesSharedByStartPoint.Name = "menuItemSharedByStartPoint";
            menuItemCalculateCoordinatesSharedByStartPoint.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinatesSharedByStartPoint.Text = Ac.Mui.Localization.GetString("menuItemSharedByStartPoint");
            // This subscription is the only link in this file between the item and its handler,
            // which defers the work to the task executor.
            menuItemCalculateCoordinatesSharedByStartPoint.Click += new EventHandler(menuItemCalculateCoordinatesSharedByStartPoint_Click);

            menuItemCalculateCoordinatesSharedByMiddlePoint = new ToolStripMenuItem();
            menuItemCalculateCoordinatesSharedByMiddlePoint.Name = "menuItemSharedByMiddlePoint";
            menuItemCalculateCoordinatesSharedByMiddlePoint.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinatesSharedByMiddlePoint.Text = Ac.Mui.Localization.GetString("menuItemSharedByMiddlePoint");
            menuItemCalculateCoordinatesSharedByMiddlePoint.Click += new EventHandler(menuItemCalculateCoordinatesSharedByMiddlePoint_Click);

            menuItemCalculateCoordinatesSharedByEndPoint = new ToolStripMenuItem();
            menuItemCalculateCoordinatesSharedByEndPoint.Name = "menuItemSharedByEndPoint";
            menuItemCalculateCoordinatesSharedByEndPoint.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinatesSharedByEndPoint.Text = Ac.Mui.Localization.GetString("menuItemSharedByEndPoint");
            menuItemCalculateCoordinatesSharedByEndPoint.Click += new EventHandler(menuItemCalculateCoordinatesSharedByEndPoint_Click);

            menuItemCalculateCoordinatesProjectByStartPoint = new ToolStripMenuItem();
            menuItemCalculateCoordinatesProjectByStartPoint.Name = "menuItemProjectByStartPoint";
            menuItemCalculateCoordinatesProjectByStartPoint.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinatesProjectByStartPoint.Text = Ac.Mui.Localization.GetString("menuItemProjectByStartPoint");
            menuItemCalculateCoordinatesProjectByStartPoint.Click += new EventHandler(menuItemCalculateCoordinatesProjectByStartPoint_Click);

            menuItemCalculateCoordinatesProjectByMiddlePoint = new ToolStripMenuItem();
            menuItemCalculateCoordinatesProjectByMiddlePoint.Name = "menuItemProjectByMiddlePoint";
            menuItemCalculateCoordinatesProjectByMiddlePoint.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinatesProjectByMiddlePoint.Text = Ac.Mui.Localization.GetString("menuItemProjectByMiddlePoint");
            menuItemCalculateCoordinatesProjectByMiddlePoint.Click += new EventHandler(menuItemCalculateCoordinatesProjectByMiddlePoint_Click);

            menuItemCalculateCoordinatesProjectByEndPoint = new ToolStripMenuItem();
            menuItemCalculateCoordinatesProjectByEndPoint.Name = "menuItemProjectByEndPoint";
            menuItemCalculateCoordinatesProjectByEndPoint.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinatesProjectByEndPoint.Text = Ac.Mui.Localization.GetString("menuItemProjectByEndPoint");
            menuItemCalculateCoordinatesProjectByEndPoint.Click += new EventHandler(menuItemCalculateCoordinatesProjectByEndPoint_Click);


            // The parent has no Click handler of its own; it only opens the drop-down holding the
            // six leaves.
            menuItemCalculateCoordinates = new ToolStripMenuItem();
            // The order in this array is the order shown in the drop-down: the Shared group first,
            // then the Project group.
            menuItemCalculateCoordinates.DropDownItems.AddRange(new ToolStripItem[] {
                menuItemCalculateCoordinatesSharedByStartPoint, 
                menuItemCalculateCoordinatesSharedByMiddlePoint, 
                menuItemCalculateCoordinatesSharedByEndPoint,
                menuItemCalculateCoordinatesProjectByStartPoint,
                menuItemCalculateCoordinatesProjectByMiddlePoint,
                menuItemCalculateCoordinatesProjectByEndPoint});
            menuItemCalculateCoordinates.Name = "menuItemCalculateCoordinates";
            menuItemCalculateCoordinates.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateCoordinates.Text = Ac.Mui.Localization.GetString("menuItemCalculateCoordinates");
            // Insert places the parent at index and shifts the item that was there, and all later
            // ones, down by one.
            GridContextMenu.Items.Insert(index, menuItemCalculateCoordinates);
        }

        /// <summary>
        /// Builds six elevation leaf items and a parent in the same way as the coordinates menu and
        /// inserts the parent at index. Each leaf's Click ends in RecalculateElevations with its
        /// own code: ProjectTop PT, ProjectBottom PB, SharedTop T, SharedBottom B, LevelTop LT,
        /// LevelBottom LB.
        /// </summary>
        public void InitalizeCalculateElevationsMenuItem(int index)
        {
            menuItemCalculateElevationsProjectTop = new ToolStripMenuItem();
            menuItemCalculateElevationsProjectTop.Name = "menuItemCalculateElevationsProjectTop";
            menuItemCalculateElevationsProjectTop.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevationsProjectTop.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevationsProjectTop");
            menuItemCalculateElevationsProjectTop.Click += new EventHandler(menuItemCalculateElevationsProjectTop_Click);

            menuItemCalculateElevationsProjectBottom = new ToolStripMenuItem();
            menuItemCalculateElevationsProjectBottom.Name = "menuItemCalculateElevationsProjectBottom";
            menuItemCalculateElevationsProjectBottom.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevationsProjectBottom.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevationsProjectBottom");
            menuItemCalculateElevationsProjectBottom.Click += new EventHandler(menuItemCalculateElevationsProjectBottom_Click);

            menuItemCalculateElevationsSharedTop = new ToolStripMenuItem();
            menuItemCalculateElevationsSharedTop.Name = "menuItemCalculateElevationsSharedTop";
            menuItemCalculateElevationsSharedTop.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevationsSharedTop.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevationsSharedTop");
            menuItemCalculateElevationsSharedTop.Click += new EventHandler(menuItemCalculateElevationsSharedTop_Click);

            menuItemCalculateElevationsSharedBottom = new ToolStripMenuItem();
            menuItemCalculateElevationsSharedBottom.Name = "menuItemCalculateElevationsSharedBottom";
            menuItemCalculateElevationsSharedBottom.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevationsSharedBottom.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevationsSharedBottom");
            menuItemCalculateElevationsSharedBottom.Click += new EventHandler(menuItemCalculateElevationsSharedBottom_Click);

            menuItemCalculateElevationsLevelTop = new ToolStripMenuItem();
            menuItemCalculateElevationsLevelTop.Name = "menuItemCalculateElevationsLevelTop";
            menuItemCalculateElevationsLevelTop.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevationsLevelTop.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevationsLevelTop");
            menuItemCalculateElevationsLevelTop.Click += new EventHandler(menuItemCalculateElevationsLevelTop_Click);

            menuItemCalculateElevationsLevelBottom = new ToolStripMenuItem();
            menuItemCalculateElevationsLevelBottom.Name = "menuItemCalculateElevationsLevelBottom";
            menuItemCalculateElevationsLevelBottom.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevationsLevelBottom.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevationsLevelBottom");
            menuItemCalculateElevationsLevelBottom.Click += new EventHandler(menuItemCalculateElevationsLevelBottom_Click);

            menuItemCalculateElevations = new ToolStripMenuItem();
            // The shown order differs from the creation order above: Shared first, then Project,
            // then Level.
            menuItemCalculateElevations.DropDownItems.AddRange(new ToolStripItem[] {
                menuItemCalculateElevationsSharedTop, 
                menuItemCalculateElevationsSharedBottom, 
                menuItemCalculateElevationsProjectTop,
                menuItemCalculateElevationsProjectBottom, 
                menuItemCalculateElevationsLevelTop, 
                menuItemCalculateElevationsLevelBottom });
            menuItemCalculateElevations.Name = "menuItemCalculateElevations";
            menuItemCalculateElevations.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateElevations.Text = Ac.Mui.Localization.GetString("menuItemCalculateElevations");
            GridContextMenu.Items.Insert(index, menuItemCalculateElevations);
        }

        /// <summary>
        /// Like every _Click handler here, it does no work itself and passes the executor a lambda
        /// calling the matching _ClickTask, plus an empty second argument, so sender and e are
        /// captured unchanged.
        /// </summary>
        private void menuItemExplodeWall_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                menuItemExplodeWall_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Explodes the browser's selected elements. It then rebuilds the browser's element list
        /// from the non-type walls of every document returned for the active one and triggers a
        /// heavy refresh.
        /// </summary>
        private void menuItemExplodeWall_ClickTask(object sender, EventArgs e)
        {
            ExplodeWall.CommandRunner explodeWallCommandRunner = new ExplodeWall.CommandRunner(_uiApp);
            // The selection is read before Explode runs, so it reflects the rows chosen when the
            // command started.
            List<Element> selectedElements = _elementBrowser.GetSelectedElements();

            // Explode runs before the collection below, so the walls are gathered from the model
            // as it stands after the explode.
            explodeWallCommandRunner.Explode(selectedElements);

            // Only walls are collected, so the list handed to SetAllElememts holds walls alone,
            // whatever the browser showed before.
            List<ElementInfoCS> allElementInfos = new List<ElementInfoCS>();
            // GetAllDocuments is given the active document, and walls are gathered from every
            // document it returns, not only from the active one.
            var allDocuments = DocumentUtils.GetAllDocuments(_uiApp.ActiveUIDocument.Document);
            foreach (var document in allDocuments)
            {
                // A new collector is made for each document, because a FilteredElementCollector is
                // bound to the single document it was created with.
                FilteredElementCollector allWalls = new FilteredElementCollector(document);

                // WhereElementIsNotElementType drops wall types and keeps only placed wall
                // instances.
                foreach (var element in allWalls.OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType())
                {
                    ElementInfoCS elementInfo = new ElementInfoCS(element, true);
                    // Elements from a document whose PathName differs from the active document's
                    // are marked ReadOnly; elements of the active document keep what ElementInfoCS
                    // set.
                    if (_uiApp.ActiveUIDocument.Document.PathName != document.PathName)
                    {
                        elementInfo.ReadOnly = true;
                    }

                    allElementInfos.Add(elementInfo);
                }
            }

            // The new list is set before the refresh call so that the refresh runs over it.
            _elementBrowser.SetAllElememts(allElementInfos);
            _elementBrowser.RefreshDataHEAVY(true, false);
        }

        private void menuItemCopyHostElementMark_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCopyHostElementMark_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Copies host element marks into a text parameter chosen from the grid. The grid reader
        /// fills the category, parameter name and element list through ref arguments, and its bool
        /// result gates everything: a false result leaves the method without opening a transaction.
        /// </summary>
        private void menuItemCopyHostElementMark_ClickTask(object sender, EventArgs e)
        {
            string markParemeterName = null;
            List<Element> elements = null;
            var dataGridView = _elementBrowser.bidBrowser.DataGridView;
            var allElementsSelected = false;
            Category category = null;

            // StorageType.String is the storage type passed here, while RecalculateElevations
            // passes SpecTypeId.Length plus two extra flags to the same reader.
            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out allElementsSelected, ref category,
                ref markParemeterName, ref elements, ref dataGridView, _uiApp.ActiveUIDocument.Document, StorageType.String))
            {
                // The outer try/finally pairs the transaction start with its commit. The inner
                // empty catch absorbs any exception, so control always reaches the finally.
                try
                {
                    try
                    {
                        StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemCopyHostElementMark"));
                        // When the grid reports that all elements are selected, the name read from
                        // the grid is replaced by one requested from InstaceTextParametersGetter
                        // for the category, limited to SpecTypeId.String.Text.
                        if (allElementsSelected)
                        {
                            markParemeterName = InstaceTextParametersGetter.GetParameter(
                                _uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.String.Text, "", 0, 0, false, false);
                        }
                        // Returning here still runs the finally, so the transaction just started
                        // is committed with no edits in it.
                        if (string.IsNullOrWhiteSpace(markParemeterName))
                        {
                            return;
                        }

                        // An empty list is filled with the browser's selected elements of the
                        // category the grid read returned.
                        if (elements.Count == 0)
                        {
                            elements = _elementBrowser.GetSelectedElementsCategory(category.Id.IntegerValue);
                        }

                        // A list of exactly one element widens to every browser element of that
                        // category. Because this check follows the previous one, an empty list
                        // whose selection yields one element also widens; for example, 0 elements,
                        // then 1 selected, then the whole category.
                        if (elements.Count == 1)
                        {
                            elements = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                        }

                        // The browser columns are updated only when CopyHostElementMark returns
                        // true.
                        if (CopyHostElementMarkCommand.CopyHostElementMark(
                            markParemeterName, elements))
                        {
                            // The parameter is added to the browser's known and selected
                            // parameters before the light refresh, which is keyed on the same
                            // name.
                            _elementBrowser.AddToAllParametersIfNeeded(markParemeterName, elements);

                            _elementBrowser.AddToSelectedParameters(markParemeterName);
                            _elementBrowser.RefreshDataLIGHT(markParemeterName, null, true, true, false);
                        }
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // Once the grid check has passed, the commit runs on every path, including the
                    // early return and swallowed exceptions. Any edits made before a failure are
                    // therefore kept.
                    CommitModelessTransaction(isNoRedoRequired: false);
                }
            }
        }
        #endregion

        #region Menu items visibility

        /// <summary>
        /// Sets the coordinates parent and all six leaf items to the same visibility. Each null
        /// check lets the method run before InitalizeCalculateCoordinatesMenuItem has built the
        /// items.
        /// </summary>
        private void SetRecalculateSharedCoordinatesMenu(bool visible)
        {
            if (menuItemCalculateCoordinates != null)
            {
                menuItemCalculateCoordinates.Visible = visible;
            }
            if (menuItemCalculateCoordinatesSharedByStartPoint != null)
            {
                menuItemCalculateCoordinatesSharedByStartPoint.Visible = visible;
            }

            if (menuItemCalculateCoordinatesSharedByMiddlePoint != null)
            {
                menuItemCalculateCoordinatesSharedByMiddlePoint.Visible = visible;
            }

            if (menuItemCalculateCoordinatesSharedByEndPoint != null)
            {
                menuItemCalculateCoordinatesSharedByEndPoint.Visible = visible;
            }

            if (menuItemCalculateCoordinatesProjectByStartPoint != null)
            {
                menuItemCalculateCoordinatesProjectByStartPoint.Visible = visible;
            }

            if (menuItemCalculateCoordinatesProjectByMiddlePoint != null)
            {
                menuItemCalculateCoordinatesProjectByMiddlePoint.Visible = visible;
            }

            if (menuItemCalculateCoordinatesProjectByEndPoint != null)
            {
                menuItemCalculateCoordinatesProjectByEndPoint.Visible = visible;
            }

        }

        /// <summary>
        /// Sets the elevations parent and its Project and Shared top and bottom items to the given
        /// visibility, skipping any item that is still null.
        /// </summary>
        private void SetCalculateElevationsMenu(bool visible)
        {
            if (menuItemCalculateElevations != null)
            {
                menuItemCalculateElevations.Visible = visible;
            }

            if (menuItemCalculateElevationsProjectTop != null)
            {
                menuItemCalculateElevationsProjectTop.Visible = visible;
            }

            if (menuItemCalculateElevationsProjectBottom != null)
            {
                menuItemCalculateElevationsProjectBottom.Visible = visible;
            }

            if (menuItemCalculateElevationsSharedTop != null)
            {
                menuItemCalculateElevationsSharedTop.Visible = visible;
            }
            if (menuItemCalculateElevationsSharedBottom != null)
            {
                menuItemCalculateElevationsSharedBottom.Visible = visible;
            }
        }
        #endregion

        #region Process requests from user from Menu

        /// <summary>
        /// The elevation handlers come in pairs: the _Click wrapper defers to the executor, and the
        /// _ClickTask passes its fixed code to RecalculateElevations.
        /// </summary>
        private void menuItemCalculateElevationsProjectTop_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateElevationsProjectTop_ClickTask(sender, e), "");
        }

        private void menuItemCalculateElevationsProjectTop_ClickTask(object sender, EventArgs e)
        {
            // PT is the code used for the Project top item.
            RecalculateElevations("PT");
        }



        private void menuItemCalculateElevationsProjectBottom_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateElevationsProjectBottom_ClickTask(sender, e), "");
        }

        private void menuItemCalculateElevationsProjectBottom_ClickTask(object sender, EventArgs e)
        {
            // PB is the code used for the Project bottom item.
            RecalculateElevations("PB");
        }

        private void menuItemCalculateElevationsLevelTop_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateElevationsLevelTop_ClickTask(sender, e), "");
        }

        private void menuItemCalculateElevationsLevelTop_ClickTask(object sender, EventArgs e)
        {
            // LT is the code used for the Level top item.
            RecalculateElevations("LT");
        }

        private void menuItemCalculateElevationsLevelBottom_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateElevationsLevelBottom_ClickTask(sender, e), "");
        }

        private void menuItemCalculateElevationsLevelBottom_ClickTask(object sender, EventArgs e)
        {
            // LB is the code used for the Level bottom item.
            RecalculateElevations("LB");
        }

        private void menuItemCalculateElevationsSharedTop_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateElevationsSharedTop_ClickTask(sender, e), "");
        }

        private void menuItemCalculateElevationsSharedTop_ClickTask(object sender, EventArgs e)
        {
            // The Shared items use single-letter codes, with T for top.
            RecalculateElevations("T");
        }

        private void menuItemCalculateElevationsSharedBottom_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateElevationsSharedBottom_ClickTask(sender, e), "");
        }

        private void menuItemCalculateElevationsSharedBottom_ClickTask(object sender, EventArgs e)
        {
            // B is the code used for the Shared bottom item.
            RecalculateElevations("B");
        }


        /// <summary>
        /// Writes computed elevations into a length parameter for a set of elements; the code
        /// string selects the variant that CalculateElevationss runs. The grid reader is asked for
        /// a SpecTypeId.Length column, and the fallback lookup for a full-column selection is also
        /// limited to Length. Because the method is public virtual, a derived controller can
        /// replace this whole flow.
        /// </summary>
        public virtual void RecalculateElevations(string code)
        {
            string markParemeterName = null;
            List<Element> elements = null;
            var dataGridView = _elementBrowser.bidBrowser.DataGridView;
            var allElementsSelected = false;
            Autodesk.Revit.DB.Category category = null;

            // The two trailing flags, true and false, are passed only in this call of the grid
            // reader; the other commands in this file use the shorter overload with
            // StorageType.String.
            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out allElementsSelected, ref category, 
                ref markParemeterName, ref elements, ref dataGridView, _uiApp.ActiveUIDocument.Document, SpecTypeId.Length, true, false))
            {
                try
                {
                    try
                    {
                        StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemCalculateElevations"));
                        if (allElementsSelected)
                        {
                            // This is the same full-column fallback as in the text commands, but
                            // it requests a Length spec so the chosen parameter matches the grid
                            // read.
                            markParemeterName = InstaceTextParametersGetter.GetParameter(
                                _uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.Length, "", 0, 0, false, false);
                        }

                        // A blank name ends the method here, and the finally still commits the
                        // empty transaction.
                        if (string.IsNullOrWhiteSpace(markParemeterName))
                        {
                            return;
                        }

                        // Same widening as in the mark copy: an empty list is filled from the
                        // selection, and a single element then widens to the whole category.
                        if (elements.Count == 0)
                        {
                            elements = _elementBrowser.GetSelectedElementsCategory(category.Id.IntegerValue);
                        }

                        if (elements.Count == 1)
                        {
                            elements = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                        }

                        // Nothing is returned here to signal success, so the browser columns below
                        // are updated after every call that does not throw.
                        BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateElevations.CalculateElevationss(
                            code, elements, markParemeterName, _uiApp, true, null, false, false, null);

                        _elementBrowser.AddToAllParametersIfNeeded(markParemeterName, elements);

                        _elementBrowser.AddToSelectedParameters(markParemeterName);
                        _elementBrowser.RefreshDataLIGHT(markParemeterName, null, true, true, false);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // The commit runs on every exit once the grid check has passed, whether the
                    // method returned early or an exception was swallowed.
                    CommitModelessTransaction(isNoRedoRequired: false);
                }
            }
        }



       
        #endregion


        #region Calculate Coordinates

        /// <summary>
        /// The coordinate handlers follow the same wrapper pattern, and each task passes one
        /// CurveCalculationtype value to CalculateCoordinates.
        /// </summary>
        private void menuItemCalculateCoordinatesSharedByStartPoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateCoordinatesSharedByStartPoint_ClickTask(sender, e), "");
        }

        private void menuItemCalculateCoordinatesSharedByStartPoint_ClickTask(object sender, EventArgs e)
        {
            // SharedStartPoint is passed for the Shared start item.
            CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype.SharedStartPoint);
        }


        private void menuItemCalculateCoordinatesSharedByMiddlePoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateCoordinatesSharedByMiddlePoint_ClickTask(sender, e), "");
        }

        private void menuItemCalculateCoordinatesSharedByMiddlePoint_ClickTask(object sender, EventArgs e)
        {
            // SharedMiddlePoint is passed for the Shared middle item.
            CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype.SharedMiddlePoint);
        }

        private void menuItemCalculateCoordinatesSharedByEndPoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateCoordinatesSharedByEndPoint_ClickTask(sender, e), "");
        }

        private void menuItemCalculateCoordinatesSharedByEndPoint_ClickTask(object sender, EventArgs e)
        {
            // SharedEndPoint is passed for the Shared end item.
            CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype.SharedEndPoint);
        }


        private void menuItemCalculateCoordinatesProjectByStartPoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateCoordinatesProjectByStartPoint_ClickTask(sender, e), "");
        }

        private void menuItemCalculateCoordinatesProjectByStartPoint_ClickTask(object sender, EventArgs e)
        {
            // ProjectStartPoint is passed for the Project start item.
            CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype.ProjectStartPoint);
        }


        private void menuItemCalculateCoordinatesProjectByMiddlePoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateCoordinatesProjectByMiddlePoint_ClickTask(sender, e), "");
        }

        private void menuItemCalculateCoordinatesProjectByMiddlePoint_ClickTask(object sender, EventArgs e)
        {
            // ProjectMiddlePoint is passed for the Project middle item.
            CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype.ProjectMiddlePoint);
        }

        private void menuItemCalculateCoordinatesProjectByEndPoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemCalculateCoordinatesProjectByEndPoint_ClickTask(sender, e), "");
        }

        private void menuItemCalculateCoordinatesProjectByEndPoint_ClickTask(object sender, EventArgs e)
        {
            // ProjectEndPoint is passed for the Project end item.
            CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype.ProjectEndPoint);
        }

        /// <summary>
        /// The framing location mark handlers use the same wrapper pattern, and each task passes
        /// one LocationMarkType to SetFramingLocationMarkClick.
        /// </summary>
        private void menuItemSetFramingLocationMarkStart_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemSetFramingLocationMarkStart_ClickTask(sender, e), "");
        }

        private void menuItemSetFramingLocationMarkStart_ClickTask(object sender, EventArgs e)
        {
            // StartLocationMark is passed for the start variant.
            SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType.StartLocationMark);
        }

        private void menuItemSetFramingLocationMark_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemSetFramingLocationMark_ClickTask(sender, e), "");
        }

        private void menuItemSetFramingLocationMark_ClickTask(object sender, EventArgs e)
        {
            // LocationMark is passed for the plain variant.
            SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType.LocationMark);
        }

        private void menuItemSetFramingLocationMarkEnd_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   menuItemSetFramingLocationMarkEnd_ClickTask(sender, e), "");
        }

        private void menuItemSetFramingLocationMarkEnd_ClickTask(object sender, EventArgs e)
        {
            // EndLocationMark is passed for the end variant.
            SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType.EndLocationMark);
        }
       
        /// <summary>
        /// Writes location marks of the chosen kind into a text parameter. It follows the mark-copy
        /// flow: a grid read with String storage, a modeless transaction and a text-parameter
        /// fallback when the whole column is selected. It then returns early on a blank name and
        /// widens empty or single-element lists.
        /// </summary>
        private void SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType locationMarkType)
        {
            string markParemeterName = null;
            List<Element> elements = null;
            var dataGridView = _elementBrowser.bidBrowser.DataGridView;
            var allElementsSelected = false;
            Category category = null;

            // If the grid read returns false, no transaction is opened and no element is touched.
            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out allElementsSelected, ref category, 
                ref markParemeterName, ref elements, ref dataGridView,
                 _uiApp.ActiveUIDocument.Document, StorageType.String))
            {
                try
                {
                    try
                    {
                        StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemSetFramingLocationMark"));
                        if (allElementsSelected)
                        {
                            markParemeterName = InstaceTextParametersGetter.GetParameter(
                                _uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.String.Text, "", 0, 0, false, false);
                        }

                        // A blank name returns here, and the finally still commits the
                        // transaction.
                        if (string.IsNullOrWhiteSpace(markParemeterName))
                        {
                            return;
                        }

                        // An empty list takes the selected browser elements of the category; one
                        // element then widens to the whole category.
                        if (elements.Count == 0)
                        {
                            elements = _elementBrowser.GetSelectedElementsCategory(category.Id.IntegerValue);
                        }

                        if (elements.Count == 1)
                        {
                            elements = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                        }

                        // The local is named calculateCoordinatesCommand but holds a
                        // StructuralFramingGrids built on _uiApp. SetLocationMarks receives the
                        // widened elements, the parameter name, the mark kind and a false final
                        // flag.
                        var calculateCoordinatesCommand = new BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.StructuralFramingGrids(_uiApp);
                        calculateCoordinatesCommand.SetLocationMarks(elements, markParemeterName, locationMarkType, false);

                        // The columns are updated after every SetLocationMarks call that does not
                        // throw.
                        _elementBrowser.AddToAllParametersIfNeeded(markParemeterName, elements);

                        _elementBrowser.AddToSelectedParameters(markParemeterName);
                        _elementBrowser.RefreshDataLIGHT(markParemeterName, null, true, true, false);
                    }
                    catch 
                    {
                    }
                }
                finally
                {
                    // The commit runs on every exit once the grid check has passed.
                    CommitModelessTransaction(isNoRedoRequired: false);
                }
            }
        }

        /// <summary>
        /// Writes a coordinate string for each element into the parameter named in the grid, using
        /// the point that pointType selects. Elements without that parameter, or whose parameter is
        /// not SpecTypeId.String.Text, are skipped silently, so in a mixed list only the matching
        /// elements are updated.
        /// </summary>
        private void CalculateCoordinates(BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.CurveCalculationtype pointType)
        {
            string markParemeterName = null;
            List<Element> elements = null;
            var dataGridView = _elementBrowser.bidBrowser.DataGridView;
            var allElementsSelected = false;
            Category category = null;

            // The same String storage grid read as the mark copy; a false result leaves the method
            // before any transaction starts.
            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out allElementsSelected, ref category,
                ref markParemeterName, ref elements, ref dataGridView,
                 _uiApp.ActiveUIDocument.Document, StorageType.String))
            {
                try
                {
                    try
                    {
                        StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemCalculateCoordinates"));
                        if (allElementsSelected)
                        {
                            markParemeterName = InstaceTextParametersGetter.GetParameter(
                                _uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.String.Text, "", 0, 0, false, false);
                        }

                        // A blank name returns here, and the finally still commits the empty
                        // transaction.
                        if (string.IsNullOrWhiteSpace(markParemeterName))
                        {
                            return;
                        }

                        if (elements.Count == 0)
                        {
                            elements = _elementBrowser.GetSelectedElementsCategory(category.Id.IntegerValue);
                        }

                        if (elements.Count == 1)
                        {
                            elements = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                        }

                        // One calculator instance, built with _uiApp and true, is reused for every
                        // element in the loop.
                        var calculateCoordinatesCommand = new BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates(_uiApp, true);
                        Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition> definitions;

                        foreach (Element element in elements)
                        {
                            // The lookup is by name on each element, so a name present on only
                            // some elements updates only those elements.
                            Parameter parameter = ParameterUtilsAc.GetParameter(element, markParemeterName);
                            if (parameter == null)
                            {
                                continue;
                            }

                            // The data type is checked for each parameter found, so only
                            // text-typed parameters receive the string; for example, a length
                            // parameter with the same name is left unchanged.
                            if (parameter.Definition.GetDataType() == SpecTypeId.String.Text)
                            {
                                // The string returned by CalculateCoordinatess is stored
                                // unchanged.
                                string coordinates = calculateCoordinatesCommand.CalculateCoordinatess(element, pointType);
                                parameter.Set(coordinates);
                            }
                        }

                        // definitions is assigned only here, after the loop, as a new empty
                        // dictionary. It is passed to CreateSharedParametersNew together with
                        // InstaceTextParametersGetter.tools4RevitSharedFile and a row of fixed
                        // flags.
                        definitions = new Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition>();
                        BelveTra.Revit.Extentions.Utilities.SharedParameters.CreateSharedParametersNew(_uiApp.ActiveUIDocument.Document,
                            InstaceTextParametersGetter.tools4RevitSharedFile, "", definitions, false, true, false, false, false, false);

                        // The browser columns are updated after every run of the loop that does
                        // not throw, whether or not any element was written.
                        _elementBrowser.AddToAllParametersIfNeeded(markParemeterName, elements);

                        _elementBrowser.AddToSelectedParameters(markParemeterName);
                        _elementBrowser.RefreshDataLIGHT(markParemeterName, null, true, true, false);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // The commit runs on every exit once the grid check has passed, so values set
                    // before a swallowed exception are kept.
                    CommitModelessTransaction(isNoRedoRequired: false);
                }
            }
        }

        #endregion
      
        /// <summary>
        /// The same executor wrapper as the other handlers, deferring to ReplaceWindowClickTask
        /// with the captured sender and e.
        /// </summary>
        private void ReplaceWindowClick(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() =>
                   ReplaceWindowClickTask(sender, e), "");
        }
    }
}
