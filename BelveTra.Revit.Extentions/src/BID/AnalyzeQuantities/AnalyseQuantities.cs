/*
 * Collects the Revit elements whose categories appear in the current selection, from each document
 * that DocumentUtils.GetAllDocuments returns for the active document, and shows them in a
 * quantities dialog inside one transaction. Proceed reads the active UI document and calls
 * GetData, then starts the transaction and shows the form in a loop. An AdjustView exit lets the
 * user pick an element and reopens the same form. A RefreshData exit gathers the elements again
 * and builds a new form. The transaction is committed only when the form ends with
 * DialogResult.OK, otherwise it is rolled back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;
using Panel = System.Windows.Forms.Panel;
using ElementFilter = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.ElementFilter;

namespace BelveTra.Revit.Extentions.BID.AnalyzeQuantities
{
    public class AnalyseQuantities1
    {
        public Document DbDocument;
        public UIDocument UiDocument;
        private UIApplication _uiApp;

        /// <summary>
        /// Documents searched for elements of the selected categories; null entries are skipped
        /// while collecting.
        /// </summary>
        private List<Document> _allDocuments;
        private View _view;
        private FormAnalyseQuantities1 _form;

        /// <summary>
        /// When set, this controller is handed to every form, supplies the grouping filter in
        /// GetSelectedGroups and receives SetCategoryData for a single selected category.
        /// </summary>
        public ElementInfoControlerModify2 FormController = null;
        public MultiConfigurationController2 FormMultiConfigurationController = null;
        /// <summary>
        /// Prefix for per-category parameter file names, e.g. "spap_" plus "Walls.xml".
        /// </summary>
        public string selectedParametersFilePreffix = "spap_";
        /// <summary>
        /// Put in front of the current parameter file name to give the grouping file name, e.g.
        /// "groupingap_spap_Walls.xml".
        /// </summary>
        public string groupingFilePreffix = "groupingap_";
        private Transaction _transaction = null;
        /// <summary>
        /// Keeps this default name until GetData finds a selected element with a category.
        /// </summary>
        private string categorySelectedParametersXmlFile = "_defaultSelectedParameters.xml";
        private string selectedCategoriesName = "";
        /// <summary>
        /// Filled by GetData and passed to the form on every round, together with
        /// _selectedElements.
        /// </summary>
        private List<ElementInfoCS> _allElements = new List<ElementInfoCS>();
        private HashSet<ElementInfoCS> _selectedElements = new HashSet<ElementInfoCS>();
        private System.Data.DataTable _allElementsDataTable = null;

        public void Proceed(UIApplication uiApp)
        {
            Proceed(uiApp, Localization.GetString("FormAnalyseQuantities1"), null);
        }

        /// <summary>
        /// The controller given to the form is FormController when set, otherwise a new
        /// AnalyseParametersController; checkForScheduleColumns is forwarded to every form built
        /// here.
        /// </summary>
        public void Proceed(UIApplication uiApp, string transactionName, ElementInfoControler controller, bool checkForScheduleColumns = false)
        {
            System.GC.Collect();
            // Set after the first widening, so only the first form narrower than 900 is widened;
            // forms rebuilt after a refresh keep their own width.
            bool resized = false;
            _uiApp = uiApp;

            _view = _uiApp.ActiveUIDocument.ActiveView;
            DbDocument = _uiApp.ActiveUIDocument.Document;
            UiDocument = _uiApp.ActiveUIDocument;

            _allDocuments = DocumentUtils.GetAllDocuments(DbDocument);

            // A failed GetData returns before any transaction is started, so there is nothing to
            // roll back.
            if (!GetData())
            {
                return;
            }
                    
            // One transaction spans every dialog round, including refreshes, so all changes made
            // through the forms are kept or discarded together.
            _transaction = new Transaction(DbDocument);
            _transaction.Start(transactionName);

            try
            {
                // Each round builds a new form; the loop continues only while the form exits with
                // RefreshData and GetData succeeds again.
                while (true)
                {
                    _form = null;
                    _form = new FormAnalyseQuantities1(_uiApp, this, categorySelectedParametersXmlFile);
                    _form.Text = transactionName;

                    if (!string.IsNullOrEmpty(selectedCategoriesName))
                    {
                        _form.Text += " - " + selectedCategoriesName;
                    }

                    if (FormController == null)
                    {
                        controller = new AnalyseParametersController();
                    }
                    else
                    {
                        controller = FormController;
                    }

                    if (FormMultiConfigurationController != null)
                    {
                        // The same multi-configuration controller instance is reused for every new
                        // form, with IsLoaded set back to false first.
                        FormMultiConfigurationController.IsLoaded = false;
                        _form.FormMultiConfigurationController = FormMultiConfigurationController;
                    }

                    _form.elementBrowser.selectedParametersFilePreffix = selectedParametersFilePreffix;
                    _form.elementBrowser.groupingFilePreffix = groupingFilePreffix;

                    if (!resized && _form.Width < 900)
                    {
                        _form.Width = 900;
                        resized = true;
                    }

                    _form.ShowSelectCategories = true;
                    _form.CheckForScheduleColumns = checkForScheduleColumns;
                    _form.ShowDialog(_allDocuments, _allElements, _selectedElements, categorySelectedParametersXmlFile, controller);

                    // Repeats while the form exits with AdjustView: the user picks one element in
                    // the model, then the same form is shown again through ShowDialog(true).
                    while (true)
                    {
                        if (_form.ExitCode == FormAnalyseQuantities1.ExitCodes.AdjustView)
                        {
                            SelectionUtils.PickOne(UiDocument);
                            // Without this reset, a form that closed without setting a new exit
                            // code would still read AdjustView and the loop would never end.
                            _form.ExitCode = FormAnalyseQuantities1.ExitCodes.Undefined;
                            _form.ShowDialog(true);
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (_form.ExitCode == FormAnalyseQuantities1.ExitCodes.RefreshData)
                    {
                        _form.ExitCode = FormAnalyseQuantities1.ExitCodes.Undefined;
                        // Both _allElements and _selectedElements are cleared here. GetData then
                        // adds a fresh ElementInfoCS for every collected element to both
                        // collections.
                        _allElements.Clear();
                        _selectedElements.Clear();
                        if (!GetData())
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // Also reached when GetData fails after a refresh; the last form's DialogResult
                // then decides the outcome.
                if (_form.DialogResult == DialogResult.OK)
                {
                    _transaction.Commit();
                    return;
                }
            }
            catch (Exception)
            {
            }
            // Reached for any result other than OK and after any exception in the loop, which is
            // swallowed above; all changes made in the transaction are discarded.
            _transaction.RollBack();
        }


        /// <summary>
        /// Gathers the distinct categories of the selected elements, keyed by integer category id,
        /// and picks the parameter file and title suffix. With one category, say Walls, the file is
        /// "spap_Walls.xml" and the suffix is "Walls". When a second category appears, the file
        /// becomes "spap__Default.xml" and the suffix is cleared. With an empty selection these
        /// fields keep their previous values, no elements are added, and the method still returns
        /// true. Any exception gives false.
        /// </summary>
        public bool GetData()
        {
            try
            {
                Dictionary<int, Category> categories = new Dictionary<int, Category>();
                List<Element> selectedElements = SelectionUtils.GetSelectionElements(UiDocument);
                foreach (Element element in selectedElements)
                {
                    if (element != null && element.Category != null && element.Category.Id != null)
                    {
                        if (!categories.ContainsKey(element.Category.Id.IntegerValue))
                        {
                            categories.Add(element.Category.Id.IntegerValue, element.Category);
                            if (categories.Count == 1)
                            {
                                categorySelectedParametersXmlFile = selectedParametersFilePreffix + element.Category.Name + ".xml";
                                selectedCategoriesName = element.Category.Name;
                                if (FormController != null)
                                {
                                    if (FormController.DefaultConfiguration != null)
                                    {
                                        // Called only when the first category is found, so with a
                                        // mixed selection only that first category's id is passed
                                        // on.
                                        FormController.DefaultConfiguration.SetCategoryData(element.Category.Id.IntegerValue); 
                                    }
                                }
                            }
                            else
                            {
                                categorySelectedParametersXmlFile = selectedParametersFilePreffix + "_Default.xml";
                                selectedCategoriesName = "";
                            }
                        }
                    }
                }

                // Runs after the file name is set, because GetSelectedGroups builds its grouping
                // file name from categorySelectedParametersXmlFile.
                GetElementInfoPartial(categories);

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// For each category, every non-type element is collected from every non-null document and
        /// added to both collections through AddElementInfoCS2Collections.
        /// </summary>
        private void GetElementsFull(Dictionary<int, Category> categories)
        {
            foreach (KeyValuePair<int, Category> keyValuePair in categories)
            {
                // The category is resolved in the active document, and its id is then used for the
                // collectors of every other document as well.
                ElementId categoryId = CollectorUtils.GetCategory(DbDocument, keyValuePair.Key).Id;

                foreach (Document doc in _allDocuments)
                {
                    if (doc != null)
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        collector.OfCategoryId(categoryId).WhereElementIsNotElementType();

                        foreach (Element element in collector)
                        {
                            AddElementInfoCS2Collections(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes through categories and documents in the same way as GetElementsFull, but first
        /// combines the selected field groups and passes them to each add call.
        /// </summary>
        private void GetElementInfoPartial(Dictionary<int, Category> categories)
        {
            BelveTra.Global.ElementFieldGroups agregatedFieldGroup = GetSelectedGroups();
            foreach (KeyValuePair<int, Category> keyValuePair in categories)
            {
                ElementId categoryId = CollectorUtils.GetCategory(DbDocument, keyValuePair.Key).Id;

                foreach (Document doc in _allDocuments)
                {
                    if (doc != null)
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        collector.OfCategoryId(categoryId).WhereElementIsNotElementType();
                        foreach (Element element in collector)
                        {
                            AddPartialElementInfoCS2Collections(element, agregatedFieldGroup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same ElementInfoCS instance goes into both collections, so after collection every
        /// element starts out selected. Elements whose document path differs from the active
        /// document's path are marked ReadOnly.
        /// </summary>
        private void AddPartialElementInfoCS2Collections(Element element, BelveTra.Global.ElementFieldGroups agregatedFieldGroup)
        {
            ElementInfoCS ei = new ElementInfoCS(element, true);
            if (DbDocument.PathName != element.Document.PathName)
            {
                ei.ReadOnly = true;
            }
            _allElements.Add(ei);
            _selectedElements.Add(ei);
        }

        private void AddElementInfoCS2Collections(Element element)
        {
            ElementInfoCS ei = new ElementInfoCS(element, true);
            if (DbDocument.PathName != element.Document.PathName)
            {
                ei.ReadOnly = true;
            }
            _allElements.Add(ei);
            _selectedElements.Add(ei);
        }
        /// <summary>
        /// Uses FormController if it is set, otherwise a new controller built from the grouping and
        /// parameter file names of the current category. The selected filter's group names are
        /// compared with localized captions, and a flag is ORed in for each match. For example, the
        /// Common and Mechanical captions give Common | MEP. Unmatched names add nothing, and a
        /// null selected filter gives None.
        /// </summary>
        private BelveTra.Global.ElementFieldGroups GetSelectedGroups()
        {
            ElementInfoControlerModify2 elementController = null;

            if (FormController == null)
            {
                elementController = new ElementInfoControlerModify2(groupingFilePreffix + categorySelectedParametersXmlFile,
                                                      categorySelectedParametersXmlFile, (List<ParameterInfo>)null);
            }
            else
            {
                elementController = FormController;
            }
            ElementFilter elementFilter;
            ElementFilterSelected elementFilterSelected;

            elementController.GetFilter(out elementFilter, out elementFilterSelected);

            BelveTra.Global.ElementFieldGroups agregatedFieldGroup = BelveTra.Global.ElementFieldGroups.None;
            if (elementFilterSelected != null)
            {
                foreach (string elementFilterSelectedGroup in elementFilterSelected.Groups)
                {
                    if (elementFilterSelectedGroup == Localization.GetString("globalCaptionArchitectural"))
                        agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Architectural;
                    if (elementFilterSelectedGroup == Localization.GetString("globalCaptionCommon"))
                        agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Common;
                    if (elementFilterSelectedGroup == Localization.GetString("globalCaptionHost"))
                        agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Host;
                    if (elementFilterSelectedGroup == Localization.GetString("globalCaptionMechanical"))
                        agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.MEP;
                    if (elementFilterSelectedGroup == Localization.GetString("globalCaptionCosts"))
                        agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Costs;
                    if (elementFilterSelectedGroup == Localization.GetString("globalCaptionAssembly"))
                        agregatedFieldGroup = agregatedFieldGroup | BelveTra.Global.ElementFieldGroups.Assembly;
                }
            }
            return agregatedFieldGroup;
        }

    }

    /// <summary>
    /// Passes all constructor arguments to the base browser element manager.
    /// </summary>
    class BidBrowserElementManagerAQ1 : Common.Controls.BidBrowserElementManager
    {
        public BidBrowserElementManagerAQ1(Common.Controls.BidBrowser formBidBrowser, string elementObjectColumnName, UIApplication uiApp, Panel panel) : base(formBidBrowser, elementObjectColumnName, uiApp, panel)
        {

        }
        private void miShowElementById_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only sets the inherited _isLoaded flag to true; it adds no menu entries.
        /// </summary>
        public void GenerateMenuDl()
        {
            _isLoaded = true;
        }
    }

    /// <summary>
    /// The controller Proceed uses when FormController is null.
    /// </summary>
    public class AnalyseParametersController : ElementInfoControlerModify2,
       Revit.Extentions.Common.Interfaces.IModifyElementsController2
    {
        #region interfaces
        /// <summary>
        /// Fills the browser's ParameterData from ParameterDataManager.Init, using the browser's UI
        /// application and the categories of all the elements it holds.
        /// </summary>
        public void InitController(
            ref Revit.Extentions.Common.Controls.ElementBrowserModify2 elementBrowser)
        {
            elementBrowser.bidBrowser.ParameterData = Revit.Extentions.Common.ParameterDataManager.Init(elementBrowser.uiApp,
                        elementBrowser.GetAllElementsCategories());
        }
        #endregion
    }
}
