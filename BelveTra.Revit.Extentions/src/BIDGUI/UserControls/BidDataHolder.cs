/*
 * Holds the working state of a bid data grid: the chosen categories, the collected elements, the
 * parameter lists and the resulting DataTable. ExtractDataFromModel reads the current selection
 * first. Categories are derived from the selected elements and checked against any predefined
 * categories. The model is then searched for elements of those categories, or the user is prompted
 * to choose categories. BuildTable hands AllElements and SelectedParameters to TableBuilder, which
 * fills the parameter and hidden-column fields through ref arguments. DocumentHolder must be set
 * before extraction, and the refill, check and remove methods all operate on the stored table.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Global;
using BelveTra.Revit.Extentions.BID;
using BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public class BidDataHolder
    {
		public BidDataHolder()
		{
		}

		/// <summary>
		/// Backing field for DT. The TableBuilder methods receive it by ref, so they can fill it or
		/// replace it.
		/// </summary>
		private DataTable _dt;
		public DataTable DT
        {
            get
            {
                return _dt;
            }
            set
            {
                _dt = value;
            }
        }


		/// <summary>
		/// Passed by ref into the table build and cleared in place by
		/// ClearOutParametersCollections. Unlike CommonParameters, its getter does not recreate a
		/// null list.
		/// </summary>
		private List<string> _hiddenColumns = new List<string>();
		public List<string> HiddenColumns
        {
            get
            {
                return _hiddenColumns;
            }
            set
            {
                _hiddenColumns = value;
            }
        }

		private List<string> _additionalVisibleColumns = new List<string>();
		public List<string> AdditionalVisibleColumns
        {
            get
            {
                return _additionalVisibleColumns;
            }
            set
            {
                _additionalVisibleColumns = value;
            }
        }

		private List<string> _readOnlyColumnsColumns = new List<string>();
		public List<string> ReadOnlyColumnsColumns
        {
            get
            {
                return _readOnlyColumnsColumns;
            }
            set
            {
                _readOnlyColumnsColumns = value;
            }
        }

		#region AdditionalSpecialColumns

		public List<DataColumn> AdditionalSpecialColumns { get; set; }

		#endregion

		#region Categories Functionality

		/// <summary>
		/// Holds integer category ids. They are compared with Category.Id.IntegerValue, and when
		/// there is exactly one it is cast to BuiltInCategory.
		/// </summary>
		public HashSet<int> PredefinedCategories { get; set; }

		public bool PredefinedCategoriesAreSet()
		{
			// Returns false for both null and empty, so an empty set counts as no restriction.
			if (PredefinedCategories == null || (PredefinedCategories != null && PredefinedCategories.Count == 0)) return false; else return true;
		}

		public bool PredefinedCategoryIsSetToOne()
		{
			// With exactly one predefined category, model extraction uses it directly instead of
			// showing the category prompt.
			return PredefinedCategories != null && PredefinedCategories.Count == 1;
		}

		/// <summary>
		/// The getter recreates an empty list when the field is null, so reads through Categories
		/// never return null.
		/// </summary>
		public List<Category> Categories
		{
			get
			{
			if (_categories == null)
			{
				_categories = new List<Category>();
			}
			return _categories;
			}
			set
			{
				_categories = value;
			}
		}

		public List<int> CategoriesId
		{
			get
			{
			    // Builds a new list on every read; for example, categories with ids 5 and 7 give
			    // [5, 7]. Any exception while projecting ids returns an empty list.
			    try { if (_categories != null && _categories.Count > 0) { List<int> categoriesId = new List<int>(); _categories.ForEach(x => categoriesId.Add(x.Id.IntegerValue)); return categoriesId; } }
                catch { };
			    return new List<int>();
			}
		}

		public bool CategoriesAreSet()
		{
			if (Categories == null || (Categories != null && Categories.Count == 0)) return false; else return true;
		}

		#endregion

		public DocumentContainer DocumentHolder { get; set; }

		#region Grouping and GroupingFunctionality

		public Dictionary<string, List<string>> FormDefaultGrouping { get; set; }

		#endregion

		#region FormDefaultParameters

		private List<ParameterInfo> _formDefaultParameters = null;

		public List<ParameterInfo> FormDefaultParameters
		{
			get
			{
				return _formDefaultParameters;
			}
			set
			{
				_formDefaultParameters = value;
			}
		}

		#endregion

		#region FilterElementConditions

		/// <summary>
		/// Both callbacks are passed to every ElementInfoCS conversion in this class, so they apply
		/// to selected and model-collected elements alike.
		/// </summary>
		public Func<Element, bool> FilterElementFunction { get; set; }

		public Func<ElementSet, ElementSet> FilterElementsForDelete { get; set; }

		#endregion
		/// <summary>
		/// When true, ExtractDataFromModel stops after the selection and never prompts for or
		/// collects model elements.
		/// </summary>
		public bool WorkOnlyWithSelectedElements { get; set; }

		#region AllElement for analyze

		private List<ElementInfoCS> _allElements = new List<ElementInfoCS>();

		public List<ElementInfoCS> AllElements
		{
			get
			{
				if (_allElements == null)
				{
					_allElements = new List<ElementInfoCS>();
				}
				return _allElements;
			}
			set
			{
				_allElements = value;
			}
		}

		public List<Element> AllElementsAsElements
		{
			get
			{
				// Returns null rather than an empty list when nothing has been collected. Entries
				// without an Element are skipped.
				if (_allElements != null && _allElements.Count > 0)
				{
					return _allElements.Where(eI => eI.Element != null).Select(eI => eI.Element).ToList();
				}
				else
				{
					return null;
				}
			}
		}
		#endregion

		#region SelectedElements

		private List<ElementInfoCS> _selectedElements = new List<ElementInfoCS>();

		public List<ElementInfoCS> SelectedElements
		{
			get
			{
				return _selectedElements;
			}
			set
			{
				_selectedElements = value;
			}
		}

		#endregion

		#region BidDataPredefinedParameters

		private List<ParameterInfo> _bidDataPredefinedParameters = null;
		public List<ParameterInfo> BidDataPredefinedParameters
		{
			get
			{
				return _bidDataPredefinedParameters;
			}
			set
			{
				_bidDataPredefinedParameters = value;
			}
		}

		#endregion

		#region Parameters


		private List<ParameterInfo> _allParameters = new List<ParameterInfo>();
		public List<ParameterInfo> AllParameters
		{
			get
			{
				return _allParameters;
			}
			set
			{
				_allParameters = value;
			}
		}

		private List<ParameterInfo> _commonParameters = new List<ParameterInfo>();
		public List<ParameterInfo> CommonParameters
		{
			get
			{
				if (_commonParameters == null)
				{
					_commonParameters = new List<ParameterInfo>();
				}
				return _commonParameters;
			}
			set
			{
				_commonParameters = value;
			}
		}

		private List<ParameterInfo> _selectedParameters = new List<ParameterInfo>();
		public List<ParameterInfo> SelectedParameters
		{
			get
			{
				if (_selectedParameters == null)
				{
					_selectedParameters = new List<ParameterInfo>();
				}
				return _selectedParameters;
			}
			set
			{
				_selectedParameters = value;
			}
		}

		#endregion

		#region AdditionalData

		public object AdditionalData { get; set; }

		#endregion

		#region Categories Filtering

		/// <summary>
		/// Copied into the category prompt's MultiSelect when categories have to be chosen.
		/// </summary>
		public bool CategoryMultiSelect = true;

		#endregion

		public SchedulableFieldColorController ScheduleColorController = null;

		/// <summary>
		/// Gates both BuildTable overloads and AddMissingValues. When false, the parameterless
		/// BuildTable leaves _dt unchanged.
		/// </summary>
		public bool BuildTableUsingSelectedParameters = true;
		public bool AddBidGoupingParameters = true;

		#region Categories extraction
		/// <summary>
		/// Public backing field of Categories. Code that uses it directly bypasses the getter's
		/// null replacement.
		/// </summary>
		public List<Category> _categories = new List<Category>();


		#endregion
		#region Actions

		/// <summary>
		/// Passed into the element conversions; it is invoked for each converted ElementInfoCS.
		/// </summary>
		public Action<ElementInfoCS> CollectAdditionalInfoForElement = null;

		#endregion

		#region AddAdditionalDataForTable

		/// <summary>
		/// Runs after a table has been built, with the table and the current project document; it
		/// is skipped when the build produced no table.
		/// </summary>
		public Action<DataTable, Document> AddAdditionalDataForTable = null;


		#endregion

		#region CollectedParametersFiltering

		/// <summary>
		/// Runs after each table build, once for each of the selected, all and common parameter
		/// lists.
		/// </summary>
		public Action<List<ParameterInfo>> CollectedParametersFiltering = null;

		#endregion

		public List<string> GetBidDataCategoryNames()
		{
			// Category names in default string order, taken from the Categories getter, so an
			// unset list gives an empty result.
			return Categories.Select(x =>x.Name).OrderBy(x => x).ToList();
		}

		#region Elements extraction

		/// <summary>
		/// Extract elements from the selection and the model into the AllElements collection property
		/// </summary>
		public ElementsExtractResult ExtractDataFromModel(bool AddUserGroups = false)
		{
			if (ProgressUtilities.IsShown())
			{
				ProgressUtilities.SetStatusByMLCode("messageCollectingBimDataFromModel");
			}
			if (ProgressUtilities.IsShown()) ProgressUtilities.SetComment(Ac.Mui.Localization.GetString("messageCollectingBimDataFromSelection"));
			// The selection is read first so that its elements are already in AllElements and its
			// categories seed Categories before any prompt.
			ExtractElementsFromSelectionAndGetInitialCategories();
			// A selection containing a category outside the predefined set clears everything,
			// which sends the next step to the prompt.
			if (CategoriesAreSet() && PredefinedCategoriesAreSet())
			{
				CheckSetCategoriesWithPredefinedCategories();
			}
			if (ProgressUtilities.IsShown())
			{
				ProgressUtilities.SetStatusByMLCode("messageCollectingBimDataFromModel");
			}

			// AllElements is not reset at the start, so repeated calls append to what earlier
			// calls collected.
			if (!WorkOnlyWithSelectedElements && !ExtractElementsFromModelByCategoriesOrPromtToChoseCategory(AddUserGroups)) return ElementsExtractResult.UserCancel;

			// Success requires at least one element. A prompt that reports success but yields no
			// elements still ends as ErrorOccure.
			if (AllElements == null || (AllElements != null && AllElements.Count == 0)) return ElementsExtractResult.ErrorOccure; else return ElementsExtractResult.Success;
		}

		/// <summary>
		/// Check currentPredefinedCategories and remove selected categories if categories
		/// not contained in PredefinedCategories
		/// </summary>
		public void CheckSetCategoriesWithPredefinedCategories()
		{
			// Clears categories and both element lists if any category is missing from
			// PredefinedCategories. For example, predefined {A} with selection categories [A, B]
			// clears everything because B is not allowed. Reassigning Categories inside the loop
			// replaces the field but does not change the list being iterated, so the loop runs to
			// its end.
			if (PredefinedCategories == null || (PredefinedCategories != null && PredefinedCategories.Count == 0)) return;

			foreach (Category category in Categories)
			{
				bool contained = false;
				foreach (int catId in PredefinedCategories)
				{
					if (catId == category.Id.IntegerValue)
					{
						contained = true;
						break;
					}
				}
				if (!contained)
				{
					ClearOutCategoriesAndElementCollections();
				}
			}
		}

		public void ClearOutCategoriesAndElementCollections()
		{
			Categories = new List<Category>();
			SelectedElements = new List<ElementInfoCS>();
			AllElements = new List<ElementInfoCS>();
		}

		/// <summary>
		/// Lists are cleared in place, so other holders of the same list references see them empty.
		/// </summary>
		public void ClearOutParametersCollections()
		{
			SelectedParameters.Clear();
			AllParameters.Clear();
			HiddenColumns.Clear();
			CommonParameters.Clear();
		}

		public void ExtractElementsFromSelectionAndGetInitialCategories()
		{

			List<Element> elements = null;

			// Without a predefined restriction the whole selection is read. Otherwise the
			// predefined id list is passed to the selection helper.
			if (!PredefinedCategoriesAreSet())
			{
				elements = SelectionUtils.GetElementsFromSelection(DocumentHolder.ActiveUiDocument);
			}
			else
			{
				elements = SelectionUtils.GetElementsFromSelection(DocumentHolder.ActiveUiDocument, PredefinedCategories.ToList());
			}


			if (elements != null && elements.Count > 0)
			{
				if (BelveTra.Revit.Extentions.Utilities.ProgressUtilities.IsShown())BelveTra.Revit.Extentions.Utilities.ProgressUtilities.SetStatus(Ac.Mui.Localization.GetString("messageCollectingBimDataFromSelection"));
				// Differs from ConvertElementsToElementInfo only in the final argument.
				SelectedElements = ElementInfoCS.ConvertElementsToElementInfoCSList(DocumentHolder.CurrentProjectDocument, elements, true, FilterElementFunction, CollectAdditionalInfoForElement, true);
				if (SelectedElements != null && SelectedElements.Count > 0)
				{
					AllElements.AddRange(SelectedElements);
					// Replaces Categories with the distinct valid categories of the selected
					// elements. Distinctness comes from CategoryComparision.
					Categories = SelectedElements
						.Where(elementInfoCS => elementInfoCS.Element != null && elementInfoCS.Element.Category != null && elementInfoCS.Element.Category.Id != ElementId.InvalidElementId)
						.Select(elementInfoCS => elementInfoCS.Element.Category).Distinct(new ElementUtils.Comparers.CategoryComparision()).ToList();
				}
				elements.Clear(); elements = null;
			}
			else
			{
				if (BelveTra.Revit.Extentions.Utilities.ProgressUtilities.IsShown()) BelveTra.Revit.Extentions.Utilities.ProgressUtilities.SetComment(Ac.Mui.Localization.GetString("messageSelectionIsEmpty"));
			}
		}

		public List<ElementInfoCS> ConvertElementsToElementInfo(List<Element> elements)
		{
			return ElementInfoCS.ConvertElementsToElementInfoCSList(DocumentHolder.CurrentProjectDocument, elements, true, FilterElementFunction, CollectAdditionalInfoForElement, false);
		}

		public bool ExtractElementsFromModelByCategoriesOrPromtToChoseCategory(bool AddUserGroups = false)
		{
			//MultiCategories category extractor
			if (BelveTra.Revit.Extentions.Utilities.ProgressUtilities.IsShown()) BelveTra.Revit.Extentions.Utilities.ProgressUtilities.SetComment(Ac.Mui.Localization.GetString("messageAnalyzingAvailableBIMModelCategories"));
			bool result = false;

			// Categories already derived from the selection skip both the single-category shortcut
			// and the prompt.
			if (!CategoriesAreSet())
			{
				if (PredefinedCategoryIsSetToOne())
				{
					Categories = new List<Category>() { CategoryUtils.GetCategory(DocumentHolder.CurrentProjectDocument, (BuiltInCategory)PredefinedCategories.FirstOrDefault()) };
					result = true;
				}
				else
				{
					// The prompt receives PredefinedCategories, which may be null, and its return
					// value becomes the result unless categories follow.
					ModifyElementsCategories mEC = new ModifyElementsCategories(DocumentHolder.CurrentProjectDocument);
					mEC.CategoryIds = PredefinedCategories;
					mEC.MultiSelect = CategoryMultiSelect;
					result = mEC.PromptSelectCategoryWithCategoryGroupingTabs(null);

					Categories = mEC.SelectedCategories;
				}
			} 

			// When categories exist, the result becomes true even if the prompt returned false.
			if (Categories != null && Categories.Count > 0)
			{
				List<ElementId> excludingElementsId = null;
				// Selected elements are already in AllElements, so their ids are excluded from the
				// model search to avoid adding them twice.
				if (SelectedElements != null && SelectedElements.Count > 0)
				{
					excludingElementsId = SelectedElements.Select(x => x.Element.Id).ToList();
				}

				if (!BelveTra.Revit.Extentions.Utilities.ProgressUtilities.IsShown())
				{
                    BelveTra.Revit.Extentions.Utilities.ProgressUtilities.Show(); BelveTra.Revit.Extentions.Utilities.ProgressUtilities.SetComment(Ac.Mui.Localization.GetString("messageAnalyzingAvailableBIMModelCategories"));
				}
				// The exclusion list is applied only to the current document inside
				// ExtractElemenentByCategories.
				List<ElementInfoCS> _allElementsForCategory = ExtractElemenentByCategories(Categories, excludingElementsId);
				if (_allElementsForCategory != null && _allElementsForCategory.Count > 0)
				{
					AllElements.AddRange(_allElementsForCategory);
				}
				result = true;
				// AddRange copied the references into AllElements, so clearing the temporary list
				// does not affect the collected elements.
				_allElementsForCategory.Clear(); _allElementsForCategory = null;
			}
			return result;
		}

		/// <summary>
		/// Collects elements for every category in every document of DocumentHolder.AllDocuments.
		/// All conversions use the current project document. Any exception stops the remaining
		/// iterations but returns the elements gathered so far.
		/// </summary>
		public List<ElementInfoCS> ExtractElemenentByCategories(List<Category> categories, List<ElementId> excludingElementsId = null)
		{
			List<ElementInfoCS> allElements = new List<ElementInfoCS>();
			if (categories != null && categories.Count > 0)
			{

				try
				{
					foreach (Document document in DocumentHolder.AllDocuments)
					{
						foreach(Category category in categories)
						{
							if (BelveTra.Revit.Extentions.Utilities.ProgressUtilities.IsShown()) BelveTra.Revit.Extentions.Utilities.ProgressUtilities.SetStatus(string.Format(Ac.Mui.Localization.GetString("messageCollectingBimElementsForCategory"), category.Name));
							List<Element> collectingElements = null;
							// Excluded ids come from the current document's selection, so they are
							// applied only when the document is the current one.
							if (excludingElementsId != null && excludingElementsId.Count > 0 && DocumentHolder.DocumentIsCurrentDocument(document))
							{
								collectingElements = CollectorUtils.GetElementsOfCategory(document, category, excludingElementsId);
							}
							else
							{
								collectingElements = CollectorUtils.GetElementsOfCategory(document, category, null);
							}
							if (collectingElements != null && collectingElements.Count > 0)
							{

								List<ElementInfoCS> additionalAllElements = ElementInfoCS.ConvertElementsToElementInfoCSList(DocumentHolder.CurrentProjectDocument, collectingElements,
											true, FilterElementFunction, CollectAdditionalInfoForElement, true);
								if (additionalAllElements != null && additionalAllElements.Count > 0)
								{
									allElements.AddRange(additionalAllElements);
								}
							}
						}
					}
				}
				catch
				{

				}
			}
			return allElements;
		}

		#endregion
		#region Build Methods

		/// <summary>
		/// Stores the result in _dt only when the selected-parameter mode is on. A failed build
		/// stores null.
		/// </summary>
		public void BuildTable(bool differentiateLinkedElements = false, bool showProgress = false)
		{
			if (BuildTableUsingSelectedParameters)
			{
				_dt = BuildTable(AllElements, differentiateLinkedElements, showProgress);
			}
		}

		/// <summary>
		/// Accepts only non-type elements whose valid category is among Categories. Any exception
		/// counts as rejection. CategoriesId is rebuilt on each call.
		/// </summary>
		public bool Check(Element element)
		{
			try
			{
				if (element == null) return false;
				if (element is ElementType) return false;
				if (element.Category == null) return false;
				if (element.Category.Id == ElementId.InvalidElementId) return false;
				if (!CategoriesId.Contains(element.Category.Id.IntegerValue)) return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Returns null when BuildTableUsingSelectedParameters is false or the build throws. The
		/// filtering callback still runs in the first case.
		/// </summary>
		public DataTable BuildTable(List<ElementInfoCS> elements, bool differentiateLinkedElements = false, bool showProgress = false)
		{
			DataTable dt = null;
			try
			{
				TableBuilder tBuild = new TableBuilder(showProgress);
				tBuild.AddBidGoupingParameters = this.AddBidGoupingParameters;
				if (BuildTableUsingSelectedParameters)
				{
					// The all, common and hidden-column fields are passed by ref, so the builder's
					// results land directly in this holder's state.
					dt = tBuild.BuildTableBySelectedParametersWithAllParametersExtraction(elements, SelectedParameters, ref _allParameters, ref _commonParameters, DocumentHolder, ref _hiddenColumns, differentiateLinkedElements);

				}
				if (CollectedParametersFiltering != null)
				{
					// Filtering runs after the build, so it trims the lists the builder just
					// produced.
					CollectedParametersFiltering(SelectedParameters);
					CollectedParametersFiltering(_allParameters);
					CollectedParametersFiltering(_commonParameters);
                }

                if (AddAdditionalDataForTable != null && dt != null)
				{
					AddAdditionalDataForTable(dt, DocumentHolder.CurrentProjectDocument);
                }
            }
			catch
			{

            }
			return dt;
			
		}

		#endregion

		#region AddMissingValues

		public void AddMissingValues()
		{
			if (BuildTableUsingSelectedParameters)
			{
				// Works on the stored table by ref. Nothing happens outside the selected-parameter
				// mode.
				BidDataTableBuilder.TableBuilder.AddMissingValues(SelectedParameters, ref _dt);
			}
		}

		#endregion

		#region GetAllElementsAsElements

		/// <summary>
		/// Reads _allElements directly. A null list raises inside the outer try and yields an empty
		/// result, and failures on single elements only skip those elements.
		/// </summary>
		public List<Element> GetAllElementsAsElementsForCategory(int catId)
		{
			List<Element> result = new List<Element>();
			try
			{
				foreach (ElementInfoCS eI in _allElements)
				{
					if (eI != null && eI.Element != null)
					{
						try
						{
							ElementId id = eI.Element.Id;
							if (eI.Element.Category != null && eI.Element.Category.Id.IntegerValue == catId)
							{
								result.Add(eI.Element);
							}
						}
						catch
						{

						}
					}
				}

			}
			catch
			{
				result = new List<Element>();
			}
			return result;
		}

		/// <summary>
		/// Selects walls whose type kind is Curtain from the collected elements. Per-element
		/// failures skip that element.
		/// </summary>
		internal List<Element> GetAllCurtainWallsElements()
		{
			List<Element> result = new List<Element>();
			try
			{
				foreach (ElementInfoCS eI in _allElements)
				{
					if (eI != null && eI.Element != null)
					{
						try
						{
							ElementId id = eI.Element.Id;
							Wall wall = eI.Element as Wall;
							if (wall != null && wall.WallType.Kind == WallKind.Curtain)
							{
								result.Add(eI.Element);
							}
						}
						catch
						{

						}
					}
				}

			}
			catch
			{
				result = new List<Element>();
			}
			return result;
		}

		#endregion

		#region AddToSelectedParameters

		/// <summary>
		/// Names are the identity here, so a second parameter with an existing name is rejected.
		/// Returns true only when the parameter was added.
		/// </summary>
		public bool AddToSelectedParameters(ParameterInfo pI)
		{
			if (pI != null)
			{
				if (SelectedParameters != null && !SelectedParameters.Any(x => x.Name == pI.Name))
				{
					SelectedParameters.Add(pI);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the existing entry with that name, or else builds one from the first element
		/// that has the parameter as either an instance or a type parameter. Returns null when no
		/// element has it. Unlike the ParameterInfo overload, it does not refresh schedulable
		/// fields.
		/// </summary>
		public ParameterInfo AddToAllParametersIfNeeded(string parameterName, List<Element> elements)
		{
			ParameterInfo result = null;
			if (!AllParameters.Any(x => x.Name == parameterName))
			{
				if (elements.Count != 0)
				{
					bool parameterIsTypeParameter;
					foreach (Element item in elements)
					{
						parameterIsTypeParameter = false;
						Parameter parameter = ParameterUtilsAc.GetParameter_InstanceOrType(item, parameterName, ref parameterIsTypeParameter);
						if (parameter != null)
						{
							// The second argument is the negation of the type flag, so it is true
							// for instance parameters.
							result = new ParameterInfo(parameter, !parameterIsTypeParameter);
							AllParameters.Add(result);
							break;
						}
					}
				}
			}
			else
			{
				result = AllParameters.Where(pITmp => pITmp.Name == parameterName).FirstOrDefault();
			}
			return result;
		}

		/// <summary>
		/// The schedulable fields are refreshed only when a parameter with a new name is actually
		/// added.
		/// </summary>
		public void AddToAllParametersIfNeeded(ParameterInfo pi)
		{
			if (!AllParameters.Any(x => x.Name == pi.Name))
			{
				AllParameters.Add(pi);
				ExtractSchedulableFields();
			}
		}

		#endregion

		#region Refill Values DataView

		public void RefillValues(List<Element> proceedElements, List<string> proceedParameterNames)
		{
			try
			{
				// Requires a non-empty element list and a non-null name list before refilling the
				// stored table. Exceptions are swallowed.
				if (proceedElements != null && proceedElements.Count > 0
					&& proceedParameterNames != null && proceedElements.Count > 0)
				{
					BidDataTableBuilder.TableBuilder.RefillValues(proceedElements, proceedParameterNames, ref _dt);
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Every refill wrapper in this region targets _dt by ref and ignores any exception.
		/// </summary>
		public void RefillAllElementsValues(List<string> proceedParameterNames)
		{
			try
			{
				BidDataTableBuilder.TableBuilder.RefillAllElementsValues(proceedParameterNames, ref _dt);
			}
			catch
			{

			}
		}

		public void RefillElementInfosValues(List<Element> proceedElements)
		{
			try
			{
				BidDataTableBuilder.TableBuilder.RefillElementInfoCSValues(proceedElements, ref _dt);
			}
			catch
			{

			}
		}

		/// <summary>
		/// With a caller-supplied table, the ref goes to the local parameter, so a replacement made
		/// by the builder does not reach the caller's variable.
		/// </summary>
		public void RefillElementInfosAndSelectedParametersValues(List<Element> proceedElements, DataTable dt = null)
		{
			try
			{
				if (dt == null)
				{
					BidDataTableBuilder.TableBuilder.RefillElementInfosAndSelectedParametersValues(proceedElements, ref _dt);
				}
				else
				{
					BidDataTableBuilder.TableBuilder.RefillElementInfosAndSelectedParametersValues(proceedElements, ref dt);
				}
			}
			catch
			{

			}
		}

		public void RefillAllElementInfosAndSelectedParametersValues()
		{
			try
			{
				BidDataTableBuilder.TableBuilder.RefillAllElementInfosAndSelectedParametersValues(ref _dt);
			}
			catch
			{

			}
		}

		public void RefillAllElementInfosAndSelectedParametersValuesWithAdditionalData()
		{
			try
			{
				BidDataTableBuilder.TableBuilder.RefillAllElementInfosAndSelectedParametersValuesWithAdditionalData(ref _dt);
			}
			catch
			{

			}
		}

		#endregion

		#region CheckTableForRemovedItems

		/// <summary>
		/// Same pattern as the refill: the stored table by default, or the given table through its
		/// local parameter.
		/// </summary>
		internal void CheckTableForRemovedItems(DataTable dt = null)
		{
			try
			{
				if (dt == null)
				{
					BidDataTableBuilder.TableBuilder.CheckTableForRemovedItems(ref _dt);
				}
				else
				{
					BidDataTableBuilder.TableBuilder.CheckTableForRemovedItems(ref dt);
				}
			}
			catch
			{

			}
		}
		/// <summary>
		/// Element ids are given as integers. Failures are ignored.
		/// </summary>
		internal void RemoveItemsFromDataTable(List<int> elementIdsForRemove)
		{
			try
			{
				BidDataTableBuilder.TableBuilder.RemoveItemsFromDataTable(ref _dt, elementIdsForRemove);
			}
			catch
			{

			}
		}

		#endregion

		#region SchedulableFields

		/// <summary>
		/// The Categories getter never returns null, so in practice only a missing controller skips
		/// the extraction.
		/// </summary>
		public void ExtractSchedulableFields()
		{
			if (ScheduleColorController != null && Categories != null)
			{
				ScheduleColorController.ExtractSchedulableFields(DocumentHolder.CurrentProjectDocument, Categories);
			}
		}

		#endregion
	}
}
