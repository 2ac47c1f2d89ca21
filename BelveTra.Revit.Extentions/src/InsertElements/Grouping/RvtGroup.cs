/*
 * Keeps groups of family instances that sit on an XY grid of points, with each member's group key
 * and 1-based grid position held in extensible storage entities on the element. Two storage
 * layouts are read: one holds a GroupName field (the schema from GetSchema or GroupingSchema), the
 * other a GroupID field from VGridSchema, and several lookups fall back from one layout to the
 * other. UpdateGroupElementsXYAuto is the main path. It compares the member count with the
 * requested count and adds or deletes instances cell by cell. It then copies type, parameters and
 * entities from the reference instance to every member, rewrites the grouping entities and records
 * member ids in project-level persistence. Most collectors find members by scanning elements whose
 * bounding boxes meet the spatial element's box, in every document that
 * DocumentUtils.GetAllDocuments returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.Extentions.InsertElements.Grouping
{
    /// <summary>
    /// Holds no instance state; every member shown is static or constant, so the class works as a
    /// set of helpers over Revit elements and their storage entities.
    /// </summary>
    public class RvtGroup
    {
        /// <summary>
        /// Returned by GetGroup when no GroupName entity can be read. GetGroupID uses a different
        /// marker, "--INVALID--", so callers must compare each result against the marker of the
        /// method that produced it.
        /// </summary>
        public const string invalidGroup = "-INVALID_GROUP-";
        #region GroupUtilErrors
        /// <summary>
        /// Returns true when either storage layout yields a key. The VGrid GroupID is checked
        /// first, so an element carrying only the GroupName entity still counts as grouped.
        /// </summary>
        public static bool IsElementBelongingToAnyGroup(Element el)
        {
            if (RvtGroup.GetGroupID(el) != "--INVALID--")
                return true;
            else if (RvtGroup.GetGroup(el) != invalidGroup)
                return true;
            return false;
        }
        public static string GetGroupID(Element groupElement)
        {
            // Stays the result when the schema is missing, when the element has no valid entity,
            // or when reading the field throws.
            string groupId = "--INVALID--";
            Schema schema = VGridSchema.GetSchema();
            if (schema == null)
                return groupId;

            // GetEntity gives back an entity that is not valid when the element holds no data for
            // this schema, which is why IsValid is tested before reading.
            Entity entity = groupElement.GetEntity(schema);
            if (entity.IsValid())
                try
                {
                    // Any exception while reading the field is swallowed, so the method returns
                    // the "--INVALID--" marker instead of failing.
                    groupId = entity.Get<string>("GroupID");

                }
                catch { }
            return groupId;
        }
        /// <summary>
        /// Reads the GroupName field through the schema from GetSchema. Unlike GetGroupID, errors
        /// while reading the field are not caught here and reach the caller.
        /// </summary>
        public static string GetGroup(Element el)
        {
            Schema schema = GetSchema();
            if (schema != null)
            {
                Entity entityE1 = el.GetEntity(schema);
                if (entityE1.IsValid())
                {
                    // The field is looked up by name on the schema and then read as a string.
                    return entityE1.Get<string>(schema.GetField("GroupName"));
                }
            }
            return invalidGroup;
        }
        /// <summary>
        /// Returns distinct group keys from the instances, in first-seen order. The VGrid GroupID
        /// is preferred, and the GroupName value is used when the id is the marker; elements with
        /// neither are skipped. For example, instances with ids A, A and one instance that has only
        /// the name G give [A, G]. A null list gives an empty result.
        /// </summary>
        public static List<string> GetUniqueGroupsFromElements(List<FamilyInstance> vgSubcomponents)
        {
            List<string> uniqueGroups = new List<string>();
            if (vgSubcomponents != null)
            {
                foreach (FamilyInstance fi in vgSubcomponents)
                {
                    string groupId = RvtGroup.GetGroupID(fi);
                    if (groupId != "--INVALID--")
                    {
                        // The Any check keeps the list free of duplicates without changing the
                        // order in which keys were first met.
                        if (!uniqueGroups.Any(x => x == groupId))
                            uniqueGroups.Add(groupId);
                    }
                    else
                    {
                        // From here groupId holds the group name. GetGroup is called again in the
                        // condition below, and that second result decides whether the key is
                        // added.
                        groupId = RvtGroup.GetGroup(fi);
                        if (RvtGroup.GetGroup(fi) != invalidGroup)
                            if (!uniqueGroups.Any(x => x == groupId))
                                uniqueGroups.Add(groupId);
                    }
                }
            }
            return uniqueGroups;

        }
        #endregion

        /// <summary>
        /// Brings groupElements to nrOfItems cells. The count difference picks add, delete or
        /// neither, and every branch then syncs type and parameters from fi. fi is passed by ref
        /// because adding or deleting may remove the reference instance and point fi at another
        /// member. Flags then choose which grouping entities are rewritten, and member ids are
        /// persisted. The list returned is the same list object that was passed in, changed in
        /// place.
        /// </summary>
        public static List<InsertedElement> UpdateGroupElementsXYAuto(IElementInsertion insertManager, ref FamilyInstance fi, List<InsertedElement> groupElements, int nrOfItems, XYZ[,] coords,
            Document doc, string bindsToGroup, Level l = null, bool ungroupElements = false, bool createHiddenGroup = true, bool diffusers = false,
            IVirtualGridManager vgManager = null, bool createVGGroup = false)
        {
            int currentItems = groupElements.Count;
            int elementsToAdd = 0;
            int elementsToDelete = 0;

            // Example: with 4 members and nrOfItems 6, difference is 2 and two additions are
            // requested; with nrOfItems 3, difference is -1 and one deletion is requested.
            int difference = nrOfItems - currentItems;
            if (difference > 0)
            {
                elementsToAdd = difference;
            }
            else if (difference < 0)
            {
                elementsToDelete = Math.Abs(difference);
            }

            // When the counts match, no cells are added or removed, even if some occupied cells in
            // coords are now null. Only type and parameters are synced.
            if (difference == 0)
            {
                RvtGroup.UpdateFamilySymbolIfNeededXY(fi, groupElements);
                RvtGroup.UpdateGroupParametersXY(fi, groupElements);
            }
            else
            {
                if (elementsToAdd != 0)
                {
                    // AddElementsToGroupXY also deletes members whose cells became null, so this
                    // branch can both add and remove instances.
                    RvtGroup.AddElementsToGroupXY(insertManager, ref fi, elementsToAdd, ref groupElements, coords, doc, l);
                    RvtGroup.UpdateFamilySymbolIfNeededXY(fi, groupElements);
                    RvtGroup.UpdateGroupParametersXY(fi, groupElements);
                }
                else if (elementsToDelete != 0)
                {
                    //deleted
                    RvtGroup.RemoveElementsFromGroupXYAuto(ref fi, elementsToDelete, ref groupElements, coords);
                    // The sync runs after deletion, using fi as it stands after any re-pointing
                    // done by the removal step.
                    RvtGroup.UpdateFamilySymbolIfNeededXY(fi, groupElements);
                    RvtGroup.UpdateGroupParametersXY(fi, groupElements);
                }
            }

            // Carries the existing group key into the rewrite so the group keeps its name. The VG
            // branch below overwrites it before using it.
            string oldGroupName = "";
            // With ungroupElements set, no GroupName entities are written. The empty branch only
            // stops the hidden-group rewrite.
            if (ungroupElements)
            {
            }
            else if (createHiddenGroup)
            {
                // The hidden group and the VG group below use opposite binding types, both built
                // with the same bindsToGroup value.
                var binding = new GroupToGroupBinding(GroupToGroupBindingType.ObjectToPalceHolder, bindsToGroup);
                try
                {
                    // Indexing [0] throws on an empty list. The catch then leaves oldGroupName as
                    // "", and MakeGroupXY generates a new Guid name.
                    oldGroupName = RvtGroup.GetGroup(groupElements[0].Fi);
                    if (oldGroupName == invalidGroup)
                        oldGroupName = "";
                }
                catch { }
                // An empty string is passed as xParameterName, and the old name is reused so the
                // rewritten entities keep the same GroupName.
                RvtGroup.MakeGroupXY(groupElements, fi.GetSpatialElement(), "", binding, oldGroupName, vgManager);
            }

            if (createVGGroup)
            {
                var binding = new GroupToGroupBinding(GroupToGroupBindingType.PlaceHolderToObject, bindsToGroup);
                try
                {
                    // When the first member has no VG group id, a fresh Guid string becomes the
                    // group id. If reading throws, oldGroupName keeps its value from the branch
                    // above, which is either "" or the hidden group name.
                    oldGroupName = RvtGroup.GetGroupID(groupElements[0].Fi);
                    if (oldGroupName == "--INVALID--")
                        oldGroupName = Guid.NewGuid().ToString();
                }
                catch { }

                // Grid info and extend info both come from vgManager, so without a manager no
                // subcomponent entities are written even when createVGGroup is set.
                if (vgManager != null)
                {
                    RvtGroup.MakeGroupSubcomponents(groupElements, oldGroupName, // groupName
                    vgManager.GridInfo, //gridInfo
                    fi.GetSpatialElement(), //spatialElement
                    binding, //binding
                    vgManager.ExtendedInfo ); // extendinfo
                }
            }

            // Persistence is keyed by the VGrid GroupID by default and by the GroupName value when
            // diffusers is true. The key is read after the entity writes above.
            if (!diffusers)
            {
                GroupProjectInfoPersistence persistence = new GroupProjectInfoPersistence(doc, true);
                // Every member's element id is stored under that key, and Serialize then writes
                // the persistence data.
                persistence.SetGroupIds(RvtGroup.GetGroupID(groupElements[0].Fi), InsertedElement.ToElementIds(groupElements));
                persistence.Serialize();
            }
            else
            {
                GroupProjectInfoPersistence persistence = new GroupProjectInfoPersistence(doc, true);
                persistence.SetGroupIds(RvtGroup.GetGroup(groupElements[0].Fi), InsertedElement.ToElementIds(groupElements));
                persistence.Serialize();
            }
            return groupElements;
        }

        /// <summary>
        /// Deletes up to elementsToDelete members whose cells no longer exist. The first pass
        /// removes members whose stored index lies beyond coords' bounds or whose cell is null. The
        /// second pass retries null cells for members that are not fi. The method returns once the
        /// count is reached. Members with index -1 are never touched.
        /// </summary>
        private static void RemoveElementsFromGroupXYAuto(ref FamilyInstance fi, int elementsToDelete, ref List<InsertedElement> groupElements, XYZ[,] coords)
        {
            int deleted = 0;
            // Stored indices are 1-based and the bounds are array lengths, so XIndex equal to xMax
            // is still inside the grid. Example: with 3x2 coords, a member at (4,1) is outside,
            // while a member at (3,2) reads coords[2,1].
            int xMax = coords.GetLength(0);
            int yMax = coords.GetLength(1);
            // Walking from the end lets RemoveAt(j) run without shifting entries that have not
            // been visited yet.
            for (int j = groupElements.Count - 1; j >= 0; j--)
            {
                var ge = groupElements[j];
                if (ge != null && ge.XIndex != -1 && ge.YIndex != -1)
                {
                    if (ge.XIndex > xMax || ge.YIndex > yMax)
                    {
                        // If the candidate is the reference instance, fi is moved to member 0, or
                        // to member 1 when member 0 is the candidate. With a single member fi
                        // stays put, and the check below then keeps that member.
                        if (fi.Id == groupElements[j].Fi.Id && groupElements.Count > 0)
                        {
                            if (groupElements[0].Fi.Id != fi.Id)
                                fi = groupElements[0].Fi;
                            else if (groupElements.Count > 1)
                                fi = groupElements[1].Fi;
                        }
                        // A candidate is deleted only when it is no longer fi, so the reference
                        // instance is never deleted while it is still referenced.
                        if (fi.Id != groupElements[j].Fi.Id)
                        {
                            groupElements[j].Fi.Document.DeleteElement(groupElements[j].Fi);
                            groupElements.RemoveAt(j);
                            if (++deleted == elementsToDelete)
                                return;
                        }
                    }
                    else if (coords[ge.XIndex - 1, ge.YIndex - 1] == null)
                    {
                        if (fi.Id == groupElements[j].Fi.Id && groupElements.Count > 0)
                        {
                            if (groupElements[0].Fi.Id != fi.Id)
                                fi = groupElements[0].Fi;
                            else if (groupElements.Count > 1)
                                fi = groupElements[1].Fi;
                        }
                        if (fi.Id != groupElements[j].Fi.Id)
                        {
                            groupElements[j].Fi.Document.DeleteElement(groupElements[j].Fi);
                            groupElements.RemoveAt(j);
                            if (++deleted == elementsToDelete)
                                return;
                        }
                    }
                }
            }

            // Any exception, including an out-of-range coords read, ends this pass quietly and
            // leaves the remaining members in place.
            try
            {
                for (int j = groupElements.Count - 1; j >= 0; j--)
                {
                    var ge = groupElements[j];
                    if (ge != null && ge.XIndex != -1 && ge.YIndex != -1)
                    {
                        if (ge.XIndex <= xMax || ge.YIndex <= yMax)
                        {
                            // Unlike the first pass, the reference instance is skipped here rather
                            // than moved to another member.
                            if (fi.Id != groupElements[j].Fi.Id)
                            {
                                if (coords[ge.XIndex - 1, ge.YIndex - 1] == null)
                                {
                                    groupElements[j].Fi.Document.DeleteElement(groupElements[j].Fi);
                                    groupElements.RemoveAt(j);
                                    if (++deleted == elementsToDelete)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            }

        /// <summary>
        /// Walks every cell in i-then-j order. An empty cell that has a point gets a new instance
        /// placed according to the hosting behaviour of fi's family, and an occupied cell whose
        /// point became null has its member deleted. elementsToAdd does not limit insertion; it
        /// only decides afterwards whether members outside the grid are pruned.
        /// </summary>
        private static void AddElementsToGroupXY(IElementInsertion insertManager, ref FamilyInstance fi, int elementsToAdd, ref List<InsertedElement> groupElements,
            XYZ[,] coords, Document doc, Level l = null)
        {
            // The spatial element's model bounding box (a null view) gives the vertical extent
            // used for host searches. When no box is found, outLine stays null and the callees
            // receive null.
            var se = fi.GetSpatialElement();
            Outline outLine = null;
            if (se != null)
            {
                var bb = se.get_BoundingBox(null);
                if (bb != null)
                {
                    outLine = bb.GetOutline();
                }
            }

            // The hosting behaviour is read once from fi's family and applies to every new cell.
            var family = fi.Symbol.GetFamilyHostingBehavior();
            int totalAdded = 0;
            for (int i = 0; i < coords.GetLength(0); i++)
            {
                for (int j = 0; j < coords.GetLength(1); j++)
                {
                    // A cell counts as occupied when any member stores its 1-based index pair, i+1
                    // and j+1.
                    if (!groupElements.Any(x => x.XIndex == i + 1 && x.YIndex == j + 1))
                    {
                        if (coords[i, j] != null)
                        {
                            List<InsertedElement> fiAdded = new List<InsertedElement>();
                            // p lies one unit below the grid point and is passed along with the
                            // grid point to the placement calls. The None case replaces p with the
                            // grid point itself.
                            XYZ p = new XYZ(coords[i, j].X, coords[i, j].Y, coords[i, j].Z - 1);
                            switch (family)
                            {
                                case FamilyHostingBehavior.Face:
                                    if (!insertManager.WallBased)
                                    {
                                        // Without an outline, hosts are searched within a fixed
                                        // distance of 2.
                                        var zDistance = 2d;
                                        if (outLine != null)
                                        {
                                            // Example: an outline top at Z 10 and a grid point at
                                            // Z 3 give p.Z 2, so the distance is 8 and becomes 9
                                            // after the extra unit.
                                            zDistance = outLine.MaximumPoint.Z - p.Z;
                                            zDistance += 1; // this is because of the floating point rounding error
                                        }

                                        // Face-hosted families that are not wall-based are placed
                                        // on hosts collected around p within zDistance.
                                        insertManager.AddFaceSingle(doc, fi.Symbol, fiAdded, true, doc, coords[i, j], p, i+1, j+1, 
                                            l, DiffuserInsertManager.GetHostsAll(doc, p, zDistance));
                                    }
                                    else
                                    {
                                        // Wall-based face families are placed on the manager's
                                        // host wall, with the spatial element's box centre passed
                                        // as a reference point.
                                        XYZ center = se.GetBoundingBoxMidPoint();
                                        
                                        insertManager.AddWallSingle(doc, fi.Symbol, fiAdded, true, doc, coords[i, j], p, i+1, j+1, insertManager.Host as Wall, center, l, null);
                                    }
                                    break;
                                case FamilyHostingBehavior.None: 
                                    // Unhosted instances take their level from the spatial element
                                    // rather than from l, and get no level when there is no
                                    // spatial element.
                                    Level z = null;
                                    if (se != null)
                                    {
                                        z = se.GetLevel();
                                    }
                                    p = new XYZ(coords[i, j].X, coords[i, j].Y, coords[i, j].Z);
                                    // AddNoneSingle returns one instance or null, and null is
                                    // skipped, so totalAdded counts only instances that were
                                    // actually created.
                                    var fia = insertManager.AddNoneSingle(doc, p, fi.Symbol, i + 1, j + 1, z);
                                    if (fia != null)
                                        fiAdded.Add(fia);
                                    break;
                                case FamilyHostingBehavior.Ceiling:
                                    // Ceiling, floor and roof hosting pass the outline so the
                                    // callee can bound its host search.
                                    insertManager.AddCeilingSingle(doc, fi.Symbol, fiAdded, true, doc, coords[i, j], p, i+1, j+1, l, outLine);
                                    break;
                                case FamilyHostingBehavior.Floor:
                                    insertManager.AddFloorSingle(doc, fi.Symbol, fiAdded, true, doc, coords[i, j], p, i + 1, j + 1, l, outLine);
                                    break;
                                case FamilyHostingBehavior.Roof: 
                                    insertManager.AddRoofSingle(doc, fi.Symbol, fiAdded, true, doc, coords[i, j], p, i + 1, j + 1, l, outLine);
                                    break;
                                case FamilyHostingBehavior.Wall:
                                    // Wall-hosted families are placed only when the manager is
                                    // wall-based; otherwise nothing is created for the cell.
                                    if (insertManager.WallBased)
                                    {
                                        XYZ center = se.GetBoundingBoxMidPoint();
                                        insertManager.AddWallSingle(doc, fi.Symbol, fiAdded, true, doc, coords[i, j], p, i+1, j+1, insertManager.Host as Wall, center, l, null);
                                    }
                                    break;
                            }
                            // totalAdded sums every instance created across all cells, so it can
                            // exceed elementsToAdd.
                            totalAdded += fiAdded.Count;
                            groupElements.AddRange(fiAdded);
                            }
                        }
                    else
                    {
                        // An occupied cell whose point is now null loses its member.
                        if (coords[i, j] == null)
                        {
                            try
                            {
                                // If Find returns null, reading Fi throws and the catch skips the
                                // cell. The backward search then finds the same element by id to
                                // get its list position.
                                var e = groupElements.Find(x => x.XIndex == i + 1 && x.YIndex == j + 1).Fi;
                                int ind = -1;
                                for (int k = groupElements.Count -1; k >= 0; k--)
                                {
                                    if (groupElements[k].Fi.Id == e.Id)
                                    {
                                        ind = k;
                                        break;
                                    }
                                }
                                if (ind != -1)
                                {
                                    // fi is moved to member 0, or to member 1 when the deleted
                                    // member is at position 0, so fi does not point at a deleted
                                    // element.
                                    if (e.Id == fi.Id)
                                    {
                                        if (ind != 0)
                                            fi = groupElements[0].Fi;
                                        else if (groupElements.Count > 1)
                                            fi = groupElements[1].Fi;
                                    }
                                    doc.DeleteElement(e);
                                    groupElements.RemoveAt(ind);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            // When more instances were created than requested, members whose stored indices lie
            // beyond coords' bounds are deleted. Example: in a 4-column grid, a member stored at
            // column 5 is removed, while surplus members inside the grid stay.
            if (totalAdded > elementsToAdd)
            {
                int maxI = coords.GetLength(0);
                int maxJ = coords.GetLength(1);
                for (int k = groupElements.Count - 1; k >= 0; k--)
                {
                    if (groupElements[k].XIndex > maxI || groupElements[k].YIndex > maxJ) 
                    {
                        if (groupElements[k].Fi.Id == fi.Id)
                        {
                            // Here fi moves to the previous member, k-1, rather than to the first
                            // member as in the other removal paths.
                            if (k != 0)
                                fi = groupElements[k - 1].Fi;
                            else if (groupElements.Count > 1)
                                fi = groupElements[1].Fi;
                        }
                        doc.DeleteElement(groupElements[k].Fi);
                        groupElements.RemoveAt(k);
                    }
                }
            }

        }
        /// <summary>
        /// Gives every member whose type differs from fi's the same type as fi, each change in its
        /// own GlobalTransaction. A failed ChangeTypeId is swallowed and the transaction is still
        /// committed. Members that already match, including fi, cause no transaction.
        /// </summary>
        public static void UpdateFamilySymbolIfNeededXY(FamilyInstance fi, IEnumerable<InsertedElement> groupElements)
        {
            foreach (InsertedElement fiTemp in groupElements)
            {
                if (fiTemp.Fi.Symbol.Id != fi.Symbol.Id)
                {
                    GlobalTransaction.StartTransaction();
                    try
                    {
                        fiTemp.Fi.ChangeTypeId(fi.Symbol.Id);
                    }
                    catch { }
                    GlobalTransaction.CommitTransaction();
                }
            }
        }
        /// <summary>
        /// Same as UpdateFamilySymbolIfNeededXY, but for a plain list of instances.
        /// </summary>
        public static void UpdateFamilySymbolIfNeeded(FamilyInstance fi, List<FamilyInstance> groupElements)
        {
            foreach (FamilyInstance fiTemp in groupElements)
            {
                if (fiTemp.Symbol.Id != fi.Symbol.Id)
                {
                    GlobalTransaction.StartTransaction();
                    try
                    {
                        fiTemp.ChangeTypeId(fi.Symbol.Id);
                    }
                    catch { }
                    GlobalTransaction.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Snapshots fi's parameters once and restores them on every member. It then copies fi's
        /// extensible storage entities to the members, passing a list of two schema GUID strings;
        /// the second matches the schema used by GetSchema.
        /// </summary>
        public static void UpdateGroupParametersXY(FamilyInstance fi, List<InsertedElement> groupElements)
        {
            List<ParameterInformation> parameters = ParameterInformation.SaveParameters(fi);
            foreach (InsertedElement fiTemp in groupElements)
            {
                ParameterInformation.RestoreParameters(fiTemp.Fi, parameters);
            }
            try
            {
                // An exception in the entity copy is swallowed, while the parameter restore above
                // has already been applied.
                List<Entity> allEnities = EntityUtils.GetAllEntities(fi);
                EntityUtils.SetEntities(InsertedElement.ToFamilyInstances(groupElements), allEnities,
                                                    new List<string>() { "580F22B8-8B8D-4C39-B7D4-88547D14CA57", "AC2D1A6E-012E-487D-A751-B81D63F92ADC" });
            }
            catch { }

        }
        /// <summary>
        /// Same parameter copy as UpdateGroupParametersXY, without copying entities.
        /// </summary>
        public static void UpdateGroupParameters(FamilyInstance fi, List<FamilyInstance> groupElements)
        {
            List<ParameterInformation> parameters = ParameterInformation.SaveParameters(fi);
            foreach (FamilyInstance fiTemp in groupElements)
            {
                ParameterInformation.RestoreParameters(fiTemp, parameters);
            }
        }

        /// <summary>
        /// Wraps each instance with its location point and the grid indices read from the GroupName
        /// schema's TypeName field. Instances without valid indices are left out of the result.
        /// </summary>
        public static List<InsertedElement> GetGroupElementsXY(List<FamilyInstance> groupElements)
        {
            List<InsertedElement> res = new List<InsertedElement>();
            int x;
            int y = -1;
            foreach (FamilyInstance fi in groupElements)
            {
                if (GetXYIndex(fi, out x, out y))
                {
                    res.Add(new InsertedElement(fi, fi.GetLocationPointPoint(), x, y));
                }
            }
            return res;
        }
       
        /// <summary>
        /// Same as GetGroupElementsXY, but reads the indices from the VGrid schema's ElementInfo
        /// field.
        /// </summary>
        public static List<InsertedElement> GetGroupElementsXY_VGGrid(List<FamilyInstance> groupElements)
        {
            List<InsertedElement> res = new List<InsertedElement>();
            int x;
            int y = -1;
            foreach (FamilyInstance fi in groupElements)
            {
                if (GetXYIndex_VG(fi, out x, out y))
                {
                    res.Add(new InsertedElement(fi, fi.GetLocationPointPoint(), x, y));
                }
            }

            return res;
        }
        #region Schema
        /// <summary>
        /// Looks up the GroupName schema by a fixed GUID through SchemaUtils. Callers treat a null
        /// result as no grouping data.
        /// </summary>
        public static Schema GetSchema()
        {
            Guid schemaGuid = new Guid("AC2D1A6E-012E-487D-A751-B81D63F92ADC");
            return SchemaUtils.GetSchema(schemaGuid);
        }
        #endregion

        /// <summary>
        /// Returns true with both indices only when the stored data deserializes and neither index
        /// is -1. Any missing schema, invalid entity or exception gives false, with x and y left at
        /// -1.
        /// </summary>
        internal static bool GetXYIndex(FamilyInstance groupFi, out int x, out int y)
        {
            x = -1;
            y = -1;
            try
            {

                #region Schema
                var schema = RvtGroup.GetSchema();
                if (schema != null)
                {
                    var e = groupFi.GetEntity(schema);
                    if (e != null && e.IsValid())
                    {
                        string json = e.Get<string>("TypeName");
                        // The TypeName string is deserialized as XML into MepSchemaSubclass. The
                        // as-cast yields null rather than throwing when the object has a different
                        // type.
                        MepSchemaSubclass sub = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(json, typeof(MepSchemaSubclass), true) as MepSchemaSubclass;
                        if (sub != null && sub.XIndex != -1 && sub.YIndex != -1)
                        {
                            x = sub.XIndex;
                            y = sub.YIndex;
                            return true;
                        }
                    }
                }
                #endregion
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Same index read as GetXYIndex, but through VGridSchema and its ElementInfo field.
        /// </summary>
        internal static bool GetXYIndex_VG(FamilyInstance groupFi, out int x, out int y)
        {
            x = -1;
            y = -1;
            try
            {
                #region Schema
                var schema = VGridSchema.GetSchema();
                if (schema != null)
                {
                    var e = groupFi.GetEntity(schema);
                    if (e != null && e.IsValid())
                    {
                        string json = e.Get<string>("ElementInfo");
                        MepSchemaSubclass sub = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(json, typeof(MepSchemaSubclass), true) as MepSchemaSubclass;
                        if (sub != null && sub.XIndex != -1 && sub.YIndex != -1)
                        {
                            x = sub.XIndex;
                            y = sub.YIndex;
                            return true;
                        }
                    }
                }
                #endregion
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Collects Generic Model family instances that are not curve-driven, since the filter is
        /// inverted, from the spatial element's own document only. An instance is kept when its
        /// VGrid SpaceInfo field equals the spatial element's UniqueId and it passes
        /// additionalFilter if one is given.
        /// </summary>
        public static List<FamilyInstance> GetGroupElementsSubComp(SpatialElement spatialElement, ISelectionFilter additionalFilter = null)
        {
            var res = new List<FamilyInstance>();
            Schema schema = VGridSchema.GetSchema();
            if (schema == null)
                return res;
            List<ElementFilter> filters = new List<ElementFilter>();
            filters.Add(new ElementCategoryFilter(BuiltInCategory.OST_GenericModel));
            filters.Add(new ElementIsCurveDrivenFilter(true));
            // The class filter guarantees that the casts to FamilyInstance below hold.
            filters.Add(new ElementClassFilter(typeof(FamilyInstance)));
            LogicalAndFilter andFilter = new LogicalAndFilter(filters);
            var col = new FilteredElementCollector(spatialElement.Document);
            // it should be FilteredElementCollector(spatialElement.Document, spatialElement.Document.ActiveView.Id) but active view sometimes throws errors if opening a link
            // and it is not necessary to have active view...

            var subComps = col.WherePasses(andFilter).ToElements();
            if (subComps.Count > 0)
            {
                foreach (Element e in subComps)
                {
                    if (e != null)
                    {
                        var entity = e.GetEntity(schema);
                        if (entity.IsValid())
                        {
                            try
                            {
                                // Elements whose entity lacks SpaceInfo throw on this read, and
                                // the empty catch skips them.
                                var spaceInfo = entity.Get<string>("SpaceInfo");
                                if (spaceInfo == spatialElement.UniqueId)
                                {
                                    if (additionalFilter != null)
                                    {
                                        if (additionalFilter.AllowElement(e))
                                            res.Add((FamilyInstance)e);
                                    }
                                    else
                                    {
                                        res.Add((FamilyInstance)e);
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns family instances whose GroupName equals groupID. The search covers non-type,
        /// view-independent elements whose boxes meet the spatial element's box, in every document
        /// from GetAllDocuments. A null spatial element or a blank id gives an empty list.
        /// </summary>
        public static List<FamilyInstance> GetGroupElements(SpatialElement spatialElement, string groupID)
        {
            List<FamilyInstance> res = new List<FamilyInstance>();
            if (spatialElement != null && !string.IsNullOrWhiteSpace(groupID))
            {
                
                #region Schema
                Schema schema = GroupingSchema.GetSchema();
                if (schema == null)
                    return res;
                #endregion

                #region Not valid elements
                if (spatialElement != null)
                {
                    BoundingBoxXYZ bb = spatialElement.get_BoundingBox(null);
                    if (bb != null)
                    {
                        // The box is grown by one unit down and up. Example: Z from 0 to 10
                        // becomes -1 to 11, so members just below the floor or above the top are
                        // still found.
                        Outline outLine = new Outline(new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z - 1), new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z + 1));
                        BoundingBoxIntersectsFilter intersectFilter = new BoundingBoxIntersectsFilter(outLine);
                        List<Document> docs = DocumentUtils.GetAllDocuments(spatialElement.Document);
                        foreach (Document doc in docs)
                        {
                            // it should be FilteredElementCollector(spatialElement.Document, spatialElement.Document.ActiveView.Id) but active view sometimes throws errors if opening a link
                            // and it is not necessary to have active view...
                            var col = new FilteredElementCollector(doc);
                            var allElements = col.WherePasses(intersectFilter).WhereElementIsNotElementType()
                                .WhereElementIsViewIndependent().ToElements();
                            foreach (Element e in allElements)
                            {
                                if (e != null)
                                {
                                    var entity = e.GetEntity(schema);
                                    if (entity.IsValid())
                                    {
                                        var group = entity.Get<string>(schema.GetField("GroupName"));
                                        if (group == groupID)
                                        {
                                            res.Add((FamilyInstance)e);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }


                #endregion
            }
            return res;
        }
        /// <summary>
        /// Picks the group key and schema from fi: the GroupName schema when fi has a group name,
        /// otherwise the VGrid schema when fi has a GroupID. It then scans elements that match any
        /// of the given category filters and meet the spatial element's box raised by one unit at
        /// the top only.
        /// </summary>
        public static List<FamilyInstance> GetGroupElementsFromExtensibleStorageUsingSpace(FamilyInstance fi, List<ElementFilter> categoryFilter)
        {
            List<FamilyInstance> res = new List<FamilyInstance>();

            Schema schema = null;
            // This initial value is never compared, because schema stays null and the method
            // returns when neither key is found.
            string groupID = "*/*--//-*--**/754921";
            var fiGroup = GetGroup(fi);
            if (fiGroup != RvtGroup.invalidGroup)
            {
                groupID = fiGroup;
                // Uses the same GUID as GetSchema.
                schema = SchemaUtils.GetSchema(new Guid("AC2D1A6E-012E-487D-A751-B81D63F92ADC"));
            }
            else if (GetGroupID(fi) != "--INVALID--")
            {
                groupID = GetGroupID(fi);
                schema = VGridSchema.GetSchema();
            }

            if (schema == null)
                return res;   

            var spatialElement = fi.GetSpatialElement();

            #region Not valid elements
            if (spatialElement != null)
            {
                BoundingBoxXYZ bb = spatialElement.get_BoundingBox(null);
                if (bb != null)
                {
                    // Only the top is raised by one unit; the bottom stays at the box minimum,
                    // unlike GetGroupElements.
                    Outline outLine = new Outline(bb.Min, new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z + 1));
                    BoundingBoxIntersectsFilter intersectFilter = new BoundingBoxIntersectsFilter(outLine);
                    List<Document> docs = DocumentUtils.GetAllDocuments(fi.Document);
                    foreach (Document doc in docs)
                    {
                        // it should be FilteredElementCollector(spatialElement.Document, spatialElement.Document.ActiveView.Id) but active view sometimes throws errors if opening a link
                        // and it is not necessary to have active view...
                        var allCategoryFilter = new LogicalOrFilter(categoryFilter);
                        var col = new FilteredElementCollector(doc);
                        var allElements = col.WherePasses(new LogicalAndFilter(allCategoryFilter, intersectFilter)).WhereElementIsNotElementType()
                            .WhereElementIsViewIndependent().ToElements();
                        foreach (Element e in allElements)
                        {
                            if (e != null)
                            {
                                var entity = e.GetEntity(schema);
                                if (entity.IsValid())
                                {
                                    // GroupName is compared first. On a mismatch GroupID is tried,
                                    // and errors while reading GroupID are ignored.
                                    var group = entity.Get<string>(schema.GetField("GroupName"));
                                    if (group == groupID)
                                    {
                                        res.Add((FamilyInstance)e);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            group = entity.Get<string>(schema.GetField("GroupID"));
                                            if (group == groupID)
                                            {
                                                res.Add((FamilyInstance) e);
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            return res;
        }

        /// <summary>
        /// Buckets instances by VGrid GroupID. Instances without an id share the "--INVALID--" key.
        /// A key is created before additionalFilter is checked, so a group whose members are all
        /// rejected appears with an empty list. Null entries are skipped, and a missing schema
        /// gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, List<FamilyInstance>> SortToGroups(List<FamilyInstance> groupElements, ISelectionFilter additionalFilter = null)
        {
            Dictionary<string, List<FamilyInstance>> res = new Dictionary<string, List<FamilyInstance>>();
            List<List<FamilyInstance>> diffusers = new List<List<FamilyInstance>>();

            #region Schema
            Schema schema = null;

            schema = VGridSchema.GetSchema();
            if (schema == null)
                return res;
            #endregion

            if (groupElements.Count > 0)
            {
                foreach (FamilyInstance fi in groupElements)
                {
                    if (fi != null)
                    {
                        string groupId = GetGroupID(fi);
                        if (!res.ContainsKey(groupId))
                            res.Add(groupId, new List<FamilyInstance>());

                        if (additionalFilter != null)
                        {
                            if(additionalFilter.AllowElement(fi))
                                res[groupId].Add(fi);
                        }
                        else
                        {
                            res[groupId].Add(fi);
                        }
                
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Like GetGroupElements, but matches the VGrid GroupID and does not reject a blank id, so
        /// a blank groupID matches elements whose stored GroupID equals it.
        /// </summary>
        public static List<FamilyInstance> GetGroupElementsVG(SpatialElement spatialElement, string groupID)
        {
            List<FamilyInstance> res = new List<FamilyInstance>();

            #region Schema
            Schema schema = null;
            schema = VGridSchema.GetSchema();
            if (schema == null)
                return res;
            #endregion

            #region Not valid elements
            if (spatialElement != null)
            {
                BoundingBoxXYZ bb = spatialElement.get_BoundingBox(null);
                if (bb != null)
                {
                    Outline outLine = new Outline(new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z - 1), new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z + 1));
                    BoundingBoxIntersectsFilter intersectFilter = new BoundingBoxIntersectsFilter(outLine);
                    // A positive tolerance lets elements lying just outside the outline still pass
                    // the intersection test.
                    intersectFilter.Tolerance = 0.1;
                    List<Document> docs = DocumentUtils.GetAllDocuments(spatialElement.Document);
                    foreach (Document doc in docs)
                    {
                        // it should be FilteredElementCollector(spatialElement.Document, spatialElement.Document.ActiveView.Id) but active view sometimes throws errors if opening a link
                        // and it is not necessary to have active view...
                        var col = new FilteredElementCollector(doc);
                        var allElements = col.WherePasses(intersectFilter).WhereElementIsNotElementType()
                            .WhereElementIsViewIndependent().ToElements();
                        foreach (Element e in allElements)
                        {
                            if (e != null)
                            {
                                var entity = e.GetEntity(schema);
                                if (entity.IsValid())
                                {
                                    var group = entity.Get<string>(schema.GetField("GroupID"));
                                    if (group == groupID)
                                    {
                                        res.Add((FamilyInstance)e);
                                    }
                                }
                            }

                        }
                    }
                }
            }


            #endregion
            return res;
        }

        /// <summary>
        /// Writes a VGrid subcomponent entity on every member. Each gets the shared groupName, its
        /// own 1-based indices, the grid info serialized to XML, the spatial element, the binding
        /// and the extend info.
        /// </summary>
        public static void MakeGroupSubcomponents(List<InsertedElement> insertedElements, string groupName, VirtualGridInfo gridInfo, SpatialElement spatialElement,
            GroupToGroupBinding binding, LockedGroupExtendInfo extendInfo)
        {
            foreach (InsertedElement ie in insertedElements)
            {
                // The grid info is serialized again for every element, and each member receives
                // the same XML string.
                VGridSchema.SetSchemaFieldsSubComponents(ie.Fi, groupName, ie.XIndex, ie.YIndex, BelveTra.Revit.Extentions.Utilities.Serializer.SerializeXml(gridInfo),
                    spatialElement, binding, extendInfo);
            }
        }
        /// <summary>
        /// Writes GroupName entities on every member. A blank name is replaced by one new Guid
        /// string before the loop, so all members share it. Example: an empty groupName with three
        /// elements gives all three the same generated name.
        /// </summary>
        public static void MakeGroupXY(List<InsertedElement> duplicatedElements, SpatialElement spatialElement, string xParameterName, 
            GroupToGroupBinding binding, string groupName = "", IVirtualGridManager vgManager = null)
        {
            if (string.IsNullOrWhiteSpace(groupName))
            {
                groupName = Guid.NewGuid().ToString();
            }
            foreach (InsertedElement ie in duplicatedElements)
            {
                GroupingSchema.SetSchemaFieldsXY(ie.Fi, xParameterName, ie.XIndex, ie.YIndex, binding, spatialElement, groupName, vgManager);
            }
        }
    }
}
