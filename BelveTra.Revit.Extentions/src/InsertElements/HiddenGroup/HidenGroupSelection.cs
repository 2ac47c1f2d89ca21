/*
 * Selects, from one picked hidden-group family instance, the other family instances of the same
 * category that sit in the same room or space. SelectElementsWithSameHiddenGroup gets the picked
 * instance and passes it to GetSpatialElementsInElements to resolve its spatial element. It then
 * calls GetAllHiddenGroupInSpatialElements to collect candidates and puts them into the UI
 * selection. Both helpers call GetSpatialElement(false), so their unique ids can be compared.
 */
using System;
using System.Collections.Generic;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using BelveTra.Revit.Extentions.Utilities;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.Extentions.InsertElements.HiddenGroup
{
    public class HidenGroupSelection
    {
        public static Result SelectElementsWithSameHiddenGroup(UIDocument uiDocument, bool sellectAllGroups = false)
        {
            var doc = uiDocument.Document;
            var el = HiddenGroupUtilities.GetHiddenGroupElementFromSelectionOrPrompt(doc,
                new HiddenGroupElementSelectionFilter());
            // A null pick ends the command as Succeeded, leaving the current selection untouched.
            if (el != null)
            {
                List<FamilyInstance> selectedEl = new List<FamilyInstance>();
                selectedEl.Add(el);
                var spatial = GetSpatialElementsInElements(doc, selectedEl);
                // The selection is cleared before the room check, so the failure path below also
                // leaves nothing selected.
                SelectionUtils.ClearSelection(uiDocument);
                if (spatial.Count > 0)
                {
                    // Null means no group restriction: GetAllHiddenGroupInSpatialElements skips
                    // the group-id test entirely. Only the list built from the picked element
                    // narrows results to its groups.
                    List<string> groupIds = null;
                    if (!sellectAllGroups)
                    {
                        groupIds = VirtualGridSubcomponent.GetUniqueGroupsFromElements(selectedEl);
                    }

                    var hiddenGroupInRooms = GetAllHiddenGroupInSpatialElements(spatial, groupIds,
                        new List<int>() { el.Category.Id.IntegerValue });
                    SelectionUtils.SelectElements(uiDocument, hiddenGroupInRooms, true);
                }
                else
                {
                    // This path runs when the picked instance resolves to no room or space, and
                    // the command reports Failed.
                    MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageNoSpaceOrRoomFound"),
                        MessageBoxIcon.Warning, true, false);
                    return Result.Failed;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns instances whose bounding box meets a spatial element's box and whose own spatial
        /// element is that same one. A non-null uniqueGroupIds also requires the group id to be in
        /// the list, and a non-null filter must allow the element.
        /// </summary>
        public static List<FamilyInstance> GetAllHiddenGroupInSpatialElements(List<SpatialElement> foundSpatialElements,
            List<string> uniqueGroupIds, ICollection<int> categoryIds, ISelectionFilter filter = null)
        {
            // This must match the false passed in GetSpatialElementsInElements, so that UniqueId
            // comparisons refer to the same lookup.
            bool useGetSpatialElement = false;
            ElementFilter filterCat =
                new LogicalOrFilter(ElementFilterUtils.GetCategoryFilter(categoryIds));
            List<FamilyInstance> elementsInSpatial = new List<FamilyInstance>();
            foreach (SpatialElement insert in foundSpatialElements)
            {
                string spatialUniqueId = insert.UniqueId;
                // A null view asks Revit for the model-space bounding box rather than a
                // view-specific one.
                var bboxUnion = insert.get_BoundingBox(null);
                
                    //get it out of the Element's BoundingBox
                    Outline out1 = new Outline(bboxUnion.Min, bboxUnion.Max);

                    if (out1 == null)
                    {
                        return null;
                    }

                    //A filter that returns all elements whose bounding boxes intersect the outline.
                    BoundingBoxIntersectsFilter bbInsersectsFilter = new BoundingBoxIntersectsFilter(out1);
                    // The tolerance is in Revit internal units (feet), so elements just at the box
                    // edge are still tested.
                    bbInsersectsFilter.Tolerance = 0.1;
                    FilteredElementCollector intersecCollector = new FilteredElementCollector(insert.Document)
                        .WherePasses(bbInsersectsFilter);
                    if (intersecCollector == null)
                    {
                        continue;
                    }

                // FilteredElementCollector applies these filters to the collector itself, so the
                // loop below sees them even though the returned reference is not kept.
                intersecCollector.OfClass(typeof(FamilyInstance)).WhereElementIsNotElementType()
                    .WherePasses(filterCat);
                foreach (var familyInstanceElement in intersecCollector)
                    {
                        var familyInstance = familyInstanceElement as FamilyInstance;
                        if (familyInstance != null && familyInstanceElement != null &&
                            familyInstance.Category != null)
                        {
                            var spatialEl = familyInstance
                                .GetSpatialElement(useGetSpatialElement);
                            if (spatialEl != null)
                            {

                                // The box test is coarse, since a neighbouring room's elements can
                                // overlap this box. Only instances that resolve to this exact
                                // spatial element are kept.
                                if (spatialEl.UniqueId == spatialUniqueId)
                                {
                                    if (uniqueGroupIds == null)
                                    {
                                        if (filter != null)
                                        {
                                            if (filter.AllowElement(familyInstanceElement))
                                            {
                                                elementsInSpatial.Add(familyInstance);
                                            }
                                        }
                                        else
                                        {
                                            elementsInSpatial.Add(familyInstance);
                                        }
                                    }
                                    else
                                    {
                                        // The instance's group id is matched against the list by
                                        // plain string equality.
                                        string groupID = RvtGroup.GetGroupID(familyInstance);
                                        if (uniqueGroupIds != null && uniqueGroupIds.Contains(groupID))
                                        {
                                            if (filter != null)
                                            {
                                                if (filter.AllowElement(familyInstanceElement))
                                                {
                                                    elementsInSpatial.Add(familyInstance);
                                                }
                                            }
                                            else
                                            {
                                                elementsInSpatial.Add(familyInstance);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
            }

            return elementsInSpatial;
        }

        public static List<SpatialElement> GetSpatialElementsInElements(Document doc, List<FamilyInstance> elements)
        {
            // Maps each instance to its spatial element, drops those with none and keeps one
            // unique id per room. For example, two instances in room A and one in no room yield a
            // single id.
            var uniqueIds = elements.Select(item =>
                    new
                    {
                        item,
                        roomEl = item.GetSpatialElement(false)
                    }).Where(a => a.roomEl != null)
                .Select(a => new
                {
                    a, uid = a.roomEl.UniqueId
                }).Select(a => a.uid).Distinct();
            List<SpatialElement> roomsEl = new List<SpatialElement>();
            foreach (var s in uniqueIds)
            {
                // Each id is resolved back to an element. Anything missing or not a SpatialElement
                // is dropped, so the result can be empty, and the caller treats an empty result as
                // no room found.
                var spatialEl = CollectorUtils.GetElement(doc, s) as SpatialElement;
                if (spatialEl != null)
                {
                    roomsEl.Add(spatialEl);
                }
            }

            // Order follows the first instance seen in each room, because Distinct keeps first
            // occurrences.
            return roomsEl;
        }
    }
}
