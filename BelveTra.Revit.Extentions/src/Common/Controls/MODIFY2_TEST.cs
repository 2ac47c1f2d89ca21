/*
 * Shows Revit elements in an embedded element browser grid so their parameters can be viewed and
 * edited, either as a modal dialog or as a prepared modeless window. The selection-based entry
 * points, ShowDialog and ShowDialogModless, gather the current selection and usually every
 * non-type element of the same categories across all open documents. The two interference
 * overloads instead take a prepared dictionary of elements and their related elements. Each path
 * resolves a parameter-selection XML file name, checks categories against the optional CategoryIds
 * set, hooks a controller into the browser and initialises it with the collected elements. Window
 * bounds and splitter distance are kept in static fields, so the next instance reopens where the
 * last one closed. Public fields such as FormController, FormMultiConfigurationController and the
 * filter delegates change behaviour only if they are set before a show method runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Common.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Global;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.CalculateValue;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Common.Controls.Modify2;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Enums;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using Ac.ProgressBar;
using ElementFilter = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.ElementFilter;
using GroupUtils = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.GroupUtils;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class MODIFY2_TEST : System.Windows.Forms.Form, IF1Help, IExitCodes
    {
        #region Constructors

        /// <summary>
        ///     Basic Constructor
        /// </summary>
        public MODIFY2_TEST()
        {
            // InitializeComponent must run first, because the localization and event wiring below
            // reach into controls it creates, including the browser's inner bidBrowser and its
            // grid context menu.
            InitializeComponent();

            // Localization and event subscriptions are skipped when DesignMode reports true, so
            // the form can be constructed without the runtime localization data.
            if (!DesignMode)
            {
                // The generic localization pass runs first, and the three buttons are then given
                // their texts from their own keys, so any text the generic pass gave them is
                // replaced.
                Localization.SetControlsText(this);
                Localization.SetControlText(elementBrowser.bidBrowser);
                buttonAdjustView.Text = Localization.GetString("buttonAdjustView");
                buttonCancel.Text = Localization.GetString("buttonCancel");
                buttonOK.Text = Localization.GetString("buttonOK");

                // The browser raises this event with the category name as the sender, and the
                // handler rewrites the window title from it.
                elementBrowser.SelectedCategoriesChanged += SelectedCategoriesChanged;
                elementBrowser.bidBrowser.cmGrid.Opening += cmGrid_Opening;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="defaultParameters"></param>
        public MODIFY2_TEST(List<ParameterInfo> defaultParameters) : this()
        {
            // Only a non-empty list replaces FormDefaultParameters, so null or an empty list keeps
            // it null; GetAgregattedGroups forwards it to the controller only when it holds at
            // least one entry.
            if (defaultParameters != null && defaultParameters.Count > 0)
                FormDefaultParameters = defaultParameters;
        }

        /// <summary>
        /// Passed to elementBrowser.Init by ShowDialog2Modless; the modal ShowDialog2 passes a
        /// literal false in the same position instead.
        /// </summary>
        public bool UseModelessBEM = true;

        /// <summary>
        /// Runs every time the form gains focus, not just the first time, so with
        /// RefreshActiveViewAfterFormIsActivated set the browser re-selects its elements in the
        /// project on each switch back to this window.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (RefreshActiveViewAfterFormIsActivated)
            {
                elementBrowser._bem.SelectElementsInProject(true);
            }
        }

        /// <summary>
        /// When true, ShowDialog2 and ShowDialog2Modless load the schedulable fields for the
        /// selected categories into the browser after it is initialised.
        /// </summary>
        public bool CheckForScheduleColumns = false;

        private void cmGrid_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public MODIFY2_TEST(bool createAdditionMenu)
            : this()
        {
            _createAdditionalMenuForDataReader = createAdditionMenu;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="createAdditionMenu"></param>
        public MODIFY2_TEST(bool createAdditionMenu, bool createUpdateRoomSpaceMenuItem, string initialDirectory, string initialFile)
            : this(createAdditionMenu)
        {
            // Chains through the one-flag constructor, so InitializeComponent, localization and
            // event wiring have already run before these values are stored.
            _createUpdateRoomSpaceMenuItem = createUpdateRoomSpaceMenuItem;
            _initialDirectory = initialDirectory;
            _initialFile = initialFile;
        }

        #endregion

        #region Form Variables

        /// <summary>
        /// Only stored by the constructors here; nothing in this class reads it back.
        /// </summary>
        public bool _createAdditionalMenuForDataReader;
        private bool _createUpdateRoomSpaceMenuItem;
        /// <summary>
        /// Copied into the browser by ShowDialog2 (not by ShowDialog2Modless) and used by
        /// RecalculateAllFormulas as the folder of the formula check family.
        /// </summary>
        public string BidLibraryLocation;
        /// <summary>
        /// When true, the Load handler does nothing, so the saved position is not applied and the
        /// window state is left as it was.
        /// </summary>
        public bool AdjustViewMode;

        #endregion

        #region UI Variables

        /// <summary>
        /// These statics are shared by every instance: FormClosing writes the last bounds and
        /// splitter distance, and SetPosition reads them on the next Load. A locationX of zero is
        /// read as no saved position.
        /// </summary>
        private static int locationX;
        private static int locationY;
        public static int height;
        public static int width;
        private static int splitterDistance;

        #endregion

        #region Variabels

        /// <summary>
        /// Both default to empty strings rather than null, and the four-argument constructor
        /// overwrites them with whatever the caller passes, null included.
        /// </summary>
        public string _initialDirectory = string.Empty;
        public string _initialFile = string.Empty;

        /// <summary>
        /// Set by SetuiApp or by any of the show methods; RecalculateAllFormulas reads the active
        /// document through it, so a show method or SetuiApp must run before formulas are
        /// recalculated.
        /// </summary>
        private UIApplication uiApp;

        /// <summary>
        /// Filled by the show methods or by ref through the controller and browser Init calls, then
        /// appended to the title after a successful initialisation.
        /// </summary>
        private string selectedCategoriesName;

        private bool collectAssemblyCategories = false;

        /// <summary>
        /// Null means every category is accepted. Otherwise CheckCategories rejects any gathered
        /// category whose integer id is not in the set, and the set is also passed to the
        /// controller and browser.
        /// </summary>
        public HashSet<int> CategoryIds = null;

        #endregion

        /// <summary>
        /// Keeps the title in the form "base - names". For example, with Text "Edit - A" and sender
        /// "B", the first " - " is at index 4, giving "Edit - B"; an empty sender gives "Edit".
        /// With no " - " yet, the name is appended. A sender that is not a string throws on the
        /// cast, and the empty catch leaves the title unchanged.
        /// </summary>
        public void SelectedCategoriesChanged(object sender, EventArgs e)
        {
            try
            {
                string categoriesName = (string) sender;
                // The first " - " is treated as the boundary, so a base title that itself contains
                // " - " is cut at that point.
                int index = this.Text.IndexOf(" - ");
                if (index != -1)
                {
                    if (!String.IsNullOrWhiteSpace(categoriesName))
                        this.Text = this.Text.Substring(0, index) + " - " + categoriesName;
                    else
                        this.Text = this.Text.Substring(0, index);
                }
                else if (!String.IsNullOrWhiteSpace(categoriesName))
                {
                    this.Text = this.Text + " - " + categoriesName;
                }
            }
            catch
            {
            }
        }

        #region Methods

        /// <summary>
        /// Lets a caller supply the application before formulas are recalculated without going
        /// through a show method.
        /// </summary>
        public void SetuiApp(UIApplication uiApp)
        {
            this.uiApp = uiApp;
        }

        /// <summary>
        /// Type-browsing entry point. It builds an empty element list and a fixed one-entry set of
        /// allowed category ids, hands them with every open document to the browser's InitTypes,
        /// then shows the form modally and returns its result.
        /// </summary>
        public DialogResult ShowDialog(UIApplication uiApp, bool showOnlyCategoryTypes, string CategorySelectedParameterXmlFile = "")
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            // GetAllDocuments starts from the active document; the same list is what the browser
            // and the ReadOnly checks elsewhere in this class work against.
            List<Document> allDocuments = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);
            HashSet<int> allowedCategories = new HashSet<int>() { -2000011 };
            elementBrowser.InitTypes(uiApp, allDocuments, elements, allowedCategories);

            return ShowDialog();
        }

        /// <summary>
        /// Modal entry point driven by the current Revit selection. It collects categories and
        /// selected elements, resolves the parameter file and field groups, gathers every instance
        /// of those categories from all documents, and hands off to ShowDialog2, which shows the
        /// form and returns its result.
        /// </summary>
        public DialogResult ShowDialog(UIApplication uiApp, string CategorySelectedParameterXmlFile = "")
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            // Selected elements without a category are dropped. Each remaining one becomes an
            // ElementInfoCS built with the second argument true and goes into the selected set,
            // while the HashSet keeps one entry per category id however many elements share it.
            List<Element> selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            foreach (Element element in selection)
                if (element != null && element.Category != null)
                {
                    categories.Add(element.Category.Id);
                    ElementInfoCS elementInfo = new ElementInfoCS(element, true);
                    selectedElements.Add(elementInfo);
                }

            List<Document> allDocuments = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);

            // A file name passed by the caller is taken first, but the no-controller branch below
            // overwrites it.
            string categorySelectedParametersXmlFile = string.Empty;

            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
                categorySelectedParametersXmlFile = CategorySelectedParameterXmlFile;

            // The category check runs before any document scan, so an unsupported selection costs
            // only a message box and returns Cancel without collecting anything.
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return DialogResult.Cancel;
            }

            // With no FormController, the file name comes from the selection: exactly one category
            // gives "sp_" + category name + ".xml", so a category named Doors gives sp_Doors.xml.
            // Zero or several categories give sp_Default.xml and an empty category name.
            if (FormController == null)    
            {            
                
                if (categories.Count == 1)
                {
                    // The selection is read again and the loop stops after its first element, so
                    // the file name comes from whichever element the selection lists first.
                    selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                    foreach (Element element in selection)
                    {
                        categorySelectedParametersXmlFile = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    categorySelectedParametersXmlFile = "sp_Default.xml";
                    selectedCategoriesName = "";
                }

            }
            else
            {
                // With a controller, it resolves the file only when the caller gave none, and may
                // also fill selectedCategoriesName and an info message. A null result cancels the
                // dialog, and the message is shown only if one was supplied.
                string info = null;

                if (String.IsNullOrEmpty(categorySelectedParametersXmlFile))
                {
                    selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                    categorySelectedParametersXmlFile =
                        FormController.GetCategorySelectedParameterXmlFile(categories, selection, ref selectedCategoriesName, ref info, uiApp, CategoryIds);
                }

                if (categorySelectedParametersXmlFile == null)
                {
                    if (info != null)
                        MessageBoxUtilities.ShowText(info, MessageBoxIcon.Exclamation);

                    return DialogResult.Cancel;
                }

                // The default configuration, when present, is told which categories are in play
                // before the groups and elements are built.
                if (FormController.DefaultConfiguration != null)
                    FormController.DefaultConfiguration.SetCategoryData(categories);
            }

            // Normalised to empty so the title code and the later ref calls never see null.
            if (selectedCategoriesName == null)
                selectedCategoriesName = "";

            // With getAllGroups false, only the field groups named in the saved field selection
            // are loaded for each element, which keeps the document scan below lighter.
            ElementFieldGroups groups = GetAgregattedGroups(categorySelectedParametersXmlFile);

            ElementInfoControlerModify2 elementInfoController = null;

            // The grouping file name is the parameter file name with a grouping_ prefix, for
            // example sp_Default.xml becomes grouping_sp_Default.xml; the shared FormController is
            // re-initialised with these names instead of being replaced.
            if (FormController == null)
                elementInfoController = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            else
            {
                elementInfoController = FormController;
                elementInfoController.Init("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            }

            // Get Filter Parameters
            ElementFilter filter;
            ElementFilterSelected fields;
            elementInfoController.GetFilter(out filter, out fields);

            // select all element categories that you want to show in the selection window
            foreach (ElementId categoryId in categories)
            {
                // Every category is scanned in every open document, so the number of collectors is
                // categories times documents, and each element found has its fields loaded for the
                // chosen groups.
                foreach (Document d in allDocuments)
                {
                    // add elements of the selected category from all documents to list
                    FilteredElementCollector collector = new FilteredElementCollector(d);

                    foreach (Element element in collector.OfCategoryId(categoryId).WhereElementIsNotElementType())
                    {
                        ElementInfoCS elementInfo = new ElementInfoCS(element);
                        elementInfo.InitalizeFieldsByGroups(element, allDocuments, false, groups);
                        // if the element is from a linked document set this as ReadOnly
                        if (uiApp.ActiveUIDocument.Document.PathName != d.PathName)
                            elementInfo.ReadOnly = true;

                        // Elements from documents whose PathName differs from the active document
                        // have just been marked ReadOnly, so linked content is listed but cannot
                        // be edited.
                        elements.Add(elementInfo);
                    }
                }
            }

            // When the multi-configuration controller already holds an element list, that list and
            // its selection replace everything collected above.
            if (FormMultiConfigurationController != null)
                if(FormMultiConfigurationController.AllElements != null)
                {
                    elements = FormMultiConfigurationController.AllElements;
                    selectedElements = FormMultiConfigurationController.SelectedElements;
                }
            
            
            // The browser learns the chosen categories before ShowDialog2 initialises it and shows
            // the form.
            elementBrowser.SetSelectedCategories(allDocuments, categories);

            return ShowDialog2(uiApp, allDocuments, elements, selectedElements,
                categorySelectedParametersXmlFile);
        }

        /// <summary>
        /// Returns true when CategoryIds is null or when the gathered set is empty. Otherwise every
        /// id must match an entry by IntegerValue: with CategoryIds {5, 7} and categories {5, 9}, 9
        /// finds no match and the result is false.
        /// </summary>
        private bool CheckCategories(HashSet<ElementId> categories)
        {
            if (CategoryIds == null)
                return true;

            foreach (ElementId elementId in categories)
            {
                bool containsId = false;

                foreach (int categoryId in CategoryIds)
                    if (categoryId == elementId.IntegerValue)
                    {
                        containsId = true;
                        break;
                    }

                if (!containsId)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Interference-run entry point. Elements come only from the dictionary keys and their
        /// related lists, all of them count as selected, and no document scan is done. The method
        /// only prepares the browser and controllers; it contains no ShowDialog() call.
        /// </summary>
        public void ShowDialog(UIApplication uiApp, Dictionary<Element, List<Element>> elementsDictionary, Dictionary<int, int> elementSpaceDictionary, Utilities.InterferenceCheckInterferenceRun.IInterferenceRun InterferenceRunManager, string CategorySelectedParameterXmlFile = "")
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            // Each key with a category, and each related element with a category, is wrapped and
            // added to both collections. An element listed under several keys lands in the
            // elements list more than once, and the per-entry try blocks skip only the entry that
            // throws.
            foreach (KeyValuePair<Element, List<Element>> element in elementsDictionary)
            {
                try
                {
                    if (element.Key != null
                        && element.Key.Category != null
                        && element.Key.Category.Id != null)
                    {
                        categories.Add(element.Key.Category.Id);

                        ElementInfoCS elementInfo = new ElementInfoCS(element.Key, true);

                        selectedElements.Add(elementInfo);
                        elements.Add(elementInfo);

                        if (element.Value != null && element.Value.Count > 0)
                        {
                            foreach (Element e in element.Value)
                            {
                                try
                                {
                                    if (e != null
                                        && e.Category != null
                                        && e.Category.Id != null)
                                    {
                                        categories.Add(e.Category.Id);

                                        ElementInfoCS elementSecond = new ElementInfoCS(e, true);

                                        selectedElements.Add(elementSecond);
                                        elements.Add(elementSecond);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            

            List<Document> allDocuments = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);

            string categorySelectedParametersXmlFile = string.Empty;

            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
                categorySelectedParametersXmlFile = CategorySelectedParameterXmlFile;
            
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return;
            }

            // The live Revit selection is still passed to the controller here, even though the
            // elements themselves come from the dictionary.
            List<Element> selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            if (FormController == null)
            {

                // With a single category, the name comes from the first dictionary key that has a
                // category. Unlike the selection-based overload, the default file is used only
                // when the caller supplied no file name.
                if (categories.Count == 1)
                {
                    foreach (Element element in elementsDictionary.Keys.Where(k => k != null && k.Category != null))
                    {
                        categorySelectedParametersXmlFile = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(categorySelectedParametersXmlFile))
                    {
                        categorySelectedParametersXmlFile = "sp_Default.xml";
                        selectedCategoriesName = "";
                    }
                }

            }
            else
            {
                string info = null;

                if (String.IsNullOrEmpty(categorySelectedParametersXmlFile))
                    categorySelectedParametersXmlFile =
                        FormController.GetCategorySelectedParameterXmlFile(categories, selection, ref selectedCategoriesName, ref info, uiApp, CategoryIds);


                if (categorySelectedParametersXmlFile == null)
                {
                    if (info != null)
                        MessageBoxUtilities.ShowText(info, MessageBoxIcon.Exclamation);

                    return;
                }

                if(FormController.DefaultConfiguration != null)
                    FormController.DefaultConfiguration.SetCategoryData(categories);

            }


            if (selectedCategoriesName == null)
                selectedCategoriesName = "";

            // getAllGroups is true here, so when the saved selection lists any group at all, every
            // group flag is turned on.
            ElementFieldGroups groups = GetAgregattedGroups(categorySelectedParametersXmlFile, true);

            ElementInfoControlerModify2 elementInfoController = null;

            if (FormController == null)
                elementInfoController =
                    new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                        categorySelectedParametersXmlFile);
            else
            {
                elementInfoController = FormController;
                elementInfoController.Init("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            }

            // Get Filter Parameters
            ElementFilter filter;
            ElementFilterSelected fields;
            elementInfoController.GetFilter(out filter, out fields);
            
            // A marquee progress indicator stays up while the browser initialises and is hidden on
            // both the failure and the success paths.
            Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
            Progress.ProgressMargue();

            this.uiApp = uiApp;
            // The file-only Init runs before a controller is attached, and the full Init further
            // down runs after it.
            elementBrowser.Init(categorySelectedParametersXmlFile);

            // The browser gets either a new controller built from the same two file names or the
            // shared FormController, which is re-initialised with them when it is an
            // ElementInfoControlerModify2.
            if (FormController == null)
                elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            else
            {
                elementBrowser.controler = FormController;

                ElementInfoControlerModify2 control = elementBrowser.controler as ElementInfoControlerModify2;

                if (control != null)
                    control.Init("grouping_" + categorySelectedParametersXmlFile,
                        categorySelectedParametersXmlFile);
            }

            // The dictionary, space map and interference manager go to the browser together with
            // the flattened lists. On failure, only the progress indicator is hidden and the form
            // is left as it is.
            if (!elementBrowser.Init(uiApp, elementsDictionary, allDocuments, elements, selectedElements, CategoryIds, true,
                ref selectedCategoriesName, elementSpaceDictionary, InterferenceRunManager))
            {
                if (Progress.IsShown)
                    Progress.Hide();
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(selectedCategoriesName))
                    this.Text = this.Text + " - " + selectedCategoriesName;

                if (Progress.IsShown)
                    Progress.Hide();

                IModifyElementsController2 modifyElementsController2 =
                    elementBrowser.controler as IModifyElementsController2;

                // Controllers that implement IModifyElementsController2 get the browser by ref so
                // they can hook into it once its data is loaded.
                if (modifyElementsController2 != null)
                    modifyElementsController2.InitController(ref elementBrowser);

                if (FormMultiConfigurationController != null)
                {
                    // This overload copies ExcludeFormulasForCalculatingValue into the
                    // multi-configuration controller before initialising it, so the flag is in
                    // place when InitController runs.
                    FormMultiConfigurationController.ForceDisableCalculateFormulasRefreshCheckBox = ExcludeFormulasForCalculatingValue;
                    FormMultiConfigurationController.InitController(ref elementBrowser, true);                    
                }
            }
        }

        /// <summary>
        /// Same flow as the other interference overload, but for the table-based interference run:
        /// the two DataTables go to the browser's Init, and ExcludeFormulasForCalculatingValue is
        /// not forwarded here.
        /// </summary>
        public void ShowDialog(UIApplication uiApp, Dictionary<Element, List<Element>> elementsDictionary, Dictionary<int, int> elementSpaceDictionary, BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable.IInterferenceRun InterferenceRunManager, string CategorySelectedParameterXmlFile, DataTable ElementRelations,  DataTable AditionalInfo)
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            foreach (KeyValuePair<Element, List<Element>> element in elementsDictionary)
            {
                try
                {
                    if (element.Key != null
                        && element.Key.Category != null
                        && element.Key.Category.Id != null)
                    {
                        categories.Add(element.Key.Category.Id);

                        ElementInfoCS elementInfo = new ElementInfoCS(element.Key, true);

                        selectedElements.Add(elementInfo);
                        elements.Add(elementInfo);

                        if (element.Value != null && element.Value.Count > 0)
                        {
                            foreach (Element e in element.Value)
                            {
                                try
                                {
                                    if (e != null
                                        && e.Category != null
                                        && e.Category.Id != null) 
                                    {
                                        categories.Add(e.Category.Id);

                                        ElementInfoCS elementSecond = new ElementInfoCS(e, true);

                                        selectedElements.Add(elementSecond);
                                        elements.Add(elementSecond);                                        
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            List<Document> allDocuments = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);

            string categorySelectedParametersXmlFile = string.Empty;

            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
                categorySelectedParametersXmlFile = CategorySelectedParameterXmlFile;
            
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return;
            }

            List<Element> selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            if (FormController == null)
            {

                if (categories.Count == 1)
                {
                    foreach (Element element in elementsDictionary.Keys.Where(k => k != null && k.Category != null))
                    {
                        categorySelectedParametersXmlFile = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(categorySelectedParametersXmlFile))
                    {
                        categorySelectedParametersXmlFile = "sp_Default.xml";
                        selectedCategoriesName = "";
                    }
                }

            }
            else
            {
                string info = null;

                if (String.IsNullOrEmpty(categorySelectedParametersXmlFile))
                    categorySelectedParametersXmlFile =
                        FormController.GetCategorySelectedParameterXmlFile(categories, selection, ref selectedCategoriesName, ref info, uiApp, CategoryIds);


                if (categorySelectedParametersXmlFile == null)
                {
                    if (info != null)
                        MessageBoxUtilities.ShowText(info, MessageBoxIcon.Exclamation);

                    return;
                }

                if(FormController.DefaultConfiguration != null)
                    FormController.DefaultConfiguration.SetCategoryData(categories);

            }

      
            if (selectedCategoriesName == null)
                selectedCategoriesName = "";

            ElementFieldGroups groups = GetAgregattedGroups(categorySelectedParametersXmlFile, true);

            ElementInfoControlerModify2 elementInfoController = null;

            if (FormController == null)
                elementInfoController =
                    new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                        categorySelectedParametersXmlFile);
            else
            {
                elementInfoController = FormController;
                elementInfoController.Init("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            }

            // Get Filter Parameters
            ElementFilter filter;
            ElementFilterSelected fields;
            elementInfoController.GetFilter(out filter, out fields);
            
            Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
            Progress.ProgressMargue();

            this.uiApp = uiApp;
            elementBrowser.Init(categorySelectedParametersXmlFile);

            if (FormController == null)
                elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            else
            {
                elementBrowser.controler = FormController;

                ElementInfoControlerModify2 control = elementBrowser.controler as ElementInfoControlerModify2;

                if (control != null)
                    control.Init("grouping_" + categorySelectedParametersXmlFile,
                        categorySelectedParametersXmlFile);
            }

            if (!elementBrowser.Init(uiApp, elementsDictionary, allDocuments, elements, selectedElements, CategoryIds, true,
                ref selectedCategoriesName, elementSpaceDictionary, InterferenceRunManager, ElementRelations, AditionalInfo))
            {
                if (Progress.IsShown)
                    Progress.Hide();
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(selectedCategoriesName))
                    this.Text = this.Text + " - " + selectedCategoriesName;

                if (Progress.IsShown)
                    Progress.Hide();

                IModifyElementsController2 modifyElementsController2 =
                    elementBrowser.controler as IModifyElementsController2;

                if (modifyElementsController2 != null)
                    modifyElementsController2.InitController(ref elementBrowser);

                if (FormMultiConfigurationController != null)
                {
                    FormMultiConfigurationController.InitController(ref elementBrowser, true);
                }
            }
        }

        /// <summary>
        /// Adds or removes the schedule cell-formatting handler and then redraws the grid so
        /// existing cells repaint. Following C# event rules, checking twice subscribes twice, and
        /// each uncheck removes one subscription.
        /// </summary>
        public void OnSchedulableFieldColorCheckBoxChanged(bool isChecked)
        {
            try
            {
                if (isChecked)
                    elementBrowser.CellFormatting += elementBrowser.DataGridView_CellFormattingSchedule;
                else
                {
                    try
                    {
                        elementBrowser.CellFormatting -= elementBrowser.DataGridView_CellFormattingSchedule;
                    }
                    catch
                    {
                    }
                }

                elementBrowser.bidBrowser.DataGridView.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes sure a visible separator sits right after the menu items keyed menuItemDeleteRows
        /// and miCalculateValue. Each key has its own try block, so a failure on the first does not
        /// stop the second.
        /// </summary>
        private void FixGridContextMenuItems(ContextMenuStrip contextMenuStrip)
        {



            try
            {
                int index = 0;
                index = contextMenuStrip.Items.IndexOfKey("menuItemDeleteRows");
                // If the next item is not a separator one is inserted; if it is a hidden separator
                // it is made visible, so calling this again does not add a second one.
                if (!(contextMenuStrip.Items[index + 1] is ToolStripSeparator))
                    contextMenuStrip.Items.Insert(index + 1, new ToolStripSeparator());
                else
                {
                    if (!contextMenuStrip.Items[index + 1].Visible)
                        contextMenuStrip.Items[index + 1].Visible = true;
                }
            }
            catch
            {
            }

            try
            {
                int index = 0;
                index = contextMenuStrip.Items.IndexOfKey("miCalculateValue");
                if (!(contextMenuStrip.Items[index + 1] is ToolStripSeparator))
                    contextMenuStrip.Items.Insert(index + 1, new ToolStripSeparator());
                else
                {
                    if (!contextMenuStrip.Items[index + 1].Visible)
                        contextMenuStrip.Items[index + 1].Visible = true;
                }
            }
            catch
            {
            }


            
        }

        /// <summary>
        /// Core of the modal path. It attaches the controller, initialises the browser with the
        /// prepared lists and returns Cancel if that fails; otherwise it adjusts the title, runs
        /// the controller hooks, formulas, schedule fields and menu fix, and then blocks in
        /// Form.ShowDialog.
        /// </summary>
        public DialogResult ShowDialog2(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements,
            HashSet<ElementInfoCS> selectedElements,
            string categorySelectedParametersXmlFile)
        {
            Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
            Progress.ProgressMargue();

            this.uiApp = uiApp;
            elementBrowser.Init(categorySelectedParametersXmlFile);
            // Only this path copies the library location into the browser; ShowDialog2Modless
            // leaves the browser's value untouched.
            elementBrowser.BidLibraryLocation = BidLibraryLocation;
            if (FormController == null)
                elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            else
            {
                elementBrowser.controler = FormController;

                ElementInfoControlerModify2 control = elementBrowser.controler as ElementInfoControlerModify2;

                if (control != null)
                    control.Init("grouping_" + categorySelectedParametersXmlFile,
                        categorySelectedParametersXmlFile);
            }

            // False is passed where ShowDialog2Modless passes UseModelessBEM.
            if(!elementBrowser.Init(uiApp, allDocuments, elements, selectedElements, CategoryIds, true,
                ref selectedCategoriesName, false))
            {
                if (Progress.IsShown)
                    Progress.Hide();

                return DialogResult.Cancel;
            }

            // A category name of exactly "Default" is not appended to the title in this modal
            // path, whereas the modeless path appends any non-blank name.
            if (!String.IsNullOrWhiteSpace(selectedCategoriesName))
            {
                if (selectedCategoriesName != "Default")
                    this.Text = this.Text + " - " + selectedCategoriesName;
            }

            if(Progress.IsShown)
                Progress.Hide();

            IModifyElementsController2 modifyElementsController2 = elementBrowser.controler as IModifyElementsController2;

            if (modifyElementsController2 != null)
                modifyElementsController2.InitController(ref elementBrowser);

            // The multi-configuration controller is initialised after the single controller's
            // hook. When formulas are included and a formulas controller exists, the formulas for
            // the current parameter file are opened and the form is widened by the width of the
            // update-by-formulas checkbox; any failure there is swallowed.
            if(FormMultiConfigurationController != null)
            {
                FormMultiConfigurationController.InitController(ref elementBrowser,true);
                try
                {
                    if (MultiConfigurationController2.includeFormulasForCalculatingValue && FormMultiConfigurationController._formulasController != null)
                    {
                        FormMultiConfigurationController.OpenFormulasByCurrentSelectedParametersFile();
                        this.Width += FormMultiConfigurationController._checkBoxUpdateParametersByFormulas.Width;
                    }
                }
                catch
                {
                }
            }
            
            // More than one selected category asks for fields with InvalidElementId, and exactly
            // one asks for that category's id.
            if (CheckForScheduleColumns && elementBrowser.SelectedCategories != null)
            {
                if (elementBrowser.SelectedCategories.Count > 1)
                    elementBrowser._schedulableFields =
                        ScheduleManager.GetCategorySchedulableFields(uiApp.ActiveUIDocument.Document, ElementId.InvalidElementId);
                else
                    elementBrowser._schedulableFields =
                        ScheduleManager.GetCategorySchedulableFields(uiApp.ActiveUIDocument.Document, elementBrowser.SelectedCategories.First().Id);
            }

            try
            {
                // The grid context menu is adjusted after the browser and controllers are set up,
                // just before the form is shown.
                FixGridContextMenuItems(elementBrowser.bidBrowser.GridContextMenu);
            }
            catch
            {
            }

            // Blocks until the form closes; the result is the DialogResult set by the OK or Cancel
            // handler, or Cancel when the form is closed another way.
            return ShowDialog();
        }

        /// <summary>
        /// Modeless counterpart of ShowDialog2. It performs the same setup but does not show the
        /// form and reports success as a bool. Any exception gives false, and the finally block
        /// hides the progress window whether this method opened it or an earlier caller did.
        /// </summary>
        public bool ShowDialog2Modless(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements,
            HashSet<ElementInfoCS> selectedElements,
            string categorySelectedParametersXmlFile)
        {
            try
            {
                // A progress window that is already open is reused instead of opening a second
                // one.
                if (!ProgressUtilities.IsShown())
                    ProgressUtilities.ShowProgress(Localization.GetString("globalCaptionProceedingData"), true);

                this.uiApp = uiApp;
                elementBrowser.Init(categorySelectedParametersXmlFile);
                if (FormController == null)
                    elementBrowser.controler = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                        categorySelectedParametersXmlFile);
                else
                {
                    elementBrowser.controler = FormController;

                    ElementInfoControlerModify2 control = elementBrowser.controler as ElementInfoControlerModify2;
                    if (control != null)
                        control.Init("grouping_" + categorySelectedParametersXmlFile,
                            categorySelectedParametersXmlFile);
                }

                // Passes UseModelessBEM so the caller can choose the browser mode; a failed Init
                // hides progress and returns false.
                if (!elementBrowser.Init(uiApp, allDocuments, elements, selectedElements, CategoryIds, true,
                    ref selectedCategoriesName, UseModelessBEM))
                {
                    ProgressUtilities.Hide();
                    return false;
                }

                // Any non-blank category name is appended here, including "Default".
                if (!String.IsNullOrWhiteSpace(selectedCategoriesName))
                    this.Text = this.Text + " - " + selectedCategoriesName;
                    
                ProgressUtilities.Hide();

                IModifyElementsController2 modifyElementsController2 = elementBrowser.controler as IModifyElementsController2;
                if (modifyElementsController2 != null)
                    modifyElementsController2.InitController(ref elementBrowser);

                if (FormMultiConfigurationController != null)
                {
                    FormMultiConfigurationController.InitController(ref elementBrowser,true);
                    try
                    {
                        if (MultiConfigurationController2.includeFormulasForCalculatingValue && FormMultiConfigurationController._formulasController != null)
                        {
                            FormMultiConfigurationController.OpenFormulasByCurrentSelectedParametersFile();
                            this.Width += FormMultiConfigurationController._checkBoxUpdateParametersByFormulas.Width;
                        }
                    }
                    catch
                    {
                    }
                }
                
                if (CheckForScheduleColumns && elementBrowser.SelectedCategories != null)
                {
                    if (elementBrowser.SelectedCategories.Count > 1)
                        elementBrowser._schedulableFields =
                            ScheduleManager.GetCategorySchedulableFields(uiApp.ActiveUIDocument.Document, ElementId.InvalidElementId);
                    else
                        elementBrowser._schedulableFields =
                            ScheduleManager.GetCategorySchedulableFields(uiApp.ActiveUIDocument.Document, elementBrowser.SelectedCategories.First().Id);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on the success, failure and exception paths alike, so no progress window is
                // left open after this method.
                if (ProgressUtilities.IsShown())
                    ProgressUtilities.Hide();
            }

            return true;
        }        

        /// <summary>
        /// Kept in step with the browser's copy by SetLoadOptions; CloseDataRefresh reads the
        /// browser's copy.
        /// </summary>
        private BelveTra.Revit.Extentions.Common.Enums.Modify2LoadOptions LoadOptions = BelveTra.Revit.Extentions.Common.Enums.Modify2LoadOptions.Undefined;

        public string LibraryLocation = null;

        /// <summary>
        /// When set, this one controller is shared by every step and re-initialised with each new
        /// file name; when null, each step builds its own ElementInfoControlerModify2.
        /// </summary>
        public ElementInfoControlerModify2 FormController = null;

        /// <summary>
        /// Optional. When set it can replace the collected elements, receives the browser after
        /// initialisation, drives formula recalculation and reapplies the sort filter on Load and
        /// in CloseDataRefresh.
        /// </summary>
        public MultiConfigurationController2 FormMultiConfigurationController = null;

        /// <summary>
        /// Forwarded to the controller in GetAgregattedGroups only when it has entries; the same
        /// holds for FormDefaultGrouping below.
        /// </summary>
        public List<ParameterInfo> FormDefaultParameters = null;

        public Dictionary<string, List<string>> FormDefaultGrouping = null;

        /// <summary>
        /// Stays NormalExit unless Adjust View is pressed on a modal form, which sets
        /// NormalExit_RecalculateHGrid before closing or minimizing.
        /// </summary>
        public FormExitCodes ExitCode = FormExitCodes.NormalExit;

        /// <summary>
        /// When true, the Shown handler asks the browser to restore its saved state before any
        /// formula recalculation starts.
        /// </summary>
        public bool RestoreState = false;

        public bool insertion = true;

        /// <summary>
        /// Lets a modal Adjust View minimize the window instead of closing it, so the form stays
        /// open.
        /// </summary>
        public bool MinimizeFormOnAdjustView = false;

        public bool RefreshActiveViewAfterFormIsActivated = false;
        
        /// <summary>
        /// Copied into the multi-configuration controller only by the interference overload that
        /// takes the Utilities interference run.
        /// </summary>
        public bool ExcludeFormulasForCalculatingValue = false;

        /// <summary>
        /// Invoked with true by RefreshCutOpeningStructuralData when it is not null.
        /// </summary>
        private Action<bool> RefreshChangesCutOpening = null;

        /// <summary>
        /// Read only by ShowDialogModless: elements for which it returns false are left out of the
        /// selection, the category set, the single-category naming and the document scan.
        /// </summary>
        public Func<Element, bool> FilterElementFunction = null;
        /// <summary>
        /// Called on every ElementInfoCS that ShowDialogModless creates, both selected and scanned,
        /// before the element is added to its collection.
        /// </summary>
        public Action<ElementInfoCS> CollectAdditionalInfoForElement = null;

        /// <summary>
        /// Runs the cut-opening refresh callback, then rebuilds the browser tree. It returns true
        /// on every path, including when the refresh throws.
        /// </summary>
        public bool RefreshCutOpeningStructuralData(string fileName)
        {
            try
            {
                if (RefreshChangesCutOpening != null) 
                    RefreshChangesCutOpening(true);

                elementBrowser.bidBrowser.UpdateTree();
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Works out which field groups to load. It sets up the controller, applies default
        /// parameters and grouping, reads the saved field selection and ORs a flag for each group
        /// name. For example, Groups ["Host", "Costs"] with getAllGroups false gives
        /// Commmon|Host|Costs.
        /// </summary>
        public ElementFieldGroups GetAgregattedGroups(string categorySelectedParametersXmlFile, bool getAllGroups = false)
        {
            ElementInfoControlerModify2 elementInfoController = null;

            if (FormController == null)
                elementInfoController = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            else
            {
                elementInfoController = FormController;
                elementInfoController.Init("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            }

            if (FormDefaultParameters != null && FormDefaultParameters.Count > 0)
                elementInfoController.FormDefaultParameters = FormDefaultParameters;

            if (FormDefaultGrouping != null && FormDefaultGrouping.Count > 0)
                elementInfoController.FormDefaultGrouping = FormDefaultGrouping;

            // Get Filter Parameters
            ElementFilter filter;
            ElementFilterSelected fields;
            elementInfoController.GetFilter(out filter, out fields);

            // Commmon is the starting value, so null fields, an empty selection or an exception
            // all return at least this flag.
            ElementFieldGroups allElementFieldGroups = ElementFieldGroups.Commmon;
            try
            {
                if (fields != null)
                {
                    foreach (string group in fields.Groups)
                    {
                        // getAllGroups sits inside the loop, so it turns on every group only when
                        // at least one group name is listed. Names are compared case-sensitively,
                        // and the single | evaluates both sides of each test.
                        if (group == "Architectural" | getAllGroups)
                            allElementFieldGroups |= ElementFieldGroups.Architectural;
                        if (group == "Common")
                            allElementFieldGroups |= ElementFieldGroups.Commmon;
                        if (group == "Host" | getAllGroups)
                            allElementFieldGroups |= ElementFieldGroups.Host;
                        if (group == "Mechanical" | getAllGroups)
                            allElementFieldGroups |= ElementFieldGroups.Mechanical;
                        if (group == "Costs" | getAllGroups)
                            allElementFieldGroups |= ElementFieldGroups.Costs;
                        if (group == "Assembly" | getAllGroups)
                            allElementFieldGroups |= ElementFieldGroups.Assembly;

                    }

                    // With no group names but some individual fields, the result is replaced
                    // outright by the groups derived from those fields, which discards the Commmon
                    // starting value.
                    if (fields.Groups.Count == 0 && fields.Fields.Count != 0)
                    {
                        allElementFieldGroups = GroupUtils.GetAgregattedGroupsFromFields(fields, filter);
                    }
                }
            }
            catch
            {
            }

            return allElementFieldGroups;
        }

        /// <summary>
        /// With the default argument, the pick-categories button is made visible but disabled; with
        /// true it is disposed, so it cannot be brought back on this form. A null button leaves
        /// both branches untouched.
        /// </summary>
        public void DissablePickCategoriesButton(bool destrouButton = false)
        {
            if (elementBrowser.bidBrowser.GenericButton1 != null && !destrouButton)
            {
                elementBrowser.bidBrowser.GenericButton1.Visible = true;
                elementBrowser.bidBrowser.GenericButton1.Enabled = false;
            }
            else if (elementBrowser.bidBrowser.GenericButton1 != null & destrouButton)
            {
                try
                {
                    elementBrowser.bidBrowser.GenericButton1.Dispose();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Form Events

        /// <summary>
        /// Modeless counterpart of the selection-based ShowDialog. It adds the element filter and
        /// extra-info callback, and with onlySelected it skips the document scan. It returns
        /// ShowDialog2Modless's result without showing the form.
        /// </summary>
        public bool ShowDialogModless(UIApplication uiApp, string CategorySelectedParameterXmlFile = "", bool onlySelected = false)
        {
            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            HashSet<ElementId> categories = new HashSet<ElementId>();
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();

            List<Element> selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            foreach (Element element in selection)
                if (element != null && element.Category != null)
                {
                    if (FilterElementFunction != null)
                         if(!FilterElementFunction(element))
                             continue;

                    categories.Add(element.Category.Id);
                    ElementInfoCS elementInfo = new ElementInfoCS(element, true);

                    if (CollectAdditionalInfoForElement != null)
                        CollectAdditionalInfoForElement(elementInfo);

                    selectedElements.Add(elementInfo);
                }

            List<Document> allDocuments = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);

            string categorySelectedParametersXmlFile = string.Empty;

            if (!string.IsNullOrEmpty(CategorySelectedParameterXmlFile))
                categorySelectedParametersXmlFile = CategorySelectedParameterXmlFile;

            // Rejection returns false after the message, before anything is scanned.
            if (!CheckCategories(categories))
            {
                MessageBoxUtilities.ShowText(Localization.GetString("messageCategoriesNotSupported"), MessageBoxIcon.Exclamation);
                return false;
            }

            // The selection is read again, and the single-category branch reapplies
            // FilterElementFunction, so the name comes from an element that also passed the filter
            // when categories were collected.
            selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            if (FormController == null)
            {

                if (categories.Count == 1)
                {
                    foreach (Element element in selection.Where(x => x != null && x.Category != null && (FilterElementFunction == null || FilterElementFunction(x))))
                    {
                        categorySelectedParametersXmlFile = "sp_" + element.Category.Name + ".xml";
                        selectedCategoriesName = element.Category.Name;
                        break;
                    }
                }
                else
                {
                    categorySelectedParametersXmlFile = "sp_Default.xml";
                    selectedCategoriesName = "";
                }
                
            }
            else
            {
                string info = null;

                if (String.IsNullOrEmpty(categorySelectedParametersXmlFile))
                    categorySelectedParametersXmlFile =
                        FormController.GetCategorySelectedParameterXmlFile(categories, selection, ref selectedCategoriesName, ref info, uiApp, CategoryIds);

                if (categorySelectedParametersXmlFile == null)
                {
                    if (info != null)
                        MessageBoxUtilities.ShowText(info, MessageBoxIcon.Exclamation);

                    return false;
                }

                if (FormController.DefaultConfiguration != null)
                    FormController.DefaultConfiguration.SetCategoryData(categories);
            }

            if (selectedCategoriesName == null)
                selectedCategoriesName = "";

            ElementFieldGroups groups = GetAgregattedGroups(categorySelectedParametersXmlFile);

            ElementInfoControlerModify2 elementInfoController = null;

            if (FormController == null)
                elementInfoController = new ElementInfoControlerModify2("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            else
            {
                elementInfoController = FormController;
                elementInfoController.Init("grouping_" + categorySelectedParametersXmlFile,
                    categorySelectedParametersXmlFile);
            }

            // Get Filter Parameters
            ElementFilter filter;
            ElementFilterSelected fields;
            elementInfoController.GetFilter(out filter, out fields);

            // select all element categories that you want to show in the selection window
            if (!onlySelected)
            {
                foreach (ElementId categoryId in categories)
                {
                    foreach (Document d in allDocuments)
                    {
                        // add elements of the selected category from all documents to list
                        FilteredElementCollector collector = new FilteredElementCollector(d);

                        foreach (Element element in collector.OfCategoryId(categoryId).WhereElementIsNotElementType())
                        {
                            if (FilterElementFunction != null)
                                if (!FilterElementFunction(element))
                                    continue;

                            ElementInfoCS elementInfo = new ElementInfoCS(element);
                            elementInfo.InitalizeFieldsByGroups(element, allDocuments, false, groups);

                            if (CollectAdditionalInfoForElement != null)
                                CollectAdditionalInfoForElement(elementInfo);

                            // if the element is from a linked document set this as ReadOnly
                            if (uiApp.ActiveUIDocument.Document.PathName != d.PathName)
                                elementInfo.ReadOnly = true;

                            elements.Add(elementInfo);
                        }
                    }
                }
            }
            else
            {
                // In selection-only mode the pick-categories button is disposed and the grid lists
                // exactly the selected elements, so the selection and the full list hold the same
                // items.
                DissablePickCategoriesButton(true);
                elements.AddRange(selectedElements);
            }

            elementBrowser.SetSelectedCategories(allDocuments, categories);

            return ShowDialog2Modless(uiApp, allDocuments, elements, selectedElements, categorySelectedParametersXmlFile);
        }

        /// <summary>
        /// Sets both copies so the form and the browser agree on how much data to load.
        /// </summary>
        public void SetLoadOptions(Enums.Modify2LoadOptions loadOptions)
        {
            LoadOptions = loadOptions;
            elementBrowser.LoadOptions = loadOptions;
        }

        /// <summary>
        /// When true, Adjust View refreshes the grid in place even on a modal form, instead of
        /// closing it with a recalculate exit code.
        /// </summary>
        public bool ModalFormAsModeless = false;
        #endregion

        #region Form Event Overrides

        /// <summary>
        /// After restoring saved browser state, automatic formula recalculation runs only when a
        /// formulas controller has at least one formula and automaticRecalculateOnLoad is set. A
        /// modal form calls it directly, and a modeless one hands it to ExecuteTaskModalOrModless
        /// as an Action.
        /// </summary>
        private void MODIFY2_TEST_Shown(object sender, EventArgs e)
        {
            if (RestoreState)
                elementBrowser.RestoreFormState();

            if (FormMultiConfigurationController != null
                    && FormMultiConfigurationController._formulasController != null
                    && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters != null       
                    && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas != null              
                    && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas.Count > 0
                    && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad)
            {
                if (this.Modal)
                {
                    RecalculateAllFormulas();
                }
                else
                {
                    BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(new Action(() => RecalculateAllFormulas()));
                }
            }
        }

        /// <summary>
        /// Recalculates every configured formula for all grid elements. Browser updates are
        /// switched off first and switched back on at the end on both the normal and the error
        /// path, because the catch does not rethrow.
        /// </summary>
        private void RecalculateAllFormulas()
        {
            elementBrowser.ExecuteUpdater = false;
            try
            {
                // Nothing runs unless the data table has rows and a column named
                // AGAElementHIDParameters.
                if (elementBrowser._dataTable != null
                    && elementBrowser._dataTable.Rows != null &&
                    elementBrowser._dataTable.Rows.Count > 0 &&
                    elementBrowser._dataTable.Columns.Contains("AGAElementHIDParameters"))
                {
                    List<Element> elementsFF = elementBrowser.GetAllElementsAsElements();

                    if (elementsFF != null && elementsFF.Count > 0)
                    {

                        ProgressUtilities.ShowProgress(
                            Localization.GetString("messageRecalculatingParameterValuesByFormulas"), true, true);

                        // The check family is chosen by the document's display unit system: METRIC
                        // gives BidLibraryLocation combined with M_FormulaCheckFamily.rfa, and
                        // anything else gives I_FormulaCheckFamily.rfa. A null BidLibraryLocation
                        // makes Path.Combine throw, which ends in the error message below.
                        string formularFamilyLocation = System.IO.Path.Combine(BidLibraryLocation ,uiApp.ActiveUIDocument.Document.DisplayUnitSystem == DisplayUnit.METRIC ? "M_FormulaCheckFamily.rfa" : "I_FormulaCheckFamily.rfa");

                        foreach (ParameterFormulas parameterFormulas in
                            FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas)
                        {
                            // Cancellation is checked before and after each formula, so a user
                            // stop ends the loop right after the formula that is running. Formulas
                            // with blank text or a missing parameter are skipped.
                            if (ProgressUtilities.WasTerminatedByUser())
                            {
                                break;
                            }
                            
                            if (parameterFormulas != null && parameterFormulas.CurrentFormula != null && parameterFormulas.Parameter != null && !string.IsNullOrWhiteSpace(parameterFormulas.CurrentFormula.formulaTXT))
                            {
                                ProgressUtilities.SetStatus(string.Format(Localization.GetString("messageCalculatingFormula"), parameterFormulas.CurrentFormula.formulaTXT));
                                // The final argument is true when the owning form is not modal, so
                                // modeless use runs the calculation differently from modal use.
                                parameterFormulas.CurrentFormula.CalculateFormulaForElements(uiApp.ActiveUIDocument.Document, elementsFF, parameterFormulas.Parameter, formularFamilyLocation, this.FindForm().Modal ? false : true);
                            }

                            if (ProgressUtilities.WasTerminatedByUser())
                            {
                                break;
                            }
                        }

                        ProgressUtilities.Hide();
                        // One heavy refresh after all formulas, not one per formula, brings the
                        // recalculated values into the grid.
                        elementBrowser.RefreshDataHEAVY(false, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (ProgressUtilities.IsShown())
                    ProgressUtilities.Hide();
                // The refresh on the error path has its own try, so a second failure cannot hide
                // the original exception message.
                try
                {
                    elementBrowser.RefreshDataHEAVY(false, true);
                }
                catch
                {
                }
                MessageBoxUtilities.ShowText(ex.Message, MessageBoxIcon.Error);
            }
            elementBrowser.ExecuteUpdater = true;
        }

        /// <summary>
        /// Skipped entirely in AdjustViewMode. Otherwise it restores position and size, forces the
        /// normal window state, reapplies the multi-configuration sort filter and, in the
        /// configurations that check enables, binds form settings to SelectElementForAssembly.xml.
        /// </summary>
        private void MODIFY2_TEST_Load(object sender, EventArgs e)
        {
            if (!AdjustViewMode)
            {
                SetPosition();
                WindowState = FormWindowState.Normal;
                
                if(FormMultiConfigurationController != null)
                {



                    if (FormMultiConfigurationController.SortFilterController != null)
                    {
                        FormMultiConfigurationController.SetSortFilter();
                    }
                }
                
                if (BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
                {
                    ConfigurabelFormSettingsAutomatic.BindFormSettingsToFile(this, "SelectElementForAssembly.xml");
                }

            }
        }

        /// <summary>
        /// A locationX of zero, which includes a window last closed exactly at X = 0, means no
        /// saved state, so the form opens at (100, 100) with its designer size. Otherwise the saved
        /// location, size and splitter distance are applied, and a splitter value the control
        /// refuses is ignored.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                Location = new System.Drawing.Point(locationX, locationY);
                Size = new Size(width, height);
                try
                {
                    elementBrowser.bidBrowser.splitContainer1.SplitterDistance = splitterDistance;
                }
                catch
                {
                }
            }
            else
            {
                Location = new System.Drawing.Point(100, 100);
            }
        }

        /// <summary>
        /// Saves the window for the next instance: Bounds when the window is normal, RestoreBounds
        /// when it is minimized or maximized, so a maximized window stores its normal rectangle.
        /// The splitter distance is then stored separately.
        /// </summary>
        private void MODIFY2_TEST_FormClosing(object sender, FormClosingEventArgs e)
        {
            System.Drawing.Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            locationX = bounds.X;
            locationY = bounds.Y;
            height = bounds.Height;
            width = bounds.Width;

            try
            {
                splitterDistance = elementBrowser.bidBrowser.splitContainer1.SplitterDistance;
            }
            catch
            {
            }

            // The dynamic section box choice is kept in the static session value only when the
            // dialog closes with OK, so cancelled sessions do not change it.
            if (elementBrowser != null && elementBrowser._bem != null && elementBrowser._bem.CheckBoxDynamicSectionBox != null && DialogResult == DialogResult.OK)
                ElementBrowserModify2.dynamicCheckboxCheckedSessionVar = elementBrowser._bem.CheckBoxDynamicSectionBox.Checked;
            
            try
            {
                // The clash dependence session value is saved only when the inverse-tree checkbox
                // exists, and any failure is swallowed so closing always finishes.
                if(elementBrowser != null && elementBrowser.bidBrowser != null && elementBrowser.bidBrowser.CheckBoxInverseTreeDependence != null)
                {
                    elementBrowser.bidBrowser.SetClashDepenedenceSessionValue();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// On a modal form the browser is told about the cancel first, and a failure there is
        /// ignored. The dialog result is then set to Cancel and the form closed.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.Modal)
                    elementBrowser.ButtonCancelClicked();
            }
            catch
            {
            }

            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Modeless forms, or modal forms flagged ModalFormAsModeless, refresh the grid in place
        /// and rerun automatic formulas when configured. A plain modal form records
        /// NormalExit_RecalculateHGrid and either closes or minimizes; after a close, ExitCode is
        /// what tells this exit apart from a plain cancel.
        /// </summary>
        public void buttonAdjustView_Click(object sender, EventArgs e)
        {
            if (!this.Modal || ModalFormAsModeless)
            {
                elementBrowser.RefreshDataHEAVY(false, true);

                try
                {
                    if (FormMultiConfigurationController != null
                        && FormMultiConfigurationController._formulasController != null
                        && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters != null
                        && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas != null
                        && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas.Count > 0
                        && FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad)
                    {
                        BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(new Action(() => RecalculateAllFormulas()));
                    }
                }
                catch
                {
                }
            }
            else
            {
                ExitCode = FormExitCodes.NormalExit_RecalculateHGrid;
                if (!MinimizeFormOnAdjustView)
                    Close();
                else
                    WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Setting DialogResult before Close makes ShowDialog and ShowDialog2 return OK, and it is
        /// also what lets FormClosing save the section box choice.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Reloads data according to the browser's load options: Partial reloads everything from
        /// the sort filter, and any other value reloads the configuration. The multi-configuration
        /// sort filter is then reapplied, and all errors are swallowed.
        /// </summary>
        public void CloseDataRefresh()
        {
            try
            {
                if (elementBrowser.LoadOptions == Modify2LoadOptions.Partial)
                {
                    elementBrowser.RefreshAllDataFromSortFilter();
                }
                else
                {
                    elementBrowser.RefreshConfiguration();
                }

                if(FormMultiConfigurationController != null)
                {
                    if (FormMultiConfigurationController.SortFilterController != null)
                    {
                        FormMultiConfigurationController.SetSortFilter();
                    }
                }




            }
            catch(System.Exception)
            {
            }
        }

        /// <summary>
        /// Bound to the form's HelpRequested event, so a help request from any control opens the
        /// same help through ConfigAppDomain.ShowHelp.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }

        #endregion
    }
}
