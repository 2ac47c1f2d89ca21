/*
 * Shows a modal CategoryBrowserForm so the user can pick a family type, and returns the choice as
 * a FamilySymbol. Every method builds its own form with the OK and Close buttons shown and the
 * keep-old-dimensions checkbox and edit-family-set button hidden. The methods differ only in how
 * they gather the candidate types: from one built-in category, from FamilySymbol ids collected
 * across a category list, from a caller-supplied id set, or from the categories of the current
 * selection. Each returns null when the dialog ends without OK, when no id is selected, or when
 * the selected element is not a FamilySymbol.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Utilities
{
	public class FamilySymbolSelectionUtils
	{
		public static FamilySymbol PromptUserToSelectFamilySymbol(
			UIApplication uiApp,			
			BuiltInCategory category,
			string formCaption)
		{
			FamilySymbol symbol = null;

			CategoryBrowserForm cbf = new CategoryBrowserForm(null);
			cbf.ShowKeepOldDimensionsCheckBox(false);
			cbf.buttonEditFamilySetVisible(false);
			cbf.buttonCloseVisible(true);
			cbf.buttonOkVisible(true);

			// The enum value is resolved to the document's Category because the form's type-change
			// mode takes a category Id.
			Category _category = uiApp.ActiveUIDocument.Document.Settings.Categories.get_Item(category);
			cbf.InitializeForTypeChange(uiApp, _category.Id, null);
			cbf.Text = formCaption;

			// Only an OK result is read; Close or any other dialog result falls through to the
			// null return.
			if (cbf.ShowDialog() == DialogResult.OK)
			{
				if (cbf.SelectedElementId != null)
				{
					Element oElementType =
						CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, cbf.SelectedElementId);

					// The "as" cast yields null when the selected type is not a FamilySymbol, for
					// example a system type.
					return oElementType as FamilySymbol;
				}
			}
			return symbol;
		}

		public static FamilySymbol PromptUserToSelectFamilySymbolOpening(
			UIApplication uiApp,
			string formCaption,
			CategoryBrowserController cbc)
		{//https://github.com/Autodesk/revit-ifc/blob/d6d93767ff090a1c4953db2821deb93c149afff8/IFCExport/ExportUtils.cs#L3295
			// Delegates to the list overload, with doors and windows as the only candidate
			// categories.
			return PromptToSelectFamilySymbol(uiApp, formCaption,
				new List<BuiltInCategory>(new BuiltInCategory[] { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows }),
				cbc);
		}

		public static FamilySymbol PromptToSelectFamilySymbol(
			UIApplication uiApp,
			string formCaption,
			List<BuiltInCategory> bics,
			CategoryBrowserController cbc)
		{
			Document doc = uiApp.ActiveUIDocument.Document;
			HashSet<ElementId> familyIdHash = new HashSet<ElementId>();
			FilteredElementCollector collector = new FilteredElementCollector(doc);
			// The multicategory filter matches elements in any listed category, and
			// WhereElementIsElementType then drops instances so that only types remain.
			ElementMulticategoryFilter filter = new ElementMulticategoryFilter(bics);
			//https://thebuildingcoder.typepad.com/blog/2014/05/hidden-capabilities-of-collectors-add-to-class-hierarchy-view.html#4
			foreach (Element e in collector.WherePasses(filter).WhereElementIsElementType())
			{
				// Types that are not FamilySymbols are skipped, and the hash set keeps each id
				// once.
				FamilySymbol fs = e as FamilySymbol;
				if (fs != null)
					familyIdHash.Add(fs.Id);
			}

			FamilySymbol symbol = null;

			CategoryBrowserForm cbf = new CategoryBrowserForm(null);
			cbf.ShowKeepOldDimensionsCheckBox(false);
			cbf.buttonEditFamilySetVisible(false);
			cbf.buttonCloseVisible(true);
			cbf.buttonOkVisible(true);
			// Only this overload shows the type-name configuration button and attaches a naming
			// controller and the caller's CategoryBrowserController.
			cbf.buttonTypeNameConfigurationVisible(true);
			TypeNamingDefaultController typenamec = new TypeNamingDefaultController(false);
			cbf.TypeNamingController = typenamec;
			cbf.InitializeForSpecifiedFamilies(uiApp, familyIdHash, null);
			cbf.Text = formCaption;
			cbf.SetCBC(cbc);

			if (cbf.ShowDialog() == DialogResult.OK)
			{
				if (cbf.SelectedElementId != null)
				{
					Element oElementType =
						CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, cbf.SelectedElementId);

					return oElementType as FamilySymbol;
				}
			}
			return symbol;
		}

		public static FamilySymbol PromptToSelectFamilySymbol(
			UIApplication uiApp,
			string formCaption,
			HashSet<ElementId> familyIdHash)
		{
			// The caller supplies the candidate ids here, so no collector runs and no type-naming
			// controller is attached.
			FamilySymbol symbol = null;

			//https://github.com/Autodesk/revit-ifc/blob/d6d93767ff090a1c4953db2821deb93c149afff8/IFCExport/ExportUtils.cs#L3295

			CategoryBrowserForm cbf = new CategoryBrowserForm(null);
			cbf.ShowKeepOldDimensionsCheckBox(false);
			cbf.buttonEditFamilySetVisible(false);
			cbf.buttonCloseVisible(true);
			cbf.buttonOkVisible(true);
			cbf.InitializeForSpecifiedFamilies(uiApp, familyIdHash, null);
			cbf.Text = formCaption;

			if (cbf.ShowDialog() == DialogResult.OK)
			{
				if (cbf.SelectedElementId != null)
				{
					Element oElementType =
						CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, cbf.SelectedElementId);

					return oElementType as FamilySymbol;
				}
			}
			return symbol;
		}

		/// <summary>
		/// excludeCategories - исключить категории из возможного выбора
		/// </summary>
		/// <param name="uiApp"></param>
		/// <param name="formCaption"></param>
		/// <param name="excludeCategories"></param>
		/// <returns></returns>
		public static FamilySymbol PromptToSelectFamilySybolFromAllCategories(
			UIApplication uiApp,
			string formCaption,
			List<int> excludeCategories = null)
		{
			FamilySymbol symbol = null;

			CategoryBrowserForm cbf = new CategoryBrowserForm(null);
			cbf.ShowKeepOldDimensionsCheckBox(false);
			cbf.buttonEditFamilySetVisible(false);
			cbf.buttonCloseVisible(true);
			cbf.buttonOkVisible(true);

			HashSet<ElementId> familyIdHash = new HashSet<ElementId>();
			HashSet<BuiltInCategory> bics = new HashSet<BuiltInCategory>();
			// The categories of the elements selected in the active document become the categories
			// the form offers.
			List<Element> selectedElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
			//выбранные объекты - категории
			if (uiApp != null && !CollectionUtils.IsNullOrEmptyIList(selectedElements))
			{
				foreach (var oElement in selectedElements)
				{
					if (oElement != null && oElement.Category != null &&
						oElement.Category.Id != null)
					{
						try
						{
							// The category id's integer value is cast straight to the enum, and
							// the Contains check keeps each category once. Example: a selection of
							// two walls and a door gives {OST_Walls, OST_Doors}.
							BuiltInCategory c = (BuiltInCategory)oElement.Category.Id.IntegerValue;
							if (!bics.Contains(c))
							{
								bics.Add(c);
							}
						}
						catch
						{ }
					}
				}
			}
			// Exclusions are removed after the selection is gathered. Continuing the example,
			// excluding the door category's integer value leaves {OST_Walls}. Removing a category
			// that is not in the set does nothing.
			if (excludeCategories != null)
			{
				foreach (int cat in excludeCategories)
				{
					try
					{
						bics.Remove((BuiltInCategory)cat);
					}
					catch
					{ }
				}
			}

			// FillCategories fills familyIdHash through ref from the document, using both the
			// remaining categories and the raw exclusion list.
			CategoryBrowserForm.FillCategories(uiApp.ActiveUIDocument.Document,
				ref familyIdHash, bics, excludeCategories);

			// Initialize is used here instead of InitializeForSpecifiedFamilies, which puts the
			// form in a different mode from the other overloads.
			cbf.Initialize(uiApp, familyIdHash);
			cbf.Text = formCaption;

			if (cbf.ShowDialog() == DialogResult.OK)
			{
				if (cbf.SelectedElementId != null)
				{
					Element oElementType =
						CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, cbf.SelectedElementId);

					symbol = oElementType as FamilySymbol;
				}
			}
			return symbol;
		}
	}
}
