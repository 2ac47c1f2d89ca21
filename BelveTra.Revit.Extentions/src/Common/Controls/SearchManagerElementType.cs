/*
 * Filters a set of Revit element ids by comparing each element type's family name or type name
 * with text the user entered, under a chosen condition. The constructor stores the candidate ids
 * and the search settings, and it takes the document from the active UI document. Search then
 * resolves each id and uses the localized search-type text to pick which name to test. It passes
 * that name to CompareType, which applies the localized condition. Matches collect in one of two
 * sets, and Search returns whichever set is non-empty, checking family matches first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ac.Mui;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
	public class SearchManagerElementType
	{
		/// <summary>
		/// Candidate ids supplied by the caller; null entries are skipped during Search.
		/// </summary>
		private HashSet<ElementId> Families { get; set; }

		private SearchRequestManager SearchSettings { get; set; }

		/// <summary>
		/// Both result sets live as long as the instance, so calling Search again adds to the
		/// earlier matches instead of starting empty.
		/// </summary>
		private HashSet<ElementId> FoundFamilies { get; set; }

		private HashSet<ElementId> FoundTypes { get; set; }

		private UIApplication _uiApp = null;

		private Document doc = null;

		/// <summary>
		/// The document is read once here, so a document must be open in the UI when the manager is
		/// created.
		/// </summary>
		public SearchManagerElementType(HashSet<ElementId> families, SearchRequestManager searchSettings, UIApplication uiApp)
		{
			this.FoundFamilies = new HashSet<ElementId>();
			this.FoundTypes = new HashSet<ElementId>();
			this.Families = families;
			this.SearchSettings = searchSettings;
			this._uiApp = uiApp;
			doc = _uiApp.ActiveUIDocument.Document;
		}

		public HashSet<ElementId> Search()
		{
			foreach (ElementId element in Families)
			{
				if (element != null)
				{

					// SearchType is compared with localized combo-box text, so it must hold
					// exactly the string the current localization returns; any other value matches
					// nothing and Search returns null.
					if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyName"))
					{
						// Ids that no longer resolve, or that resolve to something other than an
						// ElementType, are ignored rather than reported.
						Element elemType = CollectorUtils.GetElement(doc, element);
						if (elemType != null && elemType is ElementType)
						{
							ElementType elemType1 = elemType as ElementType;
							// This mode matches on ElementType.FamilyName and the type mode on
							// ElementType.Name; each adds ids to its own result set.
							if (CompareType(this.SearchSettings.SearchText, elemType1.FamilyName, false, this.SearchSettings.SearchCondition))
							{
								FoundFamilies.Add(element);
							}
						}
					}
					else if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"))
					{
						Element elemType = CollectorUtils.GetElement(doc, element);

						if (elemType != null && elemType is ElementType)
						{
							ElementType elemType1 = elemType as ElementType;
							if (CompareType(this.SearchSettings.SearchText, elemType1.Name, false, this.SearchSettings.SearchCondition))
							{
								FoundTypes.Add(elemType1.Id);
							}
						}
					}
				}
			}
			// Returns null, not an empty set, when nothing matched, so callers must check for
			// null.
			if (FoundFamilies.Count > 0)
			{
				return FoundFamilies;
			}
			else if (FoundTypes.Count > 0)
			{
				return FoundTypes;
			}
			return null;
		}

		/// <summary>
		/// Returns true when fromS satisfies condition against searchS; an unrecognized condition
		/// leaves result false. Search always passes isDouble as false, so only the string branches
		/// apply to its calls.
		/// </summary>
		private bool CompareType(string searchS, string fromS, bool isDouble, string condition)
		{
			bool result = false;
			double searchFl = 0.0;
			bool isParseDiameterToDouble = false;
			double fromFl = 0.0;
			if (isDouble)
			{
				if (searchS.Contains('.'))
				{
					searchS.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}
				else if (searchS.Contains(','))
				{
					searchS.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}

				if (fromS.Contains('.'))
				{
					fromS.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}
				else
				{
					fromS.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}
			}

			if (isDouble)
			{
				if (double.TryParse(searchS, out searchFl))
				{
					isParseDiameterToDouble = true;
				}

				if (double.TryParse(fromS, out fromFl))
				{
					if (isParseDiameterToDouble)
					{
						isParseDiameterToDouble = true;
					}
				}
			}

			// Equals and DoesNotEqual use exact, case-sensitive comparison, so a search for "door"
			// does not equal "Door".
			if (condition == Localization.GetString("comboBoxItemSearchEquals"))
			{
				if (!isDouble)
				{
					if (fromS == searchS)
					{
						result = true;
					}
				}
				else
				{
					if (Math.Abs(fromFl - searchFl) <= 0.001)
					{
						result = true;
					}
				}
			}
			if (condition == Localization.GetString("comboBoxItemSearchDoesNotEqual"))
			{
				if (!isDouble)
				{
					if (fromS != searchS)
					{
						result = true;
					}
				}
				else
				{
					if (!(fromFl == searchFl))
					{
						result = true;
					}
				}
			}
			// The remaining conditions lower-case both sides first, so "door" is contained in
			// "Single-Door", and each negated form returns the opposite result.
			if (condition == Localization.GetString("comboBoxItemSearchContains"))
			{
				if (!isDouble)
				{
					if (fromS.ToLower().Contains(searchS.ToLower()))
					{
						result = true;
					}
				}
			}
			if (condition == Localization.GetString("comboBoxItemSearchDoesNotContain"))
			{
				if (!isDouble)
				{
					if (!fromS.ToLower().Contains(searchS.ToLower()))
					{
						result = true;
					}
				}
			}
			if (condition == Localization.GetString("comboBoxItemSearchBeginsWith"))
			{
				if (!isDouble)
				{
					if (fromS.ToLower().StartsWith(searchS.ToLower()))
					{
						result = true;
					}
				}
			}
			if (condition == Localization.GetString("comboBoxItemSearchDoesNotBeginWith"))
			{
				if (!isDouble)
				{
					if (!fromS.ToLower().StartsWith(searchS.ToLower()))
					{
						result = true;
					}
				}
			}
			if (condition == Localization.GetString("comboBoxItemSearchEndsWith"))
			{
				if (!isDouble)
				{
					if (fromS.ToLower().EndsWith(searchS.ToLower()))
					{
						result = true;
					}
				}
			}
			if (condition == Localization.GetString("comboBoxItemSearchDoesNotEndWith"))
			{
				if (!isDouble)
				{
					if (!fromS.ToLower().EndsWith(searchS.ToLower()))
					{
						result = true;
					}
				}
			}
			return result;
		}
	}
}
