/*
 * Loads Revit elements into a browser form so the user can pick them, with a symbol browser in the
 * lower pane. The categories come from the current Revit selection or from a caller-supplied
 * dictionary of elements. The ShowDialog and ShowDialogModless entry points check those categories
 * against CategoryIds and pick a "sp_" XML configuration file name. They then compute the field
 * groups to read and collect every non-type element of those categories from every open document.
 * ShowDialog2 and ShowDialog2Modless, or the tail of the dictionary overload, then initialise the
 * browser and its controllers before the form is shown. Static fields carry the window bounds from
 * one instance to the next, and ExitCode tells the caller why the form closed.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Global;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Ac.Mui;
using Ac.ProgressBar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ElementFilter = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.ElementFilter;
using Form = System.Windows.Forms.Form;
using GroupUtils = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.GroupUtils;
using Point = System.Drawing.Point;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory
{
    public partial class InsertElements : Form, IF1Help, IExitCodes
    {
        private ToolStripMenuItem menuItemUpdateRoomSpace;
        private ToolStripMenuItem menuItemInsertSpaceBySelectedRooms;

        /// <summary>
        /// Shared by every instance in the process. MODIFY2_TEST_FormClosing writes these and
        /// SetPosition reads them, so the next form opens where the last one was closed; locationX
        /// of 0 means no position has been saved yet.
        /// </summary>
        private static int
            locationX,
            locationY,
            height,
            width;

        /// <summary>
        /// Set by SetuiApp, ShowDialog2, ShowDialog2Modless and the dictionary overload;
        /// CloseDataRefresh needs it to push the selection back into the active document.
        /// </summary>
        private Autodesk.Revit.UI.UIApplication uiApp;

        /// <summary>
        /// Category name shown after the caption separator. It is passed by ref to the controller
        /// and to elementBrowser.Init, which may rewrite it, and it is forced to "" when it comes
        /// back null.
        /// </summary>
        private string selectedCategoriesName;

        /// <summary>
        /// SelectedCategoriesChanged looks for this separator to find the category suffix and
        /// replace it, as in "Insert Elements - Walls".
        /// </summary>
        private string
            formCaptionSeparator = " - ";

        /// <summary>
        /// Only set through the bool constructor overloads.
        /// </summary>
        public bool _createAdditionalMenuForDataReader;

        /// <summary>
        /// Stored by the four-argument constructor.
        /// </summary>
        private bool _createUpdateRoomSpaceMenuItem;
        private string
            _initialDirectory = string.Empty,
            _initialFile = string.Empty;

        bool collectAssemblyCategories = false;

        /// <summary>
        /// Whitelist of category ids as integers. Null lets CheckCategories accept any category; it
        /// is also passed on to the controller and the browser.
        /// </summary>
        public HashSet<int> CategoryIds = null;

        public bool insertion = true;
        /// <summary>
        /// Read by buttonAdjustView_Click: false closes the form, true only minimises it, so the
        /// browser state survives.
        /// </summary>
        public bool MinimizeFormOnAdjustView = false;
        /// <summary>
        /// When true, every activation of the form re-selects the browser's elements in the project
        /// (see OnActivated).
        /// </summary>
        public bool RefreshActiveViewAfterFormIsActivated = false;

        public string LibraryLocation = null;
        /// <summary>
        /// When null, each ShowDialog path builds its own ElementInfoControlerModify2 for the
        /// chosen file. When set, this one instance is reused and re-Init'd with the new file name
        /// on every call.
        /// </summary>
        public ElementInfoControlerModify2 FormController = null;
        /// <summary>
        /// If its AllElements list is non-null, ShowDialog replaces the freshly collected lists
        /// with its cached ones. CloseDataRefresh writes the browser's current elements back into
        /// it.
        /// </summary>
        public MultiConfigurationController2 FormMultiConfigurationController = null;
        /// <summary>
        /// Stays null unless a non-empty list was given; GetAgregattedGroups copies it into the
        /// controller only in that case.
        /// </summary>
        private List<ParameterInfo> FormDefaultParameters = null;
        /// <summary>
        /// Starts as None. Adjust View sets AdjustView and CloseDataRefresh sets
        /// UpdateFileListAndHighlighting, so the caller can tell those closes apart from OK and
        /// Cancel.
        /// </summary>
        public FormExitCodes ExitCode = FormExitCodes.None;

        /// <summary>
        /// Read by MODIFY2_TEST_Shown to decide whether the browser restores its saved layout.
        /// </summary>
        public bool RestoreState = false;

        /// <summary>
        /// The designer file sets no event handlers, so every click, load and help handler is
        /// attached here.
        /// </summary>
        public InsertElements()
        {
            InitializeComponent();
            // Skipped in the designer, so the designer does not run localisation or the symbol
            // browser's setup.
            if (!this.DesignMode)
            {
                Localization.SetControlsText(this);

                elementBrowser.SelectedCategoriesChanged += SelectedCategoriesChanged;
                elementBrowser.bidBrowser.cmGrid.Opening += new CancelEventHandler(cmGrid_Opening);

                this.Load += MODIFY2_TEST_Load;
                this.buttonAdjustView.Click += buttonAdjustView_Click;
                this.buttonCancel.Click += buttonCancel_Click;
                this.buttonOK.Click += buttonOK_Click;

                this.HelpRequested += OpenHelp;

                // The symbol browser gets its controls here; its data comes later from InitData in
                // ShowDialog2, and MODIFY2_TEST_Load links it to the element browser.
                this.elementBrowserSymbols.InitControls();
            }
        }

        /// <summary>
        /// Calls the base first so normal activation events still fire, then optionally re-selects
        /// the browser's elements in Revit.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (this.RefreshActiveViewAfterFormIsActivated)
            {
                this.elementBrowser._bem.SelectElementsInProject(true);
            }
        }

        /// <summary>
        /// A null or empty list leaves FormDefaultParameters null, so the controller keeps its own
        /// defaults.
        /// </summary>
        public InsertElements(List<ParameterInfo> defaultParameters) : this()
        {
            if (defaultParameters != null && defaultParameters.Count > 0)
            {
                this.FormDefaultParameters = defaultParameters;
            }
        }

        private void cmGrid_Opening(object sender, CancelEventArgs e)
        {
        }
        public InsertElements(bool createAdditionMenu) : this()
        {
            _createAdditionalMenuForDataReader = createAdditionMenu;
        }

        /// <summary>
        /// Chains through the bool overload, so _createAdditionalMenuForDataReader is set before
        /// the other three fields.
        /// </summary>
        public InsertElements(bool createAdditionMenu, bool createUpdateRoomSpaceMenuItem, string initialDirectory, string initialFile) : this(createAdditionMenu)
        {
            _createUpdateRoomSpaceMenuItem = createUpdateRoomSpaceMenuItem;
            _initialDirectory = initialDirectory;
            _initialFile = initialFile;
        }

        /// <summary>
        /// The sender is the category name as a string. With caption "Insert Elements - Walls" and
        /// sender "Doors", the text before " - " is kept, giving "Insert Elements - Doors". A blank
        /// name cuts the caption back to "Insert Elements". Any exception, such as a sender that is
        /// not a string, is swallowed and the caption stays as it was.
        /// </summary>
        public void SelectedCategoriesChanged(object sender, EventArgs e)
        {
            try
            {
                string categoryName = (string)sender;

                int indexOfSeparator = this.Text.IndexOf(formCaptionSeparator);
                if (indexOfSeparator != -1)
                {
                    if (!string.IsNullOrWhiteSpace(categoryName))
                    {
                        this.Text = this.Text.Substring(0, indexOfSeparator) + formCaptionSeparator + categoryName;
                    }
                    else
                    {
                        this.Text = this.Text.Substring(0, indexOfSeparator);
                    }
                }
                else
                {
                    // No separator yet, so the suffix is appended for the first time.
                    this.Text = this.Text + formCaptionSeparator + categoryName;
                }
            }
            catch { }
        }

        public void SetuiApp(Autodesk.Revit.UI.UIApplication uiApp)
        {
            this.uiApp = uiApp;
        }

        /// <summary>
        /// Types-only entry point. The element list starts empty and the category set holds only
        /// the walls category id. Both go to elementBrowser.InitTypes, and then the form is shown
        /// modally.
        /// </summary>
        public DialogResult ShowDialog(Autodesk.Revit.UI.UIApplication uiApp, bool showOnlyCategoryTypes, string CategorySelectedParameterXmlFile = "")
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            List<Document> allDocuments = uiApp.ActiveUIDocument.Document.GetAllDocuments();

            HashSet<int> categoryIdsOnlyTypes = new HashSet<int>(new int[] { (int)BuiltInCategory.OST_Walls });

            elementBrowser.InitTypes(uiApp, allDocuments, elements, categoryIdsOnlyTypes);

            return ShowDialog();
        }

        /// <summary>
        /// Modal entry point driven by the current Revit selection. The categories of the selected
        /// elements decide which configuration file is used and which elements are listed. Returns
        /// Cancel without showing the form if a category is not allowed, the controller finds no
        /// file, or the browser fails to initialise.
        /// </summary>
        public DialogResult ShowDialog(Autodesk.Revit.UI.UIApplication uiApp, string CategorySelectedParameterXmlFile = "")
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();

            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            // Selected elements with no category are skipped, so they add neither a category nor a
            // pre-selected entry.
            List<Element> selectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
            foreach (Element e in selectionElements)
            {
                if (e != null && e.Category != null)
                {
                    categories.Add(e.Category.Id);
                    selectedElements.Add(new ElementInfoCS(e));
                }
            }

            List<Document> allDocuments = uiApp.ActiveUIDocument.Document.GetAllDocuments();

            // An explicit file name is only kept in the FormController branch. Without a
            // controller it is always replaced by "sp_<Category>.xml" or "sp_Default.xml" below.
            string separatorFileName = string.Empty;
            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
            {
                separatorFileName = CategorySelectedParameterXmlFile;
            }

            // With a whitelist of walls only, a selection of walls and doors fails here and the
            // user gets the localised warning.
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return DialogResult.Cancel;
            }

            selectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
            if (FormController == null)
            {
                // One category: the file is named after the first selected element's category, so
                // a wall selection gives "sp_Walls.xml" and caption suffix "Walls".
                if (categories.Count == 1)
                {
                    foreach (Element element in selectionElements)
                    {
                        separatorFileName = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    // Zero categories, meaning an empty selection, or several categories fall back
                    // to "sp_Default.xml" with no caption suffix.
                    separatorFileName = "sp_Default.xml";
                    selectedCategoriesName = "";
                }
            }
            else
            {
                string message = null;
                if (string.IsNullOrEmpty(separatorFileName))
                {
                    // The controller works out the file from the categories and selection. A null
                    // result means stop, and the optional message explains why.
                    separatorFileName = FormController.GetCategorySelectedParameterXmlFile(categories, selectionElements, ref selectedCategoriesName, ref message, uiApp, CategoryIds);
                }
                if (separatorFileName == null)
                {
                    if (message != null)
                    {
                        MessageBoxUtilities.ShowText(message, MessageBoxIcon.Exclamation);
                    }
                    return DialogResult.Cancel;
                }
                if (FormController.DefaultConfiguration != null)
                {
                    // Passes the chosen categories to the controller's default configuration.
                    FormController.DefaultConfiguration.SetCategoryData(categories);
                }
            }
            if (selectedCategoriesName == null)
            {
                selectedCategoriesName = "";
            }
            // The groups limit which fields InitalizeFieldsByGroups reads for each element below.
            ElementFieldGroups groups = GetAgregattedGroups(separatorFileName);
            ElementInfoControlerModify2 controller = null;
            if (FormController == null)
            {
                // The grouping file name is the configuration file name with a "grouping_" prefix,
                // as in "grouping_sp_Walls.xml".
                controller = new ElementInfoControlerModify2("grouping_" + separatorFileName, separatorFileName);
            }
            else
            {
                controller = FormController;
                controller.Init("grouping_" + separatorFileName, separatorFileName);
            }

            controller.GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);
            // Collects every non-type element of each selected category from every document
            // returned by GetAllDocuments, not only the elements that were selected.
            foreach (ElementId categoryId in categories)
            {
                foreach (Document document in allDocuments)
                {
                    FilteredElementCollector elementCollector = new FilteredElementCollector(document);
                    foreach (Element element in elementCollector.OfCategoryId(categoryId).WhereElementIsNotElementType())
                    {
                        ElementInfoCS elementInfo = new ElementInfoCS(element, false);

                        elementInfo.InitalizeFieldsByGroups(element, allDocuments, false/*getParameterValue*/,  groups);
                        // Elements from a document whose PathName differs from the active
                        // document's are marked ReadOnly.
                        if (uiApp.ActiveUIDocument.Document.PathName != document.PathName)
                        {
                            elementInfo.ReadOnly = true;
                        }
                        elements.Add(elementInfo);
                    }
                }
            }
            // Cached lists from the multi-configuration controller win, and the elements just
            // collected are dropped.
            if (FormMultiConfigurationController != null && FormMultiConfigurationController.AllElements != null)
            {
                elements = FormMultiConfigurationController.AllElements;
                selectedElements = FormMultiConfigurationController.SelectedElements;
            }

            return ShowDialog2(uiApp, allDocuments, elements, selectedElements, separatorFileName);
        }

        /// <summary>
        /// Returns true when no whitelist is set or when every category's IntegerValue is in
        /// CategoryIds. An empty category set therefore passes.
        /// </summary>
        private bool CheckCategories(HashSet<ElementId> categories)
        {//Check if all categories are inside our collection
            if (this.CategoryIds == null)
            {
                return true;
            }
            foreach (ElementId idCategory in categories)
            {
                bool found = false;
                foreach (int id in this.CategoryIds)
                {
                    if (id == idCategory.IntegerValue)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Second stage of the modal path: fills the browser and shows the form modally. It returns
        /// Cancel, after hiding the progress window, when the browser's Init returns false. Each
        /// successful call appends the category suffix to the caption.
        /// </summary>
        public DialogResult ShowDialog2(Autodesk.Revit.UI.UIApplication uiApp,
                                     List<Document> allDocuments,
                                     List<ElementInfoCS> elements,
                                     HashSet<ElementInfoCS> selectedElements,
                                     string categorySelectedParametersXmlFile)
        {
            // A marquee progress window covers the slow browser setup and is hidden on both the
            // failure and success paths before the dialog appears.
            Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
            Progress.ProgressMargue();

            this.uiApp = uiApp;

            elementBrowser.Init(categorySelectedParametersXmlFile);

            IModifyElementsController2 controllerInt;

            if (FormController == null)
            {
                // Without FormController the browser gets a new controller of its own, separate
                // from the one made in ShowDialog, built for the same configuration file.
                elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
            }
            else
            {
                elementBrowser.controler = FormController;
                if (elementBrowser.controler is ElementInfoControlerModify2 controller)
                {
                    controller.Init("grouping_" + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
                }
            }
            // The final false is the flag that ShowDialog2Modless passes as true; the two paths
            // differ only here and in whether the form is shown.
            if (elementBrowser.Init(uiApp, allDocuments, elements, selectedElements, CategoryIds, true, ref selectedCategoriesName, false) == false)
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
                return DialogResult.Cancel;
            }
            if (!string.IsNullOrWhiteSpace(selectedCategoriesName))
            {
                this.Text += formCaptionSeparator + selectedCategoriesName;
            }
            if (Progress.IsShown)
            {
                Progress.Hide();
            }

            // The controller and then the multi-configuration controller are attached to the fully
            // initialised browser. Both take it by ref, so they may swap the instance.
            controllerInt = elementBrowser.controler as IModifyElementsController2;
            if (controllerInt != null)
            {
                controllerInt.InitController(ref elementBrowser);
            }
            if (FormMultiConfigurationController != null)
            {
                FormMultiConfigurationController.InitController(ref elementBrowser, true);
            }
            // The symbol browser is filled last, just before the blocking modal call.
            elementBrowserSymbols.InitData(uiApp);
            return this.ShowDialog();
        }

        /// <summary>
        /// This overload never displays the form. It prepares the browser from
        /// the dictionary and returns, so the caller must show the form itself.
        /// </summary>
        public void ShowDialog(Autodesk.Revit.UI.UIApplication uiApp,
                                  Dictionary<Element, List<Element>> elementsDictionary,
                                  Dictionary<int, int> elementSpaceDictionary,
                                  IInterferenceRun InterferenceRunManager,
                                  string CategorySelectedParameterXmlFile = "")
        {
            // Every key and every element in its value list goes into both the displayed list and
            // the pre-selected set, and contributes its category. Each key and each value element
            // has its own try/catch, so a failing element is skipped and the rest are still added.
            List<ElementInfoCS> elements = new List<ElementInfoCS>();

            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            foreach (KeyValuePair<Element, List<Element>> kvp in elementsDictionary)
            {
                try
                {
                    if (kvp.Key != null && kvp.Key.Category != null && kvp.Key.Category.Id != null)
                    {
                        categories.Add(kvp.Key.Category.Id);
                        ElementInfoCS elementInfo = new ElementInfoCS(kvp.Key);
                        selectedElements.Add(elementInfo);
                        elements.Add(elementInfo);
                        if (kvp.Value != null && kvp.Value.Count > 0)
                        {
                            foreach (Element element in kvp.Value)
                            {
                                try
                                {
                                    if (element != null && element.Category != null && element.Category.Id != null)
                                    {
                                        categories.Add(element.Category.Id);
                                        ElementInfoCS selectedElementInfo = new ElementInfoCS(element);
                                        selectedElements.Add(selectedElementInfo);
                                        elements.Add(selectedElementInfo);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }
            }

            List<Document> allDocuments = uiApp.ActiveUIDocument.Document.GetAllDocuments();

            string separatorFileName = string.Empty;
            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
            {
                separatorFileName = CategorySelectedParameterXmlFile;
            }

            // Same whitelist check as the selection-based paths, but the failure simply returns
            // because this overload has no result.
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return;
            }

            // Without a FormController a single category is named from the dictionary keys; the
            // controller is given the current UI selection.
            if (FormController == null)
            {
                if (categories.Count == 1)
                {
                    foreach (Element element in elementsDictionary.Keys)
                    {
                        if (element == null || element.Category == null) continue;
                        separatorFileName = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    // Unlike the selection-based paths, a caller-supplied file name survives here
                    // when several categories are involved.
                    if (string.IsNullOrEmpty(separatorFileName))
                    {//Если еще небыло заполнения файла конфигурации - тогда используем дефолтный
                        separatorFileName = "sp_Default.xml";
                        selectedCategoriesName = "";
                    }
                }
            }
            else
            {
                string message = null;
                if (string.IsNullOrEmpty(separatorFileName))
                {
                    List<Element> selectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                    separatorFileName = FormController.GetCategorySelectedParameterXmlFile(categories, selectionElements, ref selectedCategoriesName, ref message, uiApp, CategoryIds);
                }
                if (separatorFileName == null)
                {
                    if (message != null)
                    {
                        MessageBoxUtilities.ShowText(message, MessageBoxIcon.Exclamation);
                    }
                    return;
                }
                if (FormController.DefaultConfiguration != null)
                {
                    FormController.DefaultConfiguration.SetCategoryData(categories);
                }
            }
            if (selectedCategoriesName == null)
            {
                selectedCategoriesName = "";
            }

            // getAllGroups is true here, so any configured group entry turns on every field group
            // for the dictionary's elements.
            var groups = GetAgregattedGroups(separatorFileName, true);

            ElementInfoControlerModify2 controller = null;
            if (FormController == null)
            {
                controller = new ElementInfoControlerModify2("grouping_" + separatorFileName, separatorFileName);
            }
            else
            {
                controller = FormController;
                controller.Init("grouping_" + separatorFileName, separatorFileName);
            }

            controller.GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);

            // From here the steps mirror ShowDialog2, except that the browser's Init also receives
            // the dictionary, the element-to-space map and the interference run manager.
            Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
            Progress.ProgressMargue();

            this.uiApp = uiApp;

            elementBrowser.Init(separatorFileName);

            if (FormController == null)
            {
                elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + separatorFileName, separatorFileName);
            }
            else
            {
                elementBrowser.controler = FormController;
                if (elementBrowser.controler is ElementInfoControlerModify2 controller0)
                {
                    controller0.Init("grouping_" + separatorFileName, separatorFileName);
                }
            }
            // On failure the progress window is hidden and the form is left unprepared.
            if (elementBrowser.Init(uiApp, elementsDictionary, allDocuments, elements, selectedElements, CategoryIds, true, ref selectedCategoriesName, elementSpaceDictionary, InterferenceRunManager) == false)
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
                return;
            }
            if (!string.IsNullOrWhiteSpace(selectedCategoriesName))
            {
                this.Text += formCaptionSeparator + selectedCategoriesName;
            }
            if (Progress.IsShown)
            {
                Progress.Hide();
            }

            // Same controller attachment as ShowDialog2; after this the form is ready for the
            // caller to show.
            IModifyElementsController2 controllerInt = elementBrowser.controler as IModifyElementsController2;
            if (controllerInt != null)
            {
                controllerInt.InitController(ref elementBrowser);
            }
            if (FormMultiConfigurationController != null)
            {
                FormMultiConfigurationController.InitController(ref elementBrowser, true);
            }
        }

        /// <summary>
        /// Builds the flag set of field groups from the controller's selected filter, starting from
        /// Common. For example, Groups ["Host"] with getAllGroups false gives Common|Host. With
        /// getAllGroups true, any non-empty Groups list adds Architectural, Host, Mechanical, Costs
        /// and Assembly, while an empty one leaves only Common.
        /// </summary>
        public ElementFieldGroups GetAgregattedGroups(string categorySelectedParametersXmlFile, bool getAllGroups = false)
        {
            ElementInfoControlerModify2 tempController = null;
            if (FormController == null)
            {
                tempController = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
            }
            else
            {
                tempController = FormController;
                // With a shared FormController this re-Inits it for the file; the callers Init it
                // again right afterwards with the same names.
                tempController.Init("grouping_" + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
            }

            if (FormDefaultParameters != null && FormDefaultParameters.Count > 0)
            {
                tempController.FormDefaultParameters = FormDefaultParameters;
            }

            // Only filterSelected is used for the groups; filter is needed when the groups are
            // derived from fields.
            tempController.GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);

            ElementFieldGroups groups = ElementFieldGroups.Common;
            try
            {
                if (filterSelected != null)
                {
                    foreach (string group in filterSelected.Groups)
                    {
                        // The non-short-circuit | evaluates both sides; for bools the result is
                        // the same as ||.
                        if (group == "Architectural" | getAllGroups)
                        {
                            groups |= ElementFieldGroups.Architectural;
                        }
                        if (@group == "Common")
                        {
                            groups |= ElementFieldGroups.Common;
                        }
                        if (@group == "Host" | getAllGroups)
                        {
                            groups |= ElementFieldGroups.Host;
                        }
                        if (@group == "Mechanical" | getAllGroups)
                        {
                            groups |= ElementFieldGroups.Mechanical;
                        }
                        if (@group == "Costs" | getAllGroups)
                        {
                            groups |= ElementFieldGroups.Costs;
                        }
                        if (@group == "Assembly" | getAllGroups)
                        {
                            groups |= ElementFieldGroups.Assembly;
                        }
                    }
                    // A filter with no groups but some fields replaces the accumulated flags
                    // entirely with groups derived from those fields.
                    if (filterSelected.Groups.Count == 0 && filterSelected.Fields.Count != 0)
                    {//Use parameters (they are always agregated)
                        groups = GroupUtils.GetAgregattedGroupsFromFields(filterSelected, filter);
                    }
                }
            }
            catch { }
            return groups;
        }

        /// <summary>
        /// With false the pick-categories button stays visible but disabled. With true it is
        /// disposed and any disposal error is ignored. Nothing happens if the button does not
        /// exist.
        /// </summary>
        public void DissablePickCategoriesButton(bool destrouButton = false)
        {
            if (elementBrowser.bidBrowser.GenericButton1 != null && !destrouButton)
            {
                elementBrowser.bidBrowser.GenericButton1.Visible = true;
                elementBrowser.bidBrowser.GenericButton1.Enabled = false;
            }
            else if (elementBrowser.bidBrowser.GenericButton1 != null && destrouButton)
            {
                try
                {
                    elementBrowser.bidBrowser.GenericButton1.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Restores the browser's saved layout only when RestoreState is set.
        /// </summary>
        private void MODIFY2_TEST_Shown(object sender, EventArgs e)
        {
            if (RestoreState)
            {
                this.elementBrowser.RestoreFormState();
            }
        }

        /// <summary>
        /// Applies the saved bounds and forces the Normal state so a previously minimised form does
        /// not reopen minimised. It applies the multi-configuration sort filter only when one
        /// exists, then links the symbol browser to the element browser; a failure while linking is
        /// ignored.
        /// </summary>
        private void MODIFY2_TEST_Load(object sender, EventArgs e)
        {
            SetPosition();
            WindowState = FormWindowState.Normal;

            if (this.FormMultiConfigurationController != null)
            {
                if (this.FormMultiConfigurationController.SortFilterController != null)
                {
                    this.FormMultiConfigurationController.SetSortFilter();
                }
            }

            try
            {
                elementBrowserSymbols.SetData(elementBrowser);
            }
            catch { }
        }

        /// <summary>
        /// Saved bounds are only applied when locationX is non-zero. A form first opened, or last
        /// closed at x = 0, goes to (100, 100) with its designer size.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                Location = new Point(locationX, locationY);
                Size = new Size(width, height);
            }
            else
            {
                Location = new Point(100, 100);
            }
        }

        /// <summary>
        /// Stores the closing bounds in the static fields for the next instance.
        /// </summary>
        private void MODIFY2_TEST_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = Location.X;
            locationY = Location.Y;
            height = Height;
            width = Width;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The browser is told about the cancel before the dialog result is set and the form
            // closes.
            elementBrowser.ButtonCancelClicked();

            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        private void buttonAdjustView_Click(object sender, EventArgs e)
        {
            // ExitCode is set before closing so the caller knows the user wants to adjust the
            // view, not cancel.
            this.ExitCode = FormExitCodes.AdjustView;
            if (!MinimizeFormOnAdjustView)
            {
                Close();
            }
            else
            {
                WindowState = FormWindowState.Minimized;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            HashSet<ElementInfoCS> elements = elementBrowser.selectedElements;
            foreach (ElementInfoCS element in elements)
            {
                ElementInfoCS addelement = new ElementInfoCS(element.Element);
            }
            // The chosen elements stay in elementBrowser.selectedElements after the form closes.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Closes the form with UpdateFileListAndHighlighting. First, if the grid is empty, it
        /// selects the first child of the first tree node and pushes that node's grid elements to
        /// the Revit selection. It also hands all browser elements back to the multi-configuration
        /// controller with IsLoaded reset. An exception skips Close, so the form stays open.
        /// </summary>
        public void CloseDataRefresh()
        {//In some rare situations the form is crushing if use fitler and then applies - because of call this method and trying to insert selected element - that can be removed using the filter
            try
            {
                if (this.elementBrowser.bidBrowser.dataGridView.Rows.Count == 0)
                {
                    this.elementBrowser.bidBrowser.treeView.SelectedNode = this.elementBrowser.bidBrowser.treeView.Nodes[0].Nodes[0];

                    List<Element> elements = elementBrowser.GetGridViewElements();
                    SelectionUtils.SelectElements(this.uiApp.ActiveUIDocument, elements, true);
                }
                if (this.FormMultiConfigurationController != null)
                {
                    this.FormMultiConfigurationController.IsLoaded = false;
                    this.FormMultiConfigurationController.AllElements = this.elementBrowser.GetAllElements();
                    this.FormMultiConfigurationController.InitSelectedElements();
                }
                this.ExitCode = FormExitCodes.UpdateFileListAndHighlighting;
                this.Close();
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Attached to HelpRequested, so F1 opens the shared application help.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }

        /// <summary>
        /// Same selection-driven preparation as the modal ShowDialog, but without the
        /// multi-configuration override of the element lists. It returns false where ShowDialog
        /// would return Cancel, and true once ShowDialog2Modless has prepared the browser.
        /// </summary>
        public bool ShowDialogModless(Autodesk.Revit.UI.UIApplication uiApp, string CategorySelectedParameterXmlFile = "")
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();

            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            List<Element> selectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
            foreach (Element e in selectionElements)
            {
                if (e != null && e.Category != null)
                {
                    categories.Add(e.Category.Id);
                    selectedElements.Add(new ElementInfoCS(e));
                }
            }

            List<Document> allDocuments = uiApp.ActiveUIDocument.Document.GetAllDocuments();

            string separatorFileName = string.Empty;
            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
            {
                separatorFileName = CategorySelectedParameterXmlFile;
            }

            // A rejected category stops the modeless path the same way, returning false after the
            // warning.
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return false;
            }

            selectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
            if (FormController == null)
            {
                if (categories.Count == 1)
                {
                    foreach (Element element in selectionElements)
                    {
                        separatorFileName = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    separatorFileName = "sp_Default.xml";
                    selectedCategoriesName = "";
                }
            }
            else
            {
                string message = null;
                if (string.IsNullOrEmpty(separatorFileName))
                {
                    separatorFileName = FormController.GetCategorySelectedParameterXmlFile(categories, selectionElements, ref selectedCategoriesName, ref message, uiApp, CategoryIds);
                }
                if (separatorFileName == null)
                {
                    if (message != null)
                    {
                        MessageBoxUtilities.ShowText(message, MessageBoxIcon.Exclamation);
                    }
                    return false;
                }
                if (FormController.DefaultConfiguration != null)
                {
                    FormController.DefaultConfiguration.SetCategoryData(categories);
                }
            }
            if (selectedCategoriesName == null)
            {
                selectedCategoriesName = "";
            }
            ElementFieldGroups groups = GetAgregattedGroups(separatorFileName);
            ElementInfoControlerModify2 controller = null;
            if (FormController == null)
            {
                controller = new ElementInfoControlerModify2("grouping_" + separatorFileName, separatorFileName);
            }
            else
            {
                controller = FormController;
                controller.Init("grouping_" + separatorFileName, separatorFileName);
            }

            controller.GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);
            // Same collection across all documents as the modal path, with elements from other
            // documents marked ReadOnly.
            foreach (ElementId categoryId in categories)
            {
                foreach (Document document in allDocuments)
                {
                    FilteredElementCollector elementCollector = new FilteredElementCollector(document);
                    foreach (Element element in elementCollector.OfCategoryId(categoryId).WhereElementIsNotElementType())
                    {
                        ElementInfoCS elementInfo = new ElementInfoCS(element, false);

                        elementInfo.InitalizeFieldsByGroups(element, allDocuments, false/*getParameterValue*/, groups);
                        if (uiApp.ActiveUIDocument.Document.PathName != document.PathName)
                        {
                            elementInfo.ReadOnly = true;
                        }
                        elements.Add(elementInfo);
                    }
                }
            }

            return ShowDialog2Modless(uiApp, allDocuments, elements, selectedElements, separatorFileName);
        }

        /// <summary>
        /// Does the same preparation as ShowDialog2 but passes true as the browser's last Init flag
        /// and never displays the form. True means the browser and controllers are ready and the
        /// caller must show the form; false means the browser failed to initialise.
        /// </summary>
        public bool ShowDialog2Modless(Autodesk.Revit.UI.UIApplication uiApp,
                             List<Document> allDocuments,
                             List<ElementInfoCS> elements,
                             HashSet<ElementInfoCS> selectedElements,
                             string categorySelectedParametersXmlFile)
        {
            Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
            Progress.ProgressMargue();

            this.uiApp = uiApp;

            elementBrowser.Init(categorySelectedParametersXmlFile);

            IModifyElementsController2 controllerInt;
            if (FormController == null)
            {
                elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
            }
            else
            {
                elementBrowser.controler = FormController;
                if (elementBrowser.controler is ElementInfoControlerModify2 controller)
                {
                    controller.Init("grouping_" + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
                }
            }
            if (elementBrowser.Init(uiApp, allDocuments, elements, selectedElements, CategoryIds, true, ref selectedCategoriesName, true) == false)
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }

                return false;
            }
            if (!string.IsNullOrWhiteSpace(selectedCategoriesName))
            {
                this.Text += formCaptionSeparator + selectedCategoriesName;
            }
            if (Progress.IsShown)
            {
                Progress.Hide();
            }

            // Controllers are attached only after a successful Init, matching the modal path.
            controllerInt = elementBrowser.controler as IModifyElementsController2;
            if (controllerInt != null)
            {
                controllerInt.InitController(ref elementBrowser);
            }
            if (FormMultiConfigurationController != null)
            {
                FormMultiConfigurationController.InitController(ref elementBrowser, true);
            }

            return true;
        }
    }
}
