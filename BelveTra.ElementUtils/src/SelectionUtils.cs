/*
 * Wraps the Revit UI selection in three kinds of helpers. Readers turn the current selection into
 * element lists filtered by category, selection filter or runtime type. Writers replace or extend
 * the selection with elements gathered from ids, unique ids, collectors or categories. Prompts ask
 * the user to pick elements, references, points or faces. Nearly every reader goes through
 * GetSelectionElements, and most writers end in Selection.SetElementIds, which replaces the whole
 * selection. Most methods swallow exceptions and answer with null, an empty list or false instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Static class with no fields, so calls can be made in any order. Each writer changes the
    /// Revit selection that later readers see, though.
    /// </summary>
    public static class SelectionUtils
    {
        /// <summary>
        /// Base reader for most methods below. It resolves each selected id through
        /// CollectorUtils.GetElement and keeps an element only when the element, its id, its
        /// category and the category id are all present and valid. Callers can therefore read
        /// el.Category without a null check. An element that throws while resolving is skipped on
        /// its own, and the result is never null.
        /// </summary>
        public static List<Element> GetSelectionElements(this UIDocument uiDocument)
        {
            var selectionElementsSet = new List<Element>();
            try
            {
                var ids = uiDocument.Selection.GetElementIds();
                if (!CollectionUtils.IsNullOrEmpty(ids))
                {

                    foreach (ElementId id in ids)
                    {
                        if (id != ElementId.InvalidElementId)
                        {
                            try
                            {
                                var el = CollectorUtils.GetElement(uiDocument, id);
                                // Elements without a category are dropped here because every
                                // category-id comparison later in this class dereferences
                                // Category.Id directly.
                                if (
          el != null
&&
el.Id != ElementId.InvalidElementId
&&
el.Category != null
 &&
el.Category.Id != ElementId.InvalidElementId
)
                                {
                                 selectionElementsSet.Add(el);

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
                // A failure outside the per-element try, for example a null uiDocument throwing on
                // .Selection, discards whatever was gathered so far. The caller then gets an empty
                // list.
                selectionElementsSet = new List<Element>();
            }


            return selectionElementsSet;
        }

        /// <summary>
        /// Unlike GetSelectionElements, this returns the element for the first id exactly as
        /// CollectorUtils.GetElement resolves it. It applies no category or validity check and has
        /// no exception handling. It returns null when uiDocument is null or nothing is selected.
        /// "First" means first in whatever order the id collection enumerates.
        /// </summary>
        public static Element GetElementSelectedFirst(UIDocument uiDocument)
        {
            if (uiDocument != null)
            {
                var elementIds = uiDocument.Selection.GetElementIds();
                if (!CollectionUtils.IsNullOrEmpty(elementIds))
                {
                    return CollectorUtils.GetElement(uiDocument, elementIds.ElementAt(0));
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the same result as GetSelectionElements, which already catches its own failures.
        /// The extra try only means the empty list created here is returned if that call ever
        /// threw.
        /// </summary>
        public static List<Element> GetElementsFromSelection(this UIDocument activeUiDocument)
        {
            var selectionSetElements = new List<Element>();
            try
            {
                selectionSetElements = GetSelectionElements(activeUiDocument);

            }
            catch
            {

            }

            return selectionSetElements;
        }

        /// <summary>
        /// Keeps the selected elements whose category integer id is in catIds, removing the others
        /// in place from the list GetSelectionElements built. For example, catIds holding
        /// (int)BuiltInCategory.OST_Walls with two walls and a door selected returns the two walls.
        /// </summary>
        public static List<Element> GetElementsFromSelection(this UIDocument activeUiDocument, ICollection<int> catIds)
        {
            var selectionSetElements = GetSelectionElements(activeUiDocument);

            if (!CollectionUtils.IsNullOrEmptyIList(selectionSetElements))
            {
                try
                {
                    // x.Category cannot be null here because GetSelectionElements only keeps
                    // elements with a category.
                    selectionSetElements.RemoveAll(x => !catIds.Contains(x.Category.Id.IntegerValue));

                }
                catch
                {
                }
            }


            return selectionSetElements;
        }
        /// <summary>
        /// Selected elements of the allowed categories. The selection holds elements of the
        /// document itself only, so with useLinked no linked element can come from it either.
        /// </summary>
        public static List<Element> GetElementsFromSelection(this UIDocument activeUiDocument, bool useLinked, ICollection<int> allowedBuiltInCategories) =>
            GetElementsFromSelection(activeUiDocument, allowedBuiltInCategories);

        /// <summary>
        /// Keeps the selected elements that the filter's AllowElement accepts. This lets a
        /// preselection be judged by the same filter later handed to PickObject, as
        /// GetSelectedElementsOrPrompt does.
        /// </summary>
        public static List<Element> GetElementsFromSelection(this UIDocument activeUiDocument, ISelectionFilter filter)
        {
            var selectionSetElements = GetSelectionElements(activeUiDocument);
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(selectionSetElements))
                {
                    selectionSetElements.RemoveAll(x => !filter.AllowElement(x));
                }
            }
            catch
            {

            }

            return selectionSetElements;
        }

        /// <summary>
        /// Applies two tests in order: the category integer id must be in catIds, and the element
        /// must be a FamilyInstance. Anything else is dropped, including elements of a listed
        /// category that are not family instances. There is no exception handling here, so a null
        /// catIds throws to the caller as soon as one element is selected.
        /// </summary>
        public static List<FamilyInstance> GetFamilyInstancesFromSelection(UIDocument activeUiDocument, ICollection<int> catIds)
        {
            var selectionInstances = new List<FamilyInstance>();
            var selectionSetElements = GetSelectionElements(activeUiDocument);

            if (!CollectionUtils.IsNullOrEmptyIList(selectionSetElements))
            {
                foreach (Element element in selectionSetElements)
                {
                    if (element != null && element.Category != null && catIds.Contains(element.Category.Id.IntegerValue))
                    {
                        if (element is FamilyInstance)
                        {
                            selectionInstances.Add(element as FamilyInstance);
                        }
                    }
                }
            }

            return selectionInstances;
        }

        /// <summary>
        /// Works like the category overload, but the test is the filter's AllowElement. Unlike that
        /// overload, a throw from the filter is swallowed and the instances collected up to that
        /// point are returned.
        /// </summary>
        public static List<FamilyInstance> GetFamilyInstancesFromSelection(UIDocument activeUiDocument, ISelectionFilter filter)
        {
            var selectionInstances = new List<FamilyInstance>();

            try
            {
                var selectionSetElements = GetSelectionElements(activeUiDocument);

                if (!CollectionUtils.IsNullOrEmptyIList(selectionSetElements))
                {
                    foreach (Element element in selectionSetElements)
                    {
                        if (element != null && element.Category != null && filter.AllowElement(element))
                        {
                            if (element is FamilyInstance)
                            {
                                selectionInstances.Add(element as FamilyInstance);
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return selectionInstances;
        }

        /// <summary>
        /// Shortcut through the active document of uiApp.
        /// </summary>
        public static bool IsMultipleCategoriesSelected(UIApplication uiApp)
        {
            return IsMultipleCategoriesSelected(uiApp.ActiveUIDocument);
        }

        /// <summary>
        /// Returns false when no element survives GetSelectionElements.
        /// </summary>
        public static bool IsMultipleCategoriesSelected(UIDocument activeUiDocument)
        {
            var selElementSet = GetSelectionElements(activeUiDocument);
            if (!CollectionUtils.IsNullOrEmptyIList(selElementSet))
            {
                return IsMultipleCategoriesSelected(selElementSet);
            }
            return false;
        }

        /// <summary>
        /// Compares every element's category id with the first category found and returns true at
        /// the first mismatch. Null elements and elements without a category are ignored. Example:
        /// wall, wall, door returns true on reaching the door, while a single element or an empty
        /// list returns false.
        /// </summary>
        public static bool IsMultipleCategoriesSelected(List<Element> selElementSet)
        {
            Autodesk.Revit.DB.Category firstCategory = null;

            if (!CollectionUtils.IsNullOrEmptyIList(selElementSet))
            {
                foreach (Element el in selElementSet)
                {
                    if (el != null)
                    {
                        if (el.Category != null)
                        {
                            if (firstCategory == null)
                            {
                                firstCategory = el.Category;
                            }
                            else
                            {
                                if (firstCategory.Id != el.Category.Id)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Elements that DocumentUtils.IsElementLinked reports as linked are left out, and an
        /// element that throws during that check is skipped on its own. Whatever clearSelection
        /// says, a non-empty elementSet replaces the selection, because SetElementIds receives only
        /// the new ids. With clearSelection false and an empty or null set, the old selection
        /// stays.
        /// </summary>
        public static void SelectElements(UIDocument uiDocument, ElementSet elementSet, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(uiDocument);
                }

                if (elementSet != null && elementSet.Size > 0)
                {
                    var idsList = new List<ElementId>();
                    foreach (Element elemment in elementSet)
                    {
                        try
                        {
                            if (elemment != null)
                            {
                                if (!DocumentUtils.IsElementLinked(elemment, uiDocument.Document))
                                {
                                    idsList.Add(elemment.Id);

                                }
                            }
                        }
                        catch
                        {

                        }

                    }

                    // The collected ids replace the selection in one call, and skipped elements
                    // are simply absent from it.
                    uiDocument.Selection.SetElementIds(idsList);

                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Selects every non-type element of cat in the whole document, not just the active view.
        /// The collector overload it calls merges with the current selection, so
        /// clearPreviuosSelection alone decides whether earlier picks remain. A null cat throws to
        /// the caller.
        /// </summary>
        public static void SelectElementsByCategory(UIDocument uiDocument, Category cat, bool clearPreviuosSelection = true)
        {
            if (clearPreviuosSelection)
            {
                ClearSelection(uiDocument);
            }

            var fec = new FilteredElementCollector(uiDocument.Document);
            fec.OfCategoryId(cat.Id).WhereElementIsNotElementType();
            SelectElements(uiDocument, fec);
        }

        /// <summary>
        /// Selects one element. When uiDocument is null, element is null or the element is linked,
        /// nothing is selected, and with clearSelection the selection is cleared (except for a null
        /// uiDocument). With clearSelection false the List&lt;ElementId&gt; overload still replaces
        /// the selection, so a valid element ends up selected alone either way.
        /// </summary>
        public static void SelectElement(UIDocument uiDocument, Element element, bool clearSelection = true)
        {
            try
            {
                if (uiDocument != null && element != null && !DocumentUtils.IsElementLinked(element, uiDocument.Document))
                {
                    SelectElements(uiDocument, new List<ElementId> { element.Id }, clearSelection);
                }
                else if (clearSelection && uiDocument != null)
                {
                    ClearSelection(uiDocument);
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Passes the ids to SetElementIds unchanged, without resolving them or checking for links.
        /// The list therefore replaces the selection whatever clearSelection says. The flag only
        /// matters for a null or empty list: true clears the selection, false leaves it as it was.
        /// </summary>
        public static void SelectElements(this UIDocument uiDocument, List<ElementId> elementIds, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(uiDocument);
                }
                if (uiDocument != null && !CollectionUtils.IsNullOrEmptyIList(elementIds))
                {


                    uiDocument.Selection.SetElementIds(elementIds);

                }

            }
            catch
            {

            }

        }

        /// <summary>
        /// Resolves each unique-id string through CollectorUtils.GetElement and skips strings that
        /// throw or resolve to nothing. If no string resolves, the selection is left as the
        /// optional clear left it.
        /// </summary>
        public static void SelectElements(UIDocument uiDocument, List<string> uids, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(uiDocument);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(uids))
                {
                    var idsList = new List<ElementId>();
                    foreach (var uid in uids)
                    {
                        try
                        {
                            var element = CollectorUtils.GetElement(uiDocument.Document, uid);
                            if (element != null && element.Id != ElementId.InvalidElementId)
                            {

                                idsList.Add(element.Id);

                            }
                        }
                        catch { }
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(idsList))
                    {
                        // Passes false because any clearing already happened above; the ids still
                        // replace the selection in the List<ElementId> overload.
                        SelectElements(uiDocument, idsList, false);
                    }
                }


            }
            catch
            {

            }

        }
        /// <summary>
        /// Follows the same flow as the unique-id overload, keyed by integer element ids. Example:
        /// ids 101 and 999, where only 101 resolves, leave element 101 selected.
        /// </summary>
        public static void SelectElements(UIDocument uiDocument, List<int> ids, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(uiDocument);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(ids))
                {
                    var idsList = new List<ElementId>();
                    foreach (var id in ids)
                    {
                        try
                        {
                            var element = CollectorUtils.GetElement(uiDocument.Document, id);
                            if (element != null && element.Id != ElementId.InvalidElementId)
                            {

                                idsList.Add(element.Id);

                            }

                        }
                        catch { }
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(idsList))
                    {
                        SelectElements(uiDocument, idsList, false);
                    }
                }


            }
            catch
            {

            }

        }


        /// <summary>
        /// Takes the ids straight from the BeamSystem objects without looking them up again or
        /// checking for links. Null systems and invalid ids are skipped.
        /// </summary>
        public static void SelectElements(UIDocument uiDocument, List<BeamSystem> beamSystems, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(uiDocument);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(beamSystems))
                {
                    var idsList = new List<ElementId>();
                    foreach (var bs in beamSystems)
                    {
                        try
                        {
                            if (bs != null && bs.Id != ElementId.InvalidElementId)
                            {

                                idsList.Add(bs.Id);

                            }

                        }
                        catch { }
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(idsList))
                    {
                        SelectElements(uiDocument, idsList, false);
                    }
                }


            }
            catch
            {

            }

        }

        /// <summary>
        /// Does nothing when either argument is null.
        /// </summary>
        public static void SelectElements(UIDocument uiDocument, FilteredElementCollector fc)
        {
            try
            {
                if (uiDocument != null && fc != null)
                {
                    // fc.ToList() has the static type List<Element>, so this binds to the
                    // List<Element> overload, which appends the already selected ids when
                    // clearSelection is false.
                    SelectElements(uiDocument, fc.ToList(), false);

                }

            }
            catch (Exception)
            {

            }
        }

        public static void SelectElements(UIDocument doc, IList<Element> elements, bool clearSelection = true)
        {
            try
            {
                // ToList yields a List<Element>, which binds to the overload below rather than
                // recursing here. A null elements throws before any clearing, so the selection is
                // left unchanged.
                SelectElements(doc, elements.ToList(), clearSelection);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The only writer that merges by itself: with clearSelection false it appends the ids
        /// already selected to the new ones before calling SetElementIds. Elements that are null,
        /// have an invalid id, are reported linked, or throw during those checks are left out. With
        /// clearSelection true and nothing surviving, the selection ends up empty.
        /// </summary>
        public static void SelectElements(this UIDocument doc, List<Element> elements, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(doc);
                }

                var idsList = new List<ElementId>();
                foreach (var element in elements)
                {
                    try
                    {
                        if (element != null && element.Id != ElementId.InvalidElementId && !DocumentUtils.IsElementLinked(element, doc.Document))
                        {
                            idsList.Add(element.Id);
                        }

                    }
                    catch
                    {

                    }
                }

                // This branch can only see the old selection when the clear above was skipped.
                // Example: two walls selected and a call with one door and false gives the door
                // plus both walls.
                if (!clearSelection)
                {
                    var selectedIds = doc.Selection.GetElementIds();
                    if (selectedIds != null && selectedIds.Count > 0)
                    {
                        idsList.AddRange(selectedIds);
                    }
                }


                doc.Selection.SetElementIds(idsList);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This overload never merges. When some ids remain they replace the selection; when none
        /// remain, the selection stays as the optional clear left it.
        /// </summary>
        public static void SelectElements(UIDocument doc, IList<FamilyInstance> elements, bool clearSelection = true)
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(doc);
                }

                var idsList = new List<ElementId>();
                foreach (var element in elements)
                {
                    try
                    {
                        if (element != null && !DocumentUtils.IsElementLinked(element, doc.Document))
                        {
                            idsList.Add(element.Id);
                        }

                    }
                    catch
                    {

                    }
                }

                if (!CollectionUtils.IsNullOrEmptyIList(idsList))
                {
                    doc.Selection.SetElementIds(idsList);

                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gathers the ids of every element that CollectorUtils.GetElementsOfCategory returns for
        /// each category, then selects them all at once. A category whose lookup throws is skipped
        /// without stopping the others.
        /// </summary>
        public static void SelectElementsInDocument(UIDocument uIDocument, List<Category> categories, bool initSelection)
        {
            try
            {
                if (initSelection)
                {
                    ClearSelection(uIDocument);
                }

                var allIds = new List<ElementId>();
                foreach (var category in categories)
                {
                    try
                    {
                        var elementsInCurrentTab = CollectorUtils.GetElementsOfCategory(uIDocument.Document, category);
                        foreach (var e in elementsInCurrentTab)
                        {
                            try
                            {
                                allIds.Add(e.Id);
                            }
                            catch
                            {

                            }

                        }
                    }
                    catch
                    {
                    }
                }

                if (!CollectionUtils.IsNullOrEmptyIList(allIds))
                {
                    // With initSelection false and nothing found this is skipped and the previous
                    // selection stays; otherwise the gathered ids replace it.
                    uIDocument.Selection.SetElementIds(allIds);

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like the Category overload, with each category given as a BuiltInCategory.
        /// </summary>
        public static void SelectElementsInDocument(UIDocument uIDocument, List<BuiltInCategory> categories, bool initSelection)
        {
            try
            {
                if (initSelection)
                {
                    ClearSelection(uIDocument);
                }

                var allIds = new List<ElementId>();
                foreach (var category in categories)
                {
                    try
                    {
                        var elementsInCurrentTab = CollectorUtils.GetElementsOfCategory(uIDocument.Document, category);
                        foreach (var e in elementsInCurrentTab)
                        {
                            try
                            {
                                allIds.Add(e.Id);
                            }
                            catch
                            {

                            }

                        }
                    }
                    catch
                    {
                    }
                }

                if (!CollectionUtils.IsNullOrEmptyIList(allIds))
                {
                    uIDocument.Selection.SetElementIds(allIds);

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// clearSelection defaults to false here, unlike most overloads, but any non-empty result
        /// replaces the selection anyway. There is no per-item try, so a link check that throws
        /// ends the whole call with nothing set.
        /// </summary>
        public static void SelectElementsInDocument<T>(UIDocument uidocument, List<T> elements, bool clearSelection = false) where T : Element
        {
            try
            {
                if (clearSelection)
                {
                    ClearSelection(uidocument);
                }
                var idsList = new List<ElementId>();
                foreach (var element in elements)
                {
                    if (element != null && !DocumentUtils.IsElementLinked(element, uidocument.Document))
                    {
                        idsList.Add(element.Id);
                    }
                }


                if (!CollectionUtils.IsNullOrEmptyIList(idsList))
                {
                    uidocument.Selection.SetElementIds(idsList);
                }

            }
            catch
            {
            }

        }


        /// <summary>
        /// A List&lt;FamilyInstance&gt; argument binds here rather than to the generic overload,
        /// because C# prefers the non-generic match. This version always clears first, and an item
        /// that throws is skipped on its own.
        /// </summary>
        public static void SelectElementsInDocument(UIDocument uidocument, List<FamilyInstance> elements)
        {
            try
            {
                ClearSelection(uidocument);
                var idsList = new List<ElementId>();
                foreach (var element in elements)
                {
                    try
                    {
                        if (element != null && !DocumentUtils.IsElementLinked(element, uidocument.Document))
                        {

                            idsList.Add(element.Id);
                        }

                    }
                    catch { }
                }


                if (!CollectionUtils.IsNullOrEmptyIList(idsList))
                {
                    uidocument.Selection.SetElementIds(idsList);
                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// Clears by setting an empty id list. A null uiDocument does nothing and exceptions are
        /// swallowed, so callers such as SelectElements(List&lt;ElementId&gt;) can call it before
        /// their own null checks.
        /// </summary>
        public static void ClearSelection(this UIDocument uiDocument)
        {
            try
            {
                if (uiDocument != null)
                {
                    uiDocument.Selection.SetElementIds(new List<ElementId>());
                }

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Same as the UIDocument form, for a Selection already at hand.
        /// </summary>
        public static void ClearSelection(Selection selection)
        {
            try
            {
                if (selection != null)
                {
                    selection.SetElementIds(new List<ElementId>());
                }

            }
            catch (Exception)
            {

            }

        }


        /// <summary>
        /// Runs one interactive element pick and makes the picked element the only selected one.
        /// Returns true only when an element was picked and resolved. Esc makes PickObject throw
        /// OperationCanceledException, which lands in the catch and returns false. A null uidoc
        /// throws before the try.
        /// </summary>
        public static bool PickOne(UIDocument uidoc)
        {
            var sel = uidoc.Selection;
            try
            {
                var reference = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element);
                if (reference != null)
                {
                    var element = uidoc.Document.GetElement(reference);
                    if (element != null)
                    {
                        uidoc.Selection.SetElementIds(new List<ElementId> { element.Id });

                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Same as the overload above, showing statusPrompt while picking.
        /// </summary>
        public static bool PickOne(UIDocument uidoc, string statusPrompt)
        {
            var sel = uidoc.Selection;
            try
            {
                var reference = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, statusPrompt);
                if (reference != null)
                {
                    var element = uidoc.Document.GetElement(reference);
                    if (element != null)
                    {
                        uidoc.Selection.SetElementIds(new List<ElementId> { element.Id });

                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Chooses between the two overloads by whether statusPrompt has visible text, so a null,
        /// empty or whitespace prompt picks without status text. Returns false for a null uidoc,
        /// after the optional clear.
        /// </summary>
        public static bool PickOne(UIDocument uidoc, string statusPrompt, bool clearSelection)
        {
            try
            {
                if (uidoc != null)
                {
                    if (clearSelection)
                    {
                        ClearSelection(uidoc);
                    }

                    if (string.IsNullOrWhiteSpace(statusPrompt))
                    {
                        return PickOne(uidoc);
                    }
                    else
                    {
                        return PickOne(uidoc, statusPrompt);
                    }
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Lets the user drag a rectangle and adds what it catches to the current selection.
        /// Returns false when the rectangle catches nothing, or when the user cancels and the
        /// exception is swallowed.
        /// </summary>
        public static bool WindowSelect(UIDocument uidoc, string prompt)
        {
            try
            {
                Selection sel = uidoc.Selection;
                IList<Element> elementsPicked = sel.PickElementsByRectangle(prompt);
                if (elementsPicked.Count == 0)
                {
                    return false;
                }

                if (elementsPicked.Count > 0)
                {
                    // elementsPicked is typed IList<Element>, so this binds to the IList<Element>
                    // overload, which forwards to the merging List<Element> one with false.
                    SelectElements(uidoc, elementsPicked, false);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// Single pick with no filter and no clearing. Cancel and any other failure both come back
        /// as null, so callers cannot tell them apart.
        /// </summary>
        public static Element PromptUserToSelectInModel(UIDocument uiDoc, ObjectType objectType, string statusPrompt)
        {
            try
            {
                var reference = uiDoc.Selection.PickObject(objectType, statusPrompt);

                if (reference != null)
                {
                    return uiDoc.Document.GetElement(reference);
                }

            }
            catch (Exception)
            {

            }

            return null;
        }
        /// <summary>
        /// Null when nothing is picked; without allowCancel a pick the user cancels is passed on
        /// as the host's cancel exception.
        /// </summary>
        public static Element PromptUserToSelectInModel(this UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, bool clearBeforeSelection = true, bool allowCancel = true)
        {
            try
            {
                if (clearBeforeSelection)
                {
                    ClearSelection(uiDoc);
                }
                var reference = uiDoc.Selection.PickObject(objectType, selectionFilter, statusPrompt);

                if (reference != null)
                {
                    return uiDoc.Document.GetElement(reference);
                }

            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) when (!allowCancel)
            {
                // The filter on this clause lets only a cancel escape. Every other exception, and
                // a cancel while allowCancel is true, falls to the general catch and yields null.
                throw;
            }
            catch (Exception)
            {

            }

            return null;
        }


        /// <summary>
        /// Resolves the references from one PickObjects session to elements and drops references
        /// that resolve to nothing. A cancelled or failed pick gives an empty list, not null.
        /// </summary>
        public static List<Element> PromptUserToSelectInModelMulti(UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var elements = new List<Element>();
            try
            {
                var references = PromptUserToSelectInModelReferenceMulti(uiDoc, objectType, selectionFilter, statusPrompt);
                if (references == null)
                {
                    return elements;
                }

                foreach (var reference in references)
                {

                    if (reference != null)
                    {
                        var element = uiDoc.Document.GetElement(reference);
                        if (element != null)
                        {
                            elements.Add(element);
                        }

                    }
                }


            }
            catch (Exception)
            {

            }

            return elements;
        }
        /// <summary>
        /// Clears the selection first, then returns null rather than an empty list on cancel or
        /// failure, because references is only assigned once PickObjects returns.
        /// </summary>
        public static List<Reference> PromptUserToSelectInModelReferenceMulti(UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            List<Reference> references = null;
            try
            {
                ClearSelection(uiDoc);
                // ToList copies the IList that PickObjects returns. A cancel throws before the
                // assignment.
                references = uiDoc.Selection.PickObjects(objectType, selectionFilter, statusPrompt).ToList();


            }
            catch (Exception)
            {

            }

            return references;
        }

        /// <summary>
        /// Repeats single picks until PickObject throws (Esc or any failure) or elementsCount
        /// distinct elements are collected. Elements already in the list are not added again. With
        /// addDistinctElementsFilter they are also refused during the pick itself. Whatever was
        /// collected before the loop ends is returned, so cancelling keeps earlier picks.
        /// </summary>
        public static List<Element> PromptUserToSelectInModelMultiEscape(this UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, bool highlightLastElement = false, int elementsCount = 0, bool addDistinctElementsFilter = false)
        {
            var elements = new List<Element>();
            try
            {
                ClearSelection(uiDoc);

                while (true)
                {
                    try
                    {
                        var filterInner = selectionFilter;

                        if (addDistinctElementsFilter)
                        {
                            // A new filter is built on every pass so it is given the unique ids
                            // picked so far, together with the caller's filter, which may be null.
                            filterInner = new SelectionFilter.DistinctElementFiler(elements?.Select(x => x.UniqueId).ToList(), selectionFilter);
                        }

                        Reference reference = null;

                        // filterInner is non-null whenever addDistinctElementsFilter is set, so
                        // the unfiltered PickObject runs only when no filter is involved at all.
                        if (filterInner != null)
                        {
                            reference = uiDoc.Selection.PickObject(objectType, filterInner, statusPrompt);
                        }
                        else
                        {
                            reference = uiDoc.Selection.PickObject(objectType, statusPrompt);
                        }
                        var selectedElement = uiDoc.Document.GetElement(reference);

                        // Duplicates are compared by ElementId. A repeated click still reaches the
                        // highlight step but does not count toward elementsCount. Example: with
                        // elementsCount 2, clicks on A, A, B stop after B with [A, B].
                        if (!elements.Any(x => x.Id == selectedElement.Id))
                        {
                            elements.Add(selectedElement);

                            // An elementsCount of 0 or less means no limit, and the loop then ends
                            // only through the catch.
                            if (elementsCount > 0 && elements.Count == elementsCount)
                            {
                                break;
                            }
                        }

                        // The highlight makes only the last picked element selected. A break on
                        // reaching elementsCount leaves the loop before this step and also skips
                        // the clearing in the catch, so the element highlighted before it stays
                        // selected.
                        if (highlightLastElement)
                        {
                            uiDoc.Selection.SetElementIds(new List<ElementId> { selectedElement.Id });
                        }

                    }
                    catch (Exception)
                    {
                        if (highlightLastElement)
                        {
                            ClearSelection(uiDoc);
                        }

                        break;
                    }
                }


            }
            catch (Exception)
            {
            }

            return elements;
        }
        /// <summary>
        /// Reference counterpart of the escape loop, with no count limit and no highlighting. Picks
        /// repeat until PickObject throws, and the references collected so far are returned.
        /// </summary>
        public static List<Reference> PromptUserToSelectInModelReferenceMultiEscape(UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var references = new List<Reference>();
            try
            {
                ClearSelection(uiDoc);

                while (true)
                {
                    try
                    {
                        Reference selectedReference = null;

                        if (selectionFilter != null)
                        {
                            selectedReference = uiDoc.Selection.PickObject(objectType, selectionFilter, statusPrompt);
                        }
                        else
                        {
                            selectedReference = uiDoc.Selection.PickObject(objectType, statusPrompt);
                        }

                        // Matching by ElementId drops a second reference into an element already
                        // picked, even when it points at another face or edge of it.
                        if (!references.Any(k => k.ElementId == selectedReference.ElementId))
                        {
                            references.Add(selectedReference);
                        }

                    }
                    catch (Exception)
                    {
                        break;
                    }
                }


            }
            catch (Exception)
            {
            }

            return references;
        }


        /// <summary>
        /// Unfiltered shortcut that leaves the other options at their defaults: no highlight, no
        /// limit and no distinct filter.
        /// </summary>
        public static List<Element> PromptUserToSelectInModelMultiEscape(UIDocument uiDoc, ObjectType objectType, string statusPrompt)
        {
            return PromptUserToSelectInModelMultiEscape(uiDoc, objectType, null, statusPrompt);
        }

        /// <summary>
        /// Clears first and accepts a null selectionFilter. canceled is set to true only on a user
        /// cancel and is never reset, so callers pass it in as false. Other failures return null
        /// with canceled unchanged.
        /// </summary>
        public static Element PromptUserToSelectInModel(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, ref bool canceled)
        {
            try
            {
                ClearSelection(uiApp.ActiveUIDocument);
                Reference reference = null;
                if (selectionFilter != null)
                {
                    reference = uiApp.ActiveUIDocument.Selection.PickObject(objectType, selectionFilter, statusPrompt);

                }
                else
                {
                    reference = uiApp.ActiveUIDocument.Selection.PickObject(objectType, statusPrompt);
                }

                if (reference != null)
                {
                    return uiApp.ActiveUIDocument.Document.GetElement(reference);
                }

            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                canceled = true;
                return null;
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// An extension method, unlike the ref overload, so uiApp.PromptUserToSelectInModel(...)
        /// without a ref argument binds here. Cancel and every other failure give null.
        /// </summary>
        public static Element PromptUserToSelectInModel(this UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, bool clearBeforeSelection = true)
        {
            try
            {
                if (clearBeforeSelection)
                {
                    ClearSelection(uiApp.ActiveUIDocument);
                }

                var reference = uiApp.ActiveUIDocument.Selection.PickObject(objectType, selectionFilter, statusPrompt);

                if (reference != null)
                {
                    return uiApp.ActiveUIDocument.Document.GetElement(reference);
                }

            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Also reports Reference.GlobalPoint, the model point where the pick landed. pickedPoint
        /// stays null on cancel or failure, so check it together with the returned element.
        /// </summary>
        public static Element PromptUserToSelectInModel(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, out XYZ pickedPoint, bool clearBeforeSelection = true)
        {
            pickedPoint = null;
            try
            {
                if (clearBeforeSelection)
                {
                    ClearSelection(uiApp.ActiveUIDocument);
                }
                var reference = uiApp.ActiveUIDocument.Selection.PickObject(objectType, selectionFilter, statusPrompt);

                if (reference != null)
                {
                    pickedPoint = reference.GlobalPoint;
                    return uiApp.ActiveUIDocument.Document.GetElement(reference);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// UIDocument twin of the overload above.
        /// </summary>
        public static Element PromptUserToSelectInModel(UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, out XYZ pickedPoint, bool clearBeforeSelection = true)
        {
            pickedPoint = null;
            try
            {
                if (clearBeforeSelection)
                {
                    ClearSelection(uiDoc);
                }
                var reference = uiDoc.Selection.PickObject(objectType, selectionFilter, statusPrompt);

                if (reference != null)
                {
                    pickedPoint = reference.GlobalPoint;
                    return uiDoc.Document.GetElement(reference);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Unfiltered pick in the active document, clearing the selection first. All failures
        /// return null.
        /// </summary>
        public static Element PromptUserToSelectInModel(UIApplication uiApp, ObjectType objectType, string statusPrompt)
        {
            try
            {
                ClearSelection(uiApp.ActiveUIDocument);
                var reference = uiApp.ActiveUIDocument.Selection.PickObject(objectType, statusPrompt);

                if (reference != null)
                {
                    return uiApp.ActiveUIDocument.Document.GetElement(reference);
                }
   
            }
            catch (Exception)
            {

            }
            
            return null;

        }
        /// <summary>
        /// Returns the raw Reference without clearing the selection or resolving an element. Null
        /// on cancel or failure.
        /// </summary>
        public static Reference PromptUserToSelectInModelReference(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            try
            {
                return uiApp.ActiveUIDocument.Selection.PickObject(objectType, selectionFilter, statusPrompt);
            }
            catch (Exception)
            {

            }

            return null;
        }
        /// <summary>
        /// Discards the cancel flag, so a cancel and a failure both read as null.
        /// </summary>
        public static Reference PromptUserToSelectInModelReference(UIDocument uiDoc, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            bool canceled = false;
            return PromptUserToSelectInModelReference(uiDoc, objectType, selectionFilter, statusPrompt, ref canceled);
        }

        /// <summary>
        /// Forwards to the UIDocument overload using the active document.
        /// </summary>
        public static Reference PromptUserToSelectInModelReference(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, ref bool canceled)
        {
            var uiDoc = uiApp.ActiveUIDocument;
            return PromptUserToSelectInModelReference(uiDoc, objectType, selectionFilter, statusPrompt, ref canceled);
        }

        /// <summary>
        /// Wraps the Document in a new UIDocument so the pick runs through its Selection, then
        /// forwards to the UIDocument overload.
        /// </summary>
        public static Reference PromptUserToSelectInModelReference(Document document, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, ref bool canceled)
        {
            var uiDoc = new UIDocument(document);
            return PromptUserToSelectInModelReference(uiDoc, objectType, selectionFilter, statusPrompt, ref canceled);
        }

        /// <summary>
        /// Core of the reference overloads. It neither clears the selection nor resolves elements,
        /// and it sets canceled only on OperationCanceledException, never resetting it.
        /// </summary>
        public static Reference PromptUserToSelectInModelReference(UIDocument uiDocument, ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, ref bool canceled)
        {
            try
            {
                return uiDocument.Selection.PickObject(objectType, selectionFilter, statusPrompt);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                canceled = true;
                return null;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Keeps prompting until the picked element has builtInParameter as a string parameter
        /// whose value equals valueForCheck, ignoring case. For a FamilyInstance its Symbol is
        /// checked too. Elements failing the check are re-prompted without notice. The method
        /// returns null only when PickObject returns null or throws, Esc included. A null
        /// valueForCheck throws at the first string compared and also returns null.
        /// </summary>
        public static Element PromptUserToSelectInModelWithParameterCheck(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter
            , string statusPrompt, BuiltInParameter builtInParameter, string valueForCheck)
        {
            try
            {
                while (true)
                {
                    // Esc makes PickObject throw, which is the usual way out of this loop; the
                    // null check only covers a null return.
                    var reference = uiApp.ActiveUIDocument.Selection.PickObject(objectType, selectionFilter, statusPrompt);
                    if (reference == null)
                    {
                        break;
                    }
                    var selectedElement = uiApp.ActiveUIDocument.Document.GetElement(reference);

                    if (selectedElement != null)
                    {
                        var p = ParameterUtilsAc.GetParameter(selectedElement, builtInParameter);
                        // Both sides are lower-cased before Equals. Example: a value of "DOOR"
                        // matches "Door", while a non-string or missing parameter falls through to
                        // the type check.
                        if (p != null && p.StorageType == StorageType.String && p.AsString()?.ToLower().Equals(valueForCheck.ToLower()) == true)
                        {
                            return selectedElement;
                        }
                        else if (selectedElement is FamilyInstance)
                        {
                            // Type-level values belong to the FamilySymbol, so the same parameter
                            // is looked up there as a second chance when the instance test fails.
                            var symbol = (selectedElement as FamilyInstance).Symbol;
                            p = ParameterUtilsAc.GetParameter(symbol, builtInParameter);
                            if (p != null && p.StorageType == StorageType.String && p.AsString()?.ToLower().Equals(valueForCheck.ToLower()) == true)
                            {
                                return selectedElement;
                            }
                        }


                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Prefers the preselection: it returns the selected FamilyInstances of builtinCategory and
        /// prompts only when there are none. That prompt clears the selection first. A picked
        /// element that is not a FamilyInstance leaves the list empty.
        /// </summary>
        public static List<FamilyInstance> GetSelectedFamilyInsatncesOrPrompt(this UIDocument uiDoc, BuiltInCategory builtinCategory, string message)
        {
            // (int)builtinCategory is the value that Category.Id.IntegerValue holds for that
            // built-in category, which is what the category overload compares against.
            var elementsSelected = GetFamilyInstancesFromSelection(uiDoc, new List<int> { (int)builtinCategory });

            if (elementsSelected.Count == 0)
            {
                var element = PromptUserToSelectInModel(uiDoc, ObjectType.Element, new SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { builtinCategory }), message);

                if (element != null && element is FamilyInstance)
                {
                    elementsSelected.Add(element as FamilyInstance);
                }

            }

            return elementsSelected;
        }

        /// <summary>
        /// Same preselection-or-prompt pattern, with filter used both to screen the selection and
        /// as the pick filter.
        /// </summary>
        public static List<FamilyInstance> GetSelectedFamilyInsatncesOrPrompt(this UIDocument uiDoc, ISelectionFilter filter, string message)
        {
            var elementsSelected = GetFamilyInstancesFromSelection(uiDoc, filter);

            if (elementsSelected.Count == 0)
            {
                var element = PromptUserToSelectInModel(uiDoc, ObjectType.Element, filter, message);
                if (element != null && element is FamilyInstance)
                {
                    elementsSelected.Add(element as FamilyInstance);
                }
            }

            return elementsSelected;
        }

        /// <summary>
        /// Same pattern for any element kind. The result holds either the filtered selection or at
        /// most one picked element.
        /// </summary>
        public static List<Element> GetSelectedElementsOrPrompt(this UIDocument uiDoc, ISelectionFilter filter, string message)
        {
            var elementsSelected = GetElementsFromSelection(uiDoc, filter);

            if (elementsSelected.Count == 0)
            {
                var element = PromptUserToSelectInModel(uiDoc, ObjectType.Element, filter, message);
                if (element != null)
                {
                    elementsSelected.Add(element);
                }
            }

            return elementsSelected;
        }

        /// <summary>
        /// Keeps the selected elements whose category id is in categoryIds.
        /// </summary>
        public static List<Element> FilterOutElementsFromSelection(UIApplication uiApp, ICollection<int> categoryIds)
        {
            var filteredElements = new List<Element>();

            var selectedElements = GetSelectionElements(uiApp.ActiveUIDocument);
            foreach (Element el in selectedElements)
            {
                if (el != null && el.Category != null && categoryIds.Contains(el.Category.Id.IntegerValue))
                {
                    filteredElements.Add(el);
                }
            }

            return filteredElements;
        }

        /// <summary>
        /// UIDocument form of the overload above.
        /// </summary>
        public static List<Element> FilterOutElementsFromSelection(UIDocument uiDoc, ICollection<int> categoryIds)
        {
            var filteredElements = new List<Element>();

            var selectedElements = GetSelectionElements(uiDoc);
            foreach (Element el in selectedElements)
            {
                if (el != null && el.Category != null && categoryIds.Contains(el.Category.Id.IntegerValue))
                {
                    filteredElements.Add(el);
                }
            }

            return filteredElements;
        }

        /// <summary>
        /// Returns the picked point, or null for a null uiDocument, a cancel or any failure.
        /// </summary>
        public static XYZ PromptUserToPickPoint(UIDocument uiDocument, string statusPrompt = "", ObjectSnapTypes objectSnapType = ObjectSnapTypes.None)
        {
            try
            {
                if (uiDocument != null)
                {
                    return uiDocument.Selection.PickPoint(objectSnapType, statusPrompt);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// GetSelectionElements never stores nulls, so Find returns element 0. Returns null when
        /// nothing valid is selected.
        /// </summary>
        public static Element GetElementSelected(UIApplication uiApp)
        {
            var elementsSelected = GetSelectionElements(uiApp.ActiveUIDocument);

            if (!CollectionUtils.IsNullOrEmptyIList(elementsSelected))
            {
                return elementsSelected.Find(x => x != null);
            }
            return null;
        }

        /// <summary>
        /// Returns null only when the forwarded call throws, for example on a null uiApp.
        /// </summary>
        public static List<Element> GetElementsSelected(UIApplication uiApp, BuiltInCategory category)
        {
            try
            {
                return GetElementsSelected(uiApp.ActiveUIDocument, category);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Keeps selected elements whose category integer id equals the cast BuiltInCategory, so
        /// OST_Walls keeps walls only. Returns null only if the outer work throws.
        /// </summary>
        public static List<Element> GetElementsSelected(UIDocument uiDoc, BuiltInCategory category)
        {
            try
            {
                int bic = (int)category;

                var filteredElements = new List<Element>();

                var selectedElements = GetSelectionElements(uiDoc);
                foreach (Element el in selectedElements)
                {
                    try
                    {
                        if (el.Category.Id.IntegerValue == bic)
                        {
                            filteredElements.Add(el);
                        }
                    }
                    catch
                    {
                    }
                }

                return filteredElements;
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Uses an exact runtime type match through Type.Equals, so a base type matches none of its
        /// subclasses. Example: typeof(Wall) with OST_Walls keeps walls, while typeof(HostObject)
        /// keeps nothing.
        /// </summary>
        public static List<Element> GetElementsSelected(this UIApplication uiApp, BuiltInCategory category, Type type)
        {
            try
            {
                int bic = (int)category;

                var filteredElements = new List<Element>();

                var selectedElements = GetSelectionElements(uiApp.ActiveUIDocument);
                foreach (Element el in selectedElements)
                {
                    try
                    {
                        if (type.Equals(el.GetType()))
                        {
                            if (el.Category.Id.IntegerValue == bic)
                            {
                                filteredElements.Add(el);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                return filteredElements;
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Each element is added at most once because the inner loop breaks on the first matching
        /// category, so repeated entries in categories add no duplicates. A null array throws and
        /// returns null.
        /// </summary>
        public static List<Element> GetElementsSelected(UIApplication uiApp, BuiltInCategory[] categories)
        {
            try
            {
                var categoryIds = new List<int>();
                foreach (var category in categories)
                {
                    int bic = (int)category;
                    categoryIds.Add(bic);
                }

                var filteredElements = new List<Element>();

                var selectedElements = GetSelectionElements(uiApp.ActiveUIDocument);
                foreach (Element el in selectedElements)
                {
                    foreach (var id in categoryIds)
                    {
                        try
                        {
                            if (el.Category.Id.IntegerValue == id)
                            {
                                filteredElements.Add(el);
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }

                }

                return filteredElements;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static List<Element> GetElementsSelected(UIApplication uiApp)
        {
            try
            {
                return GetElementsSelected(uiApp.ActiveUIDocument);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Wraps the Document in a new UIDocument and forwards.
        /// </summary>
        public static List<Element> GetElementsSelected(Document document)
        {
            var uidoc = new UIDocument(document);
            return GetElementsSelected(uidoc);
        }

        /// <summary>
        /// Copies the filtered selection into a new list one element at a time. The result matches
        /// GetSelectionElements, but is null if the copy fails.
        /// </summary>
        public static List<Element> GetElementsSelected(UIDocument uiDocument)
        {
            try
            {
                var filteredElements = new List<Element>();

                var selectedElements = GetSelectionElements(uiDocument);
                foreach (Element el in selectedElements)
                {
                    try
                    {
                        filteredElements.Add(el);

                    }
                    catch
                    {
                    }
                }

                return filteredElements;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the distinct categories of the selection in first-seen order, compared by
        /// integer id. The Category object kept comes from the first element of that category.
        /// Example: wall, door, wall gives [Walls, Doors]. el.Category cannot be null here because
        /// of GetSelectionElements.
        /// </summary>
        public static List<Autodesk.Revit.DB.Category> GetSelectedCategories(UIDocument uiDocument)
        {
            var categories = new List<Autodesk.Revit.DB.Category>();

            var selectedElements = GetSelectionElements(uiDocument);

            if (!CollectionUtils.IsNullOrEmptyIList(selectedElements))
            {
                foreach (Element el in selectedElements)
                {
                    var hasCat = false;
                    foreach (var cat in categories)
                    {
                        if (cat.Id.IntegerValue == el.Category.Id.IntegerValue)
                        {
                            hasCat = true;
                        }
                    }

                    if (!hasCat)
                    {
                        categories.Add(el.Category);
                    }
                }
            }

            return categories;
        }


        /// <summary>
        /// True when every id resolves to a FamilyInstance whose Host is a RoofBase. The first id
        /// that resolves to anything else, or to nothing, gives false. An empty id list gives true
        /// since the loop never runs, and any exception gives false.
        /// </summary>
        public static bool isAllSelectedSkylights(List<int> _selectedElementsIds, UIApplication _uiApp)
        {
            try
            {
                var isAllSkylights = true;
                foreach (var id in _selectedElementsIds)
                {
                    var el = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, id);
                    if (el is FamilyInstance)
                    {
                        var fi = el as FamilyInstance;
                        // Host is null for an unhosted instance, and null is never a RoofBase, so
                        // such an instance makes the result false.
                        var host = fi.Host;
                        if (host is RoofBase)
                        {
                            //all good
                        }
                        else
                        {
                            isAllSkylights = false;
                            break;
                        }
                    }
                    else
                    {
                        isAllSkylights = false;
                        break;
                    }
                }

                return isAllSkylights;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Sorts FamilyInstances by host: a roof host counts as a skylight, any other host or none
        /// counts as other, and non-instances are ignored. True only when both kinds occur.
        /// Example: one roof-hosted and one wall-hosted instance give true, two roof-hosted give
        /// false.
        /// </summary>
        public static bool isAtLeastOneSkylightAndOneWindow(List<int> _selectedElementsIds, UIApplication _uiApp)
        {
            try
            {
                var hasSkylight = false;
                var hasOther = false;
                foreach (var id in _selectedElementsIds)
                {
                    var el = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, id);
                    if (el is FamilyInstance)
                    {
                        var fi = el as FamilyInstance;
                        var host = fi.Host;
                        if (host is RoofBase)
                        {
                            hasSkylight = true;
                        }
                        else
                        {
                            hasOther = true;
                        }
                    }
                }

                if (hasOther)
                {
                    return hasSkylight;
                }

                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }


        /// <summary>
        /// Uses the selection only when exactly one valid element is selected. With none or several
        /// selected it prompts with a localized message through the unfiltered overload, which does
        /// not clear the selection first.
        /// </summary>
        public static Element GetElementInSpace(UIDocument uiDoc)
        {
            Element el = null;
            var elements = GetElementsFromSelection(uiDoc);
            if (elements.Count == 1)
            {
                el = elements[0];
            }

            if (el == null)
            {
                el = PromptUserToSelectInModel(uiDoc, ObjectType.Element, Localization.GetString("messageSelectElementInSpace"));
            }

            return el;
        }

        /// <summary>
        /// Returns the first selected element the filter accepts. When nothing selected passes, it
        /// prompts with promtMessage or the localized default caption, and that prompt clears the
        /// selection first. Any exception, including from a null filter, returns null.
        /// </summary>
        public static Element GetElementFromSelectionOrPrompt(Document doc, ISelectionFilter filter, string promtMessage = null, bool returnNullIfSelectionMoreThanOne = true)
        {
            try
            {
                var elementsFromSelection = GetElementsSelected(doc);


                // This check runs before filtering. Two selected elements of which only one passes
                // the filter still give null, without a prompt.
                if (returnNullIfSelectionMoreThanOne)
                {
                    if (elementsFromSelection.Count > 1)
                    {
                        return null;
                    }
                }


                Element el = null;
                if ((elementsFromSelection != null) && (elementsFromSelection.Count > 0))
                {
                    foreach (Element e in elementsFromSelection)
                    {
                        if (filter.AllowElement(e))
                        {
                            return e;
                        }
                    }
                }
                if (el == null)
                {
                    var msg = Localization.GetString("globalCaptionSelectElement");
                    if (!string.IsNullOrEmpty(promtMessage))
                    {
                        msg = promtMessage;
                    }
                    var e = PromptUserToSelectInModel(new UIDocument(doc), ObjectType.Element, filter, msg);
                    if (e != null)
                    {
                        el = e;
                    }
                }
                return el;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Collects every selected element the filter accepts and prompts for several through
        /// PickObjects only when none pass. That prompt clears the selection first. A cancelled
        /// prompt gives an empty list, and null comes back only when an exception escapes, for
        /// example from AllowElement.
        /// </summary>
        public static List<Element> GetElementsFromSelectionOrPrompt(Document doc, ISelectionFilter filter, string promtMessage = null)
        {
            var elementsToReturn = new List<Element>();
            try
            {
                var elementsFromSelection = GetElementsSelected(doc);
                if ((elementsFromSelection != null) && (elementsFromSelection.Count > 0))
                {
                    foreach (Element e in elementsFromSelection)
                    {
                        if (filter.AllowElement(e))
                        {
                            elementsToReturn.Add(e);
                        }
                    }
                }
                if (elementsToReturn == null || elementsToReturn.Count() == 0)
                {
                    var msg = Localization.GetString("globalCaptionSelectElement");
                    if (!string.IsNullOrEmpty(promtMessage))
                    {
                        msg = promtMessage;
                    }
                    elementsToReturn = PromptUserToSelectInModelMulti(new UIDocument(doc), ObjectType.Element, filter, msg);
                }
                return elementsToReturn;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Only the Selection overload checks for null, so a null uiApp or ActiveUIDocument throws
        /// here.
        /// </summary>
        public static bool IsSelectionEmpy(UIApplication uiApp)
        {
            return IsSelectionEmpy(uiApp.ActiveUIDocument.Selection);
        }

        public static bool IsSelectionEmpy(UIDocument uiDocument)
        {
            return IsSelectionEmpy(uiDocument.Selection);
        }

        /// <summary>
        /// True for a null Selection as well as for no ids. Unlike the readers above it counts raw
        /// ids, so a selection holding only category-less elements still counts as not empty.
        /// </summary>
        public static bool IsSelectionEmpy(Selection selection)
        {
            if (selection != null)
            {
                return CollectionUtils.IsNullOrEmpty(selection.GetElementIds());
            }
            return true;
        }

        /// <summary>
        /// Keeps the Truss objects of the filtered selection by runtime type, with no category
        /// test.
        /// </summary>
        public static List<Truss> GetAllTrussesFromSelection(UIDocument activeUiDocument)
        {
            var selectionInstances = new List<Truss>();
            var selectionSetElements = GetSelectionElements(activeUiDocument);

            foreach (Element element in selectionSetElements)
            {
                if (element != null && element is Truss)
                {
                    selectionInstances.Add(element as Truss);
                }
            }

            return selectionInstances;
        }

        /// <summary>
        /// Clears the selection, then returns the raw Reference of one unfiltered pick, or null on
        /// cancel or failure.
        /// </summary>
        public static Reference PromptUserToSelectAndGetReference(UIApplication uiApp, ObjectType objectType, string statusPrompt)
        {
            try
            {
                ClearSelection(uiApp.ActiveUIDocument);
                return uiApp.ActiveUIDocument.Selection.PickObject(objectType, statusPrompt);
            }
            catch (Exception)
            {

            }

            return null;
        }
        /// <summary>
        /// Filtered form of the overload above.
        /// </summary>
        public static Reference PromptUserToSelectAndGetReference(UIApplication uiApp, ObjectType objectType, ISelectionFilter filter, string statusPrompt)
        {
            try
            {
                ClearSelection(uiApp.ActiveUIDocument);
                return uiApp.ActiveUIDocument.Selection.PickObject(objectType, filter, statusPrompt);
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Picks a face with a PlanarFaceSelectionFilter as the pick filter, then asks that same
        /// filter instance to turn the reference into a FaceAndTransfom. On cancel the reference is
        /// null and is still passed to GetFaceFromReference.
        /// </summary>
        public static FaceAndTransfom PromptToSelectPlanarFace(UIDocument uiDoc, string statusPrompt)
        {
            ClearSelection(uiDoc);
            var filter = new SelectionFilter.PlanarFaceSelectionFilter(uiDoc.Document);
            var reference = PromptUserToSelectInModelReference(uiDoc, ObjectType.Face, filter, statusPrompt);

            return filter.GetFaceFromReference(reference);
        }
    }
}
