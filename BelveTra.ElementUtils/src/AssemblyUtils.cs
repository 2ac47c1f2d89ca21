/*
 * Static helpers for Revit assemblies, each working only on its arguments and the document they
 * reach. They read an assembly's name from a parameter, remove duplicate assemblies by type name,
 * create the standard assembly views and a sheet, and add or remove members. They also expand
 * members down to their lowest-level subcomponents, rotate an assembly's transform to a given
 * direction, pick the members of the naming category, and check assembly type names. Element
 * lookups go through CollectorUtils and nested-family walking through SubComponentsUtils. Many
 * methods catch every exception and fall back to an empty or default result. Methods that create
 * views or change members or transforms edit the document, so Revit requires an open transaction
 * when they run.
 */
using BelveTra.ElementUtils.Comparers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Declares no fields, so no state is shared between calls and the methods can be called in any
    /// order; each result depends only on the arguments and the current document.
    /// </summary>
    public static class AssemblyUtils
    {
        /// <summary>
        /// Get assembly name from super component
        /// </summary>
        /// <param name="superComponent"></param>
        /// <returns></returns>
        public static string GetAssemblyName(Element superComponent)
        {
            // Starts as an empty string, so a null component, a missing parameter or any exception
            // all return "" instead of throwing. A parameter that is found returns its AsString
            // result unchanged.
            string assName = "";
            try
            {
                // get super component
                if (superComponent != null)
                {
                    // The parameter is looked up only by this exact name. An element without a
                    // parameter of that name leaves the empty default in place.
                    Parameter p = ParameterUtilsAc.GetParameter(superComponent, "FM SortMark");
                    if (p != null)
                    {
                        assName = p.AsString();
                    }
                }
            }
            catch { }
            return assName;
        }
        /// <summary>
        /// Get unique assemblies by tag/mark name
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="createdAssemblies"></param>
        /// <returns></returns>
        public static List<ElementId> GetUniqeAssemblies(Document doc, List<ElementId> createdAssemblies)
        {
            // Two parallel lists: distinctIds is the result, and distinctTags records which
            // assembly type names already have an id in it.
            List<ElementId> distinctIds = new List<ElementId>();
            List<String> distinctTags = new List<String>();
            AssemblyInstance assemblyCand;
            try
            {
                foreach (ElementId elId in createdAssemblies)
                {
                    // Skips null ids, invalid ids and ids already accepted. Ids are compared by
                    // IntegerValue, so two ElementId objects with the same number count as one.
                    if (elId != null && elId != ElementId.InvalidElementId &&
                        !distinctIds.Any(x => x.IntegerValue == elId.IntegerValue))
                    {
                        try
                        {
                            // An id that does not resolve to an AssemblyInstance gives null and is
                            // dropped. An exception for one id is caught here, so the loop goes on
                            // with the next id.
                            assemblyCand = CollectorUtils.GetElement(doc, elId) as AssemblyInstance;
                            if (assemblyCand != null)
                            {
                                // The first assembly seen for each type name wins, and input order
                                // is kept. For example, ids [5, 7, 5, 9], where 5 and 9 have type
                                // name "A" and 7 has "B", give [5, 7]: the second 5 is rejected by
                                // the id check and 9 by the name check.
                                if (!distinctTags.Contains(assemblyCand.AssemblyTypeName))
                                {
                                    distinctTags.Add(assemblyCand.AssemblyTypeName);
                                    distinctIds.Add(elId);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return distinctIds;
        }
        /// <summary>
        /// Create views and sheets for each assembly
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="assemblyIds"></param>
        /// <returns></returns>
        public static int CreateAllAssemblyViews(Document doc, List<ElementId> assemblyIds)
        {
            // Counts only assemblies whose whole block below ran without an exception. The return
            // value can therefore be lower than assemblyIds.Count even when some views were
            // created.
            int numberOfAssembliesCreated = 0;
            try
            {
                foreach (ElementId eachId in assemblyIds)
                {
                    // Each assembly has its own try. If one view fails, the views already made for
                    // that assembly stay in the document, its sheet is not created, it is not
                    // counted, and the loop moves on to the next id.
                    try
                    {

                        // Creates a 3D orthographic view, three detail sections (top, bottom and
                        // left elevation), a part list and a material takeoff, all tied to the
                        // assembly id.
                        View3D view1 = AssemblyViewUtils.Create3DOrthographic(doc, eachId);
                        ViewSection view2 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.ElevationTop);
                        ViewSection view3 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.ElevationBottom);
                        ViewSection view4 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.ElevationLeft);
                        View view5 = AssemblyViewUtils.CreatePartList(doc, eachId);
                        View view6 = AssemblyViewUtils.CreateMaterialTakeoff(doc, eachId);

                        // Sets each listed view's scale to 100 through ViewUtils.
                        ViewUtils.SetViewScale(view1, 100);
                        ViewUtils.SetViewScale(view2, 100);
                        ViewUtils.SetViewScale(view3, 100);
                        ViewUtils.SetViewScale(view5, 100);
                        ViewUtils.SetViewScale(view6, 100);

                        // The title block list is fetched again for each assembly. Only the first
                        // symbol returned is used, because the loop breaks after creating one
                        // sheet.
                        List<FamilySymbol> titleBlocks = CollectorUtils.GetTitleBlocksFamilySymbols(doc);
                        if (titleBlocks != null && titleBlocks.Count != 0)
                        {
                            foreach (FamilySymbol titleBlock in titleBlocks)
                            {
                                ViewSheet view7 = AssemblyViewUtils.CreateSheet(doc, eachId, titleBlock.Id);
                                ViewUtils.SetViewScale(view7, 100);
                                break;
                            }
                        }
                        else
                        {
                            // When the project returns no title blocks, a sheet is still created,
                            // passing an ElementId built from -1 instead of a title block id. The
                            // scale is not set on this sheet.
                            AssemblyViewUtils.CreateSheet(doc, eachId, new ElementId(-1));
                        }

                        // Reached only when every call above succeeded for this assembly.
                        numberOfAssembliesCreated += 1;
                    }
                    catch { }
                }
            }
            catch { }
            return numberOfAssembliesCreated;
        }
        /// <summary>
        /// Создаёт все виды для сборки стен, а также упрощённую версию спецификации.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="assemblyIds"></param>
        /// <returns></returns>
        public static int CreateAllAssemblyViewsSmartWalls(Document doc, List<ElementId> assemblyIds)
        {
            // Same flow and counting as CreateAllAssemblyViews. The difference is the set of
            // detail sections: top elevation, left elevation, DetailSectionB and right elevation,
            // plus a part list and a material takeoff.
            int numberOfAssembliesCreated = 0;
            try
            {
                foreach (ElementId eachId in assemblyIds)
                {
                    try
                    {

                        View3D view1 = AssemblyViewUtils.Create3DOrthographic(doc, eachId);
                        ViewSection view2 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.ElevationTop);
                        ViewSection view3 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.ElevationLeft);
                        ViewSection view4 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.DetailSectionB);
                        ViewSection view5 = AssemblyViewUtils.CreateDetailSection(doc, eachId, AssemblyDetailViewOrientation.ElevationRight);
                        View view6 = AssemblyViewUtils.CreatePartList(doc, eachId);
                        View view7 = AssemblyViewUtils.CreateMaterialTakeoff(doc, eachId);

                        // Scale 100 is applied to the views listed here.
                        ViewUtils.SetViewScale(view1, 100);
                        ViewUtils.SetViewScale(view2, 100);
                        ViewUtils.SetViewScale(view4, 100);
                        ViewUtils.SetViewScale(view5, 100);
                        ViewUtils.SetViewScale(view6, 100);
                        ViewUtils.SetViewScale(view7, 100);

                        // Title block handling matches CreateAllAssemblyViews: the first returned
                        // symbol gives a single scaled sheet. With no title blocks, a sheet is
                        // created from an ElementId built from -1.
                        List<FamilySymbol> titleBlocks = CollectorUtils.GetTitleBlocksFamilySymbols(doc);
                        if (titleBlocks != null && titleBlocks.Count != 0)
                        {
                            foreach (FamilySymbol titleBlock in titleBlocks)
                            {
                                ViewSheet view8 = AssemblyViewUtils.CreateSheet(doc, eachId, titleBlock.Id);
                                ViewUtils.SetViewScale(view8, 100);
                                break;
                            }
                        }
                        else
                        {
                            AssemblyViewUtils.CreateSheet(doc, eachId, new ElementId(-1));
                        }

                        // Counted only when no exception was thrown for this assembly.
                        numberOfAssembliesCreated += 1;
                    }
                    catch { }
                }
            }
            catch { }
            return numberOfAssembliesCreated;
        }

        /// <summary>
        /// Get all sheets, related to assembly
        /// </summary>
        /// <param name="assembly">Assembly</param>
        /// <returns></returns>
        public static List<ViewSheet> GetAssemblySheets(AssemblyInstance assembly)
        {
            // Returns an empty list for a null assembly or on any error.
            List<ViewSheet> sheets = new List<ViewSheet>();
            try
            {
                if (assembly != null)
                {
                    // Scans every non-type sheet in the assembly's own document. The cost grows
                    // with the number of sheets, not with the size of the assembly.
                    FilteredElementCollector col = new FilteredElementCollector(assembly.Document);
                    col.OfClass(typeof(ViewSheet)).WhereElementIsNotElementType();

                    foreach (ViewSheet eachView in col)
                    {
                        if (eachView != null)
                        {
                            try
                            {
                                // A sheet matches when its associated assembly id equals this
                                // assembly's id. A sheet that throws on this check is skipped
                                // without stopping the scan.
                                if (eachView.AssociatedAssemblyInstanceId == assembly.Id)
                                {
                                    sheets.Add(eachView);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return sheets;
        }
        /// <summary>
        /// Get assembly based on element
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static AssemblyInstance GetAssemblyFromElement(this Element e)
        {
            // Lookup order: first the assembly the element belongs to as a member. If the element
            // has none, a view's associated assembly is tried, and then the element itself if it
            // is an AssemblyInstance. A null element goes to the else branch, where both casts
            // give null, so the result is null.
            try
            {
                if (e != null && e.AssemblyInstanceId != ElementId.InvalidElementId)
                {
                    return CollectorUtils.GetElement(e.Document, e.AssemblyInstanceId) as AssemblyInstance;
                }
                else
                {
                    // Only reached when the element has no assembly membership, so a view that is
                    // itself a member would return its owning assembly, not its associated one.
                    View view = e as View;
                    if (view != null)
                    {
                        if (view.AssociatedAssemblyInstanceId != ElementId.InvalidElementId)
                        {
                            return CollectorUtils.GetElement(view.Document, view.AssociatedAssemblyInstanceId) as AssemblyInstance;
                        }
                    }
                    // An assembly instance with no owning assembly of its own resolves to itself.
                    AssemblyInstance ass = e as AssemblyInstance;
                    if (ass != null)
                    {
                        return ass;
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Check if this is assembly view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static bool IsAssemblyView(View view)
        {
            // True exactly when the view has an associated assembly id other than
            // InvalidElementId. A null view is false.
            if (view != null)
            {
                if (view.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Add member in assembly
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <param name="member"></param>
        public static void AddMember(ref AssemblyInstance assemblyInstance, Element member)
        {
            try
            {
                // Null arguments return without any change. Errors from AddMemberIds are
                // swallowed, so the caller gets no signal that the add failed.
                if (assemblyInstance == null || member == null)
                {
                    return;
                }
                // AddMemberIds takes a collection, so the single id is wrapped in a one-item list.
                List<ElementId> ids = new List<ElementId>();
                ids.Add(member.Id);
                assemblyInstance.AddMemberIds(ids);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Add members in assembly
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <param name="membersToAdd"></param>
        public static void AddMembers(ref AssemblyInstance assemblyInstance, List<Element> membersToAdd)
        {
            try
            {
                if (assemblyInstance == null || membersToAdd == null)
                {
                    return;
                }
                // A null entry in membersToAdd throws inside Select. That exception is caught, so
                // no member is added.
                List<ElementId> ids = membersToAdd.Select(x => x.Id).ToList();
                assemblyInstance.AddMemberIds(ids);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Remove members from assembly
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <param name="membersToDelete"></param>
        public static void RemoveMembers(ref AssemblyInstance assemblyInstance, List<Element> membersToDelete)
        {
            try
            {
                if (assemblyInstance == null || membersToDelete == null)
                {
                    return;
                }
                // Same as the add path: one null element makes Select throw and nothing is
                // removed. Errors from RemoveMemberIds are also swallowed.
                List<ElementId> ids = membersToDelete.Select(x => x.Id).ToList();
                assemblyInstance.RemoveMemberIds(ids);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Remove members from assembly
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <param name="membersToDelete"></param>
        public static void RemoveMembers(ref AssemblyInstance assemblyInstance, List<ElementId> membersToDelete)
        {
            try
            {
                // This overload also returns early on an empty list, so RemoveMemberIds is never
                // called with no ids.
                if (assemblyInstance == null || membersToDelete == null || !membersToDelete.Any())
                {
                    return;
                }
                assemblyInstance.RemoveMemberIds(membersToDelete);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Copy assembly instance id
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void CopyAssemblyInstanceId(View source, ref View destination)
        {
            try
            {
                // A null source throws here and is caught. A view without an associated assembly
                // is left unchanged.
                if (source.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    return;
                }
                // Adds the destination view as a member of the source view's associated assembly.
                // If that assembly cannot be resolved, AddMember gets null and returns. The
                // destination reference itself is never reassigned.
                AssemblyInstance assemblyInstance = GetAssemblyInstance(source);
                AddMember(ref assemblyInstance, destination);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Get assembly instance
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static AssemblyInstance GetAssemblyInstance(View view)
        {
            AssemblyInstance instance;
            try
            {
                // Returns null for a null view, a view without an associated assembly, an id that
                // is not an AssemblyInstance, or any exception.
                if (view == null)
                {
                    return null;
                }
                if (view.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    return null;
                }
                instance = CollectorUtils.GetElement(view.Document, view.AssociatedAssemblyInstanceId) as AssemblyInstance;
            }
            catch (Exception)
            {
                instance = null;
            }
            return instance;
        }
        /// <summary>
        /// Get AssemblyInstance members.
        /// Only first level members will be returned.
        /// I.e. elements in AssemblyInstance's members
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <returns>members, where member - Element</returns>
        public static List<Element> GetMembers(this AssemblyInstance assemblyInstance)
        {
            // Only direct members are listed. Nested subcomponents are not expanded here. The
            // result is empty for null input or on error.
            List<Element> membersAsElements = new List<Element>();
            try
            {
                if (assemblyInstance != null)
                {
                    // GetMemberIds is copied into a list before the loop, and each id is resolved
                    // with CollectorUtils.GetElement.
                    List<ElementId> membersIds = assemblyInstance.GetMemberIds().ToList();
                    foreach (ElementId elId in membersIds)
                    {
                        try
                        {
                            // Ids that resolve to null or throw are skipped one by one, so one bad
                            // member does not empty the result.
                            Element memberElement = CollectorUtils.GetElement(assemblyInstance.Document, elId);
                            if (memberElement != null)
                            {
                                membersAsElements.Add(memberElement);
                            }
                        }
                        catch { }
                    }
                }

            }
            catch { }
            return membersAsElements;
        }

        /// <summary>
        /// Add members to assembly
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="membersToAdd"></param>
        public static void AddMembers(ref AssemblyInstance assembly, List<ElementId> membersToAdd)
        {
            try
            {
                // Calls AddMemberIds only for a non-null assembly and a non-empty list. Any
                // failure is caught and leaves the assembly as it was.
                if (assembly != null && membersToAdd != null && membersToAdd.Count > 0)
                {
                    assembly.AddMemberIds(membersToAdd);
                }
            }
            catch { }
        }
        /// <summary>
        /// Recursive method
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="elementsForTag"></param>
        public static void GetAllLowestLevelSubcomonents(AssemblyInstance assembly, ref List<Element> elementsForTag)
        {
            // Appends to the caller's list, which must not be null. It is not cleared, so items
            // from earlier calls stay. Elements already in the list, compared by Id, are not added
            // again.
            if (assembly != null)
            {
                List<Element> members = GetMembers(assembly);
                if (members != null && members.Count > 0)
                {
                    foreach (Element member in members)
                    {
                        if (member is FamilyInstance)
                        {
                            FamilyInstance fi = member as FamilyInstance;
                            if (fi != null)
                            {
                                // A family instance with subcomponents is expanded through
                                // SubComponentsUtils, which adds the lowest-level parts to the
                                // same list. The instance itself is added only when it has no
                                // subcomponents.
                                List<Element> subcomponents = SubComponentsUtils.GetSubComponents(fi);
                                if (subcomponents != null && subcomponents.Count > 0)
                                {
                                    SubComponentsUtils.GetAllLowestLevelSubcomonents(fi, ref elementsForTag, false);
                                }
                                else
                                {
                                    // The duplicate check scans the whole list each time, so cost
                                    // grows with the square of the element count.
                                    if (!elementsForTag.Any(x => x.Id == member.Id))
                                    {
                                        elementsForTag.Add(member);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Members that are not family instances are added directly, with the
                            // same Id-based duplicate check.
                            if (!elementsForTag.Any(x => x.Id == member.Id))
                            {
                                elementsForTag.Add(member);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get all lowest level assembly elements
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <returns></returns>
        public static List<Element> GetAllAssemblyElements(this AssemblyInstance assemblyInstance)
        {
            // Duplicates are removed by UniqueId through the comparer, not by object reference.
            // The same element reached through two members is kept once.
            HashSet<Element> elementsInAssembly = new HashSet<Element>(new ElementEqualityComparerByUniqueId());
            if (assemblyInstance?.Document != null)
            {
                List<Element> lowestElementsLevelInAssembly = new List<Element>();
                // Direct member ids are resolved to elements first. Ids that resolve to null are
                // dropped before the expansion step.
                ICollection<ElementId> elementIdsInAssembly = assemblyInstance.GetMemberIds();

                if (elementIdsInAssembly != null && elementIdsInAssembly.Count > 0)
                {
                    foreach (ElementId elId in elementIdsInAssembly)
                    {
                        Element element = CollectorUtils.GetElement(assemblyInstance.Document, elId);
                        if (element != null)
                        {
                            lowestElementsLevelInAssembly.Add(element);
                        }
                    }

                    if (lowestElementsLevelInAssembly.Count > 0)
                    {
                        // Records the top super component ids already expanded, so each nested
                        // family is walked once even when several of its parts are direct members.
                        HashSet<int> superItemElementIds = new HashSet<int>();
                        foreach (Element element in lowestElementsLevelInAssembly)
                        {
                            if (element != null && element.Id != ElementId.InvalidElementId)
                            {
                                if (element is FamilyInstance)
                                {
                                    FamilyInstance instance = element as FamilyInstance;
                                    if (instance != null)
                                    {
                                        // here and below we have to implement principle of superitem
                                        if (instance.GetSubComponentIds().Count > 0 || instance.SuperComponent != null)
                                        {
                                            // detected superitem
                                            // get superitem 
                                            FamilyInstance tempInstance = SubComponentsUtils.GetSuperComponentFromElement(instance);
                                            
                                            // A member that has subcomponents or a super component
                                            // is replaced by every lowest-level part of its top
                                            // super component. For example, a member that is a
                                            // sub-part of family F, with F holding parts A and B,
                                            // adds A and B, and F is marked as done. A null super
                                            // component adds nothing for this member.
                                            if (tempInstance != null && !superItemElementIds.Contains(tempInstance.Id.IntegerValue))
                                            {
                                                superItemElementIds.Add(tempInstance.Id.IntegerValue);
                                                // we have to take all elements from it - otherwise it deletes all elements from assembly
                                                List<Element> subcomponents = new List<Element>();
                                                // The lowest-level walk fills a new list for this
                                                // super component, and the HashSet then merges those
                                                // parts with the rest.
                                                SubComponentsUtils.GetAllLowestLevelSubcomonents(tempInstance, ref subcomponents, false);
                                                if (subcomponents != null && subcomponents.Count > 0)
                                                {
                                                    foreach (Element ss in subcomponents)
                                                    {
                                                        elementsInAssembly.Add(ss);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // just a single element in list!
                                            elementsInAssembly.Add(element);
                                        }
                                    }
                                    else
                                    {
                                        // Unreachable in practice, because the is-check above
                                        // already ensures the cast to FamilyInstance succeeds.
                                        elementsInAssembly.Add(element);
                                    }
                                }
                                else
                                {

                                    // Elements that are not family instances, such as walls, are
                                    // kept as they are.
                                    elementsInAssembly.Add(element);
                                }
                            }
                        }
                    }
                }
            }
            // Removes any element whose Id is InvalidElementId before returning. A null assembly
            // or one without a document gives an empty list.
            return elementsInAssembly.ToList().Where(x => x.Id != ElementId.InvalidElementId).ToList();
        }
        /// <summary>
        /// Set assembly transform
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="transformDirection"></param>
        /// <returns></returns>
        public static bool SetAssemblyTransform(AssemblyInstance instance, XYZ transformDirection, Element mainElement,
                                                bool flipFrontView = false, bool isUpdateOperation = false)
        {
            try
            {

                // On creation the rotation is always tried. On update it is tried only when
                // flipFrontView is true, so an update without a flip returns false and changes
                // nothing.
                bool canContinue = !isUpdateOperation ||        // is creation
                                   (isUpdateOperation &&        // is update and
                                    flipFrontView);             // user wants to flip view
                if (instance != null && transformDirection != null && canContinue)
                {
                    // The default front direction is -Y, and a flip turns it to +Y. The angle is
                    // measured from this direction.
                    XYZ forwardViewOrientation = XYZ.BasisY.Negate();
                    if (flipFrontView)
                    {
                        forwardViewOrientation = XYZ.BasisY;
                    }
                    // AngleOnPlaneTo gives the counterclockwise angle about Z, from 0 up to just
                    // under 2π. For example, with forward = -Y and transformDirection = +X the
                    // angle is π/2. With a flip it is 3π/2.
                    double angle = forwardViewOrientation.AngleOnPlaneTo(transformDirection, XYZ.BasisZ);
                    // Rotates about a vertical axis through the assembly's location point. The
                    // next line replaces the origin with that point, so the transform keeps the
                    // rotated basis and places its origin at the location point.
                    Transform transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, BelveTra.Geometry.LocationUtils.GetLocationPointPoint(instance));
                    transform.Origin = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(instance);
                    
                    // check if there is such a transform in that assembly and if is not - use it
                    Transform currentAssemblyTransform = instance.GetTransform();
                    // The transform is written only when it differs from the current one. This
                    // makes repeated calls with the same direction return false without editing
                    // the document.
                    bool canChange = !BelveTra.Geometry.TransformUtils.IsTwoTransformsEqual(currentAssemblyTransform, transform, false);
                    if (canChange)
                    {
                        // True means the transform was actually changed. Any exception, including
                        // one from SetTransform, ends in the false return below.
                        instance.SetTransform(transform);
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Get assembly transformation
        /// </summary>
        /// <param name="assemblie"></param>
        /// <returns></returns>
        public static Transform GetAssemblyTransform(AssemblyInstance assemblie)
        {
            // Returns null for a null assembly. Otherwise it returns the assembly's current
            // transform.
            Transform transform = null;
            if (assemblie != null)
            {
                transform = assemblie.GetTransform();
            }
            return transform;
        }
        /// <summary>
        /// Get list of assemblies for which can be created views
        /// </summary>
        /// <returns></returns>
        public static List<ElementId> GetCreatedAssembliesForViews(List<AssemblyInstance> createdAssemblies)
        {
            // Returns ids in input order. A null list gives an empty result.
            List<ElementId> assemblyIdsToCreateViews = new List<ElementId>();
            try
            {
                if (createdAssemblies != null)
                {
                    foreach (AssemblyInstance assembly in createdAssemblies)
                    {
                        try
                        {
                            // Keeps only assemblies that Revit reports as allowing view creation.
                            // A null entry throws, is caught and skipped. The ids returned are the
                            // form CreateAllAssemblyViews and GetUniqeAssemblies take.
                            if (assembly.AllowsAssemblyViewCreation())
                            {
                                assemblyIdsToCreateViews.Add(assembly.Id);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return assemblyIdsToCreateViews;
        }
        /// <summary>
        /// Get main (host) element of assembly
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <returns></returns>
        public static Element GetMainElementOfAssembly(this AssemblyInstance assemblyInstance)
        {
            // The member list from the out overload is thrown away here.
            List<Element> members;
            return GetMainElementOfAssembly(assemblyInstance, out members);
        }
        /// <summary>
        /// Get main (host) element of assembly
        /// Get all assembly elements
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <returns></returns>
        public static Element GetMainElementOfAssembly(AssemblyInstance assemblyInstance, out List<Element> members)
        {
            // members is set to an empty list first, so callers get a non-null list even when the
            // assembly is null.
            members = new List<Element>();
            Element mainElement = null;
            try
            {
                if (assemblyInstance != null)
                {
                    members = GetMembers(assemblyInstance);
                    // main is first element, but we have to check if is is discipline!
                    // if it is, we have to check the second element
                    mainElement = members.FirstOrDefault(); // for most cases it is it
                    // The first direct member is taken first. If its category is not the
                    // assembly's naming category, the first member of that category is used
                    // instead.
                    if (mainElement != null)
                    {
                        if (mainElement.Category.Id != assemblyInstance.NamingCategoryId)
                        {
                            // get element with main element category
                            Element bbb = members.FirstOrDefault(x => x.Category.Id == assemblyInstance.NamingCategoryId);
                            // May become null when no member has the naming category. If a
                            // category read throws, the catch keeps whatever value mainElement
                            // held at that point.
                            mainElement = bbb;
                        }
                    }
                }
            }
            catch { }
            return mainElement;
        }
        /// <summary>
        /// Get all main (host) elements of assembly
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <returns></returns>
        public static List<Element> GetMainElementsOfAssembly(AssemblyInstance assemblyInstance)
        {
            List<Element> members;
            return GetMainElementsOfAssembly(assemblyInstance, out members);
        }
        /// <summary>
        /// Get all main (host) elements of assembly
        /// Get all assembly elements
        /// </summary>
        /// <param name="assemblyInstance"></param>
        /// <returns></returns>
        public static List<Element> GetMainElementsOfAssembly(this AssemblyInstance assemblyInstance, out List<Element> members)
        {
            members = new List<Element>();
            List<Element> mainElements = new List<Element>();
            try
            {
                // Returns every direct member whose category id equals the naming category id. A
                // null assembly or a member whose category read throws ends in the catch, leaving
                // mainElements empty.
                members = GetMembers(assemblyInstance);
                // main elements are those of the assembly naming category
                mainElements = members.FindAll(x => x.Category.Id == assemblyInstance.NamingCategoryId);
            }
            catch { }
            return mainElements;
        }
        /// <summary>
        /// Add only members that are valid for assembly
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="memberToAdd"></param>
        public static void AddValidMembers(this AssemblyInstance assembly, List<ElementId> memberToAdd)
        {
            try
            {
                if (assembly != null)
                {
                    // Each id is checked on its own against the assembly with
                    // AreElementsValidForAssembly, not as a group. Ids that pass only when
                    // combined with others are dropped. A null list throws and is caught without
                    // adding anything.
                    List<ElementId> validMembers = memberToAdd.Where(memeberToAdd => AssemblyInstance.AreElementsValidForAssembly(assembly.Document, new List<ElementId>() { memeberToAdd }, assembly.Id)).ToList();
                    if (validMembers.Any())
                    {
                        assembly.AddMemberIds(validMembers);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Get assembly instance types in project
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<AssemblyType> GetAllAssemblyTypes(Document doc)
        {
            // Delegates to CollectorUtils to gather every AssemblyType in the document.
            return CollectorUtils.GetElementTypes<AssemblyType>(doc);
        }
        /// <summary>
        /// Validate if name of new assembly is unique
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsAssemblyTypeNameUnocuppied(Document doc, string name)
        {
            if (doc != null && !String.IsNullOrWhiteSpace(name))
            {
                // Ordinal, case-sensitive comparison against every assembly type name. With no
                // types at all, All returns true. A null document or blank name is reported as not
                // free (false).
                return AssemblyUtils.GetAllAssemblyTypes(doc).All(x => x.Name != name);
            }
            return false;
        }
        /// <summary>
        /// Get all assemblies
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<AssemblyInstance> GetAllAssemblyInstances(Document doc)
        {
            // Delegates to CollectorUtils to gather every AssemblyInstance in the document.
            return CollectorUtils.GetElements<AssemblyInstance>(doc);
        }
        /// <summary>
        /// Check if assembly have more than one instances on project
        /// </summary>
        /// <param name="assemblie"></param>
        /// <returns></returns>
        public static bool HasMoreThanOneAssemblyInstance(AssemblyInstance assemblie)
        {
            if (assemblie != null)
            {
                // Counts by type name in the assembly's own document. A null assembly returns
                // false.
                return HasMoreThanOneAssemblyInstance(assemblie.Document, assemblie.AssemblyTypeName);
            }
            return false;
        }
        /// <summary>
        /// Check if assembly have more than one instances on project
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="assemblyTypeName"></param>
        /// <returns></returns>
        public static bool HasMoreThanOneAssemblyInstance(Document doc, string assemblyTypeName)
        {
            // True only when two or more instances share exactly this type name, so a single
            // instance, or a name with no instances, returns false.
            return AssemblyUtils.GetAllAssemblyInstances(doc).Count(ass => ass.AssemblyTypeName == assemblyTypeName) > 1;
        }
    }
}
