/*
 * Finds the instances that belong to virtual grids, either from the user's selection or a prompt,
 * or by scanning the family instances stored against given spaces. Both space scans share one
 * path: a bounding-box query per space, narrowed to non-type family instances of the given
 * categories. An instance is then kept only when its stored space has the same UniqueId, with an
 * optional group-id whitelist. Other helpers read the extensible-storage data written by
 * GroupingSchema and VGridSchema, either to follow a binding to an instance of another group or to
 * list distinct group ids.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.Utilities;
using System;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.ElementExtentions;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    public class VirtualGridSubcomponent
    {
        /// <summary>
        /// Uses the current selection first, keeping family instances that pass filter; only when
        /// none qualify does it prompt once for a single element. The result is empty when the
        /// prompt returns nothing or an element that is not a family instance.
        /// </summary>
        public static List<FamilyInstance> GetVGSubComponentsFromSelectionOrPrompt(Document doc, ISelectionFilter filter)
        {
            List<Element> elements = SelectionUtils.GetElementsSelected(doc);
            List<FamilyInstance> srs = new List<FamilyInstance>();
            FamilyInstance fi = null;
            if (elements != null && elements.Count > 0)
            {
                foreach (Element e in elements)
                {
                    if (filter.AllowElement(e))
                    {
                        fi = e as FamilyInstance;
                        if (fi != null)
                        {
                            srs.Add(fi);
                        }
                    }
                }
            }
            if(srs.Count == 0)
            {
                // A fresh UIDocument is wrapped around doc for the prompt, and the caption text
                // comes from localized resources.
                Element e = SelectionUtils.PromptUserToSelectInModel(new UIDocument(doc), ObjectType.Element, filter, Localization.GetString("globalCaptionSelectVirtuallGrid"), true);
                if (e != null)
                {
                    fi = e as FamilyInstance;
                    if (fi != null)
                    {
                        srs.Add(fi);
                    }
                }
            }
            return srs;
        }
        /// <summary>
        /// Returns the instances assigned to any of the given spaces, optionally limited to
        /// uniqueGroupIds and always limited to those that filter allows. An instance is added once
        /// per matching space, so a space listed twice adds its instances twice.
        /// </summary>
        public static List<FamilyInstance> GetAllVGSubcomponentsInSpatialElements(List<SpatialElement> foundSpatialElements, 
            List<string> uniqueGroupIds,
            ICollection<int> categoryIds, ISelectionFilter filter)
        {
            // The category filters are OR-ed, so an instance in any one of the categoryIds passes.
            ElementFilter moreCategoryFilter = new LogicalOrFilter(ElementFilterUtils.GetCategoryFilter(categoryIds));
            List<FamilyInstance> elementFiIntersecting = new List<FamilyInstance>();

            foreach (SpatialElement spaceFound in foundSpatialElements)
            {
                string spaceElementId = spaceFound.UniqueId;
                // Spaces without a bounding box are skipped. The box only narrows the search; the
                // stored space checked below decides assignment.
                BoundingBoxXYZ bbiFirst = spaceFound.get_BoundingBox(null);
                if (bbiFirst == null)
                    continue;

                Outline outline = new Outline(bbiFirst.Min, bbiFirst.Max);
                BoundingBoxIntersectsFilter bbNonIntersectsFilter = new BoundingBoxIntersectsFilter(outline);
                // The tolerance is in Revit internal length units, which are feet.
                bbNonIntersectsFilter.Tolerance = 0.1;
                FilteredElementCollector collector = new FilteredElementCollector(spaceFound.Document);
                collector.WherePasses(bbNonIntersectsFilter);
                if (collector == null)
                    continue;
                //APPLY FILTER TO GET ONLY FAMILY INSTANCE FROM THE UNDERLYING DOCUMENT
                collector.OfClass(typeof(FamilyInstance)).WhereElementIsNotElementType().WherePasses(moreCategoryFilter);
                foreach (Element fiEachLooped in collector)
                {
                    FamilyInstance fi = fiEachLooped as FamilyInstance;
                    if (fi != null && fiEachLooped != null && fiEachLooped.Category != null)
                    {
                        SpatialElement checkSpStored = fi.GetSpatialElement(false);
                        if (checkSpStored.Exists())
                        {
                            // The bounding box can catch instances of neighbouring spaces, so the
                            // instance's own stored space must be this one.
                            if (checkSpStored.UniqueId == spaceElementId)
                            {
                                // A null uniqueGroupIds means no group restriction, while an empty
                                // list admits nothing.
                                if (uniqueGroupIds == null)
                                {
                                    if (filter.AllowElement(fiEachLooped))
                                    {
                                        elementFiIntersecting.Add(fi);
                                    }
                                }
                                else
                                {
                                    // Group ids here come straight from RvtGroup.GetGroupID, with
                                    // no fallback as in GetAllGroupingElementsInSpatialElements.
                                    string eachGroupId = RvtGroup.GetGroupID(fi);
                                    if ((uniqueGroupIds != null) && (uniqueGroupIds.Contains(eachGroupId)))
                                    {
                                        if (filter.AllowElement(fiEachLooped))
                                        {
                                            elementFiIntersecting.Add(fi);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return elementFiIntersecting;
        }

        /// <summary>
        /// Runs the same scan as GetAllVGSubcomponentsInSpatialElements, but with no selection
        /// filter and a different way of reading the group id.
        /// </summary>
        public static List<FamilyInstance> GetAllGroupingElementsInSpatialElements(List<SpatialElement> foundSpatialElements,
            List<string> uniqueGroupIds,
            ICollection<int> categoryIds)
        {
            ElementFilter moreCategoryFilter = new LogicalOrFilter(ElementFilterUtils.GetCategoryFilter(categoryIds));
            List<FamilyInstance> elementFiIntersecting = new List<FamilyInstance>();

            foreach (SpatialElement spaceFound in foundSpatialElements)
            {
                string spaceElementId = spaceFound.UniqueId;
                BoundingBoxXYZ bbiFirst = spaceFound.get_BoundingBox(null);
                if (bbiFirst == null)
                    continue;

                Outline outline = new Outline(bbiFirst.Min, bbiFirst.Max);
                BoundingBoxIntersectsFilter bbNonIntersectsFilter = new BoundingBoxIntersectsFilter(outline);
                bbNonIntersectsFilter.Tolerance = 0.1;
                FilteredElementCollector collector = new FilteredElementCollector(spaceFound.Document);
                collector.WherePasses(bbNonIntersectsFilter);
                if (collector == null)
                    continue;
                //APPLY FILTER TO GET ONLY FAMILY INSTANCE FROM THE UNDERLYING DOCUMENT
                collector.OfClass(typeof(FamilyInstance)).WhereElementIsNotElementType().WherePasses(moreCategoryFilter);
                foreach (Element fiEachLooped in collector)
                {
                    FamilyInstance fi = fiEachLooped as FamilyInstance;
                    if (fi != null && fiEachLooped != null && fiEachLooped.Category != null)
                    {
                        SpatialElement checkSpStored = fi.GetSpatialElement(false);
                        if (checkSpStored.Exists())
                        {
                            if (checkSpStored.UniqueId == spaceElementId)
                            {
                                if (uniqueGroupIds == null)
                                {
                                    elementFiIntersecting.Add(fi);
                                }
                                else
                                {
                                    // The group from RvtGroup.GetGroup is used unless it is one of
                                    // the two invalid markers, in which case GetGroupID supplies
                                    // the id compared with uniqueGroupIds.
                                    string eachGroupId = RvtGroup.GetGroup(fi);
                                    if (eachGroupId == "--INVALID--" || eachGroupId == "-INVALID_GROUP-")
                                    {
                                        eachGroupId = RvtGroup.GetGroupID(fi);
                                    }
                                    if ((uniqueGroupIds != null) && (uniqueGroupIds.Contains(eachGroupId)))
                                    {
                                        elementFiIntersecting.Add(fi);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return elementFiIntersecting;
        }

        /// <summary>
        /// Returns the first selected element that vgFilter allows, cast to FamilyInstance, without
        /// prompting; that result is null if the element is not a family instance. With no allowed
        /// selection it prompts once and returns the picked instance or null.
        /// </summary>
        public static FamilyInstance GetVirtualGridFromSelectionOrPrompt(Document doc, ISelectionFilter vgFilter)
        {
            List<Element> elements = SelectionUtils.GetElementsSelected(doc);
            FamilyInstance virtualGrid = null;
            if (elements != null && elements.Count > 0)
            {
                foreach (Element e in elements)
                {
                    if (vgFilter.AllowElement(e))
                    {
                        virtualGrid = e as FamilyInstance;
                        return virtualGrid;
                    }
                }
                // Reaching here means no selected element passed vgFilter, so the prompt below
                // runs.
                virtualGrid = null;
            }
            if (virtualGrid != null) return virtualGrid;
            Element eRequested = SelectionUtils.PromptUserToSelectInModel(new UIDocument(doc), ObjectType.Element, vgFilter, Localization.GetString("globalCaptionSelectVirtuallGrid"), true);
            if (eRequested != null)
            {
                virtualGrid = eRequested as FamilyInstance;
            }
            return virtualGrid;
        }
        /// <summary>
        /// Follows a binding: it reads the XML that GroupingSchema.SetSchemaFieldsXY stored in the
        /// typeName field and deserializes it into MepSchemaSubclass. It then looks up the
        /// instances of the group named by BindsToGroup within selectedFI's space and returns the
        /// first. The result is null when the instance has no space, the schema or entity is
        /// missing, the XML yields no object or binding, or the group is empty.
        /// </summary>
        public static FamilyInstance GetVGSubComponentFromElement(Document doc, FamilyInstance selectedFI)
        {
            SpatialElement spaceElement = selectedFI.GetSpatialElement(false);
            if (spaceElement != null)
            {
                Schema schema = GroupingSchema.GetSchema();
                if (schema == null) return null;
                Entity entity = selectedFI.GetEntity(schema);
                if (entity.IsValid())
                {
                    string typeName = entity.Get<string>(GroupingSchema.typeName);

                    MepSchemaSubclass serializedTypeData = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeName, typeof(MepSchemaSubclass), true) as MepSchemaSubclass;
                    if (serializedTypeData != null)
                    {
                        GroupToGroupBinding bindingObject = serializedTypeData.binding;
                        if (bindingObject != null)
                        {
                            List<FamilyInstance> bindedElements = RvtGroup.GetGroupElementsVG(spaceElement, bindingObject.BindsToGroup);
                            if (bindedElements.Count > 0)
                            {
                                return bindedElements[0];
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Collects distinct group ids from the VGridSchema groupID field in first-seen order,
        /// skipping instances without a valid entity and blank ids. For ids A, A, B the result is
        /// A, B. A null input or an unregistered schema gives an empty list.
        /// </summary>
        public static List<string> GetUniqueGroupsFromElements(List<FamilyInstance> vgSubcomponents)
        {
            List<string> groupListVGSubComponents = new List<string>();
            if(vgSubcomponents != null)
            {
                Schema schemaGrid = VGridSchema.GetSchema();
                if(schemaGrid != null)
                {
                    foreach(FamilyInstance fi in vgSubcomponents)
                    {
                        Entity groupEntity = fi.GetEntity(schemaGrid);
                        if (groupEntity.IsValid())
                        {
                            string groupID = groupEntity.Get<string>(VGridSchema.groupID);
                            if(!string.IsNullOrWhiteSpace(groupID))
                            {
                                if (!groupListVGSubComponents.Any(x => x == groupID))
                                {
                                    groupListVGSubComponents.Add(groupID);
                                }
                            }
                        }
                    }
                }
            }
            return groupListVGSubComponents;
        }
    }
}
