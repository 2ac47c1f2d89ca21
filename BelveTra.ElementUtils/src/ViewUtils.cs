/*
 * Wraps Revit view work: showing and selecting elements in the UI, hiding and unhiding elements in
 * a view, making room and space categories visible, creating and duplicating views, placing views
 * on sheets and moving viewports, and collecting views, view types, templates and viewport types.
 * Most methods catch every exception and end quietly with no result, null, false or an empty list,
 * so callers must check what comes back. The element-based hide and unhide overloads turn elements
 * into ids and end in the List<ElementId> versions, which make the one Revit HideElements or
 * UnhideElements call. The show-and-select methods call ShowElements first and then build a new
 * UIDocument from the first element's document for selection. Methods that create, rename, hide or
 * move elements change the document, so Revit requires an open transaction around them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra;
using BelveTra.Utilities;
using BelveTra.Geometry;
namespace BelveTra.ElementUtils
{
	public static class ViewUtils
	{
		/// <summary>
		/// Asks Revit to show the given set in this UI document; any exception is caught and
		/// discarded.
		/// </summary>
		public static void ShowElements(UIDocument document, ElementSet elementSet)
		{
			try
			{
				document.ShowElements(elementSet);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// A null or empty list returns at once; otherwise one UIDocument is built from the first
		/// element's document and every element goes into a single ElementSet.
		/// </summary>
		public static void ShowElements(List<Element> elements)
		{
			try
			{
				if (elements == null || elements.Count == 0)
				{
					return;
				}
				Document document = elements[0].Document;
				UIDocument document2 = new UIDocument(document);
				ElementSet elementSet = new ElementSet();
				foreach (Element element in elements)
				{
					elementSet.Insert(element);
				}
				document2.ShowElements(elementSet);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Shows the elements and then selects them. With a null or empty list, ShowElements
		/// returns early, indexing the first element then throws, and the catch ends the call with
		/// nothing selected.
		/// </summary>
		public static void ShowAndSelectElements(List<Element> elements)
		{
			try
			{
				ViewUtils.ShowElements(elements);
				UIDocument document = new UIDocument(elements[0].Document);
				SelectionUtils.SelectElements(document, elements, true);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Shows and selects whatever CollectorUtils.GetElementsByPointContains returns for the
		/// point. When that list is empty, indexing its first element throws and the catch ends the
		/// call.
		/// </summary>
		public static void ShowAndSelectElements(Document document, XYZ point)
		{
			try
			{
				List<Element> elementsByPointContains = CollectorUtils.GetElementsByPointContains(document, point);
				ViewUtils.ShowElements(elementsByPointContains);
				UIDocument document2 = new UIDocument(elementsByPointContains[0].Document);
				SelectionUtils.SelectElements(document2, elementsByPointContains, true);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Same order as the list version: show first, then select. A null element makes
		/// ShowElement return, then element.Document throws and the catch ends the call.
		/// </summary>
		public static void ShowAndSelectElement(Element element)
		{
			try
			{
				ViewUtils.ShowElement(element);
				UIDocument document = new UIDocument(element.Document);
				SelectionUtils.SelectElement(document, element, true);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Wraps the one element in an ElementSet and passes it to the UIDocument overload, whose
		/// own catch also hides failures.
		/// </summary>
		public static void ShowElement(Element element)
		{
			try
			{
				if (element == null)
				{
					return;
				}
				UIDocument document = new UIDocument(element.Document);
				ElementSet elementSet = new ElementSet();
				elementSet.Insert(element);
				ViewUtils.ShowElements(document, elementSet);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Keeps only ids that are new to the list, can be hidden in this view and are not hidden
		/// yet, so the Revit call gets only ids it can act on. Example: [wall A, wall A, grid B
		/// already hidden] leaves just A's id once.
		/// </summary>
		public static void HideElements<T>(View view, List<T> elementsForHide) where T : Element
		{
			try
			{
				if (view != null && elementsForHide != null)
				{
					List<ElementId> list = new List<ElementId>();
					foreach (T element in elementsForHide)
					{
						// list.Contains scans the list, so for long inputs the duplicate check
						// grows with the square of the count.
						if (!list.Contains(element.Id) && element.CanBeHidden(view) && !element.IsHidden(view))
						{
							list.Add(element.Id);
						}
					}
					// Revit is called only when at least one id passed the filters.
					if (!CollectionUtils.IsNullOrEmptyIList(list))
					{
						ViewUtils.HideElements(view, list);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Copies the collection into a List&lt;ElementId&gt; and forwards it to the list overload,
		/// which makes the Revit call.
		/// </summary>
		public static void HideElements(View view, ICollection<ElementId> elementsForHideIds)
		{
			if (elementsForHideIds != null && view != null)
			{
				try
				{
					if (elementsForHideIds != null && elementsForHideIds.Count > 0)
					{
						ViewUtils.HideElements(view, elementsForHideIds.ToList<ElementId>());
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// Every id-based and element-based hide path ends here; all ids go to Revit in one
		/// view.HideElements call.
		/// </summary>
		public static void HideElements(View view, List<ElementId> elementsForHideIds)
		{
			if (elementsForHideIds != null && elementsForHideIds.Count > 0 && view != null)
			{
				try
				{
					view.HideElements(elementsForHideIds);
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// Routes to HideElement or UnHideElement by the flag.
		/// </summary>
		public static void HideUnHideElement(View view, Element element, bool hide)
		{
			if (hide)
			{
				ViewUtils.HideElement(view, element);
				return;
			}
			ViewUtils.UnHideElement(view, element);
		}

		/// <summary>
		/// Wraps the single id in a list for view.HideElements; failures are discarded.
		/// </summary>
		public static void HideElement(this View view, Element elementForHide)
		{
			if (elementForHide != null && view != null)
			{
				try
				{
					List<ElementId> elementsForHideIds = new List<ElementId>
					{
						elementForHide.Id
					};
					if (elementsForHideIds != null && elementsForHideIds.Count > 0)
					{
						view.HideElements(elementsForHideIds);
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// Drops null entries, maps the rest to ids and forwards them without the CanBeHidden and
		/// IsHidden checks of the generic overload. Because C# prefers a non-generic overload over
		/// an equally good generic one, a call with a List&lt;Element&gt; binds here rather than to
		/// the generic version.
		/// </summary>
		public static void HideElements(this View view, List<Element> elementsForHide)
		{
			if (elementsForHide != null)
				HideElements(view, elementsForHide.Where(e => e != null).Select(e => e.Id).ToList());
		}

		/// <summary>
		/// A call with a List&lt;View&gt; binds here for the same overload reason. Views that
		/// cannot be hidden in the target view are dropped and duplicates are removed; unlike the
		/// generic version, views already hidden are not filtered out.
		/// </summary>
		public static void HideElements(View view, List<View> viewsOnView)
		{
			try
			{
				if (view != null && viewsOnView != null)
				{
					List<ElementId> list = new List<ElementId>();
					foreach (Element element in viewsOnView)
					{
						if (!list.Contains(element.Id) && element.CanBeHidden(view))
						{
							list.Add(element.Id);
						}
					}
					if (!CollectionUtils.IsNullOrEmptyIList(list))
					{
						ViewUtils.HideElements(view, list);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Wraps the element in a one-item list and forwards to UnHideElements.
		/// </summary>
		public static void UnHideElement(this View view, Element elementForUnHide)
		{
			if (elementForUnHide != null && view != null)
			{
				ViewUtils.UnHideElements(view, new List<Element>
				{
					elementForUnHide
				});
			}
		}

		/// <summary>
		/// Ids come from GeneralUtils.GetElementIdsAsElementId; Revit is called only if that list
		/// is non-empty.
		/// </summary>
		public static void UnHideElements(this View view, List<Element> elementsForUnHide)
		{
			if (elementsForUnHide != null && view != null)
			{
				try
				{
					List<ElementId> elementIdsAsElementId = GeneralUtils.GetElementIdsAsElementId(elementsForUnHide);
					if (elementIdsAsElementId != null && elementIdsAsElementId.Count > 0)
					{
						view.UnhideElements(elementIdsAsElementId);
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// Copies the collection into a List&lt;ElementId&gt; and forwards to the list overload.
		/// </summary>
		public static void UnHideElements(View view, ICollection<ElementId> elementsForUnHideIds)
		{
			if (elementsForUnHideIds != null && view != null)
			{
				try
				{
					if (elementsForUnHideIds != null && elementsForUnHideIds.Count > 0)
					{
						ViewUtils.UnHideElements(view, elementsForUnHideIds.ToList<ElementId>());
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// Final unhide step; all ids go to Revit in one view.UnhideElements call.
		/// </summary>
		public static void UnHideElements(View view, List<ElementId> elementsForUnHideIds)
		{
			if (elementsForUnHideIds != null && view != null)
			{
				try
				{
					if (elementsForUnHideIds != null && elementsForUnHideIds.Count > 0)
					{
						view.UnhideElements(elementsForUnHideIds);
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		/// <summary>
		/// View.Scale holds the denominator of the scale ratio, so the default 100 gives 1:100.
		/// </summary>
		public static void SetViewScale(View view, int scale = 100)
		{
			try
			{
				if (view != null)
				{
					view.Scale = scale;
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Works on the active view of the active document: unhides the Rooms and MEP Spaces
		/// categories, then turns on any of their subcategories that are off. Each change has its
		/// own try, so one refused change does not stop the rest; the outer try covers a missing
		/// active document or view.
		/// </summary>
		public static void SetFullVisibilityForRoomsAndSpacesCategory(UIApplication uiApp)
		{
			try
			{
				// The category is changed only when it is hidden now, which avoids needless writes
				// to the view.
				if (uiApp.ActiveUIDocument.ActiveView.GetCategoryHidden(uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_Rooms].Id))
				{
					try
					{
						uiApp.ActiveUIDocument.ActiveView.SetCategoryHidden(uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_Rooms].Id, false);
					}
					catch
					{
					}
				}
				if (uiApp.ActiveUIDocument.ActiveView.GetCategoryHidden(uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_MEPSpaces].Id))
				{
					try
					{
						uiApp.ActiveUIDocument.ActiveView.SetCategoryHidden(uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_MEPSpaces].Id, false);
					}
					catch
					{
					}
				}
				Category category = uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_Rooms];
				// Subcategories are set one by one; a parent category being visible does not by
				// itself make hidden subcategories visible.
				if (category != null && category.SubCategories != null && category.SubCategories.Size > 0)
				{
					foreach (Category category2 in category.SubCategories)
					{
						if (category2 != null && !category2.get_Visible(uiApp.ActiveUIDocument.ActiveView))
						{
							try
							{
								category2.set_Visible(uiApp.ActiveUIDocument.ActiveView, true);
							}
							catch
							{
							}
						}
					}
				}
				// Same subcategory pass for MEP Spaces.
				Category category3 = uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_MEPSpaces];
				if (category3 != null && category3.SubCategories != null && category3.SubCategories.Size > 0)
				{
					foreach (Category category4 in category3.SubCategories)
					{
						if (category4 != null && !category4.get_Visible(uiApp.ActiveUIDocument.ActiveView))
						{
							try
							{
								category4.set_Visible(uiApp.ActiveUIDocument.ActiveView, true);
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

		/// <summary>
		/// Duplicates the view together with its view-specific detailing, regenerates so the new
		/// view can be read back by id, and renames it when a name is given. A rejected name is
		/// ignored, so the copy keeps the name Revit gave it. Returns null if duplicating fails.
		/// </summary>
		public static View DuplicateWithDetailing(View view, string newName = null)
		{
			try
			{
				ElementId newviewId = view.Duplicate(ViewDuplicateOption.WithDetailing);
				// Regeneration happens before the new view is looked up, so its state is current
				// when it is read back.
				DocumentRefreshUtils.RegenerateDocument(view.Document);
				View view2 = CollectorUtils.GetElement(view.Document, newviewId) as View;
				if (newName != null)
				{
					try
					{
						view2.Name = newName;
					}
					catch
					{
					}
				}
				DocumentRefreshUtils.RegenerateDocument(view.Document);
				return view2;
			}
			catch (Exception ex)
			{
			}
			return null;
		}

		/// <summary>
		/// Copies the view template parameters of original onto view. Returns true on success and
		/// false when Revit throws.
		/// </summary>
		public static bool ApplyTemplate(View view, View original)
		{
			try
			{
				view.ApplyViewTemplateParameters(original);
				return true;
			}
			catch (Exception ex)
			{
			}
			return false;
		}

		/// <summary>
		/// Creates an isometric view with the 3D view family type from
		/// CollectorUtils.GetViewFamilyType. It keeps that view's eye position and up direction and
		/// replaces only the forward direction.
		/// </summary>
		public static View3D NewView3D(Document doc, XYZ viewDirection)
		{
			View3D view3D = null;
			try
			{
				view3D = View3D.CreateIsometric(doc, CollectorUtils.GetViewFamilyType(doc, ViewFamily.ThreeDimensional).Id);
				// Revit requires the up and forward directions to be perpendicular. If
				// viewDirection is not, the constructor throws and the unrotated isometric view is
				// returned; if creation itself fails, the result is null.
				ViewOrientation3D viewOrientation = new ViewOrientation3D(view3D.GetOrientation().EyePosition, view3D.GetOrientation().UpDirection, viewDirection);
				view3D.SetOrientation(viewOrientation);
			}
			catch (Exception ex)
			{
			}
			return view3D;
		}

		/// <summary>
		/// viewPlanType picks the plan family, for example FloorPlan or CeilingPlan. If renaming
		/// throws, the plan is returned with its default name; if creation throws, the result is
		/// null.
		/// </summary>
		public static ViewPlan NewViewPlan(Document document, string name, Level lev, ViewFamily viewPlanType)
		{
			ViewPlan viewPlan = null;
			try
			{
				viewPlan = ViewPlan.Create(document, CollectorUtils.GetViewFamilyType(document, viewPlanType).Id, lev.Id);
				viewPlan.Name = name;
			}
			catch (Exception ex)
			{
			}
			return viewPlan;
		}

		/// <summary>
		/// No try here, so Revit's exceptions reach the caller, unlike most methods in this class.
		/// </summary>
		public static ViewSheet NewViewSheet(Document document, ElementId titleBlockTypeId)
		{
			return ViewSheet.Create(document, titleBlockTypeId);
		}

		/// <summary>
		/// Returns true only when Revit allows the view on this sheet and the viewport is created.
		/// The sheet UV becomes the viewport centre, with Z set to 0.
		/// </summary>
		public static bool AddView(ViewSheet viewSheet, View viewToAddOnSheet, UV newLocCenter)
		{
			bool result = false;
			try
			{
				if (Viewport.CanAddViewToSheet(viewSheet.Document, viewSheet.Id, viewToAddOnSheet.Id))
				{
					Viewport.Create(viewSheet.Document, viewSheet.Id, viewToAddOnSheet.Id, new XYZ(newLocCenter.U, newLocCenter.V, 0.0));
					result = true;
				}
			}
			catch (Exception ex)
			{
			}
			return result;
		}

		/// <summary>
		/// Looks through elements owned by the sheet for a viewport whose view-name and
		/// detail-number parameters equal those read from the view. Returns null if none matches.
		/// There is no try, so exceptions reach the caller.
		/// </summary>
		public static Element GetViewport(View view, ViewSheet sheet)
		{
			Element result = null;
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(sheet.Document, sheet.Id);
			filteredElementCollector.OwnedByView(sheet.Id);
			IList<Element> elements = filteredElementCollector.ToElements();
			Parameter parameter = ParameterUtilsAc.GetParameter(view, BuiltInParameter.VIEWPORT_VIEW_NAME);
			foreach (Element element in elements)
			{
				if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Viewports)
				{
					Parameter parameter2 = ParameterUtilsAc.GetParameter(element, BuiltInParameter.VIEWPORT_DETAIL_NUMBER);
					Parameter parameter3 = ParameterUtilsAc.GetParameter(element, BuiltInParameter.VIEWPORT_VIEW_NAME);
					if (parameter.AsString() == parameter3.AsString() && parameter2.AsString() == ParameterUtilsAc.GetParameter(view, BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString())
					{
						result = element;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps ViewPlan elements whose ViewType is FloorPlan, so ceiling, engineering and area
		/// plans are left out. IsTemplate is not checked, so floor-plan templates come back along
		/// with ordinary plans.
		/// </summary>
		public static List<ViewPlan> GetFloorPlanViewsFromDocument(Document document)
		{
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
			IList<Element> list = filteredElementCollector.OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(ViewPlan)).ToElements();
			List<ViewPlan> floorPlans = new List<ViewPlan>();
			if (list != null && list.Count > 0)
			{
				var floorPlanType = ViewType.FloorPlan;
				foreach (Element element in list)
				{
					if (element != null && element is ViewPlan && element as ViewPlan is ViewPlan && (element as ViewPlan).ViewType == floorPlanType)
					{
						ViewPlan viewPlan = element as ViewPlan;
						if (viewPlan != null)
						{
							try
							{
								floorPlans.Add(viewPlan);
							}
							catch (Exception ex)
							{
							}
						}
					}
				}
			}
			return floorPlans;
		}

		/// <summary>
		/// The view must already be on the sheet. Otherwise GetViewport returns null and the move
		/// in the next overload throws.
		/// </summary>
		public static void CorrectPosition(UV desiredLocation, View placedView, ViewSheet sheet)
		{
			Element viewport = ViewUtils.GetViewport(placedView, sheet);
			ViewUtils.CorrectPosition(desiredLocation, viewport, sheet);
		}

		/// <summary>
		/// Moves the element so the centre of its bounding box in the view lands on
		/// desiredLocation. Example: centre (0.5, 0.3) and target (1.0, 0.8) give a move of (0.5,
		/// 0.5, 0).
		/// </summary>
		public static void CorrectPosition(UV desiredLocation, Element placedElement, View view)
		{
			UV centerPoint = BoundingBoxUtils.GetCenterPoint(placedElement.get_BoundingBox(view));
			placedElement.Location.Move(new XYZ(desiredLocation.U - centerPoint.U, desiredLocation.V - centerPoint.V, 0.0));
		}

		/// <summary>
		/// Uses the first ViewFamilyType of the Drafting family. Returns null when there is none or
		/// when creation fails.
		/// </summary>
		public static ViewDrafting NewViewDrafting(Document document)
		{
			ViewDrafting result = null;
			try
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
				filteredElementCollector.OfClass(typeof(ViewFamilyType));
				ViewFamilyType viewFamilyType = filteredElementCollector.Cast<ViewFamilyType>().FirstOrDefault((ViewFamilyType vft) => vft.ViewFamily == ViewFamily.Drafting);
				if (viewFamilyType != null)
				{
					result = ViewDrafting.Create(document, viewFamilyType.Id);
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Resolves each placed-view id to a View, skipping invalid ids and elements that are not
		/// views. An exception partway through returns the views gathered so far.
		/// </summary>
		public static List<View> GetViewsOnSheet(ViewSheet sheet)
		{
			List<View> list = new List<View>();
			try
			{
				foreach (ElementId elementId in sheet.GetAllPlacedViews())
				{
					if (elementId != ElementId.InvalidElementId)
					{
						View view = CollectorUtils.GetElement(sheet.Document, elementId) as View;
						if (view != null)
						{
							list.Add(view);
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// ViewType.Undefined accepts any type, and typeFilter then removes types. Example:
		/// Undefined with [Legend] returns every placed view except legends. typeFilter is read for
		/// each view that passes the type check, so it must not be null.
		/// </summary>
		public static List<View> GetViewsOnSheet(this ViewSheet sheet, ViewType type, List<ViewType> typeFilter)
		{
			List<View> list = new List<View>();
			try
			{
				List<View> viewsOnSheet = ViewUtils.GetViewsOnSheet(sheet);
				if (!CollectionUtils.IsNullOrEmptyIList(viewsOnSheet))
				{
					foreach (View view in viewsOnSheet)
					{
						if (view != null && (type == ViewType.Undefined || type == view.ViewType) && !typeFilter.Contains(view.ViewType))
						{
							list.Add(view);
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// Turns the elements into ids and isolates them in the view's temporary hide/isolate mode;
		/// nothing happens if the view is null or the list is empty.
		/// </summary>
		public static void IsolateElements(View view, List<Element> elements)
		{
			try
			{
				if (view != null && !CollectionUtils.IsNullOrEmptyIList(elements))
				{
					view.IsolateElementsTemporary(GeneralUtils.GetElementIdsAsElementId(elements));
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps view family types of the Detail or Section family whose ViewSpecific flag is
		/// false.
		/// </summary>
		public static List<ViewFamilyType> GetAllViewTypesDetailAndSection(Document doc, bool diableteTemplates = false)
		{
			List<ViewFamilyType> list = new List<ViewFamilyType>();
			try
			{
				List<ViewFamilyType> viewFamilyTypes = CollectorUtils.GetElementTypesOfClass(doc, typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList<ViewFamilyType>();
				if (viewFamilyTypes.Any <ViewFamilyType>())
				{
					foreach (ViewFamilyType viewFamilyType in viewFamilyTypes)
					{
						if (!viewFamilyType.ViewSpecific && (viewFamilyType.ViewFamily == ViewFamily.Detail || viewFamilyType.ViewFamily == ViewFamily.Section))
						{
							list.Add(viewFamilyType);
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// The exact type comparison drops subclasses of LineAndTextAttrSymbol. A type is kept only
		/// if it has both the top and bottom indicator parameters.
		/// </summary>
		public static List<LineAndTextAttrSymbol> GetAllSectionHeadTypes(Document doc)
		{
			List<LineAndTextAttrSymbol> list = new List<LineAndTextAttrSymbol>();
			try
			{
				List<LineAndTextAttrSymbol> lineAndTextAttrSymbols = CollectorUtils.GetElementTypesOfClass(doc, typeof(LineAndTextAttrSymbol)).Cast<LineAndTextAttrSymbol>().ToList<LineAndTextAttrSymbol>();
				if (lineAndTextAttrSymbols.Any<LineAndTextAttrSymbol>())
				{
					foreach (LineAndTextAttrSymbol lineAndTextAttrSymbol in lineAndTextAttrSymbols)
					{
						if (lineAndTextAttrSymbol.GetType() == typeof(LineAndTextAttrSymbol))
						{
							if (ParameterUtilsAc.HasParameter(lineAndTextAttrSymbol, BuiltInParameter.LINE_ATTR_TEXT_ATTR_TOP_INDICATOR) && ParameterUtilsAc.HasParameter(lineAndTextAttrSymbol, BuiltInParameter.LINE_ATTR_TEXT_ATTR_BOT_INDICATOR))
							{
								list.Add(lineAndTextAttrSymbol);
							}
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// Returns all drafting views in the document, leaving out templates.
		/// </summary>
		public static List<ViewDrafting> GetAllDraftingViews(Document doc)
		{
			List<ViewDrafting> list = new List<ViewDrafting>();
			try
			{
				List<ViewDrafting> draftingViews = CollectorUtils.GetElementsOfClass(doc, typeof(ViewDrafting)).Cast<ViewDrafting>().ToList<ViewDrafting>();
				if (draftingViews.Any <ViewDrafting>())
				{
					foreach (ViewDrafting viewDrafting in draftingViews)
					{
						if (!viewDrafting.IsTemplate)
						{
							list.Add(viewDrafting);
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// Collects every View element whose IsTemplate flag is set.
		/// </summary>
		public static List<View> GetViewTemplatesInDocument(Document doc)
		{
			List<View> list = new List<View>();
			try
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc).OfClass(typeof(View));
				foreach (Element element in filteredElementCollector)
				{
					View view = (View)element;
					if (view != null && view.IsTemplate)
					{
						list.Add(view);
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// Reads only the first viewport instance: it takes the types that viewport could switch to
		/// plus its own type, removes duplicate ids and resolves them to elements. A document with
		/// no placed viewports gives an empty list.
		/// </summary>
		public static List<Element> GetViewPortTypes(Document doc)
		{
			List<ElementId> list = new List<ElementId>();
			try
			{
				foreach (Element element in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Viewports).WhereElementIsNotElementType())
				{
					ElementId typeId = element.GetTypeId();
					list.AddRange(element.GetValidTypes());
					if (typeId != ElementId.InvalidElementId)
					{
						list.Add(typeId);
					}
					break;
				}
				return (from x in list.Distinct<ElementId>().ToList<ElementId>()
				select CollectorUtils.GetElement(doc, x)).ToList<Element>();
			}
			catch
			{
			}
			return new List<Element>();
		}

		/// <summary>
		/// Returns null when the view has no template or when the template id does not resolve to a
		/// View.
		/// </summary>
		public static View GetViewTemplate(View view)
		{
			try
			{
				if (view != null && view.ViewTemplateId != ElementId.InvalidElementId)
				{
					return CollectorUtils.GetElement(view.Document, view.ViewTemplateId) as View;
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Built-in parameters have negative ids, so the filter keeps only those and compares each
		/// one with the enum value of bic. The result is true when the template's parameter id list
		/// contains bic; a view with no template gives false.
		/// </summary>
		public static bool IsParameterControlledByViewsViewTemplate(View view, BuiltInParameter bic)
		{
			try
			{
				View viewTemplate = ViewUtils.GetViewTemplate(view);
				if (!(viewTemplate == null))
				{
					return (from x in viewTemplate.GetTemplateParameterIds().ToList<ElementId>()
					where x.IntegerValue < 0
					select x).Any((ElementId x) => x.IntegerValue == (int)bic);
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Finds the element that appears only while the crop box is shown. It records the ids seen
		/// with the crop box hidden, shows the crop box, collects again without those ids and
		/// returns the first element left. Each regeneration makes the collectors see the new
		/// visibility. The original CropBoxVisible value is put back at the end, and the whole
		/// sequence needs a transaction.
		/// </summary>
		public static Element GetViewer(View view)
		{
			try
			{
				bool cropBoxVisible = view.CropBoxVisible;
				view.CropBoxVisible = false;
				DocumentRefreshUtils.RegenerateDocument(view.Document);
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(view.Document, view.Id);
				ICollection<ElementId> collection = filteredElementCollector.ToElementIds();
				view.CropBoxVisible = true;
				DocumentRefreshUtils.RegenerateDocument(view.Document);
				filteredElementCollector = new FilteredElementCollector(view.Document, view.Id);
				filteredElementCollector.Excluding(collection);
				Element result = filteredElementCollector.FirstElement();
				view.CropBoxVisible = cropBoxVisible;
				DocumentRefreshUtils.RegenerateDocument(view.Document);
				return result;
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Keeps Legend views from the list returned by CollectorUtils.GetElementsOfCategoryClass;
		/// an empty or null result gives an empty list.
		/// </summary>
		public static List<Element> GetLegendViews(Document doc)
		{
			List<Element> elementsOfCategoryClass = CollectorUtils.GetElementsOfCategoryClass(doc, typeof(View));
			if (!CollectionUtils.IsNullOrEmptyIList(elementsOfCategoryClass))
			{
				return elementsOfCategoryClass.FindAll((Element x) => (x as View).ViewType == ViewType.Legend);
			}
			return new List<Element>();
		}

		/// <summary>
		/// Only Detail and EngineeringPlan views are checked. A view counts as a callout when its
		/// parameters include VIEWER_AS_CALLOUT.
		/// </summary>
		public static bool IsViewCallout(View view)
		{
			if (view.ViewType == ViewType.Detail || view.ViewType == ViewType.EngineeringPlan)
			{
				List<Parameter> elementParameters = ParameterUtilsAc.GetElementParameters(view, new ForgeTypeId());
				if (elementParameters.Any((Parameter x) => x.Definition is InternalDefinition && (x.Definition as InternalDefinition).BuiltInParameter == BuiltInParameter.VIEWER_AS_CALLOUT))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This is a lazy iterator, so the collector runs and sorts only when the caller enumerates
		/// the result. Views are ordered by the key, Title by default, and only those whose title
		/// contains a colon and whose type is in AllowedViewTypes are returned. Titleblock revision
		/// schedules are skipped.
		/// </summary>
		public static IEnumerable<View> GetViewsForSmartViewsCropSettings(Document document, Func<Element, string> orderKeySelector = null)
		{
			FilteredElementCollector viewCollector = new FilteredElementCollector(document);
			viewCollector.OfClass(typeof(View));
			if (orderKeySelector == null)
			{
				// A custom key selector receives every collected View, so it must handle any view
				// type.
				orderKeySelector = (Element x) => (x as View).Title;
			}
			IEnumerable<Element> enumerable = from x in viewCollector
			orderby orderKeySelector(x)
			select x;
			foreach (Element element in enumerable)
			{
				View view = (View)element;
				if (view.Title.Contains(":"))
				{
					if (ViewUtils.AllowedViewTypes().Any((ViewType x) => x == view.ViewType))
					{
						ViewSchedule vsch = view as ViewSchedule;
						if (vsch != null && vsch.IsTitleblockRevisionSchedule)
						{
							continue;
						}
						yield return view;
					}
				}
			}
		}

		/// <summary>
		/// Builds a new list on each call with the eight view types that
		/// GetViewsForSmartViewsCropSettings accepts.
		/// </summary>
		private static List<ViewType> AllowedViewTypes()
		{
			return new List<ViewType>
			{
				ViewType.EngineeringPlan,
				ViewType.FloorPlan,
				ViewType.CeilingPlan,
				ViewType.Detail,
				ViewType.ThreeD,
				ViewType.Elevation,
				ViewType.Section,
				ViewType.DraftingView
			};
		}
	}
}
