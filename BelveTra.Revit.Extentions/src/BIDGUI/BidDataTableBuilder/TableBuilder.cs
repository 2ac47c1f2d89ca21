/*
 * Builds and maintains a DataTable of Revit element parameter values, one row per element.
 * BuildTableBySelectedParametersWithAllParametersExtraction first runs
 * ExtractParametersFromElements to collect the union and the intersection of parameter names, plus
 * each element's matching selected parameters. It then creates typed columns from that union and
 * fills one row per element through ProceedElementNEW. Every row carries two hidden cells:
 * "AGAElementHid" holds the element info object and "ParameterInfoList" holds the parameters
 * already read. The AddMissing, Refill and Remove methods locate a row's element and its known
 * parameters through those two cells. Cell writes go through AddValue, which ignores columns the
 * table lacks and swallows write errors, so failures mostly leave cells unchanged instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder
{
    public class TableBuilder
    {
        #region FIELDS
        
        /// <summary>
        /// Only decides whether the build method opens and closes the progress window itself. The
        /// status, comment and counter updates inside check ProgressUtilities.IsShown instead, so
        /// they also run when a progress window was opened elsewhere.
        /// </summary>
        private bool _showProgress = false;
        
        /// <summary>
        /// Read on each build. When true, the grouping parameter infos requested from
        /// BidDataBidGroupingConstants seed the column list, the element info values are written
        /// into each row, and the grouping names count as present on every element when the common
        /// parameters are narrowed.
        /// </summary>
        public bool AddBidGoupingParameters = true;
        
        #endregion FIELDS

        #region METHODS

        #region PUBLIC METHODS

        public TableBuilder (bool showProgress)
        {
            _showProgress = showProgress;
        }

        /// <summary>
        /// Replaces the caller's allParameters and commonParameters with new lists. It appends the
        /// two hidden column names to hiddenColumns, creating that list when it is null. With a
        /// null documentHolder it returns an empty table with no columns. Any failure during setup
        /// or extraction is swallowed and returns whatever table was built so far. A failure on one
        /// element only skips that element's row.
        /// </summary>
        public DataTable BuildTableBySelectedParametersWithAllParametersExtraction (List <ElementInfoCS> elements, List <ParameterInfo> initialParameters, ref List <ParameterInfo> allParameters, ref List <ParameterInfo> commonParameters, DocumentContainer documentHolder, ref List <string> hiddenColumns, bool differentiateLinkedElements)
        {
            if (_showProgress)
            {
                ProgressUtilities.Show (Localization.GetString ("messageReadingProject"));
            }

            // Assigned before the document check so that the ref arguments are always fresh lists,
            // even when no table is built.
            allParameters = new List <ParameterInfo> ();
            commonParameters = new List <ParameterInfo> ();

            if (hiddenColumns == null)
            {
                hiddenColumns = new List <string> ();
            }

            DataTable dt = new DataTable ();

            if (documentHolder != null)
            {
                try
                {
                    List <string> currentElementParameters = new List <string> ();

                    Dictionary <string, List <Tuple <Parameter, bool>>> elementParameters = new Dictionary<string, List<Tuple<Parameter, bool>>>();

                    Dictionary <string, HashSet <string>> elementParametersFromUniqueKey = new Dictionary<string, HashSet<string>>();

                    // Grouping infos go in before extraction. Their columns are therefore created
                    // first and take the column type for their names, and they are part of the
                    // first element's seed for commonParameters.
                    allParameters.AddRange (BidDataBidGroupingConstants.GetBidGroupingParameterInfos (AddBidGoupingParameters));

                    // Holds the source ElementInfoCS object for each row. Every refresh and remove
                    // method reads the row's element back from this cell by name, so the name must
                    // not change.
                    dt.Columns.Add ("AGAElementHid", typeof (ElementInfoCS));
                    hiddenColumns.Add ("AGAElementHid");

                    // Typed as object because it stores a List<ParameterInfo> per row: the
                    // parameters already read for that element. The AddMissing and Refill methods
                    // use it to know which values to look up again.
                    dt.Columns.Add ("ParameterInfoList", typeof(object));
                    hiddenColumns.Add ("ParameterInfoList");

                    if (ProgressUtilities.IsShown ())
                    {
                        ProgressUtilities.SetStatus (Localization.GetString ("messageCollectingAvailableParameters"));
                    }

                    // Must run before CreateTableColumns, since it fills allParameters, which
                    // drives the columns, and elementParameters, which supplies each row's values.
                    ExtractParametersFromElements (elements, initialParameters, AddBidGoupingParameters, allParameters, commonParameters, currentElementParameters, elementParameters, differentiateLinkedElements);
                    CreateTableColumns(allParameters, dt);

                    int rowCounter = 0;
                    int elementNumber = 1;
                    foreach (var e in elements)
                    {
                        try
                        {
                            if (ProgressUtilities.IsShown ())
                            {
                                ProgressUtilities.SetComment (string.Format (Localization.GetString ("messageReadingElementParameters"), elementNumber, elements.Count), false);
                            }

                            List<Tuple<Parameter, bool>> currentElementParams = null;

                            try
                            {
                                // With differentiateLinkedElements the key includes the document
                                // name, so the same element seen in a host and a linked document
                                // gets separate entries. It must match the key choice made in
                                // ExtractParametersFromElements, or no parameters are found.
                                var uniqueKey = differentiateLinkedElements ? e.UniqueIdAndDocumentName : e.Element.UniqueId;
                                // When e.Element is null, currentElementParams stays null, either
                                // through this check or through the exception caught below. The
                                // row is still added, holding only grouping values and the hidden
                                // cells.
                                if (e.Element != null && elementParameters.ContainsKey (uniqueKey))
                                {
                                    currentElementParams = elementParameters[uniqueKey];
                                }
                            }
                            catch
                            {
  
                            }
                            
                            // rowCounter is incremented by ProceedElementNEW for every call, so
                            // after the loop it equals the number of elements passed in, including
                            // ones whose row holds no parameter values.
                            ProceedElementNEW (AddBidGoupingParameters, e, currentElementParams, ref dt, ref rowCounter);
                        }
                        catch (Exception)
                        {
                        }

                        // Advances even after a failed element, so the "n of count" progress text
                        // stays in step with the list position.
                        elementNumber++;
                    }
                }
                catch
                {
                }
            }

            if (_showProgress)
            {
                ProgressUtilities.Hide ();
            }

            return dt;
        }

        /// <summary>
        /// Fills allParameters with the union of visible parameter names found on the elements and
        /// their types, with the first info per name kept. commonParameters ends up holding the
        /// names found on every processed element. elementParameters receives, per element key, the
        /// selected initialParameters that resolve on that element. currentElementParameters is
        /// scratch space that the caller passes in and this method clears for each element.
        /// </summary>
        public static void ExtractParametersFromElements (List <ElementInfoCS> elements, List <ParameterInfo> initialParameters, bool addBidGouping, List <ParameterInfo> allParameters, List <ParameterInfo> commonParameters, List <string> currentElementParameters, Dictionary<string, List<Tuple<Parameter, bool>>> elementParameters, bool differentiateLinkedElements)
        {
            // Marks whether commonParameters has been seeded. It is set by the first element with
            // a non-null Element that gets past the parameter reading, not simply the first list
            // entry.
            bool first = false;
            // Caches the visible parameter names read for one kind of element. Later elements with
            // the same key reuse the cached names instead of enumerating their own parameter set
            // and their type's parameter set again.
            Dictionary <string, List <string>> elementParametersByFamilyAndTypeAndCategoryAndDocument = new Dictionary <string, List <string>> ();

            bool hasItems = !BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList (elements);

            if (ProgressUtilities.IsShown () & hasItems)
            {
                ProgressUtilities.InitCounter (elements.Count, false);
            }

            foreach (ElementInfoCS eI in elements)
            {
                try
                {
                    if (eI.Element == null)
                    {
                        // A continue inside the try skips the progress increment at the bottom, so
                        // elements with no Element do not advance the counter. They also take no
                        // part in narrowing commonParameters.
                        continue;
                    }

                    var uniqueKey = differentiateLinkedElements ? eI.UniqueIdAndDocumentName : eI.Element.UniqueId;
                    if (!elementParameters.ContainsKey (uniqueKey))
                    {
                        elementParameters.Add (uniqueKey, new List <Tuple <Parameter, bool>> ());
                    }

                    // Holds only this element's names. The names are used when this element is
                    // compared against commonParameters at the end of the iteration.
                    currentElementParameters.Clear ();

                    if (addBidGouping)
                    {
                        // The grouping names are counted as present on every element, so the
                        // grouping entries survive the intersection below.
                        BidDataBidGroupingConstants.AddCurentElementParameters (currentElementParameters);
                    }

                    foreach (ParameterInfo pI in initialParameters)
                    {
                        // Passed by ref, so GetParameterInstanceOrType can change it. The tuple
                        // stores whatever value it has after the call, not the value from pI.
                        bool Instance = pI.Instance;
                        Parameter p = ParameterInfo.GetParameterInstanceOrType (eI.Element, pI, ref Instance);
                        if (p != null)
                        {
                            // Name is the only identity used: an entry with the same name, even
                            // with a different instance/type flag, is not added again.
                            if (!allParameters.Any (x => x.Name == pI.Name))
                            {
                                allParameters.Add (pI);
                            }

                            if (elementParameters.ContainsKey (uniqueKey))
                            {
                                elementParameters[uniqueKey].Add(new Tuple<Parameter, bool> (p, Instance));
                            }
                        }
                    }

                    try
                    {
                        // The key joins the family/type/category/document text with the assembly
                        // instance id and group id. Elements of the same type but in different
                        // assemblies or groups therefore get separate cache entries. Example: two
                        // loose instances of one type in one document produce the same text up to
                        // this point.
                        string elementKey = eI.FamilyAndTypeAndCategoryAndDocument + eI.Element.AssemblyInstanceId.IntegerValue.ToString () + GroupUtils.GetGroupID (eI.Element).IntegerValue.ToString ();

                        try
                        {
                            // Appends the parameter count. Elements that share the key text but
                            // have a different number of parameters are read on their own. If
                            // reading the count fails, the key simply lacks it.
                            elementKey += ParameterUtilsAc.ParametersSet (eI.Element).Size.ToString ();
                        }
                        catch
                        {

                        }

                        if (!elementParametersByFamilyAndTypeAndCategoryAndDocument.ContainsKey (elementKey))
                        {
                            elementParametersByFamilyAndTypeAndCategoryAndDocument.Add (elementKey, new List <string> ());

                            // Reads the element's own parameters. A new info is flagged as
                            // instance unless the element is itself an ElementType. Hidden
                            // definitions are skipped both for the union and for this element's
                            // name list.
                            foreach (Parameter p in ParameterUtilsAc.ParametersSet (eI.Element))
                            {
                                if (!allParameters.Any (x => x.Name == p.Definition.Name))
                                {
                                    if (!ParameterUtilsAc.IsParameterHidden (p.Definition))
                                    {
                                        allParameters.Add (new ParameterInfo (p, eI.Element is ElementType ? false : true));
                                    }
                                }

                                if (!ParameterUtilsAc.IsParameterHidden (p.Definition))
                                {
                                    currentElementParameters.Add (p.Definition.Name);
                                    elementParametersByFamilyAndTypeAndCategoryAndDocument[elementKey].Add (p.Definition.Name);
                                }
                            }

                            Autodesk.Revit.DB.ElementId typeId = eI.Element.GetTypeId ();
                            // Type parameters are added next with the instance flag set to false.
                            // A name already added from the instance wins, because the union check
                            // runs first.
                            if (typeId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                            {
                                Element type = CollectorUtils.GetElement (eI.Element.Document, typeId);

                                if (type != null)
                                {
                                    foreach (Parameter p in ParameterUtilsAc.ParametersSet (type))
                                    {
                                        if (!allParameters.Any (x => x.Name == p.Definition.Name))
                                        {
                                            if (!ParameterUtilsAc.IsParameterHidden (p.Definition))
                                            {
                                                allParameters.Add (new ParameterInfo (p, false));
                                            }
                                        }

                                        if (!ParameterUtilsAc.IsParameterHidden (p.Definition))
                                        {
                                            currentElementParameters.Add (p.Definition.Name);
                                            elementParametersByFamilyAndTypeAndCategoryAndDocument[elementKey].Add (p.Definition.Name);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (elementParametersByFamilyAndTypeAndCategoryAndDocument[elementKey] != null)
                            {
                                // Cache hit: this element is treated as having the same visible
                                // names as the first element read with this key.
                                currentElementParameters.AddRange(elementParametersByFamilyAndTypeAndCategoryAndDocument[elementKey]);
                            }
                        }
                    }
                    catch
                    {
                    }

                    if (!first)
                    {
                        // The first element seeds the intersection with everything collected so
                        // far, including grouping infos and names that only this element
                        // contributed.
                        commonParameters.AddRange (allParameters);
                        first = true;
                    }
                    else
                    {
                        // Every later element removes entries whose name it lacks. Example: if
                        // element 1 has Mark and Comments and element 2 has only Mark, Comments is
                        // removed from commonParameters.
                        commonParameters.RemoveAll (x => !currentElementParameters.Any (y => y == x.Name));
                    }
                }
                catch (Exception)
                {
                }

                if (ProgressUtilities.IsShown () & hasItems)
                {
                    ProgressUtilities.IncrementProgressCounter (false);
                }
            }

            if (ProgressUtilities.IsShown () & hasItems)
            {
                // Called once after the loop, only when a progress window is showing and the list
                // had items.
                ProgressUtilities.ProgressMargue ();
            }
        }

        /// <summary>
        /// Convenience overload for callers holding a plain DataRow. It forwards to the ref
        /// version, which does not reassign the row.
        /// </summary>
        public static void AddBidGroupingValuesToRow(ElementInfoCS e, DataRow row)
        {
            AddBidGroupingValuesToRow(e, ref row);
        }

        /// <summary>
        /// Writes the values stored on the element info into the fixed grouping columns by name;
        /// columns the table lacks are skipped. The outer try means a property that throws stops
        /// all the writes that follow it.
        /// </summary>
        public static void AddBidGroupingValuesToRow(ElementInfoCS e, ref DataRow row)
        {
            try
            {        
                // The live element's name takes precedence. The stored e.Type text is used only
                // when there is no element and the text is not blank.
                if (e.Element != null)
                {
                    try
                    {
                        AddValue (row, "Type", e.Element.Name);
                    }
                    catch
                    {

                    }                    
                }
                else if (!string.IsNullOrWhiteSpace (e.Type))
                {
                    AddValue (row, "Type", e.Type);
                }

                AddValue (row, "Document", e.Document);

                AddValue (row, "Id", e.Id);
                AddValue (row, "Category", e.Category);
                AddValue (row, "Phase", e.Phase);
                AddValue (row, "Mark", e.Mark);
                AddValue (row, "Family", e.Family);
                AddValue (row, "Type Mark", e.TypeMark);
                AddValue (row, "Level", e.Level);
                AddValue (row, "Department", e.Department);
                AddValue (row, "Room Name", e.RoomName);
                AddValue (row, "Room Number", e.RoomNumber);
                AddValue (row, "Functionality", e.Functionality);

                AddValue (row, "Host Category", e.HostCategory);
                AddValue (row, "Host Family", e.HostFamily);
                AddValue (row, "Host Type", e.HostType);
                AddValue (row, "Host Mark", e.HostMark);
                AddValue (row, "Host Type Mark", e.HostTypeMark);
                AddValue (row, "Host Keynote", e.HostTypeKeyNote);
                AddValue (row, "Host Comments", e.HostComments);
                AddValue (row, "Host ID", e.HostID);
                AddValue (row, "Host Type Description", e.HostTypeDescription);
                AddValue (row, "Host Type Fire Rating", e.HostTypeFireRating);
                AddValue (row, "Host Type Assembly Code", e.HostTypeAssemblyCode);
                AddValue (row, "Host Type Assembly Description", e.HostTypeAssemblyDescription);
                AddValue (row, "Host Type Manufacturer", e.HostTypeManufacturer);

                AddValue (row, "System Name", e.SystemName);
                AddValue (row, "System Type", e.SystemType);
                AddValue (row, "Space Name", e.SpaceName);
                AddValue (row, "Space Number", e.SpaceNumber);
                AddValue (row, "Zone Name", e.ZoneName);

                AddValue (row, "Assembly Category", e.AssemblyCategory);
                AddValue (row, "Assembly ID", e.AssemblyID);
                AddValue (row, "Assembly Mark", e.AssemblyMark);
                AddValue (row, "Assembly Family", e.AssemblyFamily);
                AddValue (row, "Assembly Type", e.AssemblyType);

                AddValue (row, "Group ID", e.GroupID);
                AddValue (row, "Group Name", e.GroupName);

                if (e.Element != null)
                {
                    try
                    {
                        // Only computed when a live element exists; any failure leaves the cell as
                        // it was.
                        AddValue (row, "NestLevel", SubComponentsUtils.GetNestLevel (e.Element));
                    }
                    catch
                    {
                    }
                }
                // Written last and outside the element check, so these two columns are filled even
                // for rows without a live element.
                AddValue(row, "BID_Keynote", e.BID_Keynote);
                AddValue(row, "BID_Phase", e.BID_Phase);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add columns from Parameters list to table
        /// </summary>
        /// <param name="allParameters">Parameters list</param>
        /// <param name="dt">DataTable to add columns</param>
        public static void CreateTableColumns(List<ParameterInfo> allParameters, DataTable dt)
        {
            // The first info with a given name decides the column and its type; later infos with
            // that name are skipped by the Contains check. Blank names never become columns.
            foreach (ParameterInfo pi in allParameters)
            {
                try
                {
                    if (!String.IsNullOrWhiteSpace(pi.Name) && !dt.Columns.Contains(pi.Name))
                    {
                        AddColumnToDataTable(ref dt, pi.Name, pi.ParameterType, pi.StorageType, pi.BuiltinParam);
                    }
                }
                catch (DuplicateNameException)
                {
                }
            }
        }

        /// <summary>
        /// Maps the parameter's storage to the column type that the matching value-writing branch
        /// of AddValue fills. A storage type outside the four cases gets no column, so its values
        /// are later dropped by AddValue.
        /// </summary>
        private static void AddColumnToDataTable(ref DataTable dt, string name, ForgeTypeId parameterType, StorageType storageType, BuiltInParameter builtInParameter)
        {
            switch (storageType)
            {
                case StorageType.Double:
                    {
                        // Double values are written as the formatted value string from
                        // AsValueString, so the column holds text rather than numbers.
                        dt.Columns.Add(name, typeof(string));
                        break;
                    }
                case StorageType.ElementId:
                    {
                        // ElementId values are written as element or category names, so the column
                        // holds text.
                        dt.Columns.Add(name, typeof(string));
                        break;
                    }
                case StorageType.Integer:
                    {
                        // The discipline is written as its ViewDiscipline enum value, or as its
                        // number text when the number is not a defined member, so this column is a
                        // string column.
                        if (builtInParameter == BuiltInParameter.VIEW_DISCIPLINE)
                        {
                            dt.Columns.Add(name, typeof(string));
                        }
                        else if (parameterType == SpecTypeId.Boolean.YesNo)
                        {
                            // Yes/No parameters store 0 or 1 and are written as booleans, so the
                            // column can show a check box.
                            dt.Columns.Add(name, typeof(bool));
                        }
                        else
                        {
                            dt.Columns.Add(name, typeof(Int32));
                        }
                        break;
                    }
                case StorageType.String:
                    {
                        dt.Columns.Add(name, typeof(string));
                        break;
                    }
            }
        }

        /// <summary>
        /// Fills one row from the element info and its resolved parameters. With row omitted it
        /// creates a new row and adds it to dt at the end. With a row passed in it fills that row
        /// in place and leaves adding it to the caller.
        /// </summary>
        public static void ProceedElementNEW(bool addBidGouping, ElementInfoCS e, List<Tuple<Parameter, bool>> elementParameters, ref DataTable dt, ref int rowCounter, DataRow row = null)        
        {
            bool add = row == null;

            // Incremented on every call, whether the row is new or passed in.
            rowCounter++;

            if (add)
            {
                row = dt.NewRow();
            }

            if (addBidGouping)
            {
                // Grouping values are written before parameters. The blank check below then keeps
                // a grouping value that is already present in a column of the same name from being
                // overwritten by the parameter.
                AddBidGroupingValuesToRow(e, ref row);
            }

            List<ParameterInfo> elementParameterInfoList = new List<ParameterInfo>();

            if (elementParameters != null)
            {
                foreach (Tuple<Parameter, bool> parameter in elementParameters)
                {
                    // The row's ParameterInfoList gets one info per name, built from the first
                    // tuple that carries that name.
                    if (!elementParameterInfoList.Any(pI => pI.Name == parameter.Item1.Definition.Name))
                    {
                        elementParameterInfoList.Add(new ParameterInfo(parameter.Item1, parameter.Item2));
                    }

                    try
                    {
                        // An unset cell holds DBNull, whose text is empty, so it counts as blank
                        // and gets filled. A cell that already has text keeps it, so with
                        // duplicate names the first tuple's value stays.
                        string checkValue = row[parameter.Item1.Definition.Name] == null ? "" : row[parameter.Item1.Definition.Name].ToString();
                        if (string.IsNullOrWhiteSpace(checkValue))
                        {
                            // The value goes to the column named by the parameter's definition. A
                            // column missing from the table is skipped inside AddValue.
                            AddValue (row, parameter.Item1.Definition.Name, e.Element, parameter.Item1);  
                        }                    
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Stored on every row, even an empty list. The AddMissing and Refill methods use it to
            // know which parameters this row has read.
            AddValue (row, "ParameterInfoList", elementParameterInfoList);

            AddValue (row, "AGAElementHid", e);

            if (add)
            {
                dt.Rows.Add (row);
            }
        }

        /// <summary>
        /// Does nothing unless there are selected infos, the table has rows and both hidden columns
        /// exist. Each row is then updated in place by the per-row overload.
        /// </summary>
        public static void AddMissingValues (List <ParameterInfo> selectedParametersInfoList, ref DataTable dataTable)
        {
            try
            {
                if (selectedParametersInfoList != null && selectedParametersInfoList.Count > 0)
                {
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        if (dataTable.Columns.Contains ("AGAElementHid") && dataTable.Columns.Contains ("ParameterInfoList"))
                        {
                            foreach (DataRow r in dataTable.Rows)
                            {
                                AddMissingValues (selectedParametersInfoList, r);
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
        /// For each selected info whose name is not yet in the row's ParameterInfoList, it resolves
        /// the parameter on the row's element, records an info for it and writes its value. Names
        /// that are already present are not read again. Rows without a live element are left
        /// untouched.
        /// </summary>
        public static void AddMissingValues(List <ParameterInfo> selectedParametersInfoList, DataRow r)
        {
            try
            {
                var existingParameterInfoList = r ["ParameterInfoList"] as List <ParameterInfo>;

                ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;

                if (eI != null && eI.Element != null)
                {
                    foreach (ParameterInfo pI in selectedParametersInfoList)
                    {
                        if (pI != null)
                        {
                            // A null list means no parameter has been recorded, so every selected
                            // info is processed.
                            if (existingParameterInfoList == null || existingParameterInfoList != null && !existingParameterInfoList.Any (p => p.Name == pI.Name))
                            {
                                // Starts the lookup with the opposite of the selected info's flag.
                                // The new info below stores the negation of whatever value the
                                // lookup leaves.
                                bool Instance = !pI.Instance;
                                Parameter p = ParameterInfo.GetParameterInstanceOrType (eI.Element, pI, ref Instance);
                                if (p != null)
                                {
                                    if (existingParameterInfoList == null)
                                    {
                                        existingParameterInfoList = new List <ParameterInfo> ();
                                    }

                                    if (!existingParameterInfoList.Any (x => x.Name == p.Definition.Name))
                                    {
                                        ParameterInfo pf = new ParameterInfo (p, !Instance);
                                        existingParameterInfoList.Add (pf);
                                    }

                                    // Grouping names are filled from the element info rather than
                                    // from the parameter, so they are only recorded in the list
                                    // here and not written.
                                    if (!GlobalConstantsBid.BidGroupingParameters.Contains (pI.Name))
                                    {
                                        AddValue (r, pI.Name, eI.Element, p);
                                    }
                                }
                            }                            
                        }
                    }

                    // Written back because the list may have been created in this method; without
                    // this a row that started with a null cell would keep null.
                    r ["ParameterInfoList"] = existingParameterInfoList;
                }
            }
            catch
            {

            }            
        }

        /// <summary>
        /// Like the per-row AddMissingValues, but it does not skip names already present in the
        /// row's list. It resolves every selected info through GetParameter and rewrites its value.
        /// It therefore also refreshes values that were already read.
        /// </summary>
        public static void AddMissingValuesAndParameters(List<ParameterInfo> selectedParametersInfoList, DataRow r)
        {
            try
            {

                var existingParameterInfoList = r ["ParameterInfoList"] as List <ParameterInfo>;

                ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;

                if (eI != null && eI.Element != null)
                {
                    foreach (ParameterInfo pI in selectedParametersInfoList)
                    {
                        if (pI != null)
                        {
                                // Not passed to the lookup, so the flag recorded below equals
                                // pI.Instance. Example: pI.Instance true gives Instance false, and
                                // the new info is created with true.
                                bool Instance = !pI.Instance;
                                Parameter p = ParameterInfo.GetParameter (eI.Element, pI);
                                if (p != null)
                                {
                                    if (existingParameterInfoList == null)
                                    {
                                        existingParameterInfoList = new List <ParameterInfo> ();
                                    }

                                    if (!existingParameterInfoList.Any (x => x.Name == p.Definition.Name))
                                    {
                                        ParameterInfo pf = new ParameterInfo (p, !Instance);
                                        existingParameterInfoList.Add (pf);
                                    }

                                    if (!GlobalConstantsBid.BidGroupingParameters.Contains (pI.Name))
                                    {
                                        AddValue (r, pI.Name, eI.Element, p);
                                    }
                                }
                        }
                    }

                    r ["ParameterInfoList"] = existingParameterInfoList;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Converts the parameter's stored value into the type its column was created with and
        /// writes it to the column named by the parameter definition. ElementId values are turned
        /// into element or category names. A storage type outside the four cases writes nothing.
        /// </summary>
        public static void AddValue(DataRow row, string columnName, Element e, Parameter p)
        {
            ElementId valueAssociated;
         
            switch (p.StorageType)
            {
                case StorageType.Double:
                    {
                        AddValue (row, p.Definition.Name, p.AsValueString ());
                        break;
                    }
                case StorageType.String:
                    {
                        AddValue (row, p.Definition.Name, p.AsString ());
                        break;
                    }
                case StorageType.Integer:
                    {
                        if ((p.Definition as Autodesk.Revit.DB.InternalDefinition).BuiltInParameter == BuiltInParameter.VIEW_DISCIPLINE)
                        {
                            // The integer is written as a ViewDiscipline value when it is a
                            // defined member, and otherwise as its number text, so an unknown code
                            // still shows.
                            int scale = p.AsInteger ();
                            if (Enum.IsDefined (typeof (ViewDiscipline), scale))
                            {
                                AddValue (row, p.Definition.Name, (ViewDiscipline) scale);
                            }
                            else
                            {
                                AddValue (row, p.Definition.Name, scale.ToString());
                            }
                            
                        }
                        else if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        {
                            // Any positive integer becomes true; 0 becomes false.
                            AddValue (row, p.Definition.Name, (p.AsInteger () > 0 ? true : false));
                        }
                        else
                        {
                            AddValue (row, p.Definition.Name, p.AsInteger ());
                        }
                        break;
                    }
                case StorageType.ElementId:
                    {
                        valueAssociated = p.AsElementId ();
                        // Non-negative ids are looked up as elements in the parameter's own
                        // element document and shown by name.
                        if (valueAssociated != null && valueAssociated.IntegerValue >= 0)
                        {
                            Element elementId = CollectorUtils.GetElement (e.Document, valueAssociated);
                            AddValue (row, p.Definition.Name, elementId.Name);
                        }
                        else if (valueAssociated != Autodesk.Revit.DB.ElementId.InvalidElementId)
                        {
                            try
                            {
                                Category catId = CollectorUtils.GetCategory (e.Document, valueAssociated.IntegerValue);
                                if (catId != null)
                                {
                                    AddValue (row, p.Definition.Name, catId.Name);
                                }
                                else
                                {
                                    AddValue (row, p.Definition.Name, "");
                                }
                            }
                            catch
                            {
                                AddValue (row, p.Definition.Name, "");
                            }
                        }
                        else
                        {
                            // An invalid id clears the cell to an empty string, so an old value
                            // does not stay behind.
                            AddValue (row, p.Definition.Name, "");
                        }
                        
                        break;
                    }
            }
        }

        /// <summary>
        /// Every cell write in this class goes through this method. Missing columns are ignored,
        /// and a value the column cannot take, such as text that fails conversion to Int32, is
        /// swallowed, so the cell keeps its old value.
        /// </summary>
        public static void AddValue(DataRow row, string columnName, object value)
        {
            try
            {
                if (row.Table.Columns.Contains(columnName))
                {

                    row[columnName] = value;
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// For each row whose element id matches one of proceedElements, it re-reads the named
        /// parameters and may add columns. Ids are compared by integer value only, and read-only
        /// element infos are skipped. The cost grows with rows times elements.
        /// </summary>
        public static void RefillValues(List<Element> proceedElements, List<string> proceedParameterNames, ref DataTable dataTable)
        {
            try
            {
                foreach (DataRow r in dataTable.Rows)
                {
                    foreach (Element e in proceedElements)
                    {
                        try
                        {
                            ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;
                            if (eI != null && !eI.ReadOnly && eI.Element != null && eI.Element.Id.IntegerValue == e.Id.IntegerValue)
                            {
                                RefilDataRowWithParameters (proceedParameterNames, dataTable, r, eI);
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
            }
        }

        /// <summary>
        /// For matching, non-read-only rows, it rebuilds the element info and rewrites the grouping
        /// columns without touching other parameter values. Rows are matched the same way as in
        /// RefillValues.
        /// </summary>
        public static void RefillElementInfoCSValues(List<Element> proceedElements, ref DataTable dataTable)
        {
            try
            {
                foreach (DataRow r in dataTable.Rows)
                {
                    foreach (Element e in proceedElements)
                    {
                        try
                        {
                            ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;
                            if (eI != null && !eI.ReadOnly && eI.Element != null && eI.Element.Id.IntegerValue == e.Id.IntegerValue)
                            {
                                RefilDataRowElementInfoParameters (r, eI);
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
            }
        }

        /// <summary>
        /// Same as RefillValues, but it applies the named parameters to every row that has a live,
        /// non-read-only element, with no element filter.
        /// </summary>
        public static void RefillAllElementsValues(List<string> proceedParameterNames, ref DataTable dataTable)
        {
            try
            {
                foreach (DataRow r in dataTable.Rows)
                {
                    try
                    {
                        ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;
                        if (eI != null && !eI.ReadOnly && eI.Element != null)
                        {
                            ElementId elementId = eI.Element.Id;

                            RefilDataRowWithParameters (proceedParameterNames, dataTable, r, eI);
                        }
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

        /// <summary>
        /// For each name, it finds the parameter on the element or its type. If found, it creates a
        /// missing column from the parameter's own spec and storage, records an info in the row's
        /// list and writes the value. This expects the row's ParameterInfoList to be non-null;
        /// callers catch the failure per row.
        /// </summary>
        private static void RefilDataRowWithParameters(List<string> proceedParameterNames, DataTable dataTable, DataRow r, ElementInfoCS elementInfoForUpdate)
        {
            foreach (string proceedParameterName in proceedParameterNames)
            {
                bool Instance = false;
                Parameter proceedParameter = ParameterUtilsAc.GetParameter_InstanceOrType (elementInfoForUpdate.Element, proceedParameterName, ref Instance);
                if (proceedParameter != null)
                {
                    //refil value or create, if not exists in table
                    if (!dataTable.Columns.Contains (proceedParameterName))
                    {
                        AddColumnToDataTable (ref dataTable, proceedParameterName, proceedParameter.Definition.GetDataType(), proceedParameter.StorageType, (proceedParameter.Definition as Autodesk.Revit.DB.InternalDefinition).BuiltInParameter);
                    }

                    var existingParameterInfoList = r ["ParameterInfoList"] as List <ParameterInfo>;

                    if (!existingParameterInfoList.Any (x => x.Name == proceedParameterName))
                    {
                        // The flag is the negation of what the lookup left in Instance, which
                        // started as false.
                        ParameterInfo pf = new ParameterInfo (proceedParameter, !Instance);
                        existingParameterInfoList.Add (pf);
                    }

                    r ["ParameterInfoList"] = existingParameterInfoList;
                    AddValue (r, proceedParameterName, elementInfoForUpdate.Element, proceedParameter);
                }
                else
                {
                    // A name that is not a parameter but is a grouping name is refreshed by
                    // rebuilding the element info. This happens again for each such name in the
                    // list.
                    if (GlobalConstantsBid.BidGroupingParameters.Contains (proceedParameterName))
                    {
                        ElementInfoCS newElementInfo = new ElementInfoCS (elementInfoForUpdate.Element, true);
                        r ["AGAElementHid"] = newElementInfo;
                        AddBidGroupingValuesToRow (newElementInfo, r);
                    }                    
                }
            }
        }

        /// <summary>
        /// Builds a new element info from the same element and stores it in the hidden cell. Later
        /// refreshes then read the new object, and the grouping columns are rewritten from it.
        /// </summary>
        public static void RefilDataRowElementInfoParameters(DataRow r, ElementInfoCS elementInfoForUpdate)
        {
            ElementInfoCS newElementInfo = new ElementInfoCS (elementInfoForUpdate.Element, true);
            r ["AGAElementHid"] = newElementInfo;
            AddBidGroupingValuesToRow (newElementInfo, r);
        }

        /// <summary>
        /// Collects rows whose element info cannot be read, such as a null info or an element whose
        /// Id access throws, and then deletes them. Rows with an info but a null Element are kept.
        /// </summary>
        public static void CheckTableForRemovedItems (ref DataTable dataTable)
        {
            try
            {
                List <DataRow> rowsForRemove = new List <DataRow> ();

                foreach (DataRow r in dataTable.Rows)
                {
                    try
                    {
                        ElementInfoCS eI = r["AGAElementHid"] as ElementInfoCS;

                        if (eI.Element != null)
                        {
                            ElementId elementId = eI.Element.Id;
                        }
                    }
                    catch
                    {
                        rowsForRemove.Add (r);
                    }
                }

                // Rows are removed only after the loop, because removing inside the foreach would
                // change the collection being enumerated.
                if (rowsForRemove.Count > 0)
                {
                    foreach (DataRow r in rowsForRemove)
                    {
                        dataTable.Rows.Remove(r);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches each requested id against ElementInfoCS.Id, not the Revit element id. The break
        /// stops at the first matching row, so each id collects at most one matched row. A row
        /// whose info cannot be read is collected as well.
        /// </summary>
        public static void RemoveItemsFromDataTable(ref DataTable dataTable, List<int> elementIdsForRemove)
        {
            try
            {
                List<DataRow> rowsForRemove = new List<DataRow>();

                foreach (int i in elementIdsForRemove)
                {
                    foreach (DataRow r in dataTable.Rows)
                    {
                        try
                        {
                            ElementInfoCS eI = r["AGAElementHid"] as ElementInfoCS;
                            if (eI.Id == i)
                            {
                                rowsForRemove.Add(r);
                                break;
                            }
                        }
                        catch
                        {
                            rowsForRemove.Add(r);
                        }
                    }
                }

                if (rowsForRemove.Count > 0)
                {
                    foreach (DataRow r in rowsForRemove)
                    {
                        dataTable.Rows.Remove(r);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each row whose live element matches one of proceedElements by integer id, it first
        /// rebuilds the element info and grouping columns, then re-reads every parameter already
        /// recorded in the row. Empty inputs do nothing.
        /// </summary>
        public static void RefillElementInfosAndSelectedParametersValues (List <Element> proceedElements, ref DataTable dataTable)
        {
            try
            {
                if (proceedElements != null && proceedElements.Count > 0)
                {
                    if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow r in dataTable.Rows)
                        {
                            foreach (Element e in proceedElements)
                            {
                                try
                                {
                                    ElementInfoCS eI = r["AGAElementHid"] as ElementInfoCS;
                                    if (eI != null && !eI.ReadOnly && eI.Element != null && eI.Element.Id.IntegerValue == e.Id.IntegerValue)
                                    {
                                        RefilDataRowElementInfoParameters (r, eI);

                                        RefillReadParametersForDataRow (r, eI, null);
                                    }
                                }
                                catch
                                {

                                }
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
        /// Re-reads each recorded parameter on the row's element and writes its value. Infos equal
        /// to one in excluding are skipped; a null or empty excluding skips none. Grouping names
        /// are not written. This method has no try, so lookup failures reach the caller.
        /// </summary>
        public static void RefillReadParametersForDataRow (DataRow r, ElementInfoCS eI, List <ParameterInfo> excluding = null)
        {
            var existingParameterInfoList = r ["ParameterInfoList"] as List <ParameterInfo>;
            if (existingParameterInfoList != null && existingParameterInfoList.Count > 0)
            {
                    foreach (ParameterInfo pI in existingParameterInfoList)
                    {
                        if (pI != null)
                        {
                            if (!BelveTra.Utilities.CollectionUtils.IsNullOrEmpty (excluding))
                            {
                                if (excluding.Any (x => x.IsEqual (pI)))
                                {
                                    continue;
                                }
                            }
                            
                            // Starts with the opposite of the recorded flag, the same convention
                            // as AddMissingValues.
                            bool Instance = !pI.Instance;
                            Parameter p = ParameterInfo.GetParameterInstanceOrType (eI.Element, pI, ref Instance);
                            if (p != null)
                            {
                                if (!GlobalConstantsBid.BidGroupingParameters.Contains (pI.Name))
                                {
                                    AddValue (r, pI.Name, eI.Element, p);
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Applies the same per-row refresh as RefillElementInfosAndSelectedParametersValues to
        /// every non-read-only row with a live element, with no element filter and nothing
        /// excluded.
        /// </summary>
        public static void RefillAllElementInfosAndSelectedParametersValues (ref DataTable dataTable)
        {
            try
            {
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow r in dataTable.Rows)
                    {
                        try
                        {
                            ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;
                            if (eI != null && !eI.ReadOnly && eI.Element != null)
                            {
                                RefilDataRowElementInfoParameters (r, eI);

                                var existingParameterInfoList = r ["ParameterInfoList"] as List <ParameterInfo>;
                                if (existingParameterInfoList != null && existingParameterInfoList.Count > 0)
                                {
                                        foreach (ParameterInfo pI in existingParameterInfoList)
                                        {
                                            if (pI != null)
                                            {
                                                bool Instance = !pI.Instance;
                                                Parameter p = ParameterInfo.GetParameterInstanceOrType(eI.Element, pI, ref Instance);
                                                if (p != null)
                                                {
                                                    if (!GlobalConstantsBid.BidGroupingParameters.Contains(pI.Name))
                                                    {
                                                        AddValue (r, pI.Name, eI.Element, p);
                                                    }
                                                }
                                            }
                                        }
                                }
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
            }
        }

        /// <summary>
        /// Re-reads the recorded parameter values of every non-read-only row with a live element.
        /// Unlike the method above, it keeps the existing element info and does not rewrite the
        /// grouping columns.
        /// </summary>
        public static void RefillAllElementInfosAndSelectedParametersValuesWithAdditionalData (ref DataTable dataTable)
        {
            try
            {
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow r in dataTable.Rows)
                    {
                        try
                        {
                            ElementInfoCS eI = r ["AGAElementHid"] as ElementInfoCS;
                            if (eI != null && !eI.ReadOnly && eI.Element != null)
                            {
                                var existingParameterInfoList = r ["ParameterInfoList"] as List <ParameterInfo>;
                                if (existingParameterInfoList != null && existingParameterInfoList.Count > 0)
                                {
                                        foreach (ParameterInfo pI in existingParameterInfoList)
                                        {
                                            if (pI != null)
                                            {
                                                bool Instance = !pI.Instance;
                                                Parameter p = ParameterInfo.GetParameterInstanceOrType(eI.Element, pI, ref Instance);
                                                if (p != null)
                                                {
                                                    if (!GlobalConstantsBid.BidGroupingParameters.Contains(pI.Name))
                                                    {
                                                        AddValue (r, pI.Name, eI.Element, p);
                                                    }
                                                }
                                            }
                                        }
                                }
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
            }
        }

        #endregion PUBLIC METHODS

        #endregion METHODS
    }
}
