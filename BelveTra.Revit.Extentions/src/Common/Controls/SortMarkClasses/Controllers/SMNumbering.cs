/*
 * Assigns sort marks to Revit elements. The main SortMarkElements overload filters the given
 * elements and can order them with SortElementsByParams. It then loads each element's required
 * parameter values into a DataTable, whose expression columns join the group-by and number-by
 * values into text keys. NumberTableRows gives each distinct number key within a group a running
 * index, plus a second index for structural subnumbering. BuildMark turns each row into mark text
 * from the configured mark parts, and the mark is written back to the element. The keys and
 * indexes of each run are saved on the element as last-sort data and read back on the next run,
 * where nonCompactSorting lets unchanged rows keep their earlier index.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using System;
using System.Linq;
using System.Windows;
using BelveTra.Utilities;
using Microsoft.VisualBasic;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using BelveTra.Revit.Extentions.Common.Controls.SortMark.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.ElementData;
using BelveTra.ElementExtentions;
using BelveTra.Utilities.Comparers;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers
{
    /// <summary>
    /// The SMNumbering class is responsible for sorting elements based on certain criteria.
    /// </summary>
    public class SMNumbering
    {
        /// <summary>
        /// Progress hook polled once per element while the table is filled, with the element count
        /// and the 1-based position. Returning true makes SortMarkElements return at once, before
        /// any value is written. The default never stops, and because the field is static one
        /// assignment affects every caller.
        /// </summary>
        public static Func<int, int, bool> CalculatingValue = (x, y) => false;
        /// <summary>
        /// Same hook for the write loop. Returning true stops writing, so elements earlier in the
        /// table keep their new marks and saved data while the rest are left untouched.
        /// </summary>
        public static Func<int, int, bool> WritingValue = (x, y) => false;

        /// <summary>
        /// Sorts elements based on the specified criteria and configures the sorting process.
        /// </summary>
        /// <param name="docH">The DocumentContainer object representing the current Revit document.</param>
        /// <param name="elements">The collection of elements to be sorted.</param>
        /// <param name="config">The SMConfig object containing the sorting configuration.</param>
        /// <param name="sortedElements">The output collection of elements sorted based on the configuration.</param>
        public static void SortMarkElements(DocumentContainer docH, List<Element> elements, SMConfig config, out List<Element> sortedElements)
        {
            // Convenience overload: filtered-out elements and write failures go into local lists
            // that are dropped, so only the processed elements come back.
            List<Element> filteredElements = new List<Element>();
            List<Tuple<Element, RenumberSetParameterResult>> notSortedElements = new List<Tuple<Element, RenumberSetParameterResult>>();
            SortMarkElements(docH, elements, config, out sortedElements, ref filteredElements, ref notSortedElements);
        }

        /// <summary>
        /// The caller's elements list is changed in place: filtered-out elements are removed, and
        /// when sorting by model lines, elements outside every sort curve are removed too.
        /// filteredElements is replaced rather than appended to, while notSortedElements is only
        /// appended to. sortedElements stays empty if nothing passes the filter or no sort curves
        /// are found.
        /// </summary>
        public static void SortMarkElements(DocumentContainer docH, List<Element> elements, SMConfig config,
            out List<Element> sortedElements, ref List<Element> filteredElements, ref List<Tuple<Element, RenumberSetParameterResult>> notSortedElements)
        {
            var multiFilter = FilterSortMarkElements.ConstructCompositionFilter(elements, config);

            // An element goes to filteredElements when the composition filter rejects it; the next
            // line removes exactly those elements from the working list.
            filteredElements = elements.FindAll(x => !multiFilter.Belongs(x));
            elements.RemoveAll(x => !multiFilter.Belongs(x));

            sortedElements = new List<Element>();

            if (!elements.IsNullOrEmptyIList())
            {
                // Gathers every parameter that grouping, numbering, sorting and mark building
                // read. Each one becomes a table column, and DataTable throws on a duplicate
                // column name, so a parameter shared by several lists must be added only once.
                SMParameters paramsRequired = new SMParameters();

                paramsRequired.AddRangeIfNotContains(config.ParamsGroupBy);
                paramsRequired.AddRangeIfNotContains(config.ParamsNumberBy);
                if (config.NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                    paramsRequired.AddRangeIfNotContains(config.ParamsSubNumberBy);
                paramsRequired.AddRangeIfNotContains(config.ParamsSortBy);

                foreach (var markPart in config.Mark)
                    paramsRequired.AddIfNotContains(markPart.Parameter);
                // The result parameters are columns too: NumberTableRows writes the indexes into
                // them, and the sort mark column carries the element's existing mark.
                paramsRequired.AddIfNotContains(config.PredefinedParameters.ParameterSortMarkNumber);
                if (config.NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                    paramsRequired.AddIfNotContains(config.PredefinedParameters.ParameterSortMarkSubNumber);
                paramsRequired.AddIfNotContains(config.PredefinedParameters.ParameterSortMark);

                DataTable table = new DataTable();
                table.Columns.Add("Element", typeof(Element));
                // Position parameters get a string column whatever their display type; every other
                // parameter uses its own system type for the column.
                foreach (var param in paramsRequired)
                    if (param == config.PredefinedParameters.ParameterPositionMinusZ ||
                        param == config.PredefinedParameters.ParameterPositionX ||
                        param == config.PredefinedParameters.ParameterPositionMinusX ||
                        param == config.PredefinedParameters.ParameterPositionY ||
                        param == config.PredefinedParameters.ParameterPositionMinusY ||
                        param == config.PredefinedParameters.ParameterPositionZ)
                        table.Columns.Add(param.ID().Value, typeof(string));
                    else table.Columns.Add(param.ID().Value, param.DisplaySystemType());

                // Builds a DataColumn expression that joins the group-by values with '---' and
                // replaces a missing value with 'NULL'. For group-by parameters A = "L1" and B
                // unset, the key is "L1---NULL". With no group-by parameters the expression is
                // empty and the column stays null, which NumberTableRows reads as the shared key
                // "", so all rows fall into one group.
                string addin = "";
                foreach (var param in config.ParamsGroupBy)
                {
                    if (!string.IsNullOrEmpty(addin))
                    {
                        addin += " + '---' + ";
                    }
                    addin += "ISNULL([" + param.ID().Value + "],'NULL')";
                }
                table.Columns.Add("SortMarkGroupID", typeof(string), addin);

                // Same join for the number-by values: rows in one group with equal keys get the
                // same number.
                string addin2 = "";
                foreach (var param in config.ParamsNumberBy)
                {
                    if (!string.IsNullOrEmpty(addin2))
                    {
                        addin2 += " + '---' + ";
                    }
                    addin2 += "ISNULL([" + param.ID().Value + "],'NULL')";
                }
                table.Columns.Add("SortMarkNumberID", typeof(string), addin2);

                if (config.NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                {
                    // The subnumber group is the pair of group key and number key, so subnumbers
                    // restart at 1 for every distinct group and number combination.
                    string addin3 = "ISNULL([SortMarkGroupID],'NULL') + '---' + ISNULL([SortMarkNumberID],'NULL')";
                    table.Columns.Add("SortMarkSubGroupID", typeof(string), addin3);

                    string addin4 = "";
                    // With no subnumber-by parameters this key is empty, so all rows of a subgroup
                    // share one subnumber.
                    foreach (var param in config.ParamsSubNumberBy)
                    {
                        if (!string.IsNullOrEmpty(addin4))
                        {
                            addin4 += " + '---' + ";
                        }
                        addin4 += "ISNULL([" + param.ID().Value + "],'NULL')";
                    }
                    table.Columns.Add("SortMarkSubNumberID", typeof(string), addin4);
                }

                // Maps each key and result column to the column holding its value from the
                // previous run. The same map is used in both directions: stored values are read
                // into the Last- columns before numbering, and current values are saved under the
                // Last- names after writing, so they become the previous values for the next run.
                Dictionary<string, string> lastDataColumns = new Dictionary<string, string>();
                lastDataColumns["SortMarkGroupID"] = "Last-SortMarkGroupID";
                lastDataColumns["SortMarkNumberID"] = "Last-SortMarkNumberID";
                lastDataColumns[config.PredefinedParameters.ParameterSortMarkNumber.ID().Value] = "Last-" + config.PredefinedParameters.ParameterSortMarkNumber.ID().Value;
                if (config.NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                {
                    lastDataColumns["SortMarkSubGroupID"] = "Last-SortMarkSubGroupID";
                    lastDataColumns["SortMarkSubNumberID"] = "Last-SortMarkSubNumberID";
                    lastDataColumns[config.PredefinedParameters.ParameterSortMarkSubNumber.ID().Value] = "Last-" + config.PredefinedParameters.ParameterSortMarkSubNumber.ID().Value;
                }
                foreach (var lastDataColumn in lastDataColumns.Values)
                    table.Columns.Add(lastDataColumn, typeof(string));

                table.Columns.Add("SortingFieldValueColumn", typeof(string));

                // Linked documents are taken from the first element's document only, and elements
                // from other documents use the same list.
                List<Document> linkedDocuments = new List<Document>();
                if (elements.Count > 0)
                    linkedDocuments = elements[0].Document.GetLinkedDocuments();

                SMParameterReader pReader = new SMParameterReader(elements);

                if (!config.ParamsSortBy.IsNullOrEmptyIList())
                {
                    // Sorting by model lines needs sort curves. The collector stores them on
                    // config, and if it finds none the method returns before any row is built,
                    // leaving sortedElements empty.
                    if (config.ParamsSortBy.Any(sortParam => sortParam == config.PredefinedParameters.ParameterByModelLines))
                    {
                        var lineDataCollector = new SortCurvesDataCollector1(docH, config.Toleration);
                        config.SortCurves = lineDataCollector.Provide(elements);

                        if (config.SortCurves.IsNullOrEmptyIList())
                            return;

                        // Keeps only elements whose UniqueId appears in some sort curve; all
                        // others are dropped from the run.
                        var elementsInSortCurves = config.SortCurves.SelectMany(x => x.Elements.Select(ed => ed.ElementUID));
                        elements.RemoveAll(e => elementsInSortCurves.All<string>(ud => ud != e.UniqueId));
                    }

                    // The sorted list replaces the working list. Table rows, and so the order in
                    // which new indexes are handed out, follow this order.
                    elements = SortElementsByParams(config, linkedDocuments, pReader, elements, config.ParamsSortBy,
                       config.DescendingSort ? ListSortDirection.Descending : ListSortDirection.Ascending);
                }

                var ei = 0;
                foreach (var element in elements)
                {
                    ei++;
                    if (CalculatingValue(elements.Count, ei))
                        return;

                    DataRow row = table.NewRow();
                    row["Element"] = element;

                    // A DBNull value stored here is skipped by BuildMark and shows as 'NULL' in
                    // the key expressions.
                    foreach (var param in paramsRequired)
                    {
                        var value = pReader.GetParameterValueAsDBValue(element, param, config, linkedDocuments, false);
                        row[param.ID().Value] = value;
                    }

                    // Restores the keys and indexes saved by the previous run for this category
                    // and sort mark parameter into the Last- columns. Elements without stored data
                    // keep null there, which NumberTableRows compares as "".
                    var notEspecialSortMarkNumberElementData = SMElementData.Load(element);
                    if (notEspecialSortMarkNumberElementData != null)
                    {
                        string dataName = SMLastSortData.GetName(config.CategoryName, config.PredefinedParameters.ParameterSortMark.InternalName);
                        if (notEspecialSortMarkNumberElementData.ContainsKey(dataName))
                        {
                            var lsd = SMLastSortData.DeSerialize(notEspecialSortMarkNumberElementData[dataName]);
                            if (lsd != null)
                            {
                                foreach (string lastDataColumn in lastDataColumns.Values)
                                {
                                    // Only stored items whose name matches a current Last- column
                                    // are copied, so data saved without subnumbering leaves the
                                    // subnumber Last- columns null.
                                    if (lsd.DataItems.ContainsKey(lastDataColumn))
                                        row[lastDataColumn] = lsd.DataItems.GetValue(lastDataColumn);
                                }
                            }
                        }
                    }

                    table.Rows.Add(row);
                }

                // Numbers are assigned first, then subnumbers. Both write into result parameter
                // columns that BuildMark reads afterwards, so numbering must finish before any
                // mark is built.
                NumberTableRows(table, "SortMarkGroupID", "SortMarkNumberID", config.PredefinedParameters.ParameterSortMarkNumber.ID().Value,
                    config.DoNotNumberTheOnlyItemInGroup, config.NonCompactSorting,
                    lastDataColumns["SortMarkGroupID"], lastDataColumns["SortMarkNumberID"], lastDataColumns[config.PredefinedParameters.ParameterSortMarkNumber.ID().Value]);
                if (config.NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                {
                    NumberTableRows(table, "SortMarkSubGroupID", "SortMarkSubNumberID", config.PredefinedParameters.ParameterSortMarkSubNumber.ID().Value,
                        config.DoNotSubNumberTheOnlyItemInGroup, config.NonCompactSorting,
                        lastDataColumns["SortMarkSubGroupID"], lastDataColumns["SortMarkSubNumberID"], lastDataColumns[config.PredefinedParameters.ParameterSortMarkSubNumber.ID().Value]);
                }

                ei = 0;

                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        ei++;
                        if (WritingValue(elements.Count, ei))
                            return;

                        Element element = (Element)row["Element"];
                        // The existing mark is the parameter value read when the table was filled.
                        string excistingMark = row[config.PredefinedParameters.ParameterSortMark.ID().Value].ToString();
                        var newMark = BuildMark(config.Mark, row);
                        // With KeepMarkValue, a non-empty existing mark wins over a differing new
                        // one, but the numbers and last-sort data are still saved.
                        if (config.KeepMarkValue && !string.IsNullOrEmpty(excistingMark) && newMark != excistingMark)
                            newMark = excistingMark;

                        row[config.PredefinedParameters.ParameterSortMark.ID().Value] = newMark;
                        // A result other than Success is recorded in notSortedElements, yet the
                        // element still gets its last-sort data saved and is added to
                        // sortedElements; only an exception skips both.
                        var res = SMParameterWriter.SetParameterValueFromDBValue(element,
                            config.PredefinedParameters.ParameterSortMark, row[config.PredefinedParameters.ParameterSortMark.ID().Value]);
                        if (res != RenumberSetParameterResult.Success)
                            notSortedElements.Add(new Tuple<Element, RenumberSetParameterResult>(element, res));
                        // Saves every key and result value of this row under its Last- name, for
                        // the next run's non-compact numbering.
                        SMLastSortData lsd = new SMLastSortData(config.CategoryName, config.PredefinedParameters.ParameterSortMark.InternalName);
                        foreach (var kvp in lastDataColumns)
                            lsd.DataItems.Add(new SMLastSortDataItem(kvp.Value, DBValueToString(row[kvp.Key])));

                        // Loads the element's existing data so that entries for other categories
                        // or parameters are kept; only the entry for this one is replaced.
                        SMElementData data = SMElementData.Load(element);
                        if (data == null)
                            data = new SMElementData();

                        data[lsd.GetName()] = lsd.Serialize();

                        data.Save(element);

                        sortedElements.Add(element);

                    }
                    catch
                    {
                        //Not sorted item
                    }
                }
            }
        }

        /// <summary>
        /// Orders elements by the sort parameters in turn, the first as the primary key and each
        /// later one as a tie-breaker, all in the same direction. Ordinary parameters compare as
        /// text with the alphanumeric comparer, with null counting as "". Position parameters
        /// compare the elements through SortMarkElementXYZ_ByDirectionComparer. Any exception
        /// returns the list in its incoming order.
        /// </summary>
        private static List<Element> SortElementsByParams(SMConfig config, List<Document> linkedDocuments, SMParameterReader reader,
            List<Element> elements, SMParameters paramsSortBy, ListSortDirection sortDir)
        {
            try
            {
                switch (sortDir)
                {
                    case ListSortDirection.Ascending:
                    default:
                        {
                            // OrderBy is deferred, so when the first parameter is a position
                            // parameter this ordering is replaced before any value is read.
                            IOrderedEnumerable<Element> orderedElements = elements.OrderBy(
                                x => reader.GetParameterValueAsDBValue(x, paramsSortBy[0], config, linkedDocuments, true)?.ToString() ?? "",
                                new AlphanumComparatorFast<string>(false));

                            if (paramsSortBy[0] == config.PredefinedParameters.ParameterPositionMinusZ ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionX ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionMinusX ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionY ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionMinusY ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionZ)
                            {
                                orderedElements = elements.OrderBy(x => x, new SortMarkElementXYZ_ByDirectionComparer(paramsSortBy[0], config));
                            }

                            for (int p = 1; p < paramsSortBy.Count; p++)
                            {
                                // The lambdas run only at ToList, after the loop ends. Capturing p
                                // directly would give each of them p == paramsSortBy.Count and an
                                // out-of-range index, so each iteration captures its own copy.
                                int tmpp = p;
                                if (paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionMinusZ ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionX ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionMinusX ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionY ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionMinusY ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionZ)
                                {
                                    orderedElements = orderedElements.ThenBy(x => x, new SortMarkElementXYZ_ByDirectionComparer(paramsSortBy[tmpp], config));
                                }
                                else orderedElements = orderedElements.ThenBy(
                                        x => reader.GetParameterValueAsDBValue(x, paramsSortBy[tmpp], config, linkedDocuments, true)?.ToString() ?? "",
                                        new AlphanumComparatorFast<string>(false));
                            }
                            return orderedElements.ToList();
                        }
                    case ListSortDirection.Descending:
                        {
                            // Mirror of the ascending case with every key reversed, including the
                            // tie-breakers.
                            IOrderedEnumerable<Element> orderedElements = elements.OrderByDescending(
                                x => reader.GetParameterValueAsDBValue(x, paramsSortBy[0], config, linkedDocuments, true)?.ToString() ?? "",
                                new AlphanumComparatorFast<string>(false));

                            if (paramsSortBy[0] == config.PredefinedParameters.ParameterPositionMinusZ ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionX ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionMinusX ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionY ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionMinusY ||
                                    paramsSortBy[0] == config.PredefinedParameters.ParameterPositionZ)
                            {
                                orderedElements = elements.OrderByDescending(x => x, new SortMarkElementXYZ_ByDirectionComparer(paramsSortBy[0], config));
                            }

                            for (int p = 1; p < paramsSortBy.Count; p++)
                            {
                                int tmpp = p;
                                if (paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionMinusZ ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionX ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionMinusX ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionY ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionMinusY ||
                                    paramsSortBy[tmpp] == config.PredefinedParameters.ParameterPositionZ)
                                {
                                    orderedElements = orderedElements.ThenByDescending(x => x, new SortMarkElementXYZ_ByDirectionComparer(paramsSortBy[tmpp], config));
                                }
                                else orderedElements = orderedElements.ThenByDescending(
                                        x => reader.GetParameterValueAsDBValue(x, paramsSortBy[tmpp], config, linkedDocuments, true)?.ToString() ?? "",
                                        new AlphanumComparatorFast<string>(false));
                            }
                            return orderedElements.ToList();
                        }
                }
            }
            catch { }
            // Reached only when sorting threw; the unsorted list is returned so numbering still
            // runs.
            return elements;
        }

        /// <summary>
        /// A part is handled as a number, not as text, when its parameter is an integer or its
        /// value must first be converted to an int.
        /// </summary>
        private static bool TryConvertToLettersOrDigits(SMMarkPart part)
        {
            return part.Parameter.DisplayType == SMParameter.ParameterStorageType.Integer || part.ConversionToIntNeeded();
        }

        /// <summary>
        /// Concatenates Prefix + value + Suffix for each mark part in order. A part whose row value
        /// is DBNull adds nothing, not even its prefix or suffix. Numeric parts become letters or
        /// an offset number padded with zeros; other parts are cut as text. For example, an integer
        /// part with Prefix "P", StartNr 1, Spaces 2 and value 3 gives "P03".
        /// </summary>
        public static string BuildMark(SMMark mark, DataRow row)
        {
            string result = "";
            foreach (var part in mark)
            {
                string dbp = DBValueToString(row[part.Parameter.ID().Value]);

                if (dbp != null)
                {
                    if (part.ConversionToIntNeeded())
                    {
                        dbp = $"{part.Parameter.ValueToIntConverter(dbp)}";
                    }

                    // Family parameters are excluded here and are always handled as text.
                    if (TryConvertToLettersOrDigits(part) && part.Parameter.BiP != BuiltInParameter.ELEM_FAMILY_PARAM)
                    {
                        if (part.Letters)
                        {
                            // StartNr maps to "A", so with StartNr 1 the value 3 gives "C" and 27
                            // gives "AA"; a value below StartNr gives "".
                            dbp = NumberToLetter(Convert.ToInt32(dbp), part.StartNr);
                        }
                        else if (!part.ConversionToIntNeeded())
                        {
                            // Reads the raw integer again and shifts it so that 1 maps to StartNr:
                            // value 3 with StartNr 101 gives 103. A converted value is not
                            // shifted.
                            int ddbp = DBValueToInteger(row[part.Parameter.ID().Value]);
                            ddbp = ddbp - 1 + part.StartNr;
                            dbp = Convert.ToString(ddbp);
                        }
                        if (part.Spaces > 0)
                        {
                            // Zero-pads to Spaces characters, so "7" with Spaces 3 becomes "007";
                            // a longer value is left as it is.
                            dbp = dbp.PadLeft(part.Spaces, '0');
                        }
                    }
                    else
                    {
                        //Part parameter is considered as StringDBValue.
                        //If property SplitBy is set deleting of all symbols before begin of the part.
                        //If property TakeMember is set taking of dbp[TakeMember-1].
                        //If property TakeSymbols != 0 taking of TakeSymbols with correct direction. 
                        //RemoveSymbols != 0 removing of property RemoveSymbols with correct direction.

                        string dbpStr = dbp;

                        // TakeMember is 1-based: "A-B-C" split by "-" with TakeMember 2 gives "B".
                        // If there are fewer members, the whole value is kept.
                        if (!string.IsNullOrEmpty(part.SplitBy) && part.TakeMember > 0)
                        {
                            var splitted = dbpStr.Split(new List<string> { part.SplitBy }.ToArray(), StringSplitOptions.None)?.ToList();
                            if (splitted.Count > part.TakeMember - 1)
                                dbpStr = splitted[part.TakeMember - 1];
                        }

                        // Applies only when the absolute TakeSymbols is smaller than the length;
                        // otherwise the value stays whole. For "ABCDE", 2 gives "AB" and -2 gives
                        // "DE".
                        if (!string.IsNullOrWhiteSpace(dbpStr) && part.TakeSymbols != 0 && Math.Abs(part.TakeSymbols) < dbpStr.Length)
                        {
                            if (part.TakeSymbols > 0)
                            {
                                dbpStr = dbpStr.Substring(0, part.TakeSymbols);
                            }
                            else
                            {
                                int startPosition = dbpStr.Length + part.TakeSymbols;
                                dbpStr = dbpStr.Substring(startPosition);
                            }
                        }

                        // For "ABCDE", RemoveSymbols 2 gives "CDE" and -2 gives "ABC"; removing as
                        // many characters as the value has, or more, leaves "".
                        if (!string.IsNullOrWhiteSpace(dbpStr) && part.RemoveSymbols != 0)
                        {
                            if (Math.Abs(part.RemoveSymbols) < dbpStr.Length)
                            {
                                if (part.RemoveSymbols > 0)
                                {
                                    dbpStr = dbpStr.Substring(part.RemoveSymbols);
                                }
                                else
                                {
                                    dbpStr = dbpStr.Remove(dbpStr.Length - Math.Abs(part.RemoveSymbols));
                                }
                            }
                            else
                            {
                                dbpStr = "";
                            }
                        }

                        dbp = dbpStr;
                    }
                    result += part.Prefix + dbp + part.Suffix;
                }
            }
            return result;
        }

        /// <summary>
        /// Bijective base-26 letters: 1 is "A", 26 is "Z" and 27 is "AA". Trace for 28: (28 - 1) /
        /// 26 = 1 gives "A" by recursion, and (28 - 1) % 26 = 1 adds "B", giving "AB". Zero returns
        /// "".
        /// </summary>
        public static string NumberToLetter(int number)
        {
            if (number == 0) return "";
            return NumberToLetter((number - 1) / 26) + Strings.Chr(65 + (number - 1) % 26);
        }

        /// <summary>
        /// Counts from startNr, which maps to "A". The offset number - startNr gives the last
        /// letter (offset % 26) and a prefix from the one-based overload for offset / 26. With
        /// startNr 1, number 27 gives offset 26, prefix NumberToLetter(1) = "A" and last letter
        /// "A", so "AA".
        /// </summary>
        public static string NumberToLetter(int number, int startNr)
        {
            if (startNr > number)
                return "";
            int adividentTarget = number - startNr;
            return NumberToLetter(adividentTarget / 26) + Strings.Chr(65 + (adividentTarget) % 26);
        }

        /// <summary>
        /// Gives each distinct numberBy key within a groupBy key an index from 1 up, in table row
        /// order, and writes it to resultColumn. For one group with keys X, Y, X the results are 1,
        /// 2, 1. With nonCompactSorting, rows whose group and number keys equal their saved Last-
        /// values keep their saved index, and new keys continue after the highest saved index. So
        /// if X was saved as 3, X keeps 3 and Y gets 4.
        /// </summary>
        public static void NumberTableRows(DataTable table, string groupByColumn, string numberByColumn, string resultColumn,
            bool doNotNumberTheOnlyItemInGroup, bool nonCompactSorting,
            string lastGroupByColumn, string lastNumberByColumn, string lastResultColumn)
        {
            // Per group, the index given to each number key, and per group, the highest index
            // given so far.
            Dictionary<string, Dictionary<string, int>> groupDefinedIndexes = new Dictionary<string, Dictionary<string, int>>();
            Dictionary<string, int> groupMaxIndexes = new Dictionary<string, int>();

            if (nonCompactSorting)
            {
                foreach (DataRow row in table.Rows)
                {
                    string driGroupBy = DBValueToString(row[groupByColumn]) ?? "";
                    string driPrevGroupBy = DBValueToString(row[lastGroupByColumn]) ?? "";
                    string driNumberBy = DBValueToString(row[numberByColumn]) ?? "";
                    string driPrevNumberBy = DBValueToString(row[lastNumberByColumn]) ?? "";
                    // Rows whose keys changed since the last run are left to the next pass and get
                    // a fresh index. A stored result must parse as an int.
                    if (driGroupBy == driPrevGroupBy & driNumberBy == driPrevNumberBy)
                    {
                        if (!groupDefinedIndexes.ContainsKey(driGroupBy))
                            groupDefinedIndexes[driGroupBy] = new Dictionary<string, int>();
                        // A null saved result still registers the group but gives no index.
                        if (!Information.IsDBNull(row[lastResultColumn]))
                        {
                            int resultValue = int.Parse(row[lastResultColumn].ToString());
                            groupDefinedIndexes[driGroupBy][driNumberBy] = resultValue;
                            if (groupMaxIndexes.ContainsKey(driGroupBy))
                            {
                                if (groupMaxIndexes[driGroupBy] < resultValue)
                                    groupMaxIndexes[driGroupBy] = resultValue;
                            }
                            else
                            {
                                groupMaxIndexes[driGroupBy] = resultValue;
                            }
                        }
                    }
                }
            }

            foreach (DataRow row in table.Rows)
            {
                string driGroupBy = DBValueToString(row[groupByColumn]) ?? "";
                string driNumberBy = DBValueToString(row[numberByColumn]) ?? "";
                if (!groupMaxIndexes.ContainsKey(driGroupBy))
                    groupMaxIndexes[driGroupBy] = 0;
                if (!groupDefinedIndexes.ContainsKey(driGroupBy))
                    groupDefinedIndexes[driGroupBy] = new Dictionary<string, int>();
                // A key restored from the last run keeps its index; a new key gets the group's
                // maximum plus 1.
                if (!groupDefinedIndexes[driGroupBy].ContainsKey(driNumberBy))
                {
                    groupMaxIndexes[driGroupBy] += 1;
                    groupDefinedIndexes[driGroupBy][driNumberBy] = groupMaxIndexes[driGroupBy];
                }
            }

            foreach (DataRow row in table.Rows)
            {
                string driGroupBy = DBValueToString(row[groupByColumn]) ?? "";
                string driNumberBy = DBValueToString(row[numberByColumn]) ?? "";
                // Leaves the result empty when the group holds only one distinct number key,
                // however many rows share it.
                if (doNotNumberTheOnlyItemInGroup & groupDefinedIndexes[driGroupBy].Count == 1)
                {
                    row[resultColumn] = DBNull.Value;
                }
                else
                {
                    int ind = groupDefinedIndexes[driGroupBy][driNumberBy];
                    row[resultColumn] = ind;
                }
            }
        }

        /// <summary>
        /// DBNull becomes null so callers can tell a missing value from an empty string; the ?? ""
        /// in NumberTableRows then merges the two.
        /// </summary>
        public static string DBValueToString(object value)
        {
            if (Information.IsDBNull(value))
                return null;
            return Convert.ToString(value);
        }

        /// <summary>
        /// DBNull counts as 0.
        /// </summary>
        public static int DBValueToInteger(object value)
        {
            if (Information.IsDBNull(value))
                return 0;
            return Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// Holds a current mark, a new mark, and the present and previous sort mark keys and calculated
    /// indexes as text; ToString lists all of them on one line.
    /// </summary>
    public class SortMarkViewItem
    {
        public string CurrentMark { get; set; }
        public string NewMark { get; set; }
        public string SortMarkId { get; set; }
        public string LastSortMarkId { get; set; }
        public string CalculatedSortMarkId { get; set; }
        public string LastCalculatedSortMarkId { get; set; }

        public override string ToString()
        {
            return $"CurrentMark : {CurrentMark}, New Mark : {NewMark}, Sort Mark Id : {SortMarkId}, Last Sort Mark Id : {LastSortMarkId}, Calculated Index : {CalculatedSortMarkId}, Last Calculated Index : {LastCalculatedSortMarkId}";
        }
    }
}
