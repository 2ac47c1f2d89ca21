/*
 * Decides, each time the grid's context menu opens, which items are shown or enabled, based on the
 * selected elements and columns, and also runs the gravity-point insertion commands.
 * cmGrid_Opening reads the selection once and runs the general setters that depend on columns and
 * selection. It then either hides every category-specific item for a mixed-category selection or
 * evaluates each one for a single category. Last it calls RemoveDoubleSeparators, which must run
 * after the others because it reads the visibility they set. The methods share the menu item
 * fields, _elementBrowser and _uiApp, and most failures are caught and leave the menu as it
 * stands.
 */
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, Interfaces.IModifyElementsController2
    {
        /// <summary>
        /// Handler for the grid menu opening. The whole body sits in one catch-all, so an exception
        /// at any step leaves the remaining items in their previous state and also skips the
        /// separator cleanup at the end.
        /// </summary>
        public virtual void cmGrid_Opening(object sender, EventArgs e)
        {
            try
            {
                // Read once and passed to every setter below, so all checks in one opening see the
                // same selection until the reassignment further down.
                List<Element> selectedElements = _elementBrowser.GetSelectedElements();

                ElementId singleCategoryId;
                // Elements without a category are ignored, and an empty selection counts as a
                // single category with a null id, so an empty selection takes the else branch.
                bool isSingleCategory = IsElementsOfSingleCategory(selectedElements, out singleCategoryId);

                List<DataGridViewColumn> selectedColumns = _elementBrowser.GetSelectedColumns();

                // These setters run for both single- and mixed-category selections, before the
                // category-specific items are decided.
                SetChangeValueEnable(selectedColumns, selectedElements);
                SetCalculateValueEnabled(selectedColumns, selectedElements);
                SetInsertGravityPointMenuItemVisibility(selectedElements);
                SetFlatUniformatAndOmniClassReaderMenuItemVisibility();
                SetUniformatAndOmniClassReaderMenuItemVisibility(selectedElements);
                // Mixed categories: every category-specific item is hidden without being
                // evaluated. Calculate-value is disabled again here, which overrides whatever
                // SetCalculateValueEnabled decided a few lines above.
                if (!isSingleCategory)
                {
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSortMark, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSetZone, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemCalculateAreas, false);
                    SetRecalculateSharedCoordinatesMenu(false);
                    SetCalculateElevationsMenu(false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemCopyHostElementMark, false);
                    SetSetFramingLocationMarkMenu(false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSetSwingDirection, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemShowRoomData, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemReplaceWindow, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemReplaceDoor, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemReplaceCurtainWallWithWindow, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemCalculateOrientation, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemWriteHandFlipOrientation, false);

                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemAllowWallJoinsAtEnd, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemDisallowWallJoinsAtEnd, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemAllowWallJoinsAtEndOnlyIntersections, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemDisallowWallJoinsAtEndOnlyIntersections, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemWallJoins, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemReplaceType, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemChangeType, false);

                    BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref _elementBrowser.miCalculateValue, false);
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref _elementBrowser.menuItemCopyValue, false);
                }
                else
                {
                    // The sort mark item is only ever made visible here, never hidden. Without
                    // initSortMark it keeps the state a previous opening left, for example hidden
                    // after a mixed selection.
                    if (initSortMark && menuItemSortMark != null)
                    {
                        menuItemSortMark.Visible = true;
                    }

                    if (menuItemReplaceType != null)
                    {
                        menuItemReplaceType.Visible = SetReplaceTypeVisible(selectedElements, _uiApp);
                    }
                    if (menuItemChangeType != null)
                    {
                        menuItemChangeType.Visible = SetChangeTypeVisible(selectedElements, _uiApp);
                    }

                    if (SetReplaceDoorVisible(selectedElements, _uiApp) ||
                        SetReplaceWindowVisible(selectedElements, _uiApp))
                    {
                        if (menuItemReplaceType != null)
                        {
                            menuItemReplaceType.Visible = false;
                        }
                    }

                    if (menuItemShowRoomData != null)
                    {
                        menuItemShowRoomData.Visible = RoomData.HellperClasses.RoomsData.SetShowRoomDataMenu(selectedElements, _uiApp);
                    }

                    if (menuItemReplaceWindow != null)
                    {
                        menuItemReplaceWindow.Visible = SetReplaceWindowVisible(selectedElements, _uiApp);
                    }
                    if (menuItemReplaceDoor != null)
                    {
                        menuItemReplaceDoor.Visible = SetReplaceDoorVisible(selectedElements, _uiApp);
                    }
                    if (menuItemReplaceCurtainWallWithWindow != null)
                    {
                        menuItemReplaceCurtainWallWithWindow.Visible = SetReplaceCurtainWallWithWindow(selectedElements, _uiApp);
                    }

                    // With exactly one element selected, the list is swapped for every grid
                    // element of that category. All checks from here on (zone, areas, elevations,
                    // host mark, framing, swing, hand/flip, orientation, wall joins) therefore
                    // judge the whole category, while the items above judged only the selection.
                    // Example: one door picked among 40 doors in the grid means the later checks
                    // see all 40.
                    if (selectedElements.Count == 1)
                    {
                        selectedElements = _elementBrowser.GetAllElementsAsElementsForCategory(singleCategoryId.IntegerValue);
                    }

                    if (menuItemSetZone != null)
                    {
                        menuItemSetZone.Visible = SetMenuItemSetZone(_uiApp);
                    }
                    if (menuItemCalculateAreas != null)
                    {
                        if (Modify2MenuCommands.CalculateAreas.SetCalculateAreasMenu(selectedElements, _uiApp))
                        {
                            menuItemCalculateAreas.Visible = true;

                        }
                        else
                        {
                            menuItemCalculateAreas.Visible = false;
                        }
                    }
                    // Elevations and shared-coordinate recalculation are always toggled together.
                    // If the check throws, both keep their previous visibility.
                    try
                    {
                        if (Modify2MenuCommands.CalculateElevations.SetCalculateElevationsMenu(selectedElements, _uiApp))
                        {
                            SetCalculateElevationsMenu(true);
                            SetRecalculateSharedCoordinatesMenu(true);
                        }
                        else
                        {
                            SetCalculateElevationsMenu(false);
                            SetRecalculateSharedCoordinatesMenu(false);
                        }
                    }
                    catch { }

                    if (menuItemCopyHostElementMark != null)
                    {
                        menuItemCopyHostElementMark.Visible = Modify2MenuCommands.CopyHostElementMarkCommand.SetCopyHostElementMarkMenu(selectedElements, _uiApp);
                    }
                    if (menuItemSetFramingLocationMark != null)
                    {
                        menuItemSetFramingLocationMark.Visible = Modify2MenuCommands.SetFramingLocationMark.SetSetFramingLocationMarkMenu(selectedElements, _uiApp);
                    }
                    if (menuItemSetSwingDirection != null)
                    {
                        menuItemSetSwingDirection.Visible = SwingDirection.SwingDirection.SetSetSwingDirectionMenu(selectedElements, _uiApp);
                    }
                    SetWriteHandFlipOrientationVisible(selectedElements);
                    if (menuItemCalculateOrientation != null)
                    {
                        menuItemCalculateOrientation.Visible = Modify2MenuCommands.OrientationServices.SetWriteOrientationMenu(selectedElements, _uiApp);
                    }

                    try
                    {
                        // One visibility value computed once is applied to all five wall-join
                        // items. The four allow/disallow items are also forced enabled, and the
                        // parent item only gets its visibility set.
                        if (menuItemAllowWallJoinsAtEnd != null || menuItemDisallowWallJoinsAtEnd != null ||
                            menuItemAllowWallJoinsAtEndOnlyIntersections != null || menuItemDisallowWallJoinsAtEndOnlyIntersections != null ||
                             menuItemWallJoins != null)
                        {
                            bool visible = SetAllowDisallowWallJoinsEndMenu(selectedElements, _uiApp);
                            bool enable = true;

                            if (menuItemAllowWallJoinsAtEnd != null)
                            {
                                menuItemAllowWallJoinsAtEnd.Visible = visible;
                                menuItemAllowWallJoinsAtEnd.Enabled = enable;
                            }
                            if (menuItemDisallowWallJoinsAtEnd != null)
                            {
                                menuItemDisallowWallJoinsAtEnd.Visible = visible;
                                menuItemDisallowWallJoinsAtEnd.Enabled = enable;
                            }

                            if (menuItemAllowWallJoinsAtEndOnlyIntersections != null)
                            {
                                menuItemAllowWallJoinsAtEndOnlyIntersections.Visible = visible;
                                menuItemAllowWallJoinsAtEndOnlyIntersections.Enabled = enable;
                            }
                            if (menuItemDisallowWallJoinsAtEndOnlyIntersections != null)
                            {
                                menuItemDisallowWallJoinsAtEndOnlyIntersections.Visible = visible;
                                menuItemDisallowWallJoinsAtEndOnlyIntersections.Enabled = enable;
                            }
                            if (menuItemWallJoins != null)
                            {
                                menuItemWallJoins.Visible = visible;
                            }
                        }
                    }
                    catch { }
                }
                // Runs after either branch so that separator placement reflects the final
                // visibility of the items.
                RemoveDoubleSeparators();
            }
            catch (Exception) { }
                      
        }
                
        /// <summary>
        /// For each separator except the last item, it scans forward until the first non-separator
        /// item that is Available. Any separator met before such an item hides the separator at i,
        /// so in a run of separators only the last of the run stays. Example: [SepA, hidden X,
        /// SepB, visible Y]: at i=0, X is skipped, SepB hides SepA, and Y stops the scan. Nothing
        /// in this file sets a separator visible again, and a separator followed only by
        /// unavailable items is not hidden.
        /// </summary>
        public void RemoveDoubleSeparators()
        {
            try
            {
                for (int i = 0; i < GridContextMenu.Items.Count - 1; i++)
                {
                    if (GridContextMenu.Items[i] is ToolStripSeparator)
                    {
                        for (int j = i + 1; j < GridContextMenu.Items.Count; j++)
                        {
                            if (!(GridContextMenu.Items[j] is ToolStripSeparator))
                            {
                                if (GridContextMenu.Items[j].Available)
                                {
                                    break;
                                }
                            }
                            else if (GridContextMenu.Items[j] is ToolStripSeparator)
                            {
                                GridContextMenu.Items[i].Visible = false;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows hand/flip writing only when every element is a FamilyInstance in the active UI
        /// document with a category. The first element failing the document or category test hides
        /// the item at once. An empty list ends with count 0 and is hidden.
        /// </summary>
        private void SetWriteHandFlipOrientationVisible(List<Element> elements)
        {
            if (menuItemWriteHandFlipOrientation != null)
            {
                int count = 0;
                foreach (Element e in elements)
                {
                    if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(_uiApp, e.Document))
                    {
                        menuItemWriteHandFlipOrientation.Visible = false;
                        return;
                    }
                    if (e.Category == null)
                    {
                        menuItemWriteHandFlipOrientation.Visible = false;
                        return;
                    }

                    if (e is FamilyInstance)
                    {
                        count += 1;
                    }
                }

                // Comparing count to the list size means a single non-FamilyInstance hides the
                // item. Example: 5 elements with 4 family instances gives 4 ≠ 5, so it is hidden.
                if (count == elements.Count && count != 0)
                {
                    menuItemWriteHandFlipOrientation.Visible = true;
                }
                else
                {
                    menuItemWriteHandFlipOrientation.Visible = false;
                }
            }
        }

        /// <summary>
        /// Only ever disables calculate-value and never enables it, so when all checks pass the
        /// item keeps its earlier enabled state.
        /// </summary>
        private void SetCalculateValueEnabled(List<DataGridViewColumn> selectedColumns, List<Element> selectedElements)
        {
            try
            {
                if (_elementBrowser.miCalculateValue != null)
                {
                    // A selected column that is one of the browser's group fields disables the
                    // item immediately, before any element is looked at.
                    foreach (string column in _elementBrowser.bidBrowser._groupFields)
                    {
                        foreach (DataGridViewColumn selected in selectedColumns)
                        {
                            if (column == selected.Name)
                            {
                                BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref _elementBrowser.miCalculateValue, false);
                                return;
                            }
                        }
                    }
                    // Every selected column is checked against every element, instance parameter
                    // or type parameter. A read-only or ElementId-stored parameter disables the
                    // item, while a missing parameter is skipped.
                    foreach (Element e in selectedElements)
                    {
                        foreach (DataGridViewColumn selected in selectedColumns)
                        {
                            bool istype = false;
                            Parameter parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter_InstanceOrType(e, selected.Name, ref istype);
                            if (parameter != null)
                            {
                                if (parameter.IsReadOnly || parameter.StorageType == StorageType.ElementId)
                                {
                                    BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref _elementBrowser.miCalculateValue, false);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Enables change-value only when exactly one column is selected, that column is not a
        /// group field, and every selected element has a writable parameter of that name. ElementId
        /// parameters are allowed only when their data type is a material reference or a family
        /// type. With no elements, the item ends up enabled once the column checks pass.
        /// </summary>
        public void SetChangeValueEnable(List<DataGridViewColumn> selectedColumns, List<Element> selectedElements)
        {
            ToolStripMenuItem menuItemChangeValue = null;
            try
            {
                // The item is looked up by name in the grid's context menu. If no such item
                // exists, nothing below runs.
                menuItemChangeValue = _elementBrowser.bidBrowser.cmGrid.Items["menuItemChangeValue"] as ToolStripMenuItem;
                if (menuItemChangeValue != null)
                {
                    // The empty branch only lets a single-column selection fall through, and any
                    // other count disables the item. This guard is also what makes the [0] index
                    // below valid.
                    if (selectedColumns.Count == 1)
                    {
                    }
                    else
                    {
                        BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, false);
                        return;
                    }
                    string nameColumn = selectedColumns[0].Name;
                    foreach (string column in _elementBrowser.bidBrowser._groupFields)
                    {
                        if (column == nameColumn)
                        {
                            BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, false);
                            return;
                        }
                    }
                    foreach (Element e in selectedElements)
                    {
                        bool istype = false;
                        // The column name is read again from the browser here rather than from
                        // nameColumn, so it follows the browser's current selection.
                        Parameter parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter_InstanceOrType(e, _elementBrowser.GetSelectedColumns()[0].Name, ref istype);
                        if (parameter == null)
                        {
                            BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, false);
                            return;
                        }
                        if (parameter.IsReadOnly)
                        {
                            BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, false);
                            return;
                        }
                        if (parameter.StorageType == StorageType.ElementId)
                        {
                            if (parameter.Definition.GetDataType() != SpecTypeId.Reference.Material && !UnitUtilities.MyUnit.IsFamilyTypeForgeId(parameter.Definition.GetDataType()))
                            {
                                BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, false);
                                return;
                            }
                        }
                    }
                    // Reached only when no element hit a disabling case.
                    BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, true);
                }
            }
            catch (Exception)
            {
                // Any exception while checking disables the item.
                BelveTra.Utilities.GuiControlUtils.SetMenuItemEnabled(ref menuItemChangeValue, false);
            }
        }

        /// <summary>
        /// The flat Uniformat/OmniClass items are hidden first and shown only when cells are
        /// selected, they span exactly one column, and the first selected cell holds a string and
        /// is not read-only. Only that first cell is inspected.
        /// </summary>
        private void SetFlatUniformatAndOmniClassReaderMenuItemVisibility()
        {
            try
            {
                if (menuItemUniformatClassificationFlat != null && menuItemOmniClassClassificationFlat != null)
                {
                    menuItemUniformatClassificationFlat.Visible = false;
                    menuItemOmniClassClassificationFlat.Visible = false;
                    if (_elementBrowser.bidBrowser.dataGridView.SelectedCells.Count > 0)
                    {
                        List<DataGridViewColumn> cols = _elementBrowser.bidBrowser.GetSelectedColumns();
                        if (cols != null && cols.Count == 1)
                        {
                            if (_elementBrowser.bidBrowser.dataGridView.SelectedCells[0].ValueType == typeof(string) && !_elementBrowser.bidBrowser.dataGridView.SelectedCells[0].ReadOnly)
                            {
                                menuItemUniformatClassificationFlat.Visible = true;
                                menuItemOmniClassClassificationFlat.Visible = true;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Uniformat/OmniClass start visible and are hidden for an empty or null selection, or as
        /// soon as one element's category does not allow bound parameters. Elements with no
        /// category do not hide them.
        /// </summary>
        private void SetUniformatAndOmniClassReaderMenuItemVisibility(List<Element> selectedElements)
        {
            try
            {
                if (menuItemUniformatClassification != null && menuItemOmniClassClassification != null)
                {
                    menuItemUniformatClassification.Visible = true;
                    menuItemOmniClassClassification.Visible = true;
                    if (selectedElements != null && selectedElements.Count > 0)
                    {
                        foreach (var item in selectedElements)
                        {
                            if (item != null && item.Category != null && item.Category.Id != null && !item.Category.AllowsBoundParameters)
                            {
                                menuItemUniformatClassification.Visible = false;
                                menuItemOmniClassClassification.Visible = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        menuItemUniformatClassification.Visible = false;
                        menuItemOmniClassClassification.Visible = false;
                    }
                }
            }
            catch 
            {
                menuItemUniformatClassification.Visible = false;
                menuItemOmniClassClassification.Visible = false;
            }

            // The CCS part runs independently of the Uniformat block above, with its own
            // try/catch.
            if (menuItemCCSSpaceFunctionClassification != null)
            {
                try
                {
                    // Rooms, MEP spaces and areas are the only categories for which the CCS
                    // space-function items may show. They are compared by the integer value of the
                    // built-in category.
                    HashSet<int> scheduleSubcategoryIds = new HashSet<int>();
                    scheduleSubcategoryIds.Add((int)BuiltInCategory.OST_MEPSpaces);
                    scheduleSubcategoryIds.Add((int)BuiltInCategory.OST_Rooms);
                    scheduleSubcategoryIds.Add((int)BuiltInCategory.OST_Areas);

                    // visible starts true, so an empty selection or one with only uncategorized
                    // elements shows the space-function items. visibleCCS starts false and needs a
                    // positive hit.
                    bool visible = true;
                    bool visibleCCS = false;
                    // Any categorized element that is outside the three space categories, or whose
                    // category rejects bound parameters, hides the space-function items.
                    foreach (var item in selectedElements)
                    {
                        if (item != null && item.Category != null)
                        {
                            if (item.Category.AllowsBoundParameters)
                            {
                                if (!scheduleSubcategoryIds.Contains(item.Category.Id.IntegerValue))
                                {
                                    visible = false;
                                    break;
                                }
                            }
                            else
                            {
                                visible = false;
                                break;
                            }
                        }
                    }
                    // The update item shows when at least one element (in a space category or one
                    // that rejects bound parameters) carries the parameter named by
                    // column_CCSSpaceClassCode.
                    foreach (var item in selectedElements)
                    {
                        if (item != null && item.Category != null)
                        {
                            if (!item.Category.AllowsBoundParameters || scheduleSubcategoryIds.Contains(item.Category.Id.IntegerValue))
                            {
                                var p = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(item, UniformatClasificationReader.GlobalParameters.column_CCSSpaceClassCode);
                                if (p != null)
                                {
                                    visibleCCS = true;
                                    break;
                                }
                            }
                        }
                    }
                    menuItemCCSSpaceFunctionClassification.Visible = visible;
                    if (menuItemCunecoCCSSpaceFunctionClassification != null)
                    {
                        menuItemCunecoCCSSpaceFunctionClassification.Visible = visible;
                    }
                    if (menuItemCunecoUpdateCCSClassifications != null)
                    {
                        menuItemCunecoUpdateCCSClassifications.Visible = visibleCCS;
                    }
                }
                catch
                {
                    menuItemCCSSpaceFunctionClassification.Visible = false;
                    if (menuItemCunecoCCSSpaceFunctionClassification != null)
                    {
                        menuItemCunecoCCSSpaceFunctionClassification.Visible = false;
                    }
                    if (menuItemCunecoUpdateCCSClassifications != null)
                    {
                        menuItemCunecoUpdateCCSClassifications.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Both gravity-point items start visible and stay so only for a non-empty selection whose
        /// elements all belong to the seven listed structural and architectural categories. An
        /// element with no category, or any other category, hides both and stops the scan.
        /// </summary>
        private void SetInsertGravityPointMenuItemVisibility(List<Element> selectedElements)
        {
            if (menuItemInsertGravityPoints != null && menuItemInsertOneGravityPoint != null)
            {
                menuItemInsertGravityPoints.Visible = true;
                menuItemInsertOneGravityPoint.Visible = true;
                List<int> ids = new List<int>();
                ids.Add((int)BuiltInCategory.OST_Walls);
                ids.Add((int)BuiltInCategory.OST_Roofs);
                ids.Add((int)BuiltInCategory.OST_Floors);
                ids.Add((int)BuiltInCategory.OST_Columns);
                ids.Add((int)BuiltInCategory.OST_StructuralFoundation);
                ids.Add((int)BuiltInCategory.OST_StructuralColumns);
                ids.Add((int)BuiltInCategory.OST_StructuralFraming);
                if (selectedElements != null && selectedElements.Count > 0)
                {
                    foreach (var item in selectedElements)
                    {
                        if (item != null && item.Category != null && item.Category.Id != null)
                        {
                            if (!ids.Contains(item.Category.Id.IntegerValue))
                            {
                                menuItemInsertGravityPoints.Visible = false;
                                menuItemInsertOneGravityPoint.Visible = false;
                                break;
                            }
                        }
                        else
                        {
                            menuItemInsertGravityPoints.Visible = false;
                            menuItemInsertOneGravityPoint.Visible = false;
                            break;
                        }
                    }
                }
                else
                {
                    menuItemInsertGravityPoints.Visible = false;
                    menuItemInsertOneGravityPoint.Visible = false;
                }
            }
        }

        /// <summary>
        /// Inserts one gravity point through GravityPointManager. The library location comes from
        /// the active document's display unit system and the browser's library path. The second
        /// condition, which may prompt for a selection, is evaluated only when a suitable generic
        /// family exists. Any exception is swallowed without a message.
        /// </summary>
        private void menuItemInsertOneGravityPoint_Click(object sender, EventArgs e)
        {
            try
            {
                GravityPoint.GravityPointManager gpm = new GravityPoint.GravityPointManager(_uiApp, Localization.GetString("menuItemInsertOneGravityPoint"), true, Utilities.LibraryUtilities.GetLibraryLocation(_uiApp.ActiveUIDocument.Document.DisplayUnitSystem, _elementBrowser.BidLibraryLocation, true));
                    if (gpm.CheckIfAnyGenericFamilyIsAvailableForInsertionAsGravityPoint() && gpm.RetrieveOrPromptToGetSelectedElements())
                    {
                        gpm.FillAllDocumentsInformation();
                        gpm.InsertGravityPointsByMass();
                        return;
                    }
            }
            catch { }
        }

        /// <summary>
        /// Runs the insertion task through the task executor rather than directly on the click.
        /// </summary>
        private void menuItemInsertGravityPoint_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemInsertGravityPoint_ClickTask(sender, e), "");
        }
        /// <summary>
        /// Collects non-hosted generic model types, computes a location per selected element, and
        /// lets the user pick one type in a family browser. It then places one instance per
        /// location, mapping through a link transform when the element comes from a link.
        /// Per-element failures are collected into message and shown at the end.
        /// </summary>
        private void menuItemInsertGravityPoint_ClickTask(object sender, EventArgs e)
        {
            try
            {
                ElementId id = new ElementId(BuiltInCategory.OST_GenericModel);
                HashSet<ElementId> pointBasedSymbols = new HashSet<ElementId>();
                FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> familySymbols = collector.OfCategoryId(id).WhereElementIsElementType().ToElements();
                foreach (Element item in familySymbols)
                {
                    if (item is FamilySymbol)
                    {
                        FamilySymbol fSymbol = (FamilySymbol)item;
                        // Only symbols with no hosting behavior are offered: non-hosted
                        // point-based generic model types.
                        if (BelveTra.ElementUtils.HostUtils.GetFamilyHostingBehavior(fSymbol) == FamilyHostingBehavior.None)
                        {
                            pointBasedSymbols.Add(fSymbol.Id);
                        }
                    }
                }
                // No candidate type means nothing can be inserted, so the user is told and the
                // method stops before any location is computed.
                if (pointBasedSymbols == null || (pointBasedSymbols != null && pointBasedSymbols.Count == 0))
                {
                    MessageBox.Show(Localization.GetString("messageNoPointBasedGenericSymbols"), Localization.GetString("menuItemInsertGravityPoint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                List<Element> selectedElements = _elementBrowser.GetSelectedElements();

                // total counts the whole selection, not only elements that got a location.
                // Example: 10 selected with 2 lacking a location reports at most 8 of 10.
                int total = selectedElements.Count;
                int insertedCount = 0;

                string message = string.Empty;
                // message is passed by ref so notes from the location computation and insertion
                // errors end up in one text shown after the loop.
                Dictionary<Element, XYZ> elementsLocations = GravityPoint.GravityPointManager.GetLocationPointForGravityCenter(selectedElements, ref message);

                if (elementsLocations != null && elementsLocations.Count > 0)
                {
                    FamilySymbol fs = null;
                    Revit.Extentions.Forms.CategoryBrowserForm browserForm = new Revit.Extentions.Forms.CategoryBrowserForm(null);
                    browserForm.ShowKeepOldDimensionsCheckBox(false);
                    browserForm.buttonEditFamilySetVisible(false);
                    browserForm.buttonCloseVisible(true);
                    browserForm.buttonOkVisible(true);
                    browserForm.InitializeForSpecifiedFamilies(_uiApp, pointBasedSymbols, null);
                    browserForm.Text = Localization.GetString("menuItemInsertGravityPoint");

                    bool isShowing = true;
                    // The dialog is shown again only when the picked id does not resolve to a
                    // FamilySymbol and the user answers OK. Cancel, a null selection or a finished
                    // insertion all leave the loop.
                    while (isShowing)
                    {
                        isShowing = false;
                        if (browserForm.ShowDialog() == DialogResult.OK)
                        {
                            if (browserForm.SelectedElementId != null)
                            {
                                List<ElementExtentions.DocumentInfo> documents = new List<ElementExtentions.DocumentInfo>();
                                // Failures while collecting linked documents are ignored, so
                                // insertion proceeds with only the host document.
                                try
                                {
                                    List<Element> links = BelveTra.ElementUtils.DocumentUtils.GetLinkedDocumentsInstances(_document);
                                    documents = ElementExtentions.DocumentInfo.GetLinkedDocumentsInformation(_document, BelveTra.ElementUtils.DocumentUtils.GetLinkedDocumentsFromLinkElements(links, _document));
                                }
                                catch{}
                                if (documents == null)
                                {
                                    documents = new List<ElementExtentions.DocumentInfo>();
                                }
                                // The host document is added with no link instance, so it is never
                                // transformed below.
                                documents.Add(new ElementExtentions.DocumentInfo(_document, null));

                                Element selectedElement = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, browserForm.SelectedElementId);
                                if (selectedElement != null)
                                {
                                    fs = selectedElement as FamilySymbol;
                                    if (fs != null)
                                    {
                                        foreach (KeyValuePair<Element, XYZ> point in elementsLocations)
                                        {
                                            if (point.Key != null && point.Value != null)
                                            {
                                                try
                                                {
                                                    XYZ location = point.Value;
                                                    // Only entries with a link instance move the point.
                                                    // Elements with no matching documents are placed at
                                                    // the computed location as is.
                                                    List<ElementExtentions.DocumentInfo> availableDocuments = ElementExtentions.DocumentInfo.GetLinkedDocumentEPP(documents, point.Key);
                                                    FamilyInstance newE = null;
                                                    if (availableDocuments != null && availableDocuments.Count > 0)
                                                    {
                                                        foreach (ElementExtentions.DocumentInfo document in availableDocuments)
                                                        {
                                                            if (document != null && document.LinkDocInst != null)
                                                            {
                                                                try
                                                                {
                                                                    // The location is mapped through the link instance's
                                                                    // transform before creating the instance. It is
                                                                    // reassigned inside the loop, so each further link
                                                                    // entry maps the already mapped point.
                                                                    location = document.LinkDocInst.GetTransform().OfPoint(location);
                                                                    newE = BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(_uiApp.ActiveUIDocument.Document, location, fs, point.Key, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                                                }
                                                                catch { }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        newE = BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(_uiApp.ActiveUIDocument.Document, location, fs, point.Key, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                                    }
                                                    // Only successfully created instances count. A
                                                    // failure inside the link loop is swallowed and does
                                                    // not reach the error message.
                                                    if (newE != null)
                                                    {
                                                        insertedCount++;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    message += " - " + string.Format(Localization.GetString("messageErrorWhileInsertingGravityCenter"), point.Key.Id.IntegerValue.ToString(), point.Key.Name, ex.Message) + ";\n";
                                                }
                                            }
                                        }
                                        // The summary is shown once per accepted family choice,
                                        // with inserted count against the selection size.
                                        MessageBox.Show(string.Format(Localization.GetString("messageInsertedGravityPoints"), insertedCount, total), Localization.GetString("menuItemInsertGravityPoint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    else
                                    {
                                        if (MessageBox.Show(Localization.GetString("messageFamilySymbolWasNotRetrieved"), Localization.GetString("menuItemInsertGravityPoint"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                                        {
                                            isShowing = true;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Regeneration and view refresh run even when nothing was inserted or the dialog
                // was cancelled, and their failures are ignored.
                try
                {
                    _uiApp.ActiveUIDocument.Document.Regenerate();
                    _uiApp.ActiveUIDocument.RefreshActiveView();
                }
                catch { }
                if (!string.IsNullOrEmpty(message))
                {
                    MessageBox.Show(message, Localization.GetString("menuItemInsertGravityPoint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Any uncaught failure in the task ends here with an error box titled with the
                // component name.
                MessageBox.Show(ex.Message, BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns true unless some element lives outside the active UI document or is a grid. Any
        /// exception, such as an element without a category, returns false, and an empty list
        /// returns true.
        /// </summary>
        private static bool SetSortMarkMenuVisible(List<Element> elements, UIApplication uiApp)
        {
            int gridsCategoryId = (int)Autodesk.Revit.DB.BuiltInCategory.OST_Grids;
            foreach (var element in elements)
            {
                try
                {
                    if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, element.Document))
                    {
                        return false;
                    }
                    if (element.Category.Id.IntegerValue == gridsCategoryId)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when all selected cells share one column and, for each cell, editing
        /// would go to a writable type parameter. That means the column is not an instance
        /// parameter of that row (or the row's element info is read-only), the column itself is not
        /// read-only, and the element's type has a writable parameter of that name.
        /// </summary>
        private bool CheckForTypeParameters(UIApplication uiApp)
        {
            if (BelveTra.Utilities.DgvUtils.IsSelectedCellsOnSameColumn(_elementBrowser.bidBrowser.dataGridView.SelectedCells))
            {
                foreach (DataGridViewCell cell in (_elementBrowser.bidBrowser.dataGridView.SelectedCells))
                {
                    // The two hidden columns hold, per row, the set of instance parameter names
                    // and the element info. The casts assume those columns exist and hold these
                    // types.
                    HashSet<string> instanceParameters = (HashSet<string>)(_elementBrowser.bidBrowser.dataGridView.Rows[cell.RowIndex].Cells["AGAElementHIDParameters"].Value);
                    ElementExtentions.ElementInfoCS elInfo = (ElementExtentions.ElementInfoCS)(_elementBrowser.bidBrowser.dataGridView.Rows[cell.RowIndex].Cells["AGAElementHid"].Value);
                    if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, elInfo.Element.Document))
                    {
                        return false;
                    }
                    if (!instanceParameters.Contains(_elementBrowser.bidBrowser.dataGridView.Columns[cell.ColumnIndex].Name) || elInfo.ReadOnly)
                    {
                        if (!_elementBrowser.bidBrowser.dataGridView.Columns[cell.ColumnIndex].ReadOnly)
                        {
                            Element oElm = BelveTra.ElementUtils.ElementInfoUtils.GetObjectTypeAsElement(elInfo.Element, null);
                            // A row whose type element cannot be resolved is not rejected; the
                            // loop moves on to the next cell.
                            if (oElm != null)
                            {
                                Parameter p = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(oElm, cell.OwningColumn.Name);
                                if (p != null && !p.IsReadOnly)
                                {

                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A writable instance parameter on a non-read-only row means the value
                        // belongs to the instance, so the type check fails.
                        return false;
                    }
                }
                return true;
            }
            else return false;
        }
 
        /// <summary>
        /// Compares category ids by integer value and skips uncategorized elements. [Wall, Wall,
        /// uncategorized] returns true with the walls id, and [Wall, Door] returns false at the
        /// door. An empty or all-uncategorized list returns true with singleCategoryId left null.
        /// </summary>
        public bool IsElementsOfSingleCategory(List<Element> elements, out ElementId singleCategoryId)
        {
            singleCategoryId = null;
            foreach (Element element in elements)
            {
                if (element.Category != null)
                {
                    if (singleCategoryId == null)
                    {
                        singleCategoryId = element.Category.Id;
                    }
                    else
                    {
                        if (singleCategoryId.IntegerValue != element.Category.Id.IntegerValue)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
