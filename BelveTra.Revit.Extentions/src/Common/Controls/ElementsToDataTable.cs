/*
 * Turns a list of ElementInfoCS wrappers around Revit elements into a DataTable with one row per
 * element, and rewrites rows of such a table after elements change. Each builder makes two passes.
 * The scan collects allParameters, a ParameterInfo for every parameter name seen, and
 * commonParameters, the names that every element carries. One typed column is then made per
 * collected name, and a row pass writes each element's values through ProceedElementNEW,
 * ProceedElement or an inline loop. Each row keeps hidden cells with its ElementInfoCS and the set
 * of names editable in that row, and the selected-parameter builder adds a set of names already
 * read; UpdateData, UpdateDataBySelectedParametersList, AddMissingValues, RefillColumn and
 * RefillDataTable rely on those cells. The only field is the progress-bar flag, and defining DEBUG
 * keeps the Debug.WriteLine call compiled in, because Debug methods are conditional on that
 * symbol.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using System.Diagnostics;
using BelveTra.ElementUtils;
using BelveTra.Global;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Class that converts user selected elements to DataTable.
    /// </summary>
    public class ElementsToDataTable
    {
        /// <summary>
        /// Set once by the constructor and never changed afterwards. The instance builders read it
        /// to decide whether to show the cancellable progress bar, whether the scan loops test for
        /// a cancel, and whether a cancel turns the result into null instead of the partly built
        /// table.
        /// </summary>
        bool showProgressBar;        

        /// <summary>
        /// Builds the table from the selected parameters. It also gathers all parameters and the
        /// parameters common to every element. allParameters and commonParameters are replaced with
        /// new dictionaries.
        /// </summary>
        public DataTable BuildTableBySelectedParametersWithAllParametersExtraction(List<ElementInfoCS> elements, List<ParameterInfo> initialParameters, HashSet<string> hiddenColumns, HashSet<string> hiddenParameters, ref Dictionary<string, ParameterInfo> allParameters, ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments, bool addBidGouping, bool BidGroupingInTable, ref Dictionary<string, ParameterInfo> groupingFields)
        {
            bool commonParametersSet = false;
            // False until the first element that gets through its scan seeds commonParameters. An
            // element that throws before that point leaves it false. Any names that element
            // already put into allParameters then become part of the next element's seed, because
            // the seed copies every key gathered so far.
            bool firstElementFieldSet = false;

            // The ref arguments are replaced before the try, so the caller always ends up holding
            // these new dictionaries, even when the build later throws. Whatever dictionaries the
            // caller passed in are dropped, not cleared.
            allParameters = new Dictionary<string, ParameterInfo>();
            commonParameters = new Dictionary<string, ParameterInfo>();
            DataTable dt = new DataTable();

            try
            {
                // Each row carries three hidden cells: the element info, the names editable in
                // that row, and the names already read. hiddenColumns is changed in place so that
                // the grid hides them.
                dt.Columns.Add("AGAElementHid", typeof(ElementInfoCS));
                hiddenColumns.Add("AGAElementHid");

                dt.Columns.Add("AGAElementHIDParameters", typeof(HashSet<string>));
                hiddenColumns.Add("AGAElementHIDParameters");

                dt.Columns.Add("ZALTEZAElementHIDReadParameters", typeof(HashSet<string>));
                hiddenColumns.Add("ZALTEZAElementHIDReadParameters");

                // This runs before the scan so that Type, plus the grouping names when
                // addBidGouping is set, take those keys first. The ContainsKey checks below then
                // keep an element parameter with the same name from replacing them. Because they
                // are in allParameters before the first element, the first seed also copies them
                // into commonParameters.
                AddBIDGroupingParameters(allParameters, addBidGouping);

                // groupingFields is replaced on every build.
                groupingFields = GetHidenGroupingFieldParameterInfoRefactor();

                // When the flag is off, nothing is shown. The cancel test inside the scan loop is
                // skipped too, because it checks the flag first.
                if (showProgressBar)
                {
                    Ac.ProgressBar.Progress.Show(true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                    Ac.ProgressBar.Progress.ShowCancelButton();
                }

                // Names the current element carries, used only to intersect commonParameters. It
                // is cleared for each element and reused, so it never mixes the names of two
                // elements.
                List<string> tempElementParameters = new List<string>();
                AddGroupingColumns(dt);

                // Per element, keyed by UniqueId: each initial parameter found on it, paired with
                // the flag that says whether the value came from the instance. Only these
                // parameters become cell values in the row pass. The Parameter objects themselves
                // are kept and read there.
                Dictionary<string, List<Tuple<Parameter, bool>>> elementOriginatedParameters = new Dictionary<string, List<Tuple<Parameter, bool>>>();
                // Per element, keyed by UniqueId: the names of the initial parameters that were
                // found. Each set is stored as the row's read-names cell, which AddMissingValues
                // checks before it reads a parameter again.
                Dictionary<string, HashSet<string>> readParameterNames = new Dictionary<string, HashSet<string>>();
                // Maps the cache key built below to the visible names of the first element scanned
                // with that key. Later elements with the same key take this list and skip their
                // own parameter walk.
                Dictionary<string, List<string>> groupedParameterNames = new Dictionary<string, List<string>>();

                // Scan pass. No rows are written yet, because a column's type can only be chosen
                // after every parameter name has been seen. The row pass below reuses what this
                // pass stored per element.
                foreach (ElementInfoCS elementInfo in elements)
                {
                    // A failure for one element is swallowed and the loop goes on. If the failure
                    // comes after the UniqueId entries were made, the element still gets a row
                    // with what was gathered. If it comes before, the row pass throws on the
                    // missing key and drops the element.
                    try
                    {
                        // Rows are keyed by UniqueId. An element listed twice appends to the same
                        // lists. ProceedElementNEW later keeps only the first parameter per name.
                        if (!elementOriginatedParameters.ContainsKey(elementInfo.Element.UniqueId))
                        {
                            elementOriginatedParameters.Add(elementInfo.Element.UniqueId, new List<Tuple<Parameter, bool>>());
                            readParameterNames.Add(elementInfo.Element.UniqueId, new HashSet<string>());
                        }

                        tempElementParameters.Clear();

                        if (addBidGouping)
                        {
                            // Grouping names are added to every element's list so that the
                            // intersection below never removes them from commonParameters.
                            BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder.BidDataBidGroupingConstants.AddCurentElementParameters(tempElementParameters);
                        }

                        #region Collect Initial Parameters

                        // Only initialParameters that are not hidden produce cell values. The
                        // block further down only gathers names for allParameters and
                        // commonParameters. A column therefore exists for every visible name, but
                        // rows are filled only for the initial ones until AddMissingValues or
                        // RefillColumn reads the rest.
                        foreach (ParameterInfo initialParameter in initialParameters)
                        {
                            if (!hiddenParameters.Contains(initialParameter.Name))
                            {
                                bool instance = initialParameter.Instance;
                                // instance is passed by ref and comes back saying whether the
                                // value came from the instance or from the type. That flag decides
                                // later whether the cell is editable.
                                Parameter parameter = ParameterInfo.GetParameterInstanceOrType(elementInfo.Element, initialParameter, ref instance);

                                // A parameter the element lacks is skipped. Its name is neither
                                // marked read nor editable for this row, and its cell stays
                                // DBNull.
                                if (parameter != null)
                                {
                                    if (!allParameters.ContainsKey(initialParameter.Name))
                                    {
                                        // Each initial parameter is recorded once in
                                        // allParameters. Its value and instance flag are kept per
                                        // element for the row pass.
                                        allParameters.Add(parameter.Definition.Name, initialParameter);
                                    }

                                    if (elementOriginatedParameters.ContainsKey(elementInfo.Element.UniqueId))
                                    {
                                        // The tuple keeps the Parameter object rather than its
                                        // value, so ProceedElementNEW reads the value only when
                                        // the row is written.
                                        elementOriginatedParameters[elementInfo.Element.UniqueId].Add(new Tuple<Parameter, bool>(parameter, instance));
                                        readParameterNames[elementInfo.Element.UniqueId].Add(parameter.Definition.Name);
                                    }
                                }
                            }
                        }

                        #endregion

                        #region Collect All Parameters

                        // If this block throws, the catch below swallows it. The element's list
                        // then keeps only the grouping names and whatever was added before the
                        // throw, and the intersection drops every other name from
                        // commonParameters.
                        try
                        {
                            {
                                // Cache key for the parameter-name list. It joins family, type,
                                // category and document with the assembly instance id and the
                                // group id. Elements with equal keys reuse one list instead of
                                // walking their parameters again. For an element outside any
                                // assembly the assembly part is -1, the invalid element id value.
                                string grptKey = elementInfo.FamilyAndTypeAndCategoryAndDocument + elementInfo.Element.AssemblyInstanceId.IntegerValue.ToString() + GroupUtils.GetGroupID(elementInfo.Element).IntegerValue.ToString();

                                // Example: for assembly id 7, group id 9 and 42 parameters, the
                                // key is the family-type-category-document text followed by 7, 9
                                // and 42 with no separator, so it ends in 7942.
                                try
                                {
                                    // The parameter count goes into the key so that two elements
                                    // of one type whose parameter sets differ in size do not share
                                    // a cached list. If counting fails, the key is used without
                                    // the count.
                                    grptKey += BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element).Size.ToString();
                                }
                                catch { }

                                // The cached list is filled only on the first visit to a key. The
                                // element and type parameters of later elements with that key do
                                // not reach allParameters through this block.
                                if (!groupedParameterNames.ContainsKey(grptKey))
                                {
                                    // The list is stored before it is filled. If the walk throws
                                    // partway, the key stays cached with a partial list, and later
                                    // elements with this key take that partial list.
                                    groupedParameterNames.Add(grptKey, new List<string>());

                                    // Instance parameters are walked before type parameters, so
                                    // when both carry a name, allParameters keeps the instance
                                    // entry.
                                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element))
                                    {
                                        // Names in hiddenParameters go into neither allParameters
                                        // nor any list. They never become columns and never affect
                                        // commonParameters.
                                        if (!hiddenParameters.Contains(parameter.Definition.Name))
                                        {
                                            if (!allParameters.ContainsKey(parameter.Definition.Name))
                                            {
                                                // While commonParametersSet is false, a parameter
                                                // that IsParameterHidden reports as hidden enters
                                                // allParameters only when its name starts with the
                                                // make-visible prefix.
                                                if (!commonParametersSet)
                                                {
                                                    if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                                    {
                                                        allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                    }
                                                    else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                    {
                                                        allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                    }
                                                }
                                                else
                                                {
                                                    if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                    {
                                                        allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                    }
                                                    else
                                                    {
                                                        allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                    }
                                                }

                                            }

                                            // The same visibility rule decides which names count
                                            // toward this element's list and the cached list, so
                                            // hidden parameters do not take part in the common
                                            // intersection.
                                            if (!commonParametersSet)
                                            {
                                                if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                                {
                                                    tempElementParameters.Add(parameter.Definition.Name);
                                                    groupedParameterNames[grptKey].Add(parameter.Definition.Name);
                                                }
                                                else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                {
                                                    tempElementParameters.Add(parameter.Definition.Name);
                                                    groupedParameterNames[grptKey].Add(parameter.Definition.Name);
                                                }
                                            }
                                        }

                                    }

                                    // For an element without a type, GetTypeId gives the invalid
                                    // id. Whenever the lookup returns null, the type walk is
                                    // skipped and only instance names count for this element and
                                    // for its cached list.
                                    ElementId idType = elementInfo.Element.GetTypeId();
                                    Element typeElement = CollectorUtils.GetElement(elementInfo.Element.Document, idType);

                                    if (typeElement != null)
                                    {
                                        // A name found on both the instance and the type is added
                                        // to the lists twice. The intersection only uses Contains,
                                        // so the duplicate does not change the result.
                                        foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                                        {
                                            if (!hiddenParameters.Contains(parameter.Definition.Name))
                                            {
                                                if (!allParameters.ContainsKey(parameter.Definition.Name))
                                                {
                                                    if (!commonParametersSet)
                                                    {
                                                        if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                                        {
                                                            allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                                        }
                                                        else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                        {
                                                            allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                        {
                                                            allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                        }
                                                        else
                                                        {
                                                            allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                                        }
                                                    }

                                                }

                                                if (!commonParametersSet)
                                                {
                                                    if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                                    {
                                                        tempElementParameters.Add(parameter.Definition.Name);
                                                        groupedParameterNames[grptKey].Add(parameter.Definition.Name);
                                                    }
                                                    else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                    {
                                                        tempElementParameters.Add(parameter.Definition.Name);
                                                        groupedParameterNames[grptKey].Add(parameter.Definition.Name);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                else
                                {
                                    // Cache hit: this element takes the names gathered for the
                                    // first element with the same key, so its parameters are never
                                    // read here.
                                    if (groupedParameterNames[grptKey] != null )
                                    {
                                        // The copied names only feed the intersection.
                                        // allParameters is not touched here, because the first
                                        // element with this key already added every name it saw.
                                        tempElementParameters.AddRange(groupedParameterNames[grptKey]);
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        #endregion

                        // The first element that gets here seeds commonParameters with every key
                        // gathered so far, grouping entries included. Each later element removes
                        // the names it does not carry, so the result is the intersection. Example:
                        // first element A, B, C, then one with A, C gives A, C.
                        if (!firstElementFieldSet)
                        {
                            // ToList copies the keys before the loop. Afterwards the two
                            // dictionaries are separate objects that share the same ParameterInfo
                            // instances, so a change made to an entry through one shows in the
                            // other.
                            foreach (string parameterName in allParameters.Keys.ToList())
                            {
                                commonParameters.Add(parameterName, allParameters[parameterName]);
                            }
                            firstElementFieldSet = true;
                        }
                        else
                        {
                            // ToList is required here, because removing from commonParameters
                            // while enumerating its own Keys collection would throw
                            // InvalidOperationException.
                            foreach (string parameterName in commonParameters.Keys.ToList())
                            {
                                // List.Contains scans the whole list. Each element therefore costs
                                // about the size of commonParameters times the length of its own
                                // list.
                                if (!tempElementParameters.Contains(parameterName))
                                {
                                    commonParameters.Remove(parameterName);
                                }
                            }
                        }

                        // This is checked once the element is done, so a cancel stops the scan
                        // after a complete element. The row pass and the final null return test
                        // the same cancel flag.
                        if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }


                // Columns are created only after all elements are scanned. Each column's type
                // comes from the ParameterInfo stored first under that name. Names already
                // present, such as the grouping columns, are skipped and keep the type they were
                // given earlier.
                foreach (ParameterInfo parameterInfo in allParameters.Values)
                {
                    try
                    {
                        // Empty or whitespace names get no column. AddValue later drops any value
                        // for them, because it checks that the column exists.
                        if (!string.IsNullOrWhiteSpace(parameterInfo.Name) && !dt.Columns.Contains(parameterInfo.Name))
                        {
                            // Storage types not listed, such as None, get no column, so their
                            // values are dropped in the row pass in the same way.
                            switch (parameterInfo.StorageType)
                            {
                                case StorageType.Double:
                                    dt.Columns.Add(parameterInfo.Name, typeof(double));
                                    break;
                                case StorageType.String:
                                    dt.Columns.Add(parameterInfo.Name, typeof(string));
                                    break;
                                case StorageType.Integer:

                                    // The discipline value is written either as an enum name or as
                                    // the number's text, so its column must be a string column.
                                    if (parameterInfo.BuiltinParam == BuiltInParameter.VIEWER_DISCIPLINE)
                                    {
                                        dt.Columns.Add(parameterInfo.Name, typeof(string));
                                    }
                                    else if (parameterInfo.ParameterType == SpecTypeId.Boolean.YesNo)
                                    {
                                        // Yes/No parameters are stored as integers but shown as
                                        // bool. ProceedElementNEW writes true for any value above
                                        // zero.
                                        dt.Columns.Add(parameterInfo.Name, typeof(bool));
                                    }
                                    else
                                    {
                                        dt.Columns.Add(parameterInfo.Name, typeof(int));
                                    }
                                    break;
                                // Element-id values are written as names, so their column holds
                                // text.
                                case StorageType.ElementId:
                                    dt.Columns.Add(parameterInfo.Name, typeof(string));
                                    break;
                            }


                        }
                    }
                    catch (DuplicateNameException e)
                    {
                    }

                }

                int rowCounter = 0;

                // Row pass, in the order of the input list. An element listed twice gets two rows
                // built from the same parameter list, and both rows share one read-names set
                // object, so a later change to one row's set shows in the other.
                foreach (ElementInfoCS elementInfo in elements)
                {
                    try
                    {
                        // The dictionaries are indexed directly by UniqueId. An element that
                        // failed in the scan has no entry, so it throws here, the catch drops it,
                        // and it gets no row.
                        ProceedElementNEW(hiddenParameters, BidGroupingInTable, elementInfo, elementOriginatedParameters[elementInfo.Element.UniqueId],
                            readParameterNames[elementInfo.Element.UniqueId],
                            ref dt, ref rowCounter);

                        if (Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }

                // The bar is hidden before the cancel test, so it closes on the cancel path and on
                // the normal path alike.
                if (showProgressBar)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }

                if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    // Returns null on cancel, even though rows may already have been added.
                    // Callers must treat null as a cancelled build.
                    return null;
                }

            }
            catch (Exception e)
            {
                // Only the table setup is inside this try. The per-element failures are already
                // caught in the loops above.
                throw;
            }

            return dt;
        }

        /// <summary>
        /// Refreshes matching rows with only the selected parameters. Matching uses FullId after
        /// the optional collector has run on both sides.
        /// </summary>
        public static void UpdateDataBySelectedParametersList(Element el, List<ParameterInfo> selectedParameters, ref DataTable dt,
            Action<ElementInfoCS> AdditionalInfoCollector)
        {
            // Both hidden columns must exist. A table without them is left as it is.
            if (dt.Columns.Contains("AGAElementHid") && dt.Columns.Contains("AGAElementHIDParameters"))
            {
                // A fresh info for the edited element. On a match it becomes the row's hidden
                // element cell, because ProceedElementNEW writes the info it is given.
                ElementInfoCS refElementInfo = new ElementInfoCS(el);

                if (AdditionalInfoCollector != null)
                {
                    AdditionalInfoCollector(refElementInfo);
                }

                string refElementFullId = refElementInfo.FullId;

                foreach (DataRow row in dt.Rows)
                {
                    ElementInfoCS rowElementInfo = row["AGAElementHid"] as ElementInfoCS;

                    // The collector runs on each row's info whether or not the row matches, so one
                    // call touches every row's info once.
                    if (AdditionalInfoCollector != null)
                    {
                        AdditionalInfoCollector(rowElementInfo);
                    }

                    // Every row with the same FullId is updated. The loop does not stop at the
                    // first match.
                    if (rowElementInfo != null && rowElementInfo.FullId == refElementFullId)
                    {
                        int rowCounter = 0;
                        List<Tuple<Parameter, bool>> elementParameters = new List<Tuple<Parameter, bool>>();

                        // This new set replaces the row's old read set. Afterwards the row counts
                        // as read only the selected names that were found, plus the Type caption.
                        // Names that drop out this way are read again by the next AddMissingValues
                        // call.
                        HashSet<string> readParameterNames = new HashSet<string>();

                        foreach (ParameterInfo selectedParameter in selectedParameters)
                        {
                            bool instance = selectedParameter.Instance;
                            // Values come from the edited element passed in, not from the element
                            // stored in the row.
                            Parameter parameter = ParameterInfo.GetParameterInstanceOrType(el, selectedParameter, ref instance);

                            // A selected parameter the element lacks is left out of both sets, and
                            // its cell keeps the value it had.
                            if (parameter != null)
                            {
                                elementParameters.Add(new Tuple<Parameter, bool>(parameter, instance));
                                readParameterNames.Add(parameter.Definition.Name);
                            }

                        }

                        // Hidden parameters are null here, so none are filtered. Grouping cells
                        // are rewritten.
                        ProceedElementNEW(null, true, refElementInfo, elementParameters, readParameterNames, ref dt, ref rowCounter, row);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one element's already gathered parameters into a row. elementParameters holds
        /// pairs of a Parameter and a from-instance flag. readParameterNames is stored as the row's
        /// read set and gains the Type caption in place. Cells are written only for columns that
        /// exist, so the caller must create the columns first.
        /// </summary>
        public static void ProceedElementNEW(HashSet<string> hiddenParameters, bool BidGroupingInTable, ElementInfoCS e, List<Tuple<Parameter, bool>> elementParameters, HashSet<string> readParameterNames,
            ref DataTable dt, ref int rowCounter, DataRow row = null)
        {
            // With a row passed in, the existing table row is updated. Without one, a new row is
            // built and appended.
            bool newRow = row == null;

            // A null hidden set means nothing is hidden.
            if (hiddenParameters == null)
            {
                hiddenParameters = new HashSet<string>();
            }

            // The first pair with a given name wins. In the builder, initial parameters are
            // gathered in the order of initialParameters, so that order decides which Parameter is
            // shown when a name repeats.
            Dictionary<string, Parameter> parameterValues = new Dictionary<string, Parameter>();
            // Names editable in this row. Once filled, the set is stored as the hidden
            // editable-name cell.
            HashSet<string> parameterNames = new HashSet<string>();

            if (elementParameters != null)
            {
                foreach (Tuple<Parameter, bool> elementValue in elementParameters)
                {
                    if (!hiddenParameters.Contains(elementValue.Item1.Definition.Name))
                    {
                        if (!parameterValues.ContainsKey(elementValue.Item1.Definition.Name))
                        {
                            parameterValues.Add(elementValue.Item1.Definition.Name, elementValue.Item1);
                            // A name is marked editable only for a writable instance value. Type
                            // values fill the cell but stay out of the editable set.
                            if (!elementValue.Item1.IsReadOnly && elementValue.Item2)
                            {
                                parameterNames.Add(elementValue.Item1.Definition.Name);
                            }
                        }
                    }
                }
            }

            // rowCounter is only counted here. It does not decide which row is written.
            rowCounter++;

            // A new row stays detached until the end, so its cells start as DBNull and can be set
            // in any order.
            if (newRow)
            {
                row = dt.NewRow();
            }

            // The hidden element cell is written on updates too. An updated row afterwards holds
            // the info passed here rather than the one it had.
            AddValue(ref row, "AGAElementHid", e);

            // The localized Type caption is always added to both sets. Every row therefore treats
            // the Type column as editable and read.
            parameterNames.Add(Ac.Mui.Localization.GetString("globalCaptionType"));
            AddValue(ref row, "AGAElementHIDParameters", parameterNames);

            readParameterNames.Add(Ac.Mui.Localization.GetString("globalCaptionType"));
            // The caller's set object is stored in the row and changed in place, so the builder's
            // per-element set and the row's cell are the same object.
            AddValue(ref row, "ZALTEZAElementHIDReadParameters", readParameterNames);

            // When this is false, the grouping cells are left as they were, which for a new row
            // means DBNull.
            if (BidGroupingInTable)
            {
                // The Type cell shows the element's own name, read straight from the element
                // rather than from a parameter.
                AddValue(ref row, "Type", e.Element.Name);
                AddValue(ref row, "Document", e.Document);
                AddValue(ref row, "Id", e.Id);
                AddValue(ref row, "Category", e.Category);
                AddValue(ref row, "Phase", e.Phase);
                AddValue(ref row, "Family", e.Family);
                AddValue(ref row, "Type Mark", e.TypeMark);
                AddValue(ref row, "Level", e.Level);
                AddValue(ref row, "Department", e.Department);

                AddValue(ref row, "Room Name", e.RoomName);
                AddValue(ref row, "Room Number", e.RoomNumber);

                AddValue(ref row, "Functionality", e.Functionality);

                AddValue(ref row, "Host Category", e.HostCategory);
                AddValue(ref row, "Host Family", e.HostFamily);
                AddValue(ref row, "Host Type", e.HostType);

                AddValue(ref row, "Host Mark", e.HostMark);

                AddValue(ref row, "Host Type Mark", e.HostTypeMark);
                AddValue(ref row, "Host Keynote", e.HostTypeKeyNote);

                AddValue(ref row, "Host Comments", e.HostComments);
                AddValue(ref row, "Host ID", e.HostID);

                AddValue(ref row, "Host Type Description", e.HostTypeDescription);
                AddValue(ref row, "Host Type Fire Rating", e.HostTypeFireRating);
                AddValue(ref row, "Host Type Assembly Code", e.HostTypeAssemblyCode);
                AddValue(ref row, "Host Type Assembly Description", e.HostTypeAssemblyDescription);
                AddValue(ref row, "Host Type Manufacturer", e.HostTypeManufacturer);

                AddValue(ref row, "System Name", e.SystemName);
                AddValue(ref row, "System Type", e.SystemType);

                AddValue(ref row, "Space Name", e.SpaceName);
                AddValue(ref row, "Space Number", e.SpaceNumber);
                AddValue(ref row, "Zone Name", e.ZoneName);

                AddValue(ref row, "Assembly Category", e.AssemblyCategory);
                AddValue(ref row, "Assembly ID", e.AssemblyID);
                AddValue(ref row, "Assembly Mark", e.AssemblyMark);
                AddValue(ref row, "Assembly Family", e.AssemblyFamily);
                AddValue(ref row, "Assembly Type", e.AssemblyType);
                // A failure among these three stops the rest of them, but not the parameter cells
                // below.
                try
                {
                    AddValue(ref row, "BID_Keynote", e.BID_Keynote);
                    AddValue(ref row, "BID_Phase", e.BID_Phase);

                    AddValue(ref row, "NestLevel", SubComponentsUtils.GetNestLevel(e.Element));
                }
                catch
                {
                }
            }

            if (parameterValues != null)
            {
                foreach (Parameter parameter in parameterValues.Values)
                {
                    try
                    {
                        // Grouping columns are skipped here because their cells come from the
                        // ElementInfoCS properties. Writing a same-named parameter would overwrite
                        // them.
                        if (!GlobalConstantsBid.BidGroupingParameters.Contains(parameter.Definition.Name))
                        {
                            // The conversion by storage type matches the column types the builder
                            // chose: double, string, bool for Yes/No, int for other integers, and
                            // text for element ids.
                            switch (parameter.StorageType)
                            {
                                case StorageType.Double:

                                    AddValue(ref row, parameter.Definition.Name, BelveTra.Revit.UnitUtilities.MyUnit.CovertFromApiWithRounding(parameter));
                                    break;

                                case StorageType.String:
                                    AddValue(ref row, parameter.Definition.Name, parameter.AsString());
                                    break;

                                case StorageType.Integer:

                                    // The as-cast gives null for a definition that is not an
                                    // InternalDefinition. Reading BuiltInParameter then throws,
                                    // and the catch below removes the name from the editable set.
                                    if ((parameter.Definition as InternalDefinition).BuiltInParameter == BuiltInParameter.VIEWER_DISCIPLINE)
                                    {
                                        int iii = parameter.AsInteger();
                                        if (Enum.IsDefined(typeof(ViewDiscipline), iii))
                                        {
                                            // This branch assigns through the indexer instead of
                                            // AddValue. A missing column therefore throws, and the
                                            // catch takes the name out of the editable set.
                                            row[parameter.Definition.Name] = ((ViewDiscipline)iii);
                                        }
                                        else
                                        {
                                            row[parameter.Definition.Name] = iii.ToString();
                                        }
                                    }
                                    else if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                    {
                                        // Example: a stored 1 gives true, 0 gives false, and a
                                        // negative value also gives false.
                                        AddValue(ref row, parameter.Definition.Name, (parameter.AsInteger() > 0) ? true : false);
                                    }
                                    else
                                    {
                                        AddValue(ref row, parameter.Definition.Name, parameter.AsInteger());

                                    }
                                    break;
                                case StorageType.ElementId:
                                    ElementId elId = parameter.AsElementId();
                                    // Non-negative ids are looked up as elements and shown by
                                    // name. Other negative ids are tried as categories. The
                                    // invalid id gives an empty string.
                                    if (elId != null && elId.IntegerValue >= 0)
                                    {
                                        Element el = CollectorUtils.GetElement(e.Element.Document, elId);
                                        // If the lookup returns null, reading Name throws. The
                                        // catch then removes the name from the editable set, and
                                        // the cell keeps its earlier value.
                                        AddValue(ref row, parameter.Definition.Name, el.Name);
                                    }
                                    else if (elId != ElementId.InvalidElementId)
                                    {
                                        try
                                        {
                                            // Built-in categories have negative ids, which is why
                                            // a negative id other than the invalid one is looked
                                            // up as a category.
                                            Category elcategory = CollectorUtils.GetCategory(e.Element.Document, elId.IntegerValue);
                                            if (elcategory != null)
                                            {
                                                AddValue(ref row, parameter.Definition.Name, elcategory.Name);
                                            }
                                            else
                                            {
                                                AddValue(ref row, parameter.Definition.Name, "");
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            AddValue(ref row, parameter.Definition.Name, "");
                                        }
                                    }
                                    else
                                    {
                                        AddValue(ref row, parameter.Definition.Name, "");
                                    }

                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If writing a value fails, the name is taken out of the editable set, so
                        // the cell is not offered for editing.
                        parameterNames.Remove(parameter.Definition.Name);
                    }
                }

            }


            if (newRow)
            {
                // A new row is added only at the end, after all cells are set. When an existing
                // row is passed in, it is updated in place.
                dt.Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills cells for newly selected parameters on every row. It does nothing unless the list
        /// and the table are non-empty and the hidden element and editable-name columns exist.
        /// Failures are swallowed per row and for the whole call.
        /// </summary>
        public static void AddMissingValues(List<ParameterInfo> selectedParametersInfoList, ref DataTable dataTable)
        {
            try
            {
                if (selectedParametersInfoList != null && selectedParametersInfoList.Count > 0 &&
                dataTable != null && dataTable.Rows.Count > 0 &&
                dataTable.Columns.Contains("AGAElementHid") && dataTable.Columns.Contains("AGAElementHIDParameters"))
                {
                    // Each row has its own try, so a failure in one row does not stop the rows
                    // after it.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        try
                        {
                            HashSet<string> parameterNames = row["AGAElementHIDParameters"] as HashSet<string>;
                            // If the read-names column does not exist, this indexer throws and the
                            // row is skipped entirely. A DBNull cell instead becomes null through
                            // the as-cast and is handled below.
                            HashSet<string> readParameterNames = row["ZALTEZAElementHIDReadParameters"] as HashSet<string>;

                            ElementInfoCS e = row["AGAElementHid"] as ElementInfoCS;

                            // Rows with no element info, or with an info that holds no element,
                            // are skipped without change.
                            if (e != null && e.Element != null)
                            {
                                foreach (ParameterInfo parameterInfo in selectedParametersInfoList)
                                {
                                    // Null entries in the selected list are skipped.
                                    if (parameterInfo != null)
                                    {
                                        // Only parameters that this row has not read yet are
                                        // filled. This lets columns added after the build get
                                        // values without reading the rest again.
                                        if (readParameterNames == null || readParameterNames != null && !readParameterNames.Contains(parameterInfo.Name))
                                        {

                                            bool instance = parameterInfo.Instance;
                                            Parameter parameter = ParameterInfo.GetParameterInstanceOrType(e.Element, parameterInfo, ref instance);

                                            // A parameter the element lacks leaves its name
                                            // unread, so every later call tries it again.
                                            if (parameter != null)
                                            {
                                                if (parameterNames == null)
                                                {
                                                    parameterNames = new HashSet<string>();
                                                }

                                                // & evaluates both sides. The name becomes editable
                                                // only when the value is writable and came from the
                                                // instance.
                                                if (!parameter.IsReadOnly & instance)
                                                {
                                                    parameterNames.Add(parameterInfo.Name);
                                                }

                                                if (readParameterNames == null)
                                                {
                                                    readParameterNames = new HashSet<string>();
                                                }

                                                // The name is marked read before the value is
                                                // written. If the write throws, the row catch skips
                                                // this row's remaining parameters and the write-back
                                                // below. A set that already sat in the row still
                                                // keeps the new marks, because it is the same
                                                // object.
                                                readParameterNames.Add(parameterInfo.Name);

                                                // Grouping columns keep the values taken from
                                                // ElementInfoCS.
                                                if (!GlobalConstantsBid.BidGroupingParameters.Contains(parameterInfo.Name))
                                                {
                                                    // Unlike ProceedElementNEW, there is no discipline
                                                    // branch here, so that parameter takes the plain
                                                    // integer path.
                                                    switch (parameter.StorageType)
                                                    {
                                                        case StorageType.Double:

                                                            row[parameterInfo.Name] = BelveTra.Revit.UnitUtilities.MyUnit.CovertFromApiWithRounding(parameter);
                                                            break;

                                                        case StorageType.String:
                                                            row[parameterInfo.Name] = parameter.AsString();
                                                            break;

                                                        case StorageType.Integer:

                                                            if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                                            {
                                                                row[parameterInfo.Name] = (parameter.AsInteger() > 0) ? true : false;
                                                            }
                                                            else
                                                            {
                                                                row[parameterInfo.Name] = parameter.AsInteger();

                                                            }
                                                            break;
                                                        case StorageType.ElementId:
                                                            {
                                                                ElementId elId = parameter.AsElementId();
                                                                if (elId != null && elId.IntegerValue >= 0)
                                                                {
                                                                    // If the lookup returns null, reading Name throws.
                                                                    // There is no per-parameter try here, so the row
                                                                    // catch skips the rest of this row.
                                                                    Element el = CollectorUtils.GetElement(e.Element.Document, elId);
                                                                    row[parameterInfo.Name] = el.Name;
                                                                }
                                                                else if (elId != ElementId.InvalidElementId)
                                                                {
                                                                    try
                                                                    {
                                                                        Category elcategory = CollectorUtils.GetCategory(e.Element.Document, elId.IntegerValue);
                                                                        if (elcategory != null)
                                                                        {
                                                                            row[parameterInfo.Name] = elcategory.Name;
                                                                        }
                                                                        else
                                                                        {
                                                                            row[parameterInfo.Name] = "";
                                                                        }
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                        row[parameterInfo.Name] = "";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    row[parameterInfo.Name] = "";
                                                                }

                                                                break;
                                                            }
                                                    }
                                                }
                                            }

                                        }
                                    }

                                }

                                // The sets are written back because they may have been created
                                // here when the row held null.
                                row["AGAElementHIDParameters"] = parameterNames;
                                row["ZALTEZAElementHIDReadParameters"] = readParameterNames;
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
        /// When true, the builders show a cancellable progress bar and return null if the user
        /// cancels.
        /// </summary>
        public ElementsToDataTable(bool showProgressBar)
        {
            this.showProgressBar = showProgressBar;
        }        

        /// <summary>
        /// Shortcut that turns grouping on. It passes addBidGouping as true, and the next overload
        /// then supplies an empty hidden-parameter set.
        /// </summary>
        public DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, 
            ref Dictionary<string, ParameterInfo> allParameters, ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments)
        {
            return BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, true);
        }

        /// <summary>
        /// Rebuilds grouping fields on the existing rows for the given group. Parameter columns are
        /// left as they are.
        /// </summary>
        public DataTable RefillDataTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, ref Dictionary<string, ParameterInfo> allParameters,
            ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments, bool addBidGouping, DataTable dataTableToRefill, BelveTra.Global.ElementFieldGroups agregatedGroup, List<Document> linkedDocuments)
        {
            bool commonParametersSet = true;

            // Rows are changed in place and the same table object is returned, so a grid bound to
            // it sees the new values without a rebuild.
            foreach (DataRow row in dataTableToRefill.Rows)
            {
                // Each row must hold an ElementInfoCS. The direct cast throws for any other value,
                // and the exception reaches the caller with the earlier rows already refilled.
                ElementInfoCS e = (ElementInfoCS)row["AGAElementHid"];

                // Fields are re-initialised before the row cells are overwritten. Otherwise the
                // cells would show the values from before the edit.
                e.InitalizeFieldsByGroups(e.Element, linkedDocuments, false, agregatedGroup);

                // Only grouping cells whose columns exist are written. Parameter cells are not
                // touched.
                FillRowByElementInfoProperties(row, e);
            }

            return dataTableToRefill;
        }

        /// <summary>
        /// Copies ElementInfoCS properties into the grouping cells that exist. Failures are
        /// swallowed.
        /// </summary>
        private static void FillRowByElementInfoProperties(DataRow row, ElementInfoCS e)
        {
            // One failure ends the fill, so the cells after the failing one keep their old values.
            try
            {
                if (row != null && e != null)
                {
                    if (row.Table.Columns.Contains("AGAElementHid"))
                    {
                        // Storing the info back keeps the hidden element cell in step with the
                        // grouping cells written below.
                        row["AGAElementHid"] = e;
                    }

                    if (row.Table.Columns.Contains("Id"))
                    {
                        row["Id"] = e.Id;
                    }
                    // If the info holds no element, reading its Name throws, and the outer catch
                    // leaves every later grouping cell unchanged.
                    SetCellValue(row, "Type", e.Element.Name);
                    SetCellValue(row, "Document", e.Document);                    
                    SetCellValue(row, "Category", e.Category);
                    SetCellValue(row, "Phase", e.Phase);
                    SetCellValue(row, "Family", e.Family);
                    SetCellValue(row, "Type Mark", e.TypeMark);

                    SetCellValue(row, "Level", e.Level);

                    SetCellValue(row, "Department", e.Department);
                    SetCellValue(row, "Room Name", e.RoomName);
                    SetCellValue(row, "Room Number", e.RoomNumber);

                    SetCellValue(row, "Functionality", e.Functionality);
                    SetCellValue(row, "Host Category", e.HostCategory);
                    SetCellValue(row, "Host Family", e.HostFamily);
                    SetCellValue(row, "Host Type", e.HostType);

                    SetCellValue(row, "Host Mark", e.HostMark);

                    SetCellValue(row, "Host Type Mark", e.HostTypeMark);
                    SetCellValue(row, "Host Keynote", e.HostTypeKeyNote);

                    SetCellValue(row, "Host Comments", e.HostComments);
                    SetCellValue(row, "Host ID", e.HostID);

                    // AddValue also checks the column and swallows errors, so these five behave
                    // like the SetCellValue calls around them.
                    AddValue(ref row, "Host Type Description", e.HostTypeDescription);
                    AddValue(ref row, "Host Type Fire Rating", e.HostTypeFireRating);
                    AddValue(ref row, "Host Type Assembly Code", e.HostTypeAssemblyCode);
                    AddValue(ref row, "Host Type Assembly Description", e.HostTypeAssemblyDescription);
                    AddValue(ref row, "Host Type Manufacturer", e.HostTypeManufacturer);

                    SetCellValue(row, "System Name", e.SystemName);
                    SetCellValue(row, "System Type", e.SystemType);

                    SetCellValue(row, "Space Name", e.SpaceName);
                    SetCellValue(row, "Space Number", e.SpaceNumber);
                    SetCellValue(row, "Zone Name", e.ZoneName);

                    SetCellValue(row, "Assembly Category", e.AssemblyCategory);
                    SetCellValue(row, "Assembly ID", e.AssemblyID);
                    SetCellValue(row, "Assembly Mark", e.AssemblyMark);
                    SetCellValue(row, "Assembly Family", e.AssemblyFamily);
                    SetCellValue(row, "Assembly Type", e.AssemblyType);
                    // These three have their own catch, so a failure in them ends only this part.
                    try
                    {
                        SetCellValue(row, "BID_Keynote", e.BID_Keynote);
                        SetCellValue(row, "BID_Phase", e.BID_Phase);

                        AddValue(ref row, "NestLevel", SubComponentsUtils.GetNestLevel(e.Element));
                    }
                    catch(Exception ex)
                    {
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes only when the column exists. Errors are swallowed.
        /// </summary>
        public static void SetCellValue(DataRow row, string column, string value)
        {
            try
            {
                if (row.Table.Columns.Contains(column))
                {
                    row[column] = value;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passes an empty hidden-parameter set, so no parameter is filtered by name.
        /// </summary>
        public DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns,
            ref Dictionary<string, ParameterInfo> allParameters,
            ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments, bool addBidGouping)
        {
            return BuildTable(elements, hiddenColumns, new HashSet<string>(), ref allParameters, ref commonParameters, allDocuments, addBidGouping);
        }

        /// <summary>
        /// temp is passed on as BidGroupingInTable and decides whether ProceedElement writes the
        /// grouping cells. Because the method is virtual, a subclass can replace this entry point.
        /// </summary>
        public virtual DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, ref Dictionary<string, ParameterInfo> allParameters,
            ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments, bool addBidGouping, bool temp, ref Dictionary<string, ParameterInfo> groupingFields)
        {
            return BuildTable(elements, hiddenColumns, new HashSet<string>(), ref allParameters, ref commonParameters, allDocuments, addBidGouping, temp,  ref groupingFields);
        }

        /// <summary>
        /// Older builder without grouping columns. Grouping cells are filled only when
        /// addBidGouping is set.
        /// </summary>
        public DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, HashSet<string> hiddenParameters,
                        ref Dictionary<string, ParameterInfo> allParameters,
                        ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments, bool addBidGouping)
        {
            // Set by the first element, which seeds commonParameters. Each later element only
            // intersects.
            bool commonParametersSet = false;

            allParameters = new Dictionary<string, ParameterInfo>();
            commonParameters = new Dictionary<string, ParameterInfo>();
            DataTable dt = new DataTable();
            // Only two hidden columns exist here, with no read-names column. For every row of such
            // a table, AddMissingValues throws at the read-names lookup and skips the row, and
            // SetHidParameters sets only the editable mark.
            dt.Columns.Add("AGAElementHid", typeof(ElementInfoCS));
            hiddenColumns.Add("AGAElementHid");
            dt.Columns.Add("AGAElementHIDParameters", typeof(HashSet<string>));
            hiddenColumns.Add("AGAElementHIDParameters");

            // AddGroupingColumns is not called in this overload. The grouping names added here
            // therefore become columns through the column loop below, typed from these entries.
            AddBIDGroupingParameters(allParameters, addBidGouping);

            if (showProgressBar)
            {
                Ac.ProgressBar.Progress.Show(true);
                Ac.ProgressBar.Progress.ProgressMargue();
                Ac.ProgressBar.Progress.ShowCancelButton();
            }

            //get all parameters
            List<string> tempElementParameters = new List<string>();

            // This loop runs at most once, because every path ends in break. The loop only gives a
            // cancel a place to leave through break. With the progress bar shown and already
            // cancelled, the body is skipped.
            while (!showProgressBar || !Ac.ProgressBar.Progress.WasTerminatedByUser)
            {
                foreach (var elementInfo in elements)
                {
                    tempElementParameters.Clear();

                    if (addBidGouping)
                    {
                        BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder.BidDataBidGroupingConstants.AddCurentElementParameters(tempElementParameters);
                    }

                    // add parameters from element
                    ElementId typeID = elementInfo.Element.GetTypeId();

                    // Elements without a type are recorded as non-instance in allParameters.
                    bool instance = typeID == ElementId.InvalidElementId ? false : true;

                    // hiddenParameters must not be null. This scan has no try, so any exception
                    // ends the build and reaches the caller.
                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element))
                    {
                        if (!hiddenParameters.Contains(parameter.Definition.Name))
                        {
                            if (!allParameters.ContainsKey(parameter.Definition.Name))
                            {
                                // The first element to carry a name decides its ParameterInfo, and
                                // so the type of its column.
                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, instance));
                            }

                            {
                                tempElementParameters.Add(parameter.Definition.Name);
                            }
                        }
                    }

                    // add parameters from type
                    if (typeID != ElementId.InvalidElementId)
                    {
                        Element typeElement = CollectorUtils.GetElement(elementInfo.Element.Document, typeID);
                        if (typeElement != null)
                        {
                            foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                            {
                                if (!hiddenParameters.Contains(parameter.Definition.Name))
                                {
                                    if (!allParameters.ContainsKey(parameter.Definition.Name))
                                    {
                                        allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                    }

                                    {
                                        tempElementParameters.Add(parameter.Definition.Name);
                                    }
                                }
                            }
                        }
                    }

                    // The first element seeds the common set and later ones intersect it. Hidden
                    // parameters are not filtered in this overload.
                    if (!commonParametersSet)
                    {
                        foreach (string parameterName in allParameters.Keys.ToList())
                        {
                            commonParameters.Add(parameterName, allParameters[parameterName]);
                        }

                        commonParametersSet = true;
                    }
                    else
                    {
                        foreach (string parameterName in commonParameters.Keys.ToList())
                        {
                            if (!tempElementParameters.Contains(parameterName))
                            {
                                commonParameters.Remove(parameterName);
                            }
                        }
                    }


                    if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                    {
                        break;
                    }
                }

                // A cancel during the scan leaves the enclosing loop here, before any parameter
                // column or row is made.
                if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                {
                    break;
                }

                // Columns.Add is not guarded here except in the integer case. An exception from
                // another case, such as a duplicate name, ends the build and reaches the caller.
                foreach (ParameterInfo parameterInfo in allParameters.Values)
                {
                    switch (parameterInfo.StorageType)
                    {
                        case StorageType.Double:
                            dt.Columns.Add(parameterInfo.Name, typeof(double));
                            break;
                        case StorageType.String:
                            dt.Columns.Add(parameterInfo.Name, typeof(string));
                            break;
                        case StorageType.Integer:

                            try
                            {
                                if (parameterInfo.BuiltinParam == BuiltInParameter.VIEWER_DISCIPLINE)
                                {
                                    dt.Columns.Add(parameterInfo.Name, typeof(string));
                                }
                                else if (parameterInfo.ParameterType == SpecTypeId.Boolean.YesNo)
                                {
                                    dt.Columns.Add(parameterInfo.Name, typeof(bool));
                                }
                                else
                                {
                                    dt.Columns.Add(parameterInfo.Name, typeof(int));
                                }
                            }
                            catch
                            {
                            }
                            break;
                        case StorageType.ElementId:
                            dt.Columns.Add(parameterInfo.Name, typeof(string));
                            break;
                    }
                }

                // refill parameters
                Dictionary<string, Parameter> parameterValues = new Dictionary<string, Parameter>();
                int rowCounter = 0;
                // Row pass. Each element's parameters are read again rather than taken from the
                // scan, so the values reflect the element at this moment.
                foreach (ElementInfoCS elementInfo in elements)
                {
                    // Only writable instance parameters go into the editable set. Type parameters
                    // fill cells but never become editable.
                    HashSet<string> parameterNames = new HashSet<string>();
                    // One value dictionary serves all rows and is cleared for each element.
                    parameterValues.Clear();

                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element))
                    {
                        if (!hiddenParameters.Contains(parameter.Definition.Name))
                        {
                            if (!parameterValues.ContainsKey(parameter.Definition.Name))
                            {
                                parameterValues.Add(parameter.Definition.Name, parameter);

                                if (!parameter.IsReadOnly)
                                {
                                    parameterNames.Add(parameter.Definition.Name);
                                }
                            }
                        }
                    }

                    // add parameters from type
                    ElementId idType = elementInfo.Element.GetTypeId();
                    Element typeElement = CollectorUtils.GetElement(elementInfo.Element.Document, idType);

                    if (typeElement != null)
                    {
                        foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                        {
                            if (!hiddenParameters.Contains(parameter.Definition.Name))
                            {
                                if (!parameterValues.ContainsKey(parameter.Definition.Name))
                                {
                                    parameterValues.Add(parameter.Definition.Name, parameter);
                                }
                            }
                        }
                    }

                    rowCounter++;
                    DataRow row = dt.NewRow();
                    // Direct indexer writes work here because both hidden columns were created at
                    // the start of the method.
                    row["AGAElementHid"] = elementInfo;
                    row["AGAElementHIDParameters"] = parameterNames;

                    // The hidden element cell is already set, so the property fill only adds the
                    // grouping cells.
                    if (addBidGouping)
                    {
                        FillRowByElementInfoProperties(row, elementInfo);
                    }

                    // Each value has its own try. A failed write removes only that name from the
                    // editable set, and the other cells are still written.
                    foreach (Parameter parameter in parameterValues.Values)
                    {
                        try
                        {
                            switch (parameter.StorageType)
                            {
                                case StorageType.Double:

                                    row[parameter.Definition.Name] = BelveTra.Revit.UnitUtilities.MyUnit.CovertFromApiWithRounding(parameter);
                                    break;

                                case StorageType.String:
                                    row[parameter.Definition.Name] = parameter.AsString();
                                    break;

                                case StorageType.Integer:
                                    try
                                    {
                                        // Failures in the integer case are swallowed by this inner
                                        // try, so the name stays in the editable set even if the
                                        // cell was not written.
                                        if ((parameter.Definition as InternalDefinition).BuiltInParameter == BuiltInParameter.VIEWER_DISCIPLINE)
                                        {
                                            int iii = parameter.AsInteger();

                                            if (Enum.IsDefined(typeof(ViewDiscipline), iii))
                                            {
                                                row[parameter.Definition.Name] = ((ViewDiscipline)iii);
                                            }
                                            else
                                            {
                                                row[parameter.Definition.Name] = iii.ToString();
                                            }
                                        }
                                        else if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                        {
                                            row[parameter.Definition.Name] = (parameter.AsInteger() > 0) ? true : false;
                                        }
                                        else
                                        {
                                            row[parameter.Definition.Name] = parameter.AsInteger();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    break;
                                case StorageType.ElementId:
                                    ElementId elId = parameter.AsElementId();
                                    if (elId != null && elId.IntegerValue >= 0)
                                    {
                                        Element el = CollectorUtils.GetElement(elementInfo.Element.Document, elId);
                                        row[parameter.Definition.Name] = el.Name;
                                    }
                                    else if (elId != ElementId.InvalidElementId)
                                    {
                                        try
                                        {
                                            Category elcategory = CollectorUtils.GetCategory(elementInfo.Element.Document, elId.IntegerValue);
                                            if (elcategory != null)
                                            {
                                                row[parameter.Definition.Name] = elcategory.Name;
                                            }
                                            else
                                            {
                                                row[parameter.Definition.Name] = "";
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            row[parameter.Definition.Name] = "";
                                        }
                                    }
                                    else
                                    {
                                        row[parameter.Definition.Name] = "";
                                    }

                                    // Element-id cells hold a name, not the id, so they are
                                    // removed from the editable set after writing.
                                    parameterNames.Remove(parameter.Definition.Name);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            parameterNames.Remove(parameter.Definition.Name);
                        }
                    }

                    dt.Rows.Add(row);
                    // Cancel is checked after the row is added, so the row for the current element
                    // is kept.
                    if (Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                    {
                        break;
                    }
                }
                // Ends the single pass of the enclosing loop.
                break;
            }


            // The bar is hidden whether the build finished or was cancelled. The cancel test after
            // it decides between returning the table and returning null.
            if (showProgressBar)
            {
                Ac.ProgressBar.Progress.Hide(true);
            }

            if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)
            {
                return null;
            }

            return dt;

        }

        /// <summary>
        /// Builds the table from all instance and type parameters of each element. Grouping columns
        /// are added first, and cancel returns null.
        /// </summary>
        public DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, HashSet<string> hiddenParameters,
                        ref Dictionary<string, ParameterInfo> allParameters, ref Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments, bool addBidGouping, bool BidGroupingInTable, 
                        ref Dictionary<string, ParameterInfo> groupingFields)
        {
            bool commonParametersSet = false;
            // Marks whether commonParameters has been seeded. The first element that finishes its
            // scan does it.
            bool firstElementFieldSet = false;

            allParameters = new Dictionary<string, ParameterInfo>();
            commonParameters = new Dictionary<string, ParameterInfo>();
            DataTable dt = new DataTable();

            // Setup and both passes run inside this try. Per-element failures are caught inside
            // it, and anything else is rethrown after the ref dictionaries were already replaced.
            try
            {
                dt.Columns.Add("AGAElementHid", typeof(ElementInfoCS));
                hiddenColumns.Add("AGAElementHid");

                dt.Columns.Add("AGAElementHIDParameters", typeof(HashSet<string>));
                hiddenColumns.Add("AGAElementHIDParameters");

                AddBIDGroupingParameters(allParameters, addBidGouping);

                // groupingFields gets a fresh map on every build, even when addBidGouping is
                // false.
                groupingFields = GetHidenGroupingFieldParameterInfoRefactor();

                if (showProgressBar)
                {
                    Ac.ProgressBar.Progress.Show(true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                    Ac.ProgressBar.Progress.ShowCancelButton();
                }


                //get all parameters
                List<string> tempElementParameters = new List<string>();
                AddGroupingColumns(dt);

                // Runs at most once; it exists so that cancel can leave through break.
                while (!showProgressBar || !Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    // Scan pass. It works like the selected-parameter builder but without an
                    // initial list or a name cache, so the instance and type parameters of every
                    // element are walked.
                    foreach (var elementInfo in elements)
                    {
                        try
                        {
                            tempElementParameters.Clear();

                            if (addBidGouping)
                            {
                                BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder.BidDataBidGroupingConstants.AddCurentElementParameters(tempElementParameters);
                            }

                            // add parameters from element                        

                            foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element))
                            {
                                // Names in hiddenParameters are left out of allParameters and out
                                // of the element's list.
                                if (!hiddenParameters.Contains(parameter.Definition.Name))
                                {
                                    if (!allParameters.ContainsKey(parameter.Definition.Name))
                                    {
                                        if (!commonParametersSet)
                                        {
                                            if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                            {
                                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                            }
                                            else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                            {
                                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                            }
                                        }
                                        else
                                        {
                                            if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                            {
                                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                            }
                                            else
                                            {
                                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                            }
                                        }
                                    }

                                    if (!commonParametersSet)
                                    {
                                        if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                        {
                                            tempElementParameters.Add(parameter.Definition.Name);
                                        }
                                        else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                        {
                                            tempElementParameters.Add(parameter.Definition.Name);
                                        }
                                    }
                                }

                            }

                            // When the type lookup gives null, only instance names count for this
                            // element.
                            ElementId idType = elementInfo.Element.GetTypeId();
                            Element typeElement = CollectorUtils.GetElement(elementInfo.Element.Document, idType);

                            if (typeElement != null)
                            {
                                foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                                {
                                    if (!hiddenParameters.Contains(parameter.Definition.Name))
                                    {
                                        if (!allParameters.ContainsKey(parameter.Definition.Name))
                                        {
                                            if (!commonParametersSet)
                                            {
                                                if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                                {
                                                    allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                                }
                                                else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                {
                                                    allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                }
                                            }
                                            else
                                            {
                                                if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                                {
                                                    allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                                }
                                                else
                                                {
                                                    allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                                }
                                            }

                                        }

                                        if (!commonParametersSet)
                                        {
                                            if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                            {
                                                tempElementParameters.Add(parameter.Definition.Name);
                                            }
                                            else if (parameter.Definition.Name.StartsWith(BelveTra.Revit.Extentions.UniformatClasificationReader.GlobalParameters.column_MakeVisibleParamStartingString))
                                            {
                                                tempElementParameters.Add(parameter.Definition.Name);
                                            }
                                        }
                                    }
                                }
                            }

                            // Common parameters follow the same first-seeds-then-intersect rule as
                            // the element scan above.
                            if (!firstElementFieldSet)
                            {
                                // The seed copies every key gathered so far, including grouping
                                // entries and names from elements that failed earlier inside their
                                // try.
                                foreach (string parameterName in allParameters.Keys.ToList())
                                {
                                    commonParameters.Add(parameterName, allParameters[parameterName]);
                                }
                                firstElementFieldSet = true;
                            }
                            else
                            {
                                foreach (string parameterName in commonParameters.Keys.ToList())
                                {
                                    if (!tempElementParameters.Contains(parameterName))
                                    {
                                        commonParameters.Remove(parameterName);
                                    }
                                }
                            }

                            if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }

                    // A cancel during the scan skips column creation and the row pass, so null is
                    // returned with only the hidden and grouping columns made.
                    if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                    {
                        break;
                    }

                    // The first ParameterInfo stored under a name decides that column's type.
                    foreach (ParameterInfo parameterInfo in allParameters.Values)
                    {
                        try
                        {
                            // Duplicate names, which includes grouping columns already added,
                            // throw DuplicateNameException. The exception is caught, so the
                            // existing column keeps its type.
                            switch (parameterInfo.StorageType)
                            {
                                case StorageType.Double:
                                    dt.Columns.Add(parameterInfo.Name, typeof(double));
                                    break;
                                case StorageType.String:
                                    dt.Columns.Add(parameterInfo.Name, typeof(string));
                                    break;
                                // The discipline parameter has no separate branch here or in
                                // ProceedElement, so it gets an int column holding its integer
                                // value.
                                case StorageType.Integer:

                                    if (parameterInfo.ParameterType == SpecTypeId.Boolean.YesNo)
                                    {
                                        dt.Columns.Add(parameterInfo.Name, typeof(bool));
                                    }
                                    else
                                    {
                                        dt.Columns.Add(parameterInfo.Name, typeof(int));
                                    }

                                    break;
                                case StorageType.ElementId:
                                    dt.Columns.Add(parameterInfo.Name, typeof(string));
                                    break;
                            }
                        }
                        catch (DuplicateNameException e)
                        {
                        }
                    }

                    // refill parameters
                    int rowCounter = 0;
                    foreach (ElementInfoCS elementInfo in elements)
                    {
                        try
                        {
                            // ProceedElement reads all instance and type parameters itself. The
                            // per-element lists gathered in the scan are not passed on.
                            ProceedElement(hiddenParameters, BidGroupingInTable, elementInfo, ref dt, ref rowCounter);

                            // Checked after each row, so a cancel keeps the rows written so far.
                            // With the progress bar on, the method then returns null instead of
                            // the table.
                            if (Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                    // Ends the single pass.
                    break;
                }


                if (showProgressBar)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }

                if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                throw;
            }
            return dt;
        }

        /// <summary>
        /// Writes one element's instance and type values into a new or existing row. Instance
        /// values win over type values with the same name. Only writable instance parameters are
        /// marked editable.
        /// </summary>
        public static void ProceedElement(HashSet<string> hiddenParameters, bool BidGroupingInTable, ElementInfoCS e,
                            ref DataTable dt, ref int rowCounter, DataRow row = null)
        {
            // A null row means a new row is built and appended. A given row is updated in place
            // and not added again.
            bool newRow = row == null;

            if (hiddenParameters == null)
            {
                hiddenParameters = new HashSet<string>();
            }

            HashSet<string> parameterNames = new HashSet<string>();
            Dictionary<string, Parameter> parameterValues = new Dictionary<string, Parameter>();

            // The hidden-name filter applies to both walks, so a hidden name gets neither a cell
            // value nor an editable mark.
            foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(e.Element))
            {
                if (!hiddenParameters.Contains(parameter.Definition.Name))
                {
                    if (!parameterValues.ContainsKey(parameter.Definition.Name))
                    {
                        parameterValues.Add(parameter.Definition.Name, parameter);

                        // Type parameters are never added to the editable set.
                        if (!parameter.IsReadOnly)
                        {
                            parameterNames.Add(parameter.Definition.Name);
                        }
                    }
                }
            }

            // add parameters from type
            ElementId idType = e.Element.GetTypeId();
            Element typeElement = CollectorUtils.GetElement(e.Element.Document, idType);

            if (typeElement != null)
            {
                foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                {
                    if (!hiddenParameters.Contains(parameter.Definition.Name))
                    {
                        if (!parameterValues.ContainsKey(parameter.Definition.Name))
                        {
                            parameterValues.Add(parameter.Definition.Name, parameter);
                        }
                    }
                }
            }

            // Logs the counter before it is increased. The call is kept in every build because
            // DEBUG is defined at the top of this file.
            Debug.WriteLine("Adding row ==>  " + rowCounter.ToString());
            rowCounter++;

            if (newRow)
            {
                row = dt.NewRow();
            }

            // Written on updates too, so UpdateData leaves the freshly built info in the matching
            // row.
            AddValue(ref row, "AGAElementHid", e);

            // Adding the localized Type caption makes the Type cell count as editable in every
            // row.
            parameterNames.Add(Ac.Mui.Localization.GetString("globalCaptionType"));
            AddValue(ref row, "AGAElementHIDParameters", parameterNames);

            if (BidGroupingInTable)
            {
                AddValue(ref row, "Type", e.Element.Name);
                AddValue(ref row, "Document", e.Document);
                AddValue(ref row, "Id", e.Id);
                AddValue(ref row, "Category", e.Category);
                AddValue(ref row, "Phase", e.Phase);
                AddValue(ref row, "Family", e.Family);
                AddValue(ref row, "Type Mark", e.TypeMark);
                AddValue(ref row, "Level", e.Level);
                AddValue(ref row, "Department", e.Department);

                AddValue(ref row, "Room Name", e.RoomName);
                AddValue(ref row, "Room Number", e.RoomNumber);

                AddValue(ref row, "Functionality", e.Functionality);

                AddValue(ref row, "Host Category", e.HostCategory);
                AddValue(ref row, "Host Family", e.HostFamily);
                AddValue(ref row, "Host Type", e.HostType);

                AddValue(ref row, "Host Mark", e.HostMark);

                AddValue(ref row, "Host Type Mark", e.HostTypeMark);
                AddValue(ref row, "Host Keynote", e.HostTypeKeyNote);

                AddValue(ref row, "Host Comments", e.HostComments);
                AddValue(ref row, "Host ID", e.HostID);

                AddValue(ref row, "Host Type Description", e.HostTypeDescription);
                AddValue(ref row, "Host Type Fire Rating", e.HostTypeFireRating);
                AddValue(ref row, "Host Type Assembly Code", e.HostTypeAssemblyCode);
                AddValue(ref row, "Host Type Assembly Description", e.HostTypeAssemblyDescription);
                AddValue(ref row, "Host Type Manufacturer", e.HostTypeManufacturer);

                AddValue(ref row, "System Name", e.SystemName);
                AddValue(ref row, "System Type", e.SystemType);

                AddValue(ref row, "Space Name", e.SpaceName);
                AddValue(ref row, "Space Number", e.SpaceNumber);
                AddValue(ref row, "Zone Name", e.ZoneName);

                AddValue(ref row, "Assembly Category", e.AssemblyCategory);
                AddValue(ref row, "Assembly ID", e.AssemblyID);
                AddValue(ref row, "Assembly Mark", e.AssemblyMark);
                AddValue(ref row, "Assembly Family", e.AssemblyFamily);
                AddValue(ref row, "Assembly Type", e.AssemblyType);
                try
                {
                    AddValue(ref row, "BID_Keynote", e.BID_Keynote);
                    AddValue(ref row, "BID_Phase", e.BID_Phase);

                    AddValue(ref row, "NestLevel", SubComponentsUtils.GetNestLevel(e.Element));
                }
                catch
                {
                }

            }


            // Unlike ProceedElementNEW, grouping names are not skipped here. A parameter named
            // like a grouping column overwrites the cell just written from the info.
            foreach (Parameter parameter in parameterValues.Values)
            {
                try
                {
                    switch (parameter.StorageType)
                    {
                        case StorageType.Double:

                            AddValue(ref row, parameter.Definition.Name, BelveTra.Revit.UnitUtilities.MyUnit.CovertFromApiWithRounding(parameter));
                            break;
                        case StorageType.String:
                            AddValue(ref row, parameter.Definition.Name, parameter.AsString());
                            break;
                        case StorageType.Integer:
                            if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                            {
                                AddValue(ref row, parameter.Definition.Name, (parameter.AsInteger() > 0) ? true : false);
                            }
                            else
                            {
                                AddValue(ref row, parameter.Definition.Name, parameter.AsInteger());
                            }
                            break;
                        case StorageType.ElementId:
                            ElementId elId = parameter.AsElementId();
                            if (elId != null && elId.IntegerValue >= 0)
                            {
                                Element el = CollectorUtils.GetElement(e.Element.Document, elId);
                                // If the lookup returns null, reading Name throws, and the catch
                                // removes the name from the editable set.
                                AddValue(ref row, parameter.Definition.Name, el.Name);
                            }
                            else if (elId != ElementId.InvalidElementId)
                            {
                                try
                                {
                                    Category elcategory = CollectorUtils.GetCategory(e.Element.Document, elId.IntegerValue);
                                    if (elcategory != null)
                                    {
                                        AddValue(ref row, parameter.Definition.Name, elcategory.Name);
                                    }
                                    else
                                    {
                                        AddValue(ref row, parameter.Definition.Name, "");
                                    }
                                }
                                catch (Exception)
                                {
                                    AddValue(ref row, parameter.Definition.Name, "");
                                }
                            }
                            else
                            {
                                AddValue(ref row, parameter.Definition.Name, "");
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failed write removes the name from the editable set.
                    parameterNames.Remove(parameter.Definition.Name);

                }
            }


            // The row is appended only after all cells are set. An existing row is already in the
            // table.
            if (newRow)
            {
                dt.Rows.Add(row);
            }
        }

        /// <summary>
        /// Sets a cell only when the column exists. Missing columns and failed assignments, such as
        /// a type mismatch, are ignored without notice.
        /// </summary>
        private static void AddValue(ref DataRow row, string rowName, object value)
        {
            try
            {
                if (row.Table.Columns.Contains(rowName))
                {
                    row[rowName] = value;
                }
                else
                {
                    string e = "";
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Dictionary.Add throws on duplicate keys, so this must be given a dictionary that does
        /// not yet hold these names. Type is always added, and the rest only when addBidGouping is
        /// set.
        /// </summary>
        public static void AddBIDGroupingParameters(Dictionary<string, ParameterInfo> allParameters, bool addBidGouping)
        {
            ParameterInfo typeParameterInfo = ParameterInfo.GetTypeParameterInfo();
            // Type is marked as not an instance parameter.
            typeParameterInfo.Instance = false;
            allParameters.Add("Type", typeParameterInfo);

            if (addBidGouping)
            {
                // These keys must match the column names that AddGroupingColumns creates and that
                // the row fillers write. Id and NestLevel are declared Integer and the rest
                // String. In builders that call AddGroupingColumns first, the existing columns
                // keep the types set there, so NestLevel stays a string column.
                allParameters.Add("Document", new ParameterInfo("Document", StorageType.String, "globalCaptionDocument"));
                allParameters.Add("Id", new ParameterInfo("Id", StorageType.Integer, "globalCaptionId"));
                allParameters.Add("Category", new ParameterInfo("Category", StorageType.String, "globalCaptionCategory"));
                allParameters.Add("Phase", new ParameterInfo("Phase", StorageType.String, "globalCaptionPhase"));
                allParameters.Add("Family", new ParameterInfo("Family", StorageType.String, "globalCaptionFamily"));

                allParameters.Add("Level", new ParameterInfo("Level", StorageType.String, "globalCaptionLevel"));
                allParameters.Add("Department", new ParameterInfo("Department", StorageType.String, "globalCaptionDepartment"));

                allParameters.Add("Room Name", new ParameterInfo("Room Name", StorageType.String, "globalCaptionRoomName"));
                allParameters.Add("Room Number", new ParameterInfo("Room Number", StorageType.String, "globalCaptionRoomNumber"));
                allParameters.Add("Functionality", new ParameterInfo("Functionality", StorageType.String, "globalCaptionFunctionality"));

                allParameters.Add("Host Family", new ParameterInfo("Host Family", StorageType.String, "globalCaptionHostFamily"));
                allParameters.Add("Host Type", new ParameterInfo("Host Type", StorageType.String, "globalCaptionHostType"));

                allParameters.Add("Host Mark", new ParameterInfo("Host Mark", StorageType.String, "globalCaptionHostMark"));
                
                allParameters.Add("Host Type Mark", new ParameterInfo("Host Type Mark", StorageType.String, "globalCaptionHostTypeMark"));

                allParameters.Add("Host Type Description", new ParameterInfo("Host Type Description", StorageType.String, "globalCaptionHostTypeDescription"));
                allParameters.Add("Host Type Fire Rating", new ParameterInfo("Host Type Fire Rating", StorageType.String, "globalCaptionHostTypeFireRating"));
                allParameters.Add("Host Type Assembly Code", new ParameterInfo("Host Type Assembly Code", StorageType.String, "globalCaptionHostTypeAssemblyCode"));
                allParameters.Add("Host Type Assembly Description", new ParameterInfo("Host Type Assembly Description", StorageType.String, "globalCaptionAssemblyDescription"));
                allParameters.Add("Host Type Manufacturer", new ParameterInfo("Host Type Manufacturer", StorageType.String, "globalCaptionHostTypeManufacturer"));

                allParameters.Add("Host Comments", new ParameterInfo("Host Comments", StorageType.String, "globalCaptionHostComments"));
                allParameters.Add("Host ID", new ParameterInfo("Host ID", StorageType.String, "globalCaptionHostID"));

                allParameters.Add("Space Name", new ParameterInfo("Space Name", StorageType.String, "globalCaptionSpaceName"));
                allParameters.Add("Space Number", new ParameterInfo("Space Number", StorageType.String, "globalCaptionSpaceNumber"));
                allParameters.Add("Zone Name", new ParameterInfo("Zone Name", StorageType.String, "globalCaptionZoneName"));
                allParameters.Add("NestLevel", new ParameterInfo("NestLevel", StorageType.Integer, "globalCaptionNestLevel"));
            }
        }
        /// <summary>
        /// Get names of hiden parameters and parameter values
        /// </summary>
        /// <param name="hiddenParameters"></param>
        /// <param name="parameterValues"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static HashSet<string> GetParameterNamesAndValuesTEMP(HashSet<string> hiddenParameters, Dictionary<string, Parameter> parameterValues, ElementInfoCS e)
        {
            // Only writable instance parameter names go into the returned set. Type values are
            // never editable.
            HashSet<string> parameterNames = new HashSet<string>();

            // With a null info, the dictionary is not cleared and an empty set comes back.
            if (e != null)
            {
                // The caller's dictionary is cleared and refilled, so afterwards it holds only
                // this element's values. hiddenParameters must not be null.
                parameterValues.Clear();

                foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(e.Element))
                {
                    if (!hiddenParameters.Contains(parameter.Definition.Name))
                    {
                        if (!parameterValues.ContainsKey(parameter.Definition.Name))
                        {
                            parameterValues.Add(parameter.Definition.Name, parameter);

                            if (!parameter.IsReadOnly)
                            {
                                parameterNames.Add(parameter.Definition.Name);
                            }
                        }
                    }
                }

                // add parameters from type
                ElementId idType = e.Element.GetTypeId();
                Element typeElement = CollectorUtils.GetElement(e.Element.Document, idType);

                if (typeElement != null)
                {
                    // Type values fill only names that the instance did not already supply.
                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                    {
                        if (!hiddenParameters.Contains(parameter.Definition.Name))
                        {
                            if (!parameterValues.ContainsKey(parameter.Definition.Name))
                            {
                                parameterValues.Add(parameter.Definition.Name, parameter);
                            }
                        }
                    }
                }
            }

            return parameterNames;
        }

        /// <summary>
        /// Adds a column only when it is missing, so it can be called again on the same table.
        /// </summary>
        public static void AddCoumnsByAllParameters(Dictionary<string, ParameterInfo> allParameters, DataTable dt)
        {
            foreach (ParameterInfo parameterInfo in allParameters.Values)
            {
                try
                {
                    // Integer parameters get bool for Yes/No and int otherwise. The discipline
                    // parameter has no separate branch here.
                    switch (parameterInfo.StorageType)
                    {
                        case StorageType.Double:
                            if (!dt.Columns.Contains(parameterInfo.Name))
                            {
                                dt.Columns.Add(parameterInfo.Name, typeof(double));
                            }

                            break;
                        case StorageType.String:
                            if (!dt.Columns.Contains(parameterInfo.Name))
                            {
                                dt.Columns.Add(parameterInfo.Name, typeof(string));
                            }
                            break;
                        case StorageType.Integer:

                            if (parameterInfo.ParameterType == SpecTypeId.Boolean.YesNo)
                            {
                                if (!dt.Columns.Contains(parameterInfo.Name))
                                {
                                    dt.Columns.Add(parameterInfo.Name, typeof(bool));
                                }
                            }
                            else
                            {
                                if (!dt.Columns.Contains(parameterInfo.Name))
                                {
                                    dt.Columns.Add(parameterInfo.Name, typeof(int));
                                }
                            }

                            break;
                        case StorageType.ElementId:
                            if (!dt.Columns.Contains(parameterInfo.Name))
                            {
                                dt.Columns.Add(parameterInfo.Name, typeof(string));
                            }
                            break;
                    }
                }
                catch (DuplicateNameException e)
                {
                }
            }
        }
        /// <summary>
        /// The hidden columns and every parameter column must already exist. The row is filled but
        /// not added to the table.
        /// </summary>
        public static void NewMethodOpeningsRow(bool BidGroupingInTable, Dictionary<string, Parameter> parameterValues, ElementInfoCS e, HashSet<string> parameterNames, DataRow row)
        {
            // These are direct indexer writes. A missing hidden column throws to the caller,
            // because this part has no try.
            row["AGAElementHid"] = e;
            // The caller's set is changed in place and stored in the row. Caller and row share it,
            // so later removals show in both.
            parameterNames.Add(Ac.Mui.Localization.GetString("globalCaptionType"));
            row["AGAElementHIDParameters"] = parameterNames;

            if (BidGroupingInTable && e != null)
            {
                // FillRowByElementInfoProperties writes the hidden element cell again with the
                // same info, then writes the grouping cells that exist.
                FillRowByElementInfoProperties(row, e);
            }

            // A value whose column is missing throws on the indexer. The catch removes its name
            // from the editable set, and the loop goes on.
            foreach (Parameter parameter in parameterValues.Values)
            {
                try
                {
                    switch (parameter.StorageType)
                    {
                        case StorageType.Double:
                            row[parameter.Definition.Name] = BelveTra.Revit.UnitUtilities.MyUnit.CovertFromApiWithRounding(parameter);
                            break;
                        case StorageType.String:
                            row[parameter.Definition.Name] = parameter.AsString();
                            break;
                        case StorageType.Integer:

                            if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                            {
                                row[parameter.Definition.Name] = (parameter.AsInteger() > 0) ? true : false;
                            }
                            else
                            {
                                row[parameter.Definition.Name] = parameter.AsInteger();

                            }
                            break;
                        case StorageType.ElementId:
                            ElementId elId = parameter.AsElementId();
                            if (elId != null && elId.IntegerValue >= 0)
                            {
                                // This case reads the info's document, so with a null info it
                                // throws and the catch removes the name.
                                Element el = CollectorUtils.GetElement(e.Element.Document, elId);
                                row[parameter.Definition.Name] = el.Name;
                            }
                            else if (elId != ElementId.InvalidElementId)
                            {
                                try
                                {
                                    Category elcategory = CollectorUtils.GetCategory(e.Element.Document, elId.IntegerValue);
                                    if (elcategory != null)
                                    {
                                        row[parameter.Definition.Name] = elcategory.Name;
                                    }
                                    else
                                    {
                                        row[parameter.Definition.Name] = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    row[parameter.Definition.Name] = "";
                                }
                            }
                            else
                            {
                                row[parameter.Definition.Name] = "";
                            }

                            break;
                    }
                }
                catch (Exception ex)
                {
                    parameterNames.Remove(parameter.Definition.Name);
                }
            }

        }

        /// <summary>
        /// Adds one element's parameters to allParameters and intersects commonParameters. It
        /// returns the updated commonParametersSet, and the caller must pass it back on the next
        /// call. With addHiddenParameter true, no parameter names go into the element list. After
        /// the first call, only the grouping names then survive the intersection.
        /// </summary>
        public static bool NewMethodOpenings(HashSet<string> hiddenParameters, Dictionary<string, ParameterInfo> allParameters,
            Dictionary<string, ParameterInfo> commonParameters, bool addHiddenParameter, bool commonParametersSet, ElementInfoCS e)
        {
            // A null info leaves both dictionaries unchanged and returns the flag as it was
            // passed.
            if (e != null)
            {
                List<string> tempElementParameters = new List<string>();

                bool addBidGouping = true;

                tempElementParameters.Clear();

                if (addBidGouping)
                {
                    BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder.BidDataBidGroupingConstants.AddCurentElementParameters(tempElementParameters);
                }

                // add parameters from element
                foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(e.Element))
                {
                    // hiddenParameters must not be null, and neither walk has a try.
                    if (!hiddenParameters.Contains(parameter.Definition.Name))
                    {
                        if (!allParameters.ContainsKey(parameter.Definition.Name))
                        {
                            // With addHiddenParameter false, names that IsParameterHidden reports
                            // are kept out of allParameters. With it true, every name not in
                            // hiddenParameters is added.
                            if (!addHiddenParameter)
                            {
                                if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                {
                                    allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                                }
                            }
                            else
                            {
                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                            }

                        }

                        if (!addHiddenParameter)
                        {
                            if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                            {
                                tempElementParameters.Add(parameter.Definition.Name);
                            }
                        }
                    }
                }

                // add parameters from type
                ElementId idType = e.Element.GetTypeId();
                Element typeElement = CollectorUtils.GetElement(e.Element.Document, idType);

                if (typeElement != null)
                {
                    // Type parameters follow the same rule. A name already added from the instance
                    // is not added again.
                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                    {
                        if (!hiddenParameters.Contains(parameter.Definition.Name))
                        {
                            if (!allParameters.ContainsKey(parameter.Definition.Name))
                            {
                                if (!addHiddenParameter)
                                {
                                    if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                    {
                                        allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                    }
                                }
                                else
                                {
                                    allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                                }

                            }

                            if (!addHiddenParameter)
                            {
                                if (!ParameterUtilsAc.IsParameterHidden(parameter.Definition))
                                {
                                    tempElementParameters.Add(parameter.Definition.Name);
                                }
                            }
                        }
                    }
                }

                if (!commonParametersSet)
                {
                    // The seed copies every key already in allParameters, including names from
                    // earlier calls and any grouping entries the caller put there.
                    foreach (string parameterName in allParameters.Keys.ToList())
                    {
                        try
                        {
                            // Keys already present in commonParameters are skipped by the catch.
                            commonParameters.Add(parameterName, allParameters[parameterName]);

                        }
                        catch
                        {

                        }
                    }

                    commonParametersSet = true;
                }
                else
                {
                    foreach (string parameterName in commonParameters.Keys.ToList())
                    {
                        if (!tempElementParameters.Contains(parameterName))
                        {
                            commonParameters.Remove(parameterName);
                        }
                    }
                }
            }

            // Passing false again on a later call reseeds. Every key in allParameters is offered
            // again and the catch keeps entries already present, so names removed by earlier
            // intersections come back.
            return commonParametersSet;
        }

        /// <summary>
        /// Builds a fresh grouping-field map on each call. Several entries carry a BuiltInParameter
        /// so that they can be matched to model parameters.
        /// </summary>
        public Dictionary<string, ParameterInfo> GetHidenGroupingFieldParameterInfoRefactor()
        {
            // Keys must be unique, because a second Add with the same key throws
            // ArgumentException. A new field needs a new key.
            Dictionary<string, ParameterInfo> groupingFields = new Dictionary<string, ParameterInfo>();

            ParameterInfo typeParameterInfo = ParameterInfo.GetTypeParameterInfo();
            typeParameterInfo.BuiltinParam = BuiltInParameter.ELEM_TYPE_PARAM;
            groupingFields.Add("Type", typeParameterInfo);

            groupingFields.Add("Document", new ParameterInfo("Document", StorageType.String, "globalCaptionDocument"));

            ParameterInfo idParameterInfo = new ParameterInfo("Id", StorageType.Integer, "globalCaptionId");
            idParameterInfo.BuiltinParam = BuiltInParameter.SYMBOL_ID_PARAM;
            groupingFields.Add("Id", idParameterInfo);

            ParameterInfo categoryParameterInfo =
                    new ParameterInfo("Category", StorageType.String, "globalCaptionCategory");

            categoryParameterInfo.BuiltinParam = BuiltInParameter.ELEM_CATEGORY_PARAM_MT;

            groupingFields.Add("Category", categoryParameterInfo);

            ParameterInfo phaseParameterInfo = new ParameterInfo("Phase", StorageType.String, "globalCaptionPhase");
            phaseParameterInfo.BuiltinParam = BuiltInParameter.PHASE_CREATED;
            groupingFields.Add("Phase", phaseParameterInfo);

            groupingFields.Add("Mark", ParameterInfo.GetMarkParameterInfo());


            ParameterInfo familyParameterInfo =  new ParameterInfo("Family", StorageType.String, "globalCaptionFamily");
            familyParameterInfo.BuiltinParam = BuiltInParameter.ELEM_FAMILY_PARAM;
            groupingFields.Add("Family", familyParameterInfo);

            ParameterInfo levelParameterInfo = new ParameterInfo("Level", StorageType.String, "globalCaptionLevel");
            levelParameterInfo.BuiltinParam = BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM;
            groupingFields.Add("Level", levelParameterInfo);

            ParameterInfo departmenthParameterInfo = new ParameterInfo("Department", StorageType.String, "globalCaptionDepartment");
            departmenthParameterInfo.BuiltinParam = BuiltInParameter.ROOM_DEPARTMENT;
            groupingFields.Add("Department", departmenthParameterInfo);

            ParameterInfo roomNameParameterInfo = new ParameterInfo("Room Name", StorageType.String, "globalCaptionRoomName");
            roomNameParameterInfo.BuiltinParam = BuiltInParameter.ROOM_NAME;
            groupingFields.Add("Room Name", roomNameParameterInfo);

            ParameterInfo roomNumberParameterInfo = new ParameterInfo("Room Number", StorageType.String, "globalCaptionRoomNumber");
            roomNumberParameterInfo.BuiltinParam = BuiltInParameter.ROOM_NUMBER;
            groupingFields.Add("Room Number", roomNumberParameterInfo);

            ParameterInfo spaceNameParameterInfo = new ParameterInfo("Space Name", StorageType.String, "globalCaptionSpaceName");
            // Space Name reuses ROOM_NAME and Space Number reuses ROOM_NUMBER, the same built-in
            // parameters as the room entries above.
            spaceNameParameterInfo.BuiltinParam = BuiltInParameter.ROOM_NAME;
            groupingFields.Add("Space Name", spaceNameParameterInfo);

            ParameterInfo spaceNumberParameterInfo = new ParameterInfo("Space Number", StorageType.String, "globalCaptionSpaceNumber");
            spaceNumberParameterInfo.BuiltinParam = BuiltInParameter.ROOM_NUMBER;
            groupingFields.Add("Space Number", spaceNumberParameterInfo);

            ParameterInfo zoneNumberParameterInfo = new ParameterInfo("Zone Name", StorageType.String, "globalCaptionZoneName");
            zoneNumberParameterInfo.BuiltinParam = BuiltInParameter.SPACE_ASSOC_ZONE_NAME;
            groupingFields.Add("Zone Name", zoneNumberParameterInfo);

            ParameterInfo systemNameParameterInfo = new ParameterInfo("System Name", StorageType.String, "globalCaptionSystemName");
            systemNameParameterInfo.BuiltinParam = BuiltInParameter.RBS_SYSTEM_NAME_PARAM;
            groupingFields.Add("System Name", systemNameParameterInfo);

            ParameterInfo systemTypeParameterInfo = new ParameterInfo("System Type", StorageType.String, "globalCaptionSystemType");
            systemTypeParameterInfo.BuiltinParam = BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM;
            groupingFields.Add("System Type", systemTypeParameterInfo);

            ParameterInfo typeMarkParameterInfo = new ParameterInfo("Type Mark", StorageType.String, "globalCaptionTypeMark");
            typeMarkParameterInfo.BuiltinParam = BuiltInParameter.ALL_MODEL_TYPE_MARK;
            groupingFields.Add("Type Mark", typeMarkParameterInfo);

            ParameterInfo hostIDParameterInfo = new ParameterInfo("Host ID", StorageType.String, "globalCaptionHostID");
            hostIDParameterInfo.BuiltinParam = BuiltInParameter.HOST_ID_PARAM;
            groupingFields.Add("Host ID", hostIDParameterInfo);

            // From here on, the entries carry no built-in parameter, only a name, a storage type
            // and a third string argument.
            groupingFields.Add("Functionality", new ParameterInfo("Functionality", StorageType.String, "globalCaptionFunctionality"));
            groupingFields.Add("Host Category", new ParameterInfo("Host Category", StorageType.String, "globalCaptionHostCategory"));
            groupingFields.Add("Host Family", new ParameterInfo("Host Family", StorageType.String, "globalCaptionHostFamily"));
            groupingFields.Add("Host Type", new ParameterInfo("Host Type", StorageType.String, "globalCaptionHostType"));

            groupingFields.Add("Host Mark", new ParameterInfo("Host Mark", StorageType.String, "globalCaptionHostMark"));

            groupingFields.Add("Host Comments", new ParameterInfo("Host Comments", StorageType.String, "globalCaptionHostComments"));
            groupingFields.Add("Host Keynote", new ParameterInfo("Host Keynote", StorageType.String, "globalCaptionHostKeynote"));
            groupingFields.Add("Host Type Mark", new ParameterInfo("Host Type Mark", StorageType.String, "globalCaptionHostTypeMark"));
            groupingFields.Add("Host Type Description", new ParameterInfo("Host Type Description", StorageType.String, "globalCaptionHostTypeDescription"));
            groupingFields.Add("Host Type Fire Rating", new ParameterInfo("Host Type Fire Rating", StorageType.String, "globalCaptionHostTypeFireRating"));
            groupingFields.Add("Host Type Assembly Code", new ParameterInfo("Host Type Assembly Code", StorageType.String, "globalCaptionHostTypeAssemblyCode"));
            groupingFields.Add("Host Type Assembly Description", new ParameterInfo("Host Type Assembly Description", StorageType.String, "globalCaptionAssemblyDescription"));
            groupingFields.Add("Host Type Manufacturer", new ParameterInfo("Host Type Manufacturer", StorageType.String, "globalCaptionHostTypeManufacturer"));

            groupingFields.Add("NestLevel", new ParameterInfo("NestLevel", StorageType.Integer, "globalCaptionNestLevel"));

            groupingFields.Add("Assembly Category", new ParameterInfo("Assembly Family", StorageType.String, "globalCaptionAssemblyCategory"));
            groupingFields.Add("Assembly Family", new ParameterInfo("Assembly Family", StorageType.String, "globalCaptionAssemblyFamily"));
            groupingFields.Add("Assembly Type", new ParameterInfo("Assembly Type", StorageType.String, "globalCaptionAssemblyType"));
            groupingFields.Add("Assembly Mark", new ParameterInfo("Assembly Mark", StorageType.String, "globalCaptionAssemblyMark"));

            groupingFields.Add("Assembly ID", new ParameterInfo("Assembly ID", StorageType.String, "globalCaptionAssemblyID"));
            groupingFields.Add("BID_Phase", new ParameterInfo("BID_Phase", StorageType.String, "globalCaptionBID_Phase"));
            groupingFields.Add("BID_Keynote", new ParameterInfo("BID_Keynote", StorageType.String, "globalCaptionBID_Keynote"));

            return groupingFields;
        }

        /// <summary>
        /// Adds each grouping column only when missing. The columns come before the parameter
        /// columns, so a parameter sharing a grouping name keeps this column type.
        /// </summary>
        public static void AddGroupingColumns(DataTable dt)
        {
            // Id is the only int column. Every other grouping column holds text.
            if (!dt.Columns.Contains("Id"))
            {
                dt.Columns.Add("Id", typeof(int));
            }

            if (!dt.Columns.Contains("Type"))
            {
                dt.Columns.Add("Type", typeof(string));
            }

            if (!dt.Columns.Contains("Document"))
            {
                dt.Columns.Add("Document", typeof(string));
            }

            if (!dt.Columns.Contains("Category"))
            {
                dt.Columns.Add("Category", typeof(string));
            }

            if (!dt.Columns.Contains("Phase"))
            {
                dt.Columns.Add("Phase", typeof(string));
            }

            if (!dt.Columns.Contains("Family"))
            {
                dt.Columns.Add("Family", typeof(string));
            }

            if (!dt.Columns.Contains("Type Mark"))
            {
                dt.Columns.Add("Type Mark", typeof(string));
            }

            if (!dt.Columns.Contains("Level"))
            {
                dt.Columns.Add("Level", typeof(string));
            }

            if (!dt.Columns.Contains("Department"))
            {
                dt.Columns.Add("Department", typeof(string));
            }

            if (!dt.Columns.Contains("Room Name"))
            {
                dt.Columns.Add("Room Name", typeof(string));
            }

            if (!dt.Columns.Contains("Room Number"))
            {
                dt.Columns.Add("Room Number", typeof(string));
            }

            if (!dt.Columns.Contains("Functionality"))
            {
                dt.Columns.Add("Functionality", typeof(string));
            }

            if (!dt.Columns.Contains("Host Category"))
            {
                dt.Columns.Add("Host Category", typeof(string));
            }

            if (!dt.Columns.Contains("Host Family"))
            {
                dt.Columns.Add("Host Family", typeof(string));
            }

            if (!dt.Columns.Contains("Host Type"))
            {
                dt.Columns.Add("Host Type", typeof(string));
            }

            if (!dt.Columns.Contains("Host Mark"))
            {
                dt.Columns.Add("Host Mark", typeof(string));
            }

            if (!dt.Columns.Contains("Host Type Mark"))
            {
                dt.Columns.Add("Host Type Mark", typeof(string));
            }

            // These five use AddStringColumn, which swallows errors. The inline checks around them
            // let an exception reach the caller.
            AddStringColumn(dt, "Host Type Description");
            AddStringColumn(dt, "Host Type Fire Rating");
            AddStringColumn(dt, "Host Type Assembly Code");
            AddStringColumn(dt, "Host Type Assembly Description");
            AddStringColumn(dt, "Host Type Manufacturer");

            if (!dt.Columns.Contains("Host Comments"))
            {
                dt.Columns.Add("Host Comments", typeof(string));
            }

            if (!dt.Columns.Contains("Host Keynote"))
            {
                dt.Columns.Add("Host Keynote", typeof(string));
            }

            if (!dt.Columns.Contains("Host ID"))
            {
                dt.Columns.Add("Host ID", typeof(string));
            }

            if (!dt.Columns.Contains("System Type"))
            {
                dt.Columns.Add("System Type", typeof(string));
            }
            

            if (!dt.Columns.Contains("System Name"))
            {
                dt.Columns.Add("System Name", typeof(string));
            }

            if (!dt.Columns.Contains("Space Name"))
            {
                dt.Columns.Add("Space Name", typeof(string));
            }

            if (!dt.Columns.Contains("Space Number"))
            {
                dt.Columns.Add("Space Number", typeof(string));
            }

            if (!dt.Columns.Contains("Zone Name"))
            {
                dt.Columns.Add("Zone Name", typeof(string));
            }

            if (!dt.Columns.Contains("Assembly Category"))
            {
                dt.Columns.Add("Assembly Category", typeof(string));
            }

            if (!dt.Columns.Contains("Assembly ID"))
            {
                dt.Columns.Add("Assembly ID", typeof(string));
            }

            if (!dt.Columns.Contains("Assembly Mark"))
            {
                dt.Columns.Add("Assembly Mark", typeof(string));
            }

            if (!dt.Columns.Contains("Assembly Family"))
            {
                dt.Columns.Add("Assembly Family", typeof(string));
            }

            if (!dt.Columns.Contains("Assembly Type"))
            {
                dt.Columns.Add("Assembly Type", typeof(string));
            }

            if (!dt.Columns.Contains("BID_Keynote"))
            {
                dt.Columns.Add("BID_Keynote", typeof(string));
            }

            if (!dt.Columns.Contains("BID_Phase"))
            {
                dt.Columns.Add("BID_Phase", typeof(string));
            }

            // NestLevel is a string column here, even though its ParameterInfo says Integer.
            if (!dt.Columns.Contains("NestLevel"))
            {
                dt.Columns.Add("NestLevel", typeof(string));
            }

        }

        /// <summary>
        /// Adds a string column when it is missing. Any error is swallowed.
        /// </summary>
        private static void AddStringColumn(DataTable dt, string name)
        {
            try
            {
                if (!dt.Columns.Contains(name))
                {
                    dt.Columns.Add(name, typeof(string));
                }
            }
            catch { }
        }

        /// <summary>
        /// The dictionary arguments are passed by value. The new dictionaries made here are not
        /// seen by the caller.
        /// </summary>
        public DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, Dictionary<string, ParameterInfo> allParameters,
            Dictionary<string, ParameterInfo> commonParameters, List<Document> allDocuments)
        {
            bool commonParametersSet = false;

            allParameters = new Dictionary<string, ParameterInfo>();
            commonParameters = new Dictionary<string, ParameterInfo>();
            DataTable dt = new DataTable();
            // Only the element and editable-name hidden columns are made. This builder has no
            // read-names column.
            dt.Columns.Add("AGAElementHid", typeof(ElementInfoCS));
            hiddenColumns.Add("AGAElementHid");
            dt.Columns.Add("AGAElementHIDParameters", typeof(HashSet<string>));
            hiddenColumns.Add("AGAElementHIDParameters");

            // Grouping keys are always added here. Since AddGroupingColumns is not called, the
            // column loop below creates their columns from these entries.
            AddBIDGroupingParameters(allParameters, true);

            if (showProgressBar)
            {
                Ac.ProgressBar.Progress.Show(true);
                Ac.ProgressBar.Progress.ProgressMargue();
                Ac.ProgressBar.Progress.ShowCancelButton();
            }


            //get all parameters
            List<string> tempElementParameters = new List<string>();

            // Runs at most once. Every path through the body ends in a break, and the loop only
            // gives a cancel a way to leave early.
            while (!showProgressBar || !Ac.ProgressBar.Progress.WasTerminatedByUser)
            {
                foreach (var elementInfo in elements)
                {
                    tempElementParameters.Clear();

                    // Grouping names are always added to the element's list, so they survive the
                    // intersection.
                    BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder.BidDataBidGroupingConstants.AddCurentElementParameters(tempElementParameters);

                    // add parameters from element                        

                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element))
                    {
                        // This overload has no hidden-parameter filter. Every instance and type
                        // name is gathered.
                        if (!allParameters.ContainsKey(parameter.Definition.Name))
                        {
                            allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                        }

                        tempElementParameters.Add(parameter.Definition.Name);
                    }

                    // add parameters from type
                    ElementId idType = elementInfo.Element.GetTypeId();
                    Element typeElement = CollectorUtils.GetElement(elementInfo.Element.Document, idType);

                    if (typeElement != null)
                    {
                        foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                        {
                            if (!allParameters.ContainsKey(parameter.Definition.Name))
                            {
                                allParameters.Add(parameter.Definition.Name, new ParameterInfo(parameter));
                            }

                            tempElementParameters.Add(parameter.Definition.Name);
                        }
                    }

                    if (!commonParametersSet)
                    {
                        foreach (string parameterName in allParameters.Keys.ToList())
                        {
                            commonParameters.Add(parameterName, allParameters[parameterName]);
                        }

                        commonParametersSet = true;
                    }
                    else
                    {
                        foreach (string parameterName in commonParameters.Keys.ToList())
                        {
                            if (!tempElementParameters.Contains(parameterName))
                            {
                                commonParameters.Remove(parameterName);
                            }
                        }
                    }


                    if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                    {
                        break;
                    }
                }

                if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                {
                    break;
                }

                // Columns.Add is unguarded and this overload has no try, so any exception here
                // ends the build and reaches the caller.
                foreach (ParameterInfo parameterInfo in allParameters.Values)
                {
                    switch (parameterInfo.StorageType)
                    {
                        case StorageType.Double:
                            dt.Columns.Add(parameterInfo.Name, typeof(double));
                            break;
                        case StorageType.String:
                            dt.Columns.Add(parameterInfo.Name, typeof(string));
                            break;
                        case StorageType.Integer:

                            if (parameterInfo.ParameterType == SpecTypeId.Boolean.YesNo)
                            {
                                dt.Columns.Add(parameterInfo.Name, typeof(bool));
                            }
                            else
                            {
                                dt.Columns.Add(parameterInfo.Name, typeof(int));
                            }

                            break;
                        case StorageType.ElementId:
                            dt.Columns.Add(parameterInfo.Name, typeof(string));
                            break;
                    }
                }

                // refill parameters
                Dictionary<string, Parameter> parameterValues = new Dictionary<string, Parameter>();

                // Row pass. Parameters are read again from each element rather than taken from the
                // scan.
                foreach (ElementInfoCS elementInfo in elements)
                {
                    HashSet<string> parameterNames = new HashSet<string>();
                    parameterValues.Clear();

                    foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elementInfo.Element))
                    {
                        if (!parameterValues.ContainsKey(parameter.Definition.Name))
                        {
                            parameterValues.Add(parameter.Definition.Name, parameter);

                            if (!parameter.IsReadOnly)
                            {
                                parameterNames.Add(parameter.Definition.Name);
                            }
                        }
                    }

                    // add parameters from type
                    ElementId idType = elementInfo.Element.GetTypeId();
                    Element typeElement = CollectorUtils.GetElement(elementInfo.Element.Document, idType);

                    if (typeElement != null)
                    {
                        foreach (Parameter parameter in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(typeElement))
                        {
                            if (!parameterValues.ContainsKey(parameter.Definition.Name))
                            {
                                parameterValues.Add(parameter.Definition.Name, parameter);
                            }
                        }
                    }

                    // The hidden element cell is filled only by FillRowByElementInfoProperties
                    // below.
                    DataRow row = dt.NewRow();
                    row["AGAElementHIDParameters"] = parameterNames;

                    // The grouping cells are written before the parameter values, and the loop
                    // below does not skip grouping names. A parameter named like a grouping column
                    // therefore overwrites that cell.
                    FillRowByElementInfoProperties(row, elementInfo);

                    foreach (Parameter parameter in parameterValues.Values)
                    {
                        try
                        {
                            switch (parameter.StorageType)
                            {
                                case StorageType.Double:

                                    // Rounds the converted value by size. For example, 123.456
                                    // becomes 123.5, 5.6789 becomes 5.68, 0.123456 becomes 0.1235,
                                    // and 0.0012345678 becomes 0.001235. Zero and negative values
                                    // take 6 places.
                                    double dblValue = BelveTra.Revit.UnitUtilities.UnitsFromApiConversionExtensionMethods.To_Parameter_Dut(parameter.AsDouble(),parameter);

                                    // The thresholds are exclusive: exactly 10 takes two places,
                                    // exactly 1 takes four, and exactly 0.01 takes six.
                                    if (dblValue > 10)
                                    {
                                        dblValue = Math.Round(dblValue, 1);
                                    }
                                    else
                                    {
                                        if (dblValue > 1)
                                        {
                                            dblValue = Math.Round(dblValue, 2);
                                        }
                                        else
                                        {
                                            if (dblValue > 0.01)
                                            {
                                                dblValue = Math.Round(dblValue, 4);
                                            }
                                            else
                                            {
                                                dblValue = Math.Round(dblValue, 6);
                                            }

                                        }

                                    }
                                    row[parameter.Definition.Name] = dblValue;
                                    break;

                                case StorageType.String:
                                    row[parameter.Definition.Name] = parameter.AsString();
                                    break;

                                case StorageType.Integer:

                                    if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                    {
                                        row[parameter.Definition.Name] = (parameter.AsInteger() > 0) ? true : false;
                                    }
                                    else
                                    {
                                        row[parameter.Definition.Name] = parameter.AsInteger();

                                    }
                                    break;
                                case StorageType.ElementId:
                                    ElementId elId = parameter.AsElementId();
                                    if (elId != null && elId.IntegerValue >= 0)
                                    {
                                        Element el = CollectorUtils.GetElement(elementInfo.Element.Document, elId);
                                        row[parameter.Definition.Name] = el.Name;
                                    }
                                    else if (elId != ElementId.InvalidElementId)
                                    {
                                        try
                                        {
                                            Category elcategory = CollectorUtils.GetCategory(elementInfo.Element.Document, elId.IntegerValue);
                                            if (elcategory != null)
                                            {
                                                row[parameter.Definition.Name] = elcategory.Name;
                                            }
                                            else
                                            {
                                                row[parameter.Definition.Name] = "";
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            row[parameter.Definition.Name] = "";
                                        }
                                    }
                                    else
                                    {
                                        row[parameter.Definition.Name] = "";
                                    }

                                    // Element-id cells show names, so they are not editable.
                                    parameterNames.Remove(parameter.Definition.Name);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            parameterNames.Remove(parameter.Definition.Name);
                        }
                    }

                    // Rows are appended one at a time, so at a cancel the rows written so far are
                    // in the table. With the progress bar on, the null return then discards it.
                    dt.Rows.Add(row);
                    if (Ac.ProgressBar.Progress.WasTerminatedByUser)// Cancel button was hit
                    {
                        break;
                    }
                }
                break;
            }


            if (showProgressBar)
            {
                Ac.ProgressBar.Progress.Hide(true);
            }

            if (showProgressBar && Ac.ProgressBar.Progress.WasTerminatedByUser)
            {
                return null;
            }

            return dt;

        }

        /// <summary>
        /// Writes one parameter into every row, adding its column first when needed. Rows whose
        /// element lacks the parameter are skipped and keep their old value.
        /// </summary>
        internal static void RefillColumn(ref DataTable dataTableToRefill, string parameterName, bool getParameterFromType = false)
        {
            // If AddNewColumn finds no element with the parameter, no column exists afterwards.
            // Each row then either lacks the parameter and is skipped, or its write throws and is
            // skipped.
            if (!dataTableToRefill.Columns.Contains(parameterName))
            {
                AddNewColumn(dataTableToRefill, parameterName);
            }

            foreach (DataRow row in dataTableToRefill.Rows)
            {
                // Every row must hold an ElementInfoCS. The direct cast throws for any other
                // value, and this part has no try, so the exception reaches the caller.
                ElementInfoCS e = (ElementInfoCS)row["AGAElementHid"];

                Parameter p = null;

                if (e.Element != null)
                {
                    // isType is filled only by the instance-or-type lookup. With
                    // getParameterFromType false, it stays false.
                    bool isType = false;

                    if (getParameterFromType)
                    {
                        p = ParameterUtilsAc.GetParameter_InstanceOrType(e.Element, parameterName, ref isType);
                    }
                    else
                    {
                        p = ParameterUtilsAc.GetParameter(e.Element, parameterName);
                    }

                    // Rows without the parameter are left untouched and get no editable or read
                    // mark.
                    if (p == null) continue;

                    try
                    {
                        // The value is written first. If that write throws, the row gets no read
                        // or editable mark for this name.
                        SetRowColumn(parameterName, row, e, p);
                        SetHidParameters(row, parameterName, isType, p.IsReadOnly);
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the name as read and, when writable, as editable. The read set is touched only if
        /// its column exists.
        /// </summary>
        private static void SetHidParameters(DataRow row, string parameterName, bool isType, bool isReadOnly)
        {
            try
            {
                // If the editable set is null, Add throws and the outer catch ends the method, so
                // the name is not marked read either.
                if (!isReadOnly)
                {
                    HashSet<string> parameterNames = row["AGAElementHIDParameters"] as HashSet<string>;
                    parameterNames.Add(parameterName);
                    row["AGAElementHIDParameters"] = parameterNames;
                }

                try
                {
                    // Tables built without the read-names column get only the editable mark.
                    if (row.Table.Columns.Contains("ZALTEZAElementHIDReadParameters"))
                    {
                        HashSet<string> readParameterNames = row["ZALTEZAElementHIDReadParameters"] as HashSet<string>;
                        readParameterNames.Add(parameterName);
                        row["ZALTEZAElementHIDReadParameters"] = readParameterNames;
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The column type comes from the first row whose element has the parameter, and the loop
        /// stops after that. If no element has it, no column is added.
        /// </summary>
        private static void AddNewColumn(DataTable dataTableToRefill, string parameterName)
        {
            try
            {
                foreach (DataRow row in dataTableToRefill.Rows)
                {
                    // The direct cast throws for a row without an ElementInfoCS, and the catch
                    // then ends the search with no column added.
                    ElementInfoCS e = (ElementInfoCS)row["AGAElementHid"];

                    Parameter p = null;

                    if (e.Element != null)
                    {
                        p = ParameterUtilsAc.GetParameter(e.Element, parameterName);
                        if (p == null)
                        {
                            continue;
                        }

                        switch (p.StorageType)
                        {
                            case StorageType.Double:
                                dataTableToRefill.Columns.Add(parameterName, typeof(double));
                                break;
                            case StorageType.String:
                                dataTableToRefill.Columns.Add(parameterName, typeof(string));
                                break;
                            case StorageType.Integer:

                                if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                {
                                    dataTableToRefill.Columns.Add(parameterName, typeof(bool));
                                }
                                else
                                {
                                    dataTableToRefill.Columns.Add(parameterName, typeof(int));
                                }

                                break;
                            case StorageType.ElementId:
                                dataTableToRefill.Columns.Add(parameterName, typeof(string));
                                break;
                        }

                        break;

                    }
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// A null spec is replaced by an empty id, so the Yes/No test fails and integers map to
        /// int. Unknown storage types map to string.
        /// </summary>
        public static System.Type GetColumnTypeFromParameterStorageType(StorageType parameterStorageType, ForgeTypeId parameterType = null)
        {
            if (parameterType == null)
            {
                parameterType = new ForgeTypeId();
            }

            switch (parameterStorageType)
            {
                case StorageType.Double:
                    return typeof(double);
                    
                case StorageType.String:
                    return typeof(string);
                    
                case StorageType.Integer:
                    // Yes/No is stored as an integer but shown as bool.
                    if (parameterType == SpecTypeId.Boolean.YesNo)
                    {
                        return typeof(bool);
                    }

                    return typeof(int);
                     
                case StorageType.ElementId:
                   
                    return typeof(string);
                    
                // StorageType.None and any other value fall through to string.
                default:
                    return typeof(string);
                    
            }

        }

        /// <summary>
        /// Writes one parameter value using the same conversions as the table builders.
        /// </summary>
        private static void SetRowColumn(string parameterName, DataRow row, ElementInfoCS e, Parameter p)
        {
            // Uses the same conversions as ProceedElementNEW, so a refilled column matches the
            // cells written by the builder.
            switch (p.StorageType)
            {
                case StorageType.Double:
                    row[parameterName] = BelveTra.Revit.UnitUtilities.MyUnit.CovertFromApiWithRounding(p);
                    break;
                case StorageType.String:
                    row[parameterName] = p.AsString();
                    break;

                case StorageType.Integer:

                    if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        row[parameterName] = (p.AsInteger() > 0) ? true : false;
                    }
                    else
                    {
                        row[parameterName] = p.AsInteger();
                    }
                    break;

                case StorageType.ElementId:
                    ElementId elId = p.AsElementId();
                    // Non-negative ids are shown as element names. Other valid negative ids are
                    // shown as category names, and the invalid id as an empty string.
                    if (elId != null && elId.IntegerValue >= 0)
                    {
                        // If the lookup returns null, reading Name throws. RefillColumn catches it
                        // and gives the row no marks for this name.
                        Element el = CollectorUtils.GetElement(e.Element.Document, elId);
                        row[parameterName] = el.Name;
                    }
                    else if (elId != ElementId.InvalidElementId)
                    {
                        try
                        {
                            Category elcategory = CollectorUtils.GetCategory(e.Element.Document, elId.IntegerValue);
                            if (elcategory != null)
                            {
                                row[p.Definition.Name] = elcategory.Name;
                            }
                            else
                            {
                                row[p.Definition.Name] = "";
                            }
                        }
                        catch (Exception)
                        {
                            row[p.Definition.Name] = "";
                        }
                    }
                    else
                    {
                        row[parameterName] = "";
                    }
                    break;
            }
        }

        /// <summary>
        /// Refreshes every row whose FullId matches the edited element. The collector runs on each
        /// row's info before comparing, so the ids are compared after the same enrichment.
        /// </summary>
        public static void UpdateData(Element el, ref DataTable dt, Action<ElementInfoCS> AdditionalInfoCollector)
        {
            if (dt.Columns.Contains("AGAElementHid") && dt.Columns.Contains("AGAElementHIDParameters"))
            {
                // A fresh info for the edited element. Through ProceedElement it becomes the
                // hidden element cell of each matching row.
                ElementInfoCS refElementInfo = new ElementInfoCS(el);

                if (AdditionalInfoCollector != null)
                {
                    AdditionalInfoCollector(refElementInfo);
                }

                string refElementFullId = refElementInfo.FullId;

                // Every matching row is rewritten. The loop does not stop at the first match.
                foreach (DataRow row in dt.Rows)
                {
                    ElementInfoCS rowElementInfo = row["AGAElementHid"] as ElementInfoCS;

                    // The collector runs on each row's info on every call, whether or not the row
                    // matches.
                    if (AdditionalInfoCollector != null)
                    {
                        AdditionalInfoCollector(rowElementInfo);
                    }

                    if (rowElementInfo != null && rowElementInfo.FullId == refElementFullId)
                    {
                        int rowCounter = 0;
                        // The existing row is passed in, so ProceedElement updates it in place and
                        // does not append a row.
                        ProceedElement(null, true, refElementInfo, ref dt, ref rowCounter, row);
                    }
                }
            }
        }
    }
}
