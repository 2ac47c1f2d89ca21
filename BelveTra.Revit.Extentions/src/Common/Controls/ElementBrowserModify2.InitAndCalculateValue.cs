/*
 * Sets up a Revit element browser control and handles its menu commands for calculating parameter
 * values and assigning zones. Each Init overload resets the parameter collections and builds
 * _dataTable from the given elements. On failure it returns false; otherwise it passes the table,
 * selectedParameters and controler to the inner bidBrowser. The calculate-value handlers read the
 * grid selection and resolve the target parameter on the element or its type. They collect values
 * in a dialog, then write them back by position through AssignCalculatedValuesAndRefreshDataGrid.
 * When the hosting form is not modal, the handlers start and commit their own Revit Transaction
 * around the changes.
 */
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System.Collections.Generic;
using Ac.Mui;
using System.Data;
using Autodesk.Revit.Exceptions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using System.IO;
using BelveTra.Revit.Extentions.Common.Enums;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using static BelveTra.Utilities.InMemoryProperties.InMemoryProperties;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;

namespace BelveTra.Revit.Extentions.Common.Controls
{
	public partial class ElementBrowserModify2 : UserControl
	{
		/// <summary>
		/// Public switches for the control's context-menu items: the shared-parameters item is off
		/// by default, while calculate, paste, copy value and copy are on.
		/// </summary>
		public bool IncludeSharedParametersCreationMenuItem = false;
		public bool IncludeCalculateValue = true;
		public bool IncludePaste = true;
		public bool IncludeCopyValue = true;
		public bool IncludeCopy = true;

		private bool aded = false;

		public IList<SchedulableField> _schedulableFields = null;

		/// <summary>
		/// Returns the _selectedCategories list itself, not a copy, so a caller that changes the
		/// returned list changes the control's own list.
		/// </summary>
		public List<Category> SelectedCategories
		{
			get
			{
				return _selectedCategories;
			}
		}

		public bool TryToUseTransactionForChangeValue = false;

		public bool useCreateTableBySelectedParameters = false;

		public bool ExecuteUpdater = true;

		public Func<Element, bool> FilterElementFunction = null;

		public System.Action<ElementInfoCS> CollectAdditionalInfoForElement = null;

		/// <summary>
		/// Filled with distinct element category names by the Init overload that takes a
		/// SelectCategoryModify2. Because it is a set, repeated categories count once, and its
		/// count decides CategoryName and _isMultipleCategories.
		/// </summary>
		public HashSet<string> CategoryNames = new HashSet<string>();
		public Dictionary<string, Category> selectedCategories = new Dictionary<string, Category>();
		/// <summary>
		/// Stays empty unless Init finds exactly one category, in which case it becomes " - "
		/// followed by that category name.
		/// </summary>
		public string CategoryName = string.Empty;
		public BidBrowserElementManagerModify2 _bem = null;
		/// <summary>
		/// File name prefixes; the defaults are "sp_" for the selected-parameters file and
		/// "grouping_" for the grouping file.
		/// </summary>
		public string selectedParametersFilePreffix = @"sp_";
		public string groupingFilePreffix = @"grouping_";

		public bool MultiSelect = false;
		public MultiConfigurationController2 FormMultiConfigurationController = null;
		public Modify2LoadOptions LoadOptions = Modify2LoadOptions.Undefined;
		private List<Zone> _zones = new List<Zone>();

		public event EventHandler AfterSelectParameters;

		public event DataGridViewCellFormattingEventHandler CellFormatting;

		public event DataGridViewCellCancelEventHandler CellBeginEdit;

		public event EventHandler SelectedCategoriesChanged;

		public bool _isMultipleCategories = false;

		public bool AddBidGoupingParameters = true;

		/// <summary>
		/// Wraps _selectedParametersInfoList, which stays null until a caller assigns it.
		/// </summary>
		public List<BelveTra.ElementExtentions.ParameterInfo> SelectedParametersInfoList
		{
			get
			{
				return _selectedParametersInfoList;
			}
			set
			{
				_selectedParametersInfoList = value;
			}
		}

		private HashSet<ElementInfoCS> selectedElementsForDefineConnection
		{
			get; set;
		}

		public BidBrowserModify2 BidBrowser
		{
			get
			{
				return bidBrowser;
			}
		}

		private List<BelveTra.ElementExtentions.ParameterInfo> _selectedParametersInfoList = null;
		protected bool ConfigureGroupingOK = false;
		public List<DataColumn> AdditionalSpecialColumns = null;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// InitializeComponent runs first so that bidBrowser exists before its RowCountChanged
		/// event is hooked. Outside the designer, the constructor also localizes control texts.
		/// </summary>
		public ElementBrowserModify2()
		{
			InitializeComponent();
			if (!DesignMode)
			{
				Localization.SetControlsText(this);
				this.bidBrowser.RowCountChanged += SetRowsCountCallBack;
			}
		}

		/// <summary>
		/// Runs the default constructor first, then passes the file name to the string Init
		/// overload.
		/// </summary>
		public ElementBrowserModify2(string specifiedParametersFileName) : this()
		{
			if (!DesignMode)
			{
				Init(specifiedParametersFileName);
			}
		}

		/// <summary>
		/// Passes null as the last argument, so no caller-supplied category dialog or table reaches
		/// the overload it calls.
		/// </summary>
		public virtual bool Init(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements)
		{
			return Init(uiApp, allDocuments, elements, selectedElements, null);
		}



		public bool Init(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, DataTable dataTable, HashSet<string> notReadOnlySpecificParameters)
		{
			this.uiApp = uiApp;
			this.selectedElements = selectedElements;
			// New collections are created on every call, so columns and parameters from an earlier
			// Init do not carry over; BuildTable receives these instances.
			allParameters = new Dictionary<string, ParameterInfo>();
			hiddenColumns = new HashSet<string>();
			// commonParameters is copied from allParameters while allParameters is still empty, so
			// it also starts empty.
			commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
			ElementsToDataTableSpecific elementsToDataTable = new ElementsToDataTableSpecific(false);
			// BuildTable receives the caller's dataTable and the names of specific parameters to
			// keep editable; a null result stops Init before bidBrowser is touched.
			_dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, allParameters, commonParameters, allDocuments, dataTable, notReadOnlySpecificParameters);

			if (_dataTable == null)
			{
				return false;
			}
			// Hands the grid the built table together with the current selectedParameters list and
			// controler.
			bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);

			return true;
		}

		public bool Init(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, DataTable dataTable, HashSet<string> notReadOnlySpecificParameters, List<BelveTra.ElementExtentions.ParameterInfo> defaultParameters)
		{
			this.uiApp = uiApp;
			this.selectedElements = selectedElements;
			allParameters = new Dictionary<string, ParameterInfo>();
			hiddenColumns = new HashSet<string>();
			commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
			ElementsToDataTableSpecific elementsToDataTable = new ElementsToDataTableSpecific(false);
			_dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, allParameters, commonParameters, allDocuments, dataTable, notReadOnlySpecificParameters);

			if (_dataTable == null)
			{
				return false;
			}
			// Only when selectedParameters already holds exactly two names are the defaults saved
			// and reloaded. Their names are then appended to the field without removing
			// duplicates.
			if (selectedParameters != null && selectedParameters.Count == 2)
			{
				SaveSelectedParameters(defaultParameters);
				// This local list shadows the selectedParameters field, which is why the append
				// below goes through this.selectedParameters.
				List<BelveTra.ElementExtentions.ParameterInfo> selectedParameters = LoadSelectedParameters();
				List<string> modifyList = new List<string>();
				if (selectedParameters != null)
				{
					modifyList = new List<string>(selectedParameters.Select(x => x.Name));
					this.selectedParameters.AddRange(modifyList);
				}
			}
			bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);

			return true;
		}

		public virtual bool Init(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, SelectCategoryModify2 form)
		{
			this.uiApp = uiApp;
			this.selectedElements = selectedElements;
			allParameters = new Dictionary<string, ParameterInfo>();
			hiddenColumns = new HashSet<string>();
			commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
			ElementsToDataTable elementsToDataTable = new ElementsToDataTable(false);
			// An empty element list makes the user choose categories. A null form is replaced by a
			// new dialog, and cancelling returns false before any table is built.
			if (elements.Count == 0)
			{
				if (form == null)
				{
					form = new SelectCategoryModify2(uiApp);
				}

				form.ShowDialog();

				if (form.DialogResult == DialogResult.OK)
				{
					elements = form.CategoryElements;

					// Elements chosen in the dialog are also added to selectedElements, so the
					// caller's set reflects them.
					foreach (ElementInfoCS element in elements)
					{
						selectedElements.Add(element);
					}
				}
				else
				{
					return false;
				}
			}

			// CategoryNames is not cleared here, so names from earlier calls stay in the set. For
			// example, elements in Ducts, Ducts and Pipes give two names, which sets CategoryName
			// to "" and _isMultipleCategories to true.
			for (int i = 0; i < elements.Count; i++)
			{
				CategoryNames.Add(elements[i].Category);
			}

			// With zero names, neither branch runs and CategoryName and _isMultipleCategories keep
			// their previous values.
			if (CategoryNames.Count == 1)
			{
				CategoryName = " - " + CategoryNames.ElementAt(0);
				_isMultipleCategories = false;
			}
			else if (CategoryNames.Count > 1)
			{
				CategoryName = "";
				_isMultipleCategories = true;
			}

			// This overload fills allParameters and commonParameters by reference and passes
			// AddBidGoupingParameters through.
			_dataTable = elementsToDataTable.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, AddBidGoupingParameters);

			if (_dataTable == null)
			{
				return false;
			}

			bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler);

			return true;
		}

		/// <summary>
		/// InitBidBrowser runs only after InitElementBrowserAndBuiltTable reports success;
		/// otherwise Init returns false straight away.
		/// </summary>
		public virtual bool Init(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, HashSet<int> categoryIds, bool temp, ref string selectedCategory, bool useModlessBem = false)
		{
			if (!InitElementBrowserAndBuiltTable(uiApp, allDocuments, elements, selectedElements, categoryIds, temp, ref selectedCategory, useModlessBem))
			{
				return false;
			}

			InitBidBrowser(allDocuments, elements, useModlessBem);

			return true;
		}

		private void miCalculateValue_Click_NEW(object sender, EventArgs e)
		{
			// A non-modal host form means this method must open its own transaction before
			// parameters can be written. A failure to start it is swallowed.
			bool wasCreated = !FindForm().Modal;
			Transaction transaction = null;

			try
			{
				if (wasCreated)
				{
					try
					{
						transaction = new Transaction(uiApp.ActiveUIDocument.Document);
						transaction.Start(Localization.GetString("menuItemCalculateValue"));
					}
					catch
					{

					}
				}

				string parameterName = null;
				List<Element> elements = null;
				DataGridView dataGridView = bidBrowser.DataGridView;
				bool isMultyCategory = false;
				Category category = null;

				// Fills category, parameterName and elements from the grid selection; when it
				// returns false, the handler does nothing further.
				if (Modify2MenuCommands.CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out isMultyCategory, ref category, ref parameterName, ref elements, ref dataGridView, uiApp.ActiveUIDocument.Document, true))
				{
					// With elements from several categories, the user picks a visible, writable
					// text parameter instead of the one taken from the grid.
					if (isMultyCategory)
					{
						parameterName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(
							uiApp.ActiveUIDocument.Document,
							category,
							string.Empty,
							SpecTypeId.String.Text,
							Localization.GetString("SelectParameterForm"));
					}

					// A blank or cancelled choice returns here, and the finally block still
					// commits any transaction that was started.
					if (string.IsNullOrWhiteSpace(parameterName))
					{
						return;
					}

					// A single selected element is widened to every element of its category, so
					// the calculation covers the whole category.
					if (elements.Count == 1)
					{
						elements = GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
					}

					if (elements != null)
					{
						try
						{
							// The first element serves as the sample for locating the parameter
							// and its storage type.
							Element element = elements[0];
							Parameter selectedParameter = ParameterUtilsAc.GetParameter(element, parameterName);
							Parameter selectedParameterOriginal = ParameterUtilsAc.GetParameter(element, parameterName);
							Element instance = ElementInfoUtils.GetObjectTypeAsElement(element, null);
							bool isInstance = true;

							// If the instance lacks the parameter, it is looked up on the
							// element's type; isInstance becomes false only when the type has it.
							if (selectedParameter == null && instance != null)
							{
								selectedParameter = ParameterUtilsAc.GetParameter(instance, parameterName);
								selectedParameterOriginal = ParameterUtilsAc.GetParameter(instance, parameterName);
								if (selectedParameterOriginal != null)
								{
									isInstance = false;
								}
							}
							if (instance != null)
							{
								try
								{
									StorageType stt, stttype;
									Parameter ParameterInfo = ParameterUtilsAc.GetParameter(instance, parameterName);
									if (ParameterInfo != null)
									{
										stt = ParameterUtilsAc.GetParameter(instance, parameterName).StorageType;
										stttype = ParameterUtilsAc.GetParameter(instance, parameterName).StorageType;
									}
								}
								catch
								{

								}
							}

							// The dialog opens only when the parameter exists on the element or on
							// its type.
							if (selectedParameter != null)
							{
								CalculateValueStandardForm(parameterName, category, elements, element, selectedParameterOriginal, selectedParameter);
							}
						}
						catch (Exception ex)
						{
							ProgressUtilities.Hide();
							MessageBox.Show(ex.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
					}
				}
			}
			catch
			{

			}
			finally
			{
				// Commits the transaction only when this method created it; commit errors are
				// swallowed.
				if (wasCreated)
				{
					try
					{
						transaction.Commit();
					}
					catch
					{

					}
				}
			}
		}

		/// <summary>
		/// Builds a grid of current values with one row per candidate source parameter and one
		/// column per element. For example, three candidate parameters and two elements give three
		/// rows of two values, which the dialog uses to compute the new values.
		/// </summary>
		private void CalculateValueStandardForm(string parameterName, Category category, List<Element> elements, Element element, Parameter selectedParameterOriginal, Parameter selectedParameter)
		{
			List<List<object>> rows = new List<List<object>>();
			List<KeyValuePair<string, object>> allVisibleInstanceParametersInfo = new List<KeyValuePair<string, object>>();
			// Candidates are limited to the target's storage type and come from the given
			// category, or from the sample element's own category when none is given.
			if (category != null)
			{
				allVisibleInstanceParametersInfo = InstaceTextParametersGetter.GetAllVisibleInstanceParametersCalculateValue(uiApp.ActiveUIDocument.Document, category, selectedParameterOriginal.StorageType, isExtended: true);
			}
			else
			{
				allVisibleInstanceParametersInfo = InstaceTextParametersGetter.GetAllVisibleInstanceParametersCalculateValue(uiApp.ActiveUIDocument.Document, element.Category, selectedParameterOriginal.StorageType, isExtended: true);
			}
			object v = null;
			for (int i = 0; i <= allVisibleInstanceParametersInfo.Count - 1; i++)
			{
				List<object> row = new List<object>();
				foreach (var item in elements)
				{
					// v is reset for each element so a value from the previous element cannot leak
					// into this cell.
					v = null;
					selectedParameter = ParameterUtilsAc.GetParameter(item, allVisibleInstanceParametersInfo[i].Key);
					if (selectedParameter == null)
					{
						// A parameter missing on the instance is looked up on its type element
						// instead.
						Element instance = ElementInfoUtils.GetObjectTypeAsElement(item, null);
						selectedParameter = ParameterUtilsAc.GetParameter(instance, allVisibleInstanceParametersInfo[i].Key);

					}
					if (selectedParameter != null)
					{
						// Doubles are converted from internal API units to display units with
						// rounding; other storage types are read as they are.
						if (selectedParameter.StorageType == StorageType.Double)
						{
							v = MyUnit.CovertFromApiWithRounding(selectedParameter, false);
						}
						else
						{
							v = ParameterUtilsAc.GetParameterValue(selectedParameter);
						}
					}

					// Missing values become DBNull so every row keeps one cell per element.
					if (v == null)
					{
						v = DBNull.Value;
					}

					row.Add(v);
				}

				rows.Add(row);
			}

			CalculateValue.CalculateValue calculateValueForm = new CalculateValue.CalculateValue(allVisibleInstanceParametersInfo, rows, selectedParameterOriginal.StorageType);
			// After OK, the parameter is registered in allParameters and the selected columns
			// before values are written and the grid refreshed.
			if (calculateValueForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				AddToAllParametersIfNeeded(parameterName, new List<Element> { element });
				AddToSelectedParameters(parameterName);
				List<object> result = calculateValueForm.SelectedCalculatedValues;
				AssignCalculatedValuesAndRefreshDataGrid(parameterName, elements, result);
			}

		}

		/// <summary>
		/// Follows the same selection and parameter-resolution steps as the standard handler, but
		/// opens the formula-aware dialog. This handler does not open a transaction itself.
		/// </summary>
		private void miCalculateValue_Click_WithFormulasPersistance(object sender, EventArgs e)
		{
			string parameterName = null;
			List<Element> elements = null;
			DataGridView dataGridView = bidBrowser.DataGridView;
			bool isMultyCategory = false;
			Category category = null;

			if (Modify2MenuCommands.CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out isMultyCategory, ref category, ref parameterName, ref elements, ref dataGridView, uiApp.ActiveUIDocument.Document, true))
			{
				if (isMultyCategory)
				{
					string selectedCategory = Localization.GetString("globalCaptionSelectWhereToCopy");
					parameterName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(
						uiApp.ActiveUIDocument.Document,
						category,
						string.Empty,
						SpecTypeId.String.Text,
						Localization.GetString("SelectParameterForm"));
				}

				if (string.IsNullOrWhiteSpace(parameterName))
				{
					return;
				}


				if (elements.Count == 1)
				{
					elements = GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
				}

				if (elements != null)
				{
					try
					{
						Element element = elements[0];
						Parameter selectedParameter = ParameterUtilsAc.GetParameter(element, parameterName);
						Parameter selectedParameterOriginal = ParameterUtilsAc.GetParameter(element, parameterName);
						Element instance = ElementInfoUtils.GetObjectTypeAsElement(element, null);
						bool isInstance = true;

						if (selectedParameter == null && instance != null)
						{
							selectedParameter = ParameterUtilsAc.GetParameter(instance, parameterName);
							selectedParameterOriginal = ParameterUtilsAc.GetParameter(instance, parameterName);
							if (selectedParameterOriginal != null)
							{
								isInstance = false;
							}
						}
						if (instance != null)
						{
							try
							{
								StorageType stt, stttype;
								Parameter ParameterInfo = ParameterUtilsAc.GetParameter(instance, parameterName);
								if (ParameterInfo != null)
								{
									stt = ParameterUtilsAc.GetParameter(instance, parameterName).StorageType;
									stttype = ParameterUtilsAc.GetParameter(instance, parameterName).StorageType;
								}
							}
							catch
							{

							}
						}

						if (selectedParameter != null)
						{
							// A non-modal host hands the dialog to
							// TaskExecutor.ExecuteTaskModalOrModless; a modal host runs it
							// directly.
							bool isModdal = FindForm().Modal;
							if (!isModdal)
							{
								TaskExecutor.ExecuteTaskModalOrModless(() => CalculateValueWithFormulasForm(category, elements, element, selectedParameter, isInstance), "");
							}
							else
							{
								CalculateValueWithFormulasForm(category, elements, element, selectedParameter, isInstance);
							}

						}
					}
					catch (Exception ex)
					{
						ProgressUtilities.Hide();
						MessageBox.Show(ex.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Opens the formula dialog with any stored formula for the parameter. It writes the chosen
		/// results, then saves updated formulas through FormMultiConfigurationController.
		/// </summary>
		private void CalculateValueWithFormulasForm(Category category, List<Element> elements, Element element, Parameter selectedParameter, bool selectedParameterIsInstance)
		{
			CalculateValue.ParameterFormulas formula = null;
			ParameterInfo parameterInfo = new ParameterInfo(selectedParameter, selectedParameterIsInstance);
			// A stored formula is looked up only when the controller holds at least one formula;
			// otherwise the dialog starts without one.
			if (FormMultiConfigurationController != null
				&& FormMultiConfigurationController._formulasController != null
				&& FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas != null
				&& FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas.Count > 0)
			{
				formula = FormMultiConfigurationController._formulasController.GetFormulasForParameter(parameterInfo);
			}
			// The check family is chosen by the document's display unit system: METRIC picks the
			// M_ file and any other system picks the I_ file, both under BidLibraryLocation.
			string pathForFormulaCheckFamily = System.IO.Path.Combine(BidLibraryLocation, uiApp.ActiveUIDocument.Document.DisplayUnitSystem == DisplayUnit.METRIC ? "M_FormulaCheckFamily.rfa" : "I_FormulaCheckFamily.rfa");
			List<List<object>> rows = new List<List<object>>();
			Dictionary<string, ParameterInfo> allVisibleInstanceParametersInfo = new Dictionary<string, ParameterInfo>();
			if (category != null)
			{
				allVisibleInstanceParametersInfo = InstaceTextParametersGetter.GetAllVisibleParametersInfoForCalculateValue(uiApp.ActiveUIDocument.Document, category, selectedParameter.StorageType, isExtended: true);
			}
			else
			{
				allVisibleInstanceParametersInfo = InstaceTextParametersGetter.GetAllVisibleParametersInfoForCalculateValue(uiApp.ActiveUIDocument.Document, element.Category, selectedParameter.StorageType, isExtended: true);
			}

			CalculateValue.CalculateValueWithFormulas calculateValueForm = new CalculateValue.CalculateValueWithFormulas(uiApp.ActiveUIDocument.Document, allVisibleInstanceParametersInfo, elements, parameterInfo, formula);
			try
			{
				// The path is passed only when the file exists, and an empty string is passed
				// otherwise.
				calculateValueForm.PathForFormulaCheckFamily = File.Exists(pathForFormulaCheckFamily) ? pathForFormulaCheckFamily : string.Empty;
			}
			catch
			{

			}
			if (calculateValueForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Values are written only when the dialog returns at least one element after
				// calculation.
				if (calculateValueForm.ElementsAfterCalculation != null && calculateValueForm.ElementsAfterCalculation.Count > 0)
				{
					List<object> result = calculateValueForm.SelectedCalculatedValues;
					// ExecuteUpdater is switched off while values are written and switched back on
					// afterwards.
					ExecuteUpdater = false;
					Transaction transaction = null;
					bool isModdal = FindForm().Modal;
					if (!isModdal)
					{
						transaction = new Transaction(uiApp.ActiveUIDocument.Document);
						transaction.Start(Localization.GetString("menuItemCalculateValue"));
					}
					// Values go to ElementsAfterCalculation rather than to the original selection,
					// matched to result by position.
					AssignCalculatedValuesAndRefreshDataGrid(selectedParameter.Definition.Name, calculateValueForm.ElementsAfterCalculation, result);
					if (transaction != null)
					{
						// The commit happens only if the transaction is still in the Started
						// state.
						if (transaction.GetStatus() == TransactionStatus.Started)
						{
							transaction.Commit();
							transaction.Dispose();
						}
					}
					ExecuteUpdater = true;

				}
			}

			// Formula updates are stored whenever the dialog requests them, whether or not it
			// closed with OK.
			if (calculateValueForm.UpdateFormulas && FormMultiConfigurationController != null && FormMultiConfigurationController._formulasController != null)
			{
				FormMultiConfigurationController._formulasController.AddUpdateFormulas(calculateValueForm.FormulasForParameter);
				FormMultiConfigurationController.SaveFormulasByCurrentSelectedParametersFile();
			}
		}

		private void AssignCalculatedValuesAndRefreshDataGrid(string parameterName, List<Element> elements, List<object> result)
		{
			// Each result is matched to an element by index. i advances even when an element lacks
			// the parameter, which keeps the alignment: with elements A, B and C where B lacks it,
			// A gets result[0] and C gets result[2].
			int i = 0;
			foreach (Element el in elements)
			{
				// The parameter is looked up on the element only, not on its type.
				Parameter par = ParameterUtilsAc.GetParameter(el, parameterName);
				if (par != null)
				{
					ParameterUtilsAc.SetParameterValue(par, result[i]);
				}
				i++;
			}

			// Refreshes the grid for the changed parameter once all elements are written.
			RefreshDataLIGHT(parameterName, null, true, true, false);
		}

		public void menuItemSetZone_Click(object sender, EventArgs e)
		{
			// Runs the zone assignment through TaskExecutor.ExecuteTaskModalOrModless.
			TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSetZone_ClickTask(sender, e), "");
		}

		public void menuItemSetZone_ClickTask(object sender, EventArgs e)
		{
			// As with calculate value, a non-modal host form means this method opens and later
			// commits its own transaction.
			bool wasCreated = !FindForm().Modal;
			Transaction transaction = null;

			try
			{
				if (wasCreated)
				{
					try
					{
						transaction = new Transaction(uiApp.ActiveUIDocument.Document);
						transaction.Start(Localization.GetString("menuItemSetZone"));
					}
					catch
					{

					}
				}


				// Each zone name is paired with its Zone object. The extra last entry carries
				// null, which marks the choice to create a new zone.
				IEnumerable<KeyValuePair<string, object>> names = Zones.Select(z => new KeyValuePair<string, object>(z.Name, z));
				List<KeyValuePair<string, object>> list = names.ToList();
				list.Add(new KeyValuePair<string, object>("<" + Localization.GetString("globalCaptionNewZone") + ">", null));

				FormListSelector FormListSelector = new FormListSelector(list);

				if (FormListSelector.ShowDialog() == DialogResult.OK)
				{
					bool change = true;
					// A non-null selection is an existing zone; if ChangeSpaceZone returns false,
					// the user sees an error message.
					if (FormListSelector.SelectedId != null)
					{
						Zone selectedZone = FormListSelector.SelectedId as Zone;

						if (selectedZone != null)
						{
							change = ChangeSpaceZone(selectedZone);

							if (!change)
							{
								MessageBox.Show(
									Localization.GetString("messageUnexpectedErrorTryAgain"),
									BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(),
									MessageBoxButtons.OK,
									MessageBoxIcon.Asterisk);

							}
						}
					}
					else
					{
						// The null entry prompts for a name, and only a non-empty name is passed
						// to the string overload of ChangeSpaceZone.
						FormGetValue getter = new FormGetValue(Localization.GetString("messageEnterNewZoneName"), typeof(string));
						if (getter.ShowDialog() == DialogResult.OK)
						{
							string categoryName = getter.ReturnValue;
							if (!string.IsNullOrEmpty(categoryName))
							{
								ChangeSpaceZone(categoryName);
							}
						}
					}
				}
			}
			catch
			{

			}
			finally
			{
				if (wasCreated)
				{
					// The transaction is committed only if one was created and started; commit
					// errors are swallowed.
					if (transaction != null)
					{
						try
						{
							transaction.Commit();
						}
						catch
						{

						}
					}
				}
			}
		}
	}
}
