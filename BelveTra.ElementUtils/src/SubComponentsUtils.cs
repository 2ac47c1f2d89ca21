/*
 * Finds how Revit family instances are nested inside one another and gathers related elements,
 * such as curtain grid panels, mullions, grid lines and line styles. Walking down, it starts from
 * an instance's direct subcomponent ids, resolves them to elements and recurses into each nested
 * FamilyInstance, skipping ids already in the result list. Walking up, it follows SuperComponent
 * links to count nesting depth or reach the top-level instance. The recursive collectors fill a
 * caller-supplied list passed by ref and hide failures with empty catch blocks, so an exception
 * just leaves whatever was gathered so far. Many getters return null rather than an empty list
 * when nothing resolves, and callers here test for that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Utilities;

namespace BelveTra.ElementUtils
{
    public static class SubComponentsUtils
    {

        /// <summary>
        /// Checks if element is subcomponent
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        public static bool IsSubcomponent(this FamilyInstance parent, Element component)
        {
            try
            {
                // Null arguments fall straight through to false. The whole subcomponent tree under
                // parent is gathered before the match, so a component at any depth counts, not
                // only a direct child.
                if (parent != null && component != null)
                {
                    List<Element> foundElements = new List<Element>();
                    GetAllSubcomonents(parent, ref foundElements);

                    if (!CollectionUtils.IsNullOrEmptyIList(foundElements))
                    {
                        // Ids are compared by IntegerValue. For example, a component with id 512
                        // nested two levels under parent matches an entry with id 512 in the
                        // flattened list.
                        return foundElements.Any(sub => sub.Id.IntegerValue == component.Id.IntegerValue);
                    }
                }
            }
            catch { }

            return false;
        }



        public static bool IsSubcomponent(Element component)
        {
            // A non-FamilyInstance becomes null through the as-cast, and the overload then returns
            // false.
            return IsSubcomponent(component as FamilyInstance);
        }

        public static bool IsSubcomponent(FamilyInstance component)
        {
            try
            {
                // True when the instance has an owner and a top-level owner is found. A top-level
                // instance has no owner, so it is not counted.
                return component?.SuperComponent != null && GetSuperComponentFromElement(component) != null;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Direct children only. Returns null, not an empty list, when fi or its Document is null
        /// or when no id resolves to an element. The list is created lazily on the first element
        /// found.
        /// </summary>
        public static List<Element> GetSubComponents(this FamilyInstance fi)
        {
            List<Element> result = null;

            if (fi?.Document != null)
            {
                ICollection<ElementId> elementIds = fi.GetSubComponentIds();

                if (elementIds != null)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null)
                        {
                            Element element = CollectorUtils.GetElement(fi.Document, elementId);
                            if (element != null)
                            {
                                if (result == null)
                                {
                                    result = new List<Element>();
                                }
                                result.Add(element);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Depth-first, pre-order flattening of every nested subcomponent into result, which the
        /// caller must create. A null result throws inside the try and is swallowed, leaving
        /// nothing collected. An element already present by Id is skipped along with its whole
        /// subtree, which also stops a repeat visit from recursing again.
        /// </summary>
        public static void GetAllSubcomonents(FamilyInstance superComponent, ref List<Element> result)
        {




            try
            {
                if (superComponent != null)
                {

                    List<Element> elements = GetSubComponents(superComponent);

                    if (elements != null && elements.Count > 0)
                    {
                        foreach (Element element in elements)
                        {
                            if (element != null)
                            {
                                //check if not already contains
                                if (!result.Any(x => x.Id == element.Id))
                                {
                                    result.Add(element);
                                    if (element is FamilyInstance)
                                    {
                                        FamilyInstance insta = element as FamilyInstance;
                                        // The children are fetched here only to decide whether to
                                        // recurse. The recursive call resolves them again from
                                        // insta.
                                        List<Element> subElements = GetSubComponents(insta);
                                        if (insta != null && subElements != null && subElements.Count > 0)
                                        {
                                            GetAllSubcomonents(insta, ref result);


                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Counts SuperComponent links up to the top and adds them to levelNest. The counter is
        /// incremented before the owner is cast, so a final owner that is not a FamilyInstance
        /// still counts one step. For example, C inside B inside A gives 1 at C, 2 at B, then stops
        /// at A and returns 2. familyInstance must not be null. The recursive result is discarded
        /// because the ref counter already carries it.
        /// </summary>
        public static int GetNestLevelNext(FamilyInstance familyInstance, ref int levelNest)
        {

            if (familyInstance.SuperComponent != null)
            {
                levelNest = levelNest + 1;
                FamilyInstance next = familyInstance.SuperComponent as FamilyInstance;
                if (next != null)
                {

                    GetNestLevelNext(next, ref levelNest);

                }
            }
            return levelNest;
        }

        /// <summary>
        /// Same walk as GetNestLevelNext, but returns the topmost FamilyInstance reached. If an
        /// owner is not a FamilyInstance, the last FamilyInstance before it is returned. An
        /// instance with no owner returns itself.
        /// </summary>
        public static FamilyInstance GetNestLevelNextInstance(FamilyInstance familyInstance, ref int levelNest)
        {

            if (familyInstance.SuperComponent != null)
            {
                levelNest = levelNest + 1;
                FamilyInstance next = familyInstance.SuperComponent as FamilyInstance;
                if (next != null)
                {

                    return GetNestLevelNextInstance(next, ref levelNest);

                }
            }
            return familyInstance;
        }

        /// <summary>
        /// Depth is 0 for top-level instances, for elements that are not FamilyInstance and for any
        /// exception raised during the walk.
        /// </summary>
        public static int GetNestLevel(Element element)
        {

            try
            {
                int levelNest = 0;

                if (element is FamilyInstance familyInstance)
                {
                    return GetNestLevelNext(familyInstance, ref levelNest);
                }
            }
            catch { }

            return 0;
        }


        /// <summary>
        /// Appends element first, then each owner up the chain, so the list runs from element to
        /// the top-level owner. For example, D in C in A yields D, C, A. The list is created if
        /// null and is not checked for duplicates.
        /// </summary>
        public static void GetAllSuperComponents(Element element, ref List<Element> foundElements)
        {


            try
            {

                if (foundElements == null)
                {
                    foundElements = new List<Element>();
                }
                foundElements.Add(element);

                if (element is FamilyInstance familyInstance)
                {
                    if (familyInstance.SuperComponent != null)
                    {
                        GetAllSuperComponents(familyInstance.SuperComponent, ref foundElements);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Produces one entry per input, in input order. FamilyInstances are replaced by their
        /// top-level owner and other elements pass through. Two siblings under one owner both yield
        /// that owner, so duplicates are kept. An entry is null wherever
        /// GetSuperComponentFromElement returns null.
        /// </summary>
        public static List<Element> GetSuperComponents<T>(this List<T> elements) where T : Element
        {
            List<Element> superElements = new List<Element>();

            foreach (T element in elements)
            {
                if (element is FamilyInstance)
                {
                    superElements.Add(GetSuperComponentFromElement(element as FamilyInstance));
                }
                else
                {
                    superElements.Add(element);
                }
            }

            return superElements;
        }

        /// <summary>
        /// Returns the instance itself when it has no owner, so a null input also comes back as
        /// null. Returns null when an owner in the chain is not a FamilyInstance or when an
        /// exception occurs, unlike GetNestLevelNextInstance, which stops at the last
        /// FamilyInstance in that case.
        /// </summary>
        public static FamilyInstance GetSuperComponentFromElement(this FamilyInstance familyInstance)
        {

            try
            {
                if (familyInstance?.SuperComponent != null)
                {
                    FamilyInstance checkForNext = familyInstance.SuperComponent as FamilyInstance;

                    if (checkForNext != null)
                    {

                        return GetSuperComponentFromElement(checkForNext);
                    }
                }
                else
                {
                    return familyInstance;
                }



            }
            catch
            {


            }

            return null;
        }

        /// <summary>
        /// Despite the name, the walk adds every instance in the tree, post-order: leaves first,
        /// then each instance with children right after its descendants, and the starting instance
        /// last. For example, A with children B (leaf) and C (which holds D) yields B, D, C, A.
        /// Only children are checked against result by Id. A child already present is skipped with
        /// its subtree, but the starting element itself is never checked. result must not be null.
        /// </summary>
        public static void GetAllLowestLevelSubcomonents(Element superComponentElement, ref List<Element> result, bool addMain = false)
        {
            try
            {

                if (superComponentElement is FamilyInstance familyInstance)
                {
                    List<Element> subElements = GetSubComponents(familyInstance);

                    if (subElements != null && subElements.Count > 0)
                    {
                        foreach (Element el in subElements)
                        {


                            if (el != null)
                            {
                                //check if not already contains
                                if (result.All(x => x.Id != el.Id))
                                {
                                    if (el is FamilyInstance)
                                    {
                                        FamilyInstance insta = el as FamilyInstance;
                                        List<Element> elSubElements = GetSubComponents(insta);
                                        if (insta != null && elSubElements != null && elSubElements.Count > 0)
                                        {
                                            GetAllLowestLevelSubcomonents(insta, ref result);


                                        }
                                        else
                                        {
                                            result.Add(el);
                                        }
                                    }
                                    else
                                    {
                                        result.Add(el);
                                    }
                                }
                            }
                        }


                        result.Add(familyInstance);
                    }
                    else
                    {
                        result.Add(familyInstance);
                    }
                }
                else
                {
                    // A non-FamilyInstance is added as a leaf of its own. A null input adds
                    // nothing.
                    if (superComponentElement != null)
                    {
                        result.Add(superComponentElement);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// True only when at least one direct subcomponent id resolves to an element. Unresolvable
        /// ids count as none.
        /// </summary>
        public static bool HasSubComponents(FamilyInstance fi)
        {
            try
            {
                if (fi != null)
                {
                    List<Element> elements = GetSubComponents(fi);

                    if (elements != null && elements.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public static bool HasSubComponents(Element el)
        {
            try
            {
                if (el is FamilyInstance)
                {
                    return HasSubComponents(el as FamilyInstance);
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// All inputs share one result list, so a child already collected under an earlier input is
        /// skipped for later ones. The inputs themselves are still appended each time.
        /// </summary>
        public static List<Element> GetAllLowestLevelSubcomonents(List<FamilyInstance> superComponents)
        {
            List<Element> foundElements = new List<Element>();

            try
            {
                foreach (FamilyInstance fi in superComponents)
                {
                    GetAllLowestLevelSubcomonents(fi, ref foundElements);
                }
            }
            catch { }
            return foundElements;
        }

        /// <summary>
        /// Extension form for mixed lists. Non-FamilyInstance entries, null included, are appended
        /// unchanged in input order.
        /// </summary>
        public static List<Element> GetAllLowestLevelSubcomonents(this List<Element> superComponents)
        {
            List<Element> foundElements = new List<Element>();

            try
            {
                foreach (Element element in superComponents)
                {
                    if (element is FamilyInstance)
                    {
                        GetAllLowestLevelSubcomonents(element, ref foundElements);
                    }
                    else
                    {
                        foundElements.Add(element);
                    }
                }
            }
            catch { }
            return foundElements;
        }

        /// <summary>
        /// Never returns null. Panels come first, then mullions. Null entries are dropped. An
        /// exception partway through keeps what was added before it.
        /// </summary>
        public static List<Element> GetAllCurtainGridPanelsAndMullions(Document document, CurtainGrid curtainGrid)
        {
            List<Element> gridPanelsAndMullions = new List<Element>();

            try
            {
                List<Element> panels = GetPanels(document, curtainGrid);


                if (panels != null && panels.Count > 0)
                {
                    foreach (Element element in panels)
                    {
                        if (element != null)
                        {
                            gridPanelsAndMullions.Add(element);
                        }
                    }
                }

                List<Element> mullions = GetMullions(document, curtainGrid);

                if (mullions != null && mullions.Count > 0)
                {
                    foreach (Element element in mullions)
                    {
                        if (element != null)
                        {
                            gridPanelsAndMullions.Add(element);
                        }
                    }



                }
            }
            catch { }
            return gridPanelsAndMullions;
        }





        /// <summary>
        /// A null from GetSubComponents is turned into an empty list before conversion.
        /// </summary>
        public static ElementSet GetSubComponentsAsElementSet(this FamilyInstance fi)
        {
            List<Element> foundElements = GetSubComponents(fi);

            return GeneralUtils.ConvertToElementSet(foundElements ?? new List<Element>());
        }

        /// <summary>
        /// Get Panels of Curtain grid
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="curtainGrid">Curtain Grid</param>
        /// <returns>Panel Element</returns>
        public static List<Element> GetPanels(Document document, CurtainGrid curtainGrid)
        {
            // Stays null unless at least one panel id resolves. Callers must check for null rather
            // than for an empty list.
            List<Element> result = null;

            if (curtainGrid != null && document != null)
            {
                ICollection<ElementId> elementIds = curtainGrid.GetPanelIds();

                if (elementIds != null)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null)
                        {
                            Element element = CollectorUtils.GetElement(document, elementId);
                            if (element != null)
                            {
                                if (result == null)
                                {
                                    result = new List<Element>();
                                }
                                result.Add(element);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get Mullions of Curtain grid
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="curtainGrid">Curtain Grid</param>
        /// <returns>Mullion Element</returns>
        public static List<Element> GetMullions(Document document, CurtainGrid curtainGrid)
        {
            // Same pattern as GetPanels: null unless at least one mullion id resolves.
            List<Element> result = null;

            if (curtainGrid != null && document != null)
            {
                ICollection<ElementId> elementIds = curtainGrid.GetMullionIds();

                if (elementIds != null)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null)
                        {
                            Element element = CollectorUtils.GetElement(document, elementId);
                            if (element != null)
                            {
                                if (result == null)
                                {
                                    result = new List<Element>();
                                }
                                result.Add(element);
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Collect Curtain cells from Curtain grid
        /// </summary>
        /// <param name="curtainGrid">Curtain Grid</param>
        /// <returns>List of Curtain cells</returns>
        public static List<CurtainCell> GetCurtainGridCell(CurtainGrid curtainGrid)
        {
            // Null when the call throws, for example on a null curtainGrid. Otherwise a list that
            // may be empty.
            List<CurtainCell> up = null;

            try
            {
                up = curtainGrid.GetCurtainCells().ToList();
            }
            catch { }

            return up;
        }

        /// <summary>
        /// Collects the grid line elements of the U direction. InvalidElementId entries are skipped
        /// and ids are resolved directly through doc.GetElement. The result is null when none
        /// resolve or when an exception occurs.
        /// </summary>
        public static List<Element> GetCurtainGridUGridLines(Document doc, CurtainGrid curtainGrid)
        {
            List<Element> elements = null;

            try
            {
                ICollection<ElementId> elementIds = curtainGrid.GetUGridLineIds();

                if (elementIds != null && elementIds.Count > 0)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null && elementId != ElementId.InvalidElementId)
                        {
                            Element el = doc.GetElement(elementId);
                            if (el != null)
                            {
                                if (elements == null)
                                {
                                    elements = new List<Element>();
                                }
                                elements.Add(el);
                            }
                        }
                    }
                }
            }
            catch { }

            return elements;
        }



        /// <summary>
        /// Mirror of GetCurtainGridUGridLines for the V direction, with the same null-on-empty
        /// result.
        /// </summary>
        public static List<Element> GetCurtainGridVGridLines(Document doc, CurtainGrid curtainGrid)
        {
            List<Element> elements = null;

            try
            {
                ICollection<ElementId> elementIds = curtainGrid.GetVGridLineIds();

                if (elementIds != null && elementIds.Count > 0)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null && elementId != ElementId.InvalidElementId)
                        {
                            Element el = doc.GetElement(elementId);
                            if (el != null)
                            {
                                if (elements == null)
                                {
                                    elements = new List<Element>();
                                }
                                elements.Add(el);
                            }
                        }
                    }
                }
            }
            catch { }

            return elements;
        }

        /// <summary>
        /// Collect Mullions from Curtain grid
        /// </summary>
        /// <param name="document">Revit Document</param>
        /// <param name="curtainGrid">Curtain Grid</param>
        /// <returns>List of Mullions</returns>
        public static List<Mullion> GetCurtainGridMullions(Document document, CurtainGrid curtainGrid)
        {
            // Typed form of GetMullions. Ids that do not resolve to a Mullion are dropped
            // silently. The result is null when none remain.
            List<Mullion> up = null;

            try
            {
                ICollection<ElementId> elementIds = curtainGrid.GetMullionIds();

                if (elementIds != null && elementIds.Count > 0)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null && elementId != ElementId.InvalidElementId)
                        {
                            Mullion mull = document.GetElement(elementId) as Mullion;
                            if (mull != null)
                            {
                                if (up == null)
                                {
                                    up = new List<Mullion>();
                                }
                                up.Add(mull);
                            }
                        }
                    }
                }
            }
            catch { }

            return up;
        }

        /// <summary>
        /// Collect Panels from Curtain grid
        /// </summary>
        /// <param name="document">Revit Document</param>
        /// <param name="curtainGrid">Curtain Grid</param>
        /// <returns>List of Curtain Wall panels</returns>
        public static List<FamilyInstance> GetCurtainGridPanels(Document document, CurtainGrid curtainGrid)
        {
            // Keeps only panel ids that resolve to a FamilyInstance, so it can return fewer items
            // than GetPanels for the same grid. The result is null when none remain.
            List<FamilyInstance> up = null;

            try
            {
                ICollection<ElementId> elementIds = curtainGrid.GetPanelIds();

                if (elementIds != null && elementIds.Count > 0)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null && elementId != ElementId.InvalidElementId)
                        {
                            FamilyInstance mull = document.GetElement(elementId) as FamilyInstance;
                            if (mull != null)
                            {
                                if (up == null)
                                {
                                    up = new List<FamilyInstance>();
                                }
                                up.Add(mull);
                            }
                        }
                    }
                }
            }
            catch { }

            return up;
        }

        /// <summary>
        /// Resolves the styles curveElement reports through its own Document. The result is null
        /// when none resolve or when an exception occurs.
        /// </summary>
        public static List<Element> GetLineStyles(CurveElement curveElement)
        {
            List<Element> result = null;

            try
            {

                ICollection<ElementId> elementIds = curveElement.GetLineStyleIds();

                if (elementIds != null && elementIds.Count > 0)
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        if (elementId != null && elementId != ElementId.InvalidElementId)
                        {
                            Element el = curveElement.Document.GetElement(elementId);
                            if (el != null)
                            {
                                if (result == null)
                                {
                                    result = new List<Element>();
                                }
                                result.Add(el);
                            }
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Climbs the owner chain but stops just below stopAt and returns the child sitting
        /// directly under it. For example, D in C in B in A with stopAt B returns C. If stopAt is
        /// never met, the top-level instance is returned. A null stopAt throws on its Id, and the
        /// catch turns that into null, as does an owner that is not a FamilyInstance.
        /// </summary>
        public static FamilyInstance GetSuperComponentFromElementStopAtPassedElement(FamilyInstance familyInstance, Element stopAt)
        {

            try
            {
                if (familyInstance != null && familyInstance.SuperComponent != null)
                {
                    FamilyInstance checkForNext = familyInstance.SuperComponent as FamilyInstance;

                    if (checkForNext != null)
                    {

                        if (checkForNext.Id == stopAt.Id)
                        {
                            return familyInstance;
                        }


                        return GetSuperComponentFromElementStopAtPassedElement(checkForNext, stopAt);
                    }
                }
                else
                {
                    return familyInstance;
                }



            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Returns subelements that are going to be deleted, by simulating delete (subtransaction)
        /// </summary>
        /// <returns></returns>
        public static List<Element> GetSubElementsByDeleting(Element elem)
        {
            // Never null. Empty when the simulated delete fails or reports nothing.
            List<Element> foundElements = new List<Element>();

            try
            {
                ICollection<ElementId> ids = null;

                //do subtransaction
                using (SubTransaction subTransaction = new SubTransaction(elem.Document))
                {
                    subTransaction.Start();

                    //delete
                    ids = DocumentUtils.DeleteElement(elem.Document, elem.Id);

                    //abort
                    subTransaction.RollBack();
                }

                if (ids != null && ids.Count > 0)
                {
                    foreach (ElementId elementId in ids)
                    {
                        try
                        {
                            // elem itself is excluded so only dependent elements are returned. A
                            // failure resolving one id does not stop the rest.
                            if (elementId != elem.Id)
                            {
                                Element el = CollectorUtils.GetElement(elem.Document, elementId);
                                if (el != null)
                                {
                                    foundElements.Add(el);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return foundElements;
        }
    }
}
