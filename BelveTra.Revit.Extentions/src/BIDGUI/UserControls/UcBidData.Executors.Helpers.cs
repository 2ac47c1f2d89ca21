/*
 * Menu commands for a grid of model elements. Most commands compute a value (elevation, coordinate
 * text, framing location mark or area) and write it into a parameter that the user chooses. The
 * replace commands open a browser dialog to swap curtain walls, doors or windows for other
 * families. Each _Click handler passes its _ClickTask to TaskExecutor.ExecuteTaskModalOrModless
 * with ModelessDomainName. Each task sets ExecuteUpdater to false for its run, reads the target
 * category, parameter name and elements from dataGridView, and writes inside a
 * StartTransaction/EndTransaction pair. After writing, EndTransaction(false) runs, then
 * AddToSelectedAndAllParametersIfNotExist and RefreshDataLIGHT refresh only the touched rows, and
 * EndTransaction(true) runs in every finally block.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;

using BelveTra.Revit.Extentions.BID.ModifyElementsMenuItems;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Utilities;

using BelveTra.Utilities;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using CalculateCoordinatesClass = BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates;
using TaskExecutor = BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public partial class UcBidData : UserControl
    {

        /// <summary>
        /// Creates one new zone and moves the given spaces into it; a null or empty list does
        /// nothing. The level and phase for the zone come from the first non-null space only. The
        /// actual reassignment is left to the ChangeSpaceZone overload that takes a Zone, which
        /// also fills processedElements through the ref argument.
        /// </summary>
        private void ChangeSpaceZone(List<Space> selectedSpaces, string newZoneName, List<Zone> zones, ref List<Element> processedElements)
        {
            if (selectedSpaces != null && selectedSpaces.Count > 0)
            {
                // phaseId is set to the space's own Id inside the loop and is replaced by the real
                // phase id before it is used.
                ElementId phaseId = null;
                Space ths = null;
                // Stops at the first non-null space; an exception while checking one entry is
                // swallowed and the loop moves on to the next.
                foreach (Space s in selectedSpaces)
                {
                    try
                    {
                        if (s != null)
                        {
                            phaseId = s.Id;
                            ths = s;
                            if (ths != null) { break; }
                        }
                    }
                    catch { }
                }
                if (ths != null)
                {
                    // Reads the space's ROOM_PHASE parameter as an ElementId, and looks that id up
                    // in the current document as a Phase.
                    phaseId = ParameterUtilsAc.GetParameter(ths, BuiltInParameter.ROOM_PHASE).AsElementId();
                    Phase phase = CollectorUtils.GetElement(this.DocumentHolder.CurrentProjectDocument, phaseId) as Phase;
                    // The zone is placed on the same level as the first space, so every space in
                    // the list is moved into a zone on that one level.
                    Zone zone = this.DocumentHolder.CurrentProjectDocument.Create.NewZone(LevelUtils.Level(ths), phase);
                    zone.Name = newZoneName;
                    // The zone is created and renamed even when zones already holds a zone with
                    // this name. The list only gains the new zone when no entry has that name,
                    // which keeps names unique in the list.
                    if (!zones.Any(x => x.Name == newZoneName))
                    {
                        zones.Add(zone);
                    }
                    // A false result from the overload only shows a message box; the new zone is
                    // not removed.
                    bool success = ChangeSpaceZone(selectedSpaces, zone, zones, ref processedElements);
                    if (!success)
                    {
                        MessageBox.Show("Unexpected Error Ocuured. Pleas try again.");
                    }
                }
            }
        }


        /// <summary>
        /// Runs the task through TaskExecutor, modal or modeless depending on ModelessDomainName,
        /// so the UI event does not touch the model directly.
        /// </summary>
        public void menuItemCalculateElevationsProjectTop_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateElevationsProjectTop_ClickTask(sender, e), this.ModelessDomainName);
        }
        /// <summary>
        /// Recalculates elevations with code "PT".
        /// </summary>
        public void menuItemCalculateElevationsProjectTop_ClickTask(object sender, EventArgs e)
        {
            RecalculateElevations("PT");
        }


        #region BID Calculate Elevations
        /// <summary>
        /// Same dispatch pattern as the other handlers, for the "PB" elevation task.
        /// </summary>
        public void menuItemCalculateElevationsProjectBottom_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateElevationsProjectBottom_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Shared body of the six elevation commands; code picks the variant and is passed
        /// unchanged to CalculateElevations.CalculateElevationss. ExecuteUpdater stays false from
        /// entry to the last line, so updater logic keyed on it is held off while parameters are
        /// written. If the grid data getter returns false, only the flag toggles and nothing is
        /// written.
        /// </summary>
        public virtual void RecalculateElevations(string code)
        {
            this.ExecuteUpdater = false;
            string markName = null;
            List<Element> processedElements = null;
            DataGridView dataGridView = this.dataGridView;
            bool selectionChanged = false;
            Category category = null;

            // The getter fills category, markName and processedElements from the grid, reports
            // through selectionChanged whether the user must pick another parameter, and filters
            // candidates to SpecTypeId.Length.
            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out selectionChanged, ref category, ref markName, ref processedElements, ref dataGridView, this.DocumentHolder.CurrentProjectDocument, SpecTypeId.Length, true, false))
            {
                try
                {
                    string s = Ac.Mui.Localization.GetString("menuItemCalculateElevations");

                    // The transaction is opened before any parameter is chosen, so a cancelled
                    // choice still ends it in the finally block.
                    StartTransaction(s);
                    if (selectionChanged)
                    {
                        // Asks the user for a Length-typed instance parameter of the category; an
                        // empty or blank answer skips all writing.
                        markName = InstaceTextParametersGetter.GetParameter(this.DocumentHolder.CurrentProjectDocument, category, "", SpecTypeId.Length, "", 0, 0, false, false);
                    }
                    if (!string.IsNullOrWhiteSpace(markName))
                    {
                        // Zero or one selected element means the whole category is processed. For
                        // example, a single selected row with three elements in its category gives
                        // all three to the calculator, not just the one.
                        if (processedElements.Count == 0) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                        if (processedElements.Count == 1) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                        if (processedElements.Count > 0)
                        {
                            // Writes the computed elevations into markName on each element, using
                            // the UI application for document access.
                            CalculateElevations.CalculateElevationss(code, processedElements, markName, this.DocumentHolder.UiApp);

                            // EndTransaction(false) runs before the grid refresh reads the new
                            // parameter values.
                            EndTransaction(false);
                            // Returns whether markName had to be added to the shown parameters.
                            // RefreshDataLIGHT uses that flag to decide on reselection and
                            // refreshes only the markName column for these elements.
                            bool needsReselection = AddToSelectedAndAllParametersIfNotExist(markName, processedElements);
                            RefreshDataLIGHT(processedElements, new List<string>() { markName }, needsReselection);

                        }
                    }

                }
                catch { }
                finally
                {
                    // Runs after success, after a swallowed exception and after an early exit
                    // alike, so each path that started a transaction ends it.
                    EndTransaction(true);
                }


            }
            // Set back only after the transaction work is done, so updater logic resumes with the
            // written values.
            this.ExecuteUpdater = true;
        }

        /// <summary>
        /// Recalculates elevations with code "PB".
        /// </summary>
        public void menuItemCalculateElevationsProjectBottom_ClickTask(object sender, EventArgs e)
        {
            RecalculateElevations("PB");
        }

        /// <summary>
        /// Dispatches the "LT" elevation task through TaskExecutor.
        /// </summary>
        public void menuItemCalculateElevationsLevelTop_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateElevationsLevelTop_ClickTask(sender, e), this.ModelessDomainName);
        }
        /// <summary>
        /// Recalculates elevations with code "LT".
        /// </summary>
        public void menuItemCalculateElevationsLevelTop_ClickTask(object sender, EventArgs e)
        {
            RecalculateElevations("LT");
        }

        /// <summary>
        /// Dispatches the "LB" elevation task through TaskExecutor.
        /// </summary>
        public void menuItemCalculateElevationsLevelBottom_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateElevationsLevelBottom_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Recalculates elevations with code "LB".
        /// </summary>
        public void menuItemCalculateElevationsLevelBottom_ClickTask(object sender, EventArgs e)
        {
            RecalculateElevations("LB");
        }

        /// <summary>
        /// Dispatches the "T" elevation task through TaskExecutor.
        /// </summary>
        public void menuItemCalculateElevationsSharedTop_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateElevationsSharedTop_ClickTask(sender, e), this.ModelessDomainName);
        }
        /// <summary>
        /// Recalculates elevations with code "T".
        /// </summary>
        public void menuItemCalculateElevationsSharedTop_ClickTask(object sender, EventArgs e)
        {
            RecalculateElevations("T");
        }

        /// <summary>
        /// Dispatches the "B" elevation task through TaskExecutor.
        /// </summary>
        public void menuItemCalculateElevationsSharedBottom_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateElevationsSharedBottom_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Recalculates elevations with code "B".
        /// </summary>
        public void menuItemCalculateElevationsSharedBottom_ClickTask(object sender, EventArgs e)
        {
            RecalculateElevations("B");
        }
        #endregion

        #region BID Calculate Coordinates
        /// <summary>
        /// The six coordinate handlers differ only in the CurveCalculationtype they pass: shared or
        /// project coordinates, at the start, middle or end point.
        /// </summary>
        public void menuItemCalculateCoordinatesSharedByStartPoint_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateCoordinatesSharedByStartPoint_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Uses shared coordinates at the start point.
        /// </summary>
        public void menuItemCalculateCoordinatesSharedByStartPoint_ClickTask(object sender, EventArgs e)
        {
            CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype.SharedStartPoint);
        }

        /// <summary>
        /// Dispatches the shared middle-point coordinate task.
        /// </summary>
        public void menuItemCalculateCoordinatesSharedByMiddlePoint_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateCoordinatesSharedByMiddlePoint_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Uses shared coordinates at the middle point.
        /// </summary>
        public void menuItemCalculateCoordinatesSharedByMiddlePoint_ClickTask(object sender, EventArgs e)
        {
            CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype.SharedMiddlePoint);
        }

        /// <summary>
        /// Dispatches the shared end-point coordinate task.
        /// </summary>
        public void menuItemCalculateCoordinatesSharedByEndPoint_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateCoordinatesSharedByEndPoint_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Uses shared coordinates at the end point.
        /// </summary>
        public void menuItemCalculateCoordinatesSharedByEndPoint_ClickTask(object sender, EventArgs e)
        {
            CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype.SharedEndPoint);
        }

        /// <summary>
        /// Dispatches the project start-point coordinate task.
        /// </summary>
        public void menuItemCalculateCoordinatesProjectByStartPoint_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateCoordinatesProjectByStartPoint_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Uses project coordinates at the start point.
        /// </summary>
        public void menuItemCalculateCoordinatesProjectByStartPoint_ClickTask(object sender, EventArgs e)
        {
            CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype.ProjectStartPoint);
        }

        /// <summary>
        /// Dispatches the project middle-point coordinate task.
        /// </summary>
        public void menuItemCalculateCoordinatesProjectByMiddlePoint_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateCoordinatesProjectByMiddlePoint_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Uses project coordinates at the middle point.
        /// </summary>
        public void menuItemCalculateCoordinatesProjectByMiddlePoint_ClickTask(object sender, EventArgs e)
        {
            CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype.ProjectMiddlePoint);
        }

        /// <summary>
        /// Dispatches the project end-point coordinate task.
        /// </summary>
        public void menuItemCalculateCoordinatesProjectByEndPoint_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateCoordinatesProjectByEndPoint_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Uses project coordinates at the end point.
        /// </summary>
        public void menuItemCalculateCoordinatesProjectByEndPoint_ClickTask(object sender, EventArgs e)
        {
            CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype.ProjectEndPoint);
        }

        /// <summary>
        /// Writes a coordinate string, built from pointType, into a text parameter of each element.
        /// It follows the same data, transaction and refresh sequence as RecalculateElevations. The
        /// difference is that the grid getter filters by StorageType.String, and only elements
        /// whose value was actually stored are refreshed.
        /// </summary>
        public void CalculateCoordinates(CalculateCoordinatesClass.CurveCalculationtype pointType)
        {
            this.ExecuteUpdater = false;
            string markName = null; 
            List<Element> processedElements = null;
            DataGridView dataGridView = this.dataGridView;
            bool selectionChanged = false;
            Category category = null;

            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out selectionChanged, ref category, ref markName, ref processedElements, ref dataGridView, this.DocumentHolder.CurrentProjectDocument, StorageType.String))
            {
                try
                {

                    string s = Ac.Mui.Localization.GetString("menuItemCalculateCoordinates");

                    StartTransaction(s);

                    if (selectionChanged)
                    {
                        // Offers only SpecTypeId.String.Text parameters, matching the type check
                        // in the loop below.
                        markName = InstaceTextParametersGetter.GetParameter(this.DocumentHolder.CurrentProjectDocument, category, "", SpecTypeId.String.Text, "", 0, 0, false, false);
                    }
                    if (!string.IsNullOrWhiteSpace(markName))
                    {
                        // As with elevations, zero or one selected element widens the run to every
                        // element of the category in BidDataHolder.
                        if (processedElements.Count == 0) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                        if (processedElements.Count == 1) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                        if (processedElements.Count > 0)
                        {
                            // A single calculator instance serves every element in the loop.
                            BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates calculateCoordinates = new BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates(this.DocumentHolder.UiApp);

                            List<Element> elementsToSet = new List<Element>();
                            foreach (Element e in processedElements)
                            {
                                // Elements that lack markName are skipped. So are elements whose
                                // parameter is not text-typed, because the string result cannot go
                                // into a number parameter.
                                Parameter param = ParameterUtilsAc.GetParameter(e, markName);
                                if (param == null) { continue; }
                                if (param.Definition.GetDataType() == SpecTypeId.String.Text)
                                {
                                    string value = calculateCoordinates.CalculateCoordinatess(e, pointType);
                                    // Only elements for which Set reports success are collected,
                                    // so a read-only parameter keeps its row out of the refresh.
                                    if (param.Set(value))
                                    {
                                        elementsToSet.Add(e);
                                    }
                                }
                            }

                            // Calls the shared parameter helper with an empty definitions
                            // dictionary and the InstaceTextParametersGetter shared file path.
                            // This runs whether or not any value was written.
                            Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition> definitions = new Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition>();
                            BelveTra.Revit.Extentions.Utilities.SharedParameters.CreateSharedParametersNew(this.DocumentHolder.CurrentProjectDocument, InstaceTextParametersGetter.tools4RevitSharedFile, "", definitions, false);

                            // When nothing was set, EndTransaction(false) and the refresh are
                            // skipped, and only the finally call ends the transaction.
                            if (elementsToSet != null && elementsToSet.Count > 0)
                            {
                                EndTransaction(false);
                                bool needsReselection = AddToSelectedAndAllParametersIfNotExist(markName, elementsToSet);
                                RefreshDataLIGHT(elementsToSet, new List<string>() { markName }, needsReselection);
                            }
                        }
                    }

                }
                catch { }
                finally
                {
                    EndTransaction(true);
                }
            }
            this.ExecuteUpdater = true;
        }
        #endregion



        #region BID Framing Location Mark

        /// <summary>
        /// The three location mark handlers pick the start, general or end LocationMarkType.
        /// </summary>
        public void menuItemSetFramingLocationMarkStart_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSetFramingLocationMarkStart_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Sets start location marks on structural framing.
        /// </summary>
        public void menuItemSetFramingLocationMarkStart_ClickTask(object sender, EventArgs e)
        {
            SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType.StartLocationMark);
        }
        
        /// <summary>
        /// Dispatches the general location mark task.
        /// </summary>
        public void menuItemSetFramingLocationMark_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSetFramingLocationMark_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Sets the general location mark.
        /// </summary>
        public void menuItemSetFramingLocationMark_ClickTask(object sender, EventArgs e)
        {
            SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType.LocationMark);
        }

        /// <summary>
        /// Dispatches the end location mark task.
        /// </summary>
        public void menuItemSetFramingLocationMarkEnd_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSetFramingLocationMarkEnd_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Sets end location marks.
        /// </summary>
        public void menuItemSetFramingLocationMarkEnd_ClickTask(object sender, EventArgs e)
        {
            SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType.EndLocationMark);
        }

        /// <summary>
        /// Writes grid-based location marks of the given type into a text parameter of framing
        /// elements. Selection and transaction handling match CalculateCoordinates, but a blank
        /// parameter name returns early instead of falling through.
        /// </summary>
        public void SetFramingLocationMarkClick(StructuralFramingGrids.LocationMarkType locationMarkType)
        {
            this.ExecuteUpdater = false;
            string markName = null;
            List<Element> processedElements = null;
            DataGridView dataGridView = this.dataGridView;
            bool selectionChanged = false;
            Category category = null;

            if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out selectionChanged, ref category, ref markName, ref processedElements, ref dataGridView, this.DocumentHolder.CurrentProjectDocument, StorageType.String))
            {
                try
                {
                    string s = Ac.Mui.Localization.GetString("menuItemSetFramingLocationMark");
                    StartTransaction(s);
                 
                    if (selectionChanged)
                    {
                        // Restricts the choice to text parameters, because location marks are
                        // stored as strings.
                        markName = InstaceTextParametersGetter.GetParameter(this.DocumentHolder.CurrentProjectDocument, category, "", SpecTypeId.String.Text, "", 0, 0, false, false);
                    }
                    // Returning here still runs the finally block, so the transaction is ended and
                    // the updater flag is restored before returning.
                    if (string.IsNullOrWhiteSpace(markName)) { this.ExecuteUpdater = true; return; }

                    // Zero or one selected element means the whole category, as in the other value
                    // writers.
                    if (processedElements.Count == 0) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                    if (processedElements.Count == 1) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                    if (processedElements != null && processedElements.Count > 0)
                    {

                        StructuralFramingGrids structuralFramingGrids = new StructuralFramingGrids(this.DocumentHolder.UiApp);
                        // SetLocationMarks returns the elements it changed; only those are
                        // refreshed, so elements that got no mark keep their rows as they were.
                        List<Element> processed = structuralFramingGrids.SetLocationMarks(processedElements, markName, locationMarkType);

                        if (processed != null && processed.Count > 0)
                        {
                            EndTransaction(false);
                            bool needsReselection = AddToSelectedAndAllParametersIfNotExist(markName, processed);
                            RefreshDataLIGHT(processed, new List<string>() { markName }, needsReselection);

                        }
                    }

                }
                catch { }
                finally
                {
                    EndTransaction(true);
                }
            }
            this.ExecuteUpdater = true;
        }

        #endregion



        #region BID ReplaceCurtainWall

        /// <summary>
        /// Dispatches the curtain wall replacement task.
        /// </summary>
        public void menuItemReplaceCurtainWall_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemReplaceCurtainWall_Click_Task(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Opens the category browser so the user can pick a window family to replace curtain
        /// walls. No transaction is started here; the controller's OK callback does the
        /// replacement. After OK, the affected rows are checked for cleanup in the grid data.
        /// </summary>
        public void menuItemReplaceCurtainWall_Click_Task(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;
            List<Element> processedElements = BIDGUI.Utils.BidDataUtils.GetSelectedCurtainWallsElements(this.dataGridView);
            // When no curtain wall is selected in the grid, every curtain wall held by
            // BidDataHolder becomes a candidate.
            if (processedElements == null || (processedElements != null && processedElements.Count == 0)) { processedElements = this.BidDataHolder.GetAllCurtainWallsElements(); }
            if (processedElements != null && processedElements.Count > 0)
            {
                List<int> elementIds = GeneralUtils.GetElementIds(processedElements);
                if (elementIds != null && elementIds.Count > 0)
                {

                    // Replacement families are browsed in the Windows category.
                    ElementId categoryId = new ElementId(BuiltInCategory.OST_Windows);

                    // A new blank Form is passed as the parent to both the controller and the
                    // browser.
                    System.Windows.Forms.Form parentForm = new System.Windows.Forms.Form();
                    CategoryBrowserForm categoryBrowserForm = new CategoryBrowserForm();

                    CategoryBrowserController controller = new CategoryBrowserController();
                    // The controller is initialised before its callbacks are handed to the form,
                    // and the form's own Initialize receives the controller last.
                    controller.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm);

                    categoryBrowserForm.buttonOkCallBack(controller.replaceCurtainWallWithWindowCall);
                    categoryBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                    categoryBrowserForm.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm, controller);
                    // Passes the Windows category, FAMILY_HOSTING_BEHAVIOR, StorageType.Integer
                    // and the value 4 to the form's exclusion filter. The skylight branch of
                    // window replacement passes the same arguments to the include filter instead.
                    categoryBrowserForm.ExcludeCategoryFamilyHavingBuiltinParameter(
                            categoryId,
                            BuiltInParameter.FAMILY_HOSTING_BEHAVIOR,
                            StorageType.Integer,
                            4);

                    categoryBrowserForm.ShowKeepOldDimensionsCheckBox(true);
                    categoryBrowserForm.buttonTypeNameConfigurationVisible(true);
                    categoryBrowserForm.SetFormCaption(Ac.Mui.Localization.GetString("menuItemReplaceCurtainWallWithWindow"));
                    // ShowDialog blocks until the user closes the browser; the replacement itself
                    // runs in replaceCurtainWallWithWindowCall when OK is pressed.
                    DialogResult result = categoryBrowserForm.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // Only an OK result triggers the check, and it receives the original
                        // curtain wall elements, not their replacements.
                        CheckBidDataElementsForClean(processedElements);
                    }
                }
            }
            this.ExecuteUpdater = true;
        }

        #endregion

        #region BID ReplaceDoor
        
        /// <summary>
        /// Dispatches the door replacement task.
        /// </summary>
        public void menuItemReplaceDoor_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemReplaceDoor_Click_Task(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Door replacement works only on the grid selection; unlike curtain walls, there is no
        /// fallback to all elements.
        /// </summary>
        public void menuItemReplaceDoor_Click_Task(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;
            List<Element> processedElements = BIDGUI.Utils.BidDataUtils.GetSelectedElements(this.dataGridView);
            if (processedElements != null && processedElements.Count > 0)
            {
                // Elements without a Location are dropped before any ids are collected. If every
                // selected element lacks one, the dialog never opens.
                processedElements.RemoveAll(x => x.Location == null);
                if (processedElements != null && processedElements.Count > 0)
                {
                    List<int> elementIds = GeneralUtils.GetElementIds(processedElements);
                    if (elementIds != null && elementIds.Count > 0)
                    {

                        ElementId categoryId = new ElementId(BuiltInCategory.OST_Doors);

                        System.Windows.Forms.Form parentForm = new System.Windows.Forms.Form();
                        CategoryBrowserForm categoryBrowserForm = new CategoryBrowserForm();

                        CategoryBrowserController controller = new CategoryBrowserController();
                        controller.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm);

                        // OK runs the controller's replaceWithDoorCall; the keep-old-dimensions
                        // checkbox is wired to the same controller.
                        categoryBrowserForm.buttonOkCallBack(controller.replaceWithDoorCall);
                        categoryBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                        categoryBrowserForm.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm, controller);
                        categoryBrowserForm.ShowKeepOldDimensionsCheckBox(true);
                        categoryBrowserForm.buttonTypeNameConfigurationVisible(true);
                        categoryBrowserForm.SetFormCaption(Ac.Mui.Localization.GetString("menuItemReplaceDoor"));
                        DialogResult result = categoryBrowserForm.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            // Refreshes element info for the selected elements after an OK result
                            // only.
                            RefreshElementInfoCS(processedElements);
                        }
                    }
                }
            }
            this.ExecuteUpdater = true;
        }

        #endregion

        #region BID ReplaceWindow

        /// <summary>
        /// Dispatches the window replacement task.
        /// </summary>
        public void menuItemReplaceWindow_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemReplaceWindow_Click_Task(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Chooses between a skylight setup and a plain window setup, depending on whether every
        /// selected element is a skylight. Both setups browse the Windows category and share the
        /// caption and OK handling below.
        /// </summary>
        public void menuItemReplaceWindow_Click_Task(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;
                List<Element> processedElements = BIDGUI.Utils.BidDataUtils.GetSelectedElements(this.dataGridView);
                if (processedElements != null && processedElements.Count > 0)
                {
                    List<int> elementIds = GeneralUtils.GetElementIds(processedElements);
                    if (elementIds != null && elementIds.Count > 0)
                    {
                        ElementId categoryId = new ElementId(BuiltInCategory.OST_Windows);

                        System.Windows.Forms.Form parentForm = new System.Windows.Forms.Form();
                        CategoryBrowserForm categoryBrowserForm = new CategoryBrowserForm();
                        // A mixed selection of skylights and other windows takes the plain window
                        // branch.
                        if (SelectionUtils.isAllSelectedSkylights(elementIds, this.DocumentHolder.UiApp))
                        {
                            CategoryBrowserController controller = new CategoryBrowserController();
                            controller.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm);

                            categoryBrowserForm.buttonOkCallBack(controller.replaceWithSkylightCall);
                            categoryBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                            categoryBrowserForm.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm, controller);

                            // Skylight replacement uses the include filter with the same
                            // FAMILY_HOSTING_BEHAVIOR value of 4 that the other branch excludes.
                            // So the two branches list complementary sets of families.
                            categoryBrowserForm.IncludeOnlyCategoryFamilyHavingBuiltinParameter(categoryId,
                                    BuiltInParameter.FAMILY_HOSTING_BEHAVIOR,
                                    StorageType.Integer,
                                    4);
                        }
                        else
                        {
                            CategoryBrowserController controller = new CategoryBrowserController();
                            controller.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm);

                            categoryBrowserForm.buttonOkCallBack(controller.replaceWithWindowCall);
                            categoryBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                            categoryBrowserForm.Initialize(this.DocumentHolder.UiApp, categoryId, elementIds, parentForm, controller);
                            // Only the plain window branch shows the type name configuration
                            // button. Neither branch calls ShowKeepOldDimensionsCheckBox, although
                            // both wire its callback.
                            categoryBrowserForm.buttonTypeNameConfigurationVisible(true);
                            categoryBrowserForm.ExcludeCategoryFamilyHavingBuiltinParameter(
                                    categoryId,
                                    BuiltInParameter.FAMILY_HOSTING_BEHAVIOR,
                                    StorageType.Integer,
                                    4);
                        }

                        categoryBrowserForm.SetFormCaption(Ac.Mui.Localization.GetString("menuItemReplaceWindow"));
                        // On OK, the element info of the originally selected elements is
                        // refreshed.
                        DialogResult result = categoryBrowserForm.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            RefreshElementInfoCS(processedElements);
                        }
                    }
                }
            this.ExecuteUpdater = true;
        }

        #endregion


        #region BID Calulate Areas
        
        /// <summary>
        /// Dispatches the area calculation task.
        /// </summary>
        public void menuItemCalculateAreas_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateAreas_ClickTask(sender, e), this.ModelessDomainName);
        }

        /// <summary>
        /// Computes areas for the selected elements and writes them into the chosen parameter.
        /// Unlike the other value writers, this method opens the transaction before reading the
        /// grid data. It also shows a progress window that is hidden after the finally block on
        /// every path.
        /// </summary>
        public void menuItemCalculateAreas_ClickTask(object sender, EventArgs e)
        {
            this.ExecuteUpdater = false;
            Category category = null;
            string markName = string.Empty;
            List<Element> processedElements = new List<Element>();
            DataGridView dataGridView = this.dataGridView;
            try
            {
                string s = Ac.Mui.Localization.GetString("menuItemCalculateAreas");

                StartTransaction(s);

                // The data getter fills category and markName. The processedElements it returns is
                // later replaced by the grid selection.
                if (BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateAreas.CalculateAreasGetDataFromDataGrid(ref category, ref markName, ref processedElements, ref dataGridView, this.DocumentHolder.CurrentProjectDocument))
                {
                    // The progress window is only shown when the getter succeeds, but Hide is
                    // called later on every path.
                    ProgressUtilities.ShowByCode("globalCaptionProceedingData");


                    if (!string.IsNullOrWhiteSpace(markName))
                    {
                        // Only a single selected element widens the run to the whole category, and
                        // only when category is known. An empty selection writes nothing, unlike
                        // the elevation writer.
                        processedElements = BIDGUI.Utils.BidDataUtils.GetSelectedElements(this.dataGridView);
                        if (processedElements != null && processedElements.Count == 1 && category != null) { processedElements = this.BidDataHolder.GetAllElementsAsElementsForCategory(category.Id.IntegerValue); }
                        if (processedElements != null && processedElements.Count > 0)
                        {
                            BelveTra.Revit.Extentions.BID.ModifyElementsMenuItems.CalculateAreas
                                    calculateAreas = new BelveTra.Revit.Extentions.BID.ModifyElementsMenuItems.CalculateAreas(this.DocumentHolder.UiApp);

                            // The calculation runs inside two nested scopes: a SubTransaction
                            // created here and the control's own StartSubTransaction. The inner
                            // one is ended first and the outer one committed after.
                            SubTransaction subTransactionInit = new SubTransaction(this.DocumentHolder.CurrentProjectDocument);
                            subTransactionInit.Start();
                            StartSubTransaction();

                            // Returns pairs of an element and its computed value; the values are
                            // applied only after both sub scopes have closed.
                            List<ElementAndObject> values = calculateAreas.Calculate(processedElements);
                            EndSubTransaction(true);
                            subTransactionInit.Commit();

                            if (values != null && values.Count > 0)
                            {
                                if (values != null && values.Count > 0)
                                {
                                    List<Element> elementsToSet = new List<Element>();
                                    foreach (ElementAndObject el in values)
                                    {
                                        try
                                        {
                                            // An exception while setting one element is swallowed,
                                            // so later elements are still written. Only elements
                                            // whose set reports success are collected for the
                                            // refresh.
                                            if (ParameterUtilsAc.SetParameterValue(el.Element, markName, el.Value))
                                            {
                                                elementsToSet.Add(el.Element);
                                            }
                                        }
                                        catch { }

                                    }

                                    if (elementsToSet != null && elementsToSet.Count > 0)
                                    {
                                        // The usual ordering applies: EndTransaction(false), then
                                        // parameter registration, then a refresh of just the
                                        // markName column.
                                        EndTransaction(false);
                                        bool needsReselection = AddToSelectedAndAllParametersIfNotExist(markName, elementsToSet);

                                        RefreshDataLIGHT(elementsToSet, new List<string>() { markName }, needsReselection);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch { }
            finally
            {
                // Also closes the transaction opened before the data getter, even when the getter
                // returned false.
                EndTransaction(true);
            }

            // Called outside the try, so the progress window is hidden even after a swallowed
            // exception.
            ProgressUtilities.Hide(true);
            this.ExecuteUpdater = true;
        }
        #endregion

        #region BID Copy Host Elements Marks

        /// <summary>
        /// Dispatches menuItemCopyHostElementMark_ClickTask through TaskExecutor in the same way as
        /// the other handlers.
        /// </summary>
        public void menuItemCopyHostElementMark_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCopyHostElementMark_ClickTask(sender, e), this.ModelessDomainName);
        }
        #endregion
    }
}
