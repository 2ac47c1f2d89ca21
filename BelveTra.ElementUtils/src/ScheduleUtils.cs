/*
 * Helper routines for Revit ViewSchedule objects. They find a schedule by name or UniqueId and
 * read fields, filters and sort/group entries from its definition. Filters and sort entries are
 * paired with their fields by FieldId, and display settings are copied from one field onto
 * another. The lookup methods swallow exceptions. On failure they return null, an empty list or
 * InvalidElementId, and the copy routine can leave a field partly updated. ScheduleFieldExtended
 * and ScheduleSortGroupFieldExtended are the pair objects these lookups return.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

using BelveTra.Utilities;

using System.Collections.Generic;
using System.Linq;
using System;

namespace BelveTra.ElementUtils
{
    public static class ScheduleUtils
    {
        /// <summary>
        /// Collects every ViewSchedule in the document and returns the first one whose Name equals
        /// scheduleName exactly. If nothing matches, First throws and the catch turns that into
        /// null, so null covers both "not found" and any lookup error.
        /// </summary>
        public static ViewSchedule GetScheduleByName(Document document, string scheduleName)
        {
            try
            {
                ElementClassFilter schedulesFilter = new ElementClassFilter(typeof(ViewSchedule));
                FilteredElementCollector schedulesCollector = new FilteredElementCollector(document);
                schedulesCollector.WherePasses(schedulesFilter);

                // When several schedules share the name, which one comes first depends on the
                // collector's order.
                IEnumerable<Element> schedulesList = schedulesCollector
                    .Where(element => element.Name == scheduleName);

                return schedulesList.Cast<ViewSchedule>().First();
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Same search as GetScheduleByName but matched on UniqueId; a miss also becomes null
        /// through the exception caught from First.
        /// </summary>
        public static ViewSchedule GetScheduleByUID(Document document, string scheduleUID)
        {
            try
            {
                ElementClassFilter schedulesFilter = new ElementClassFilter(typeof(ViewSchedule));
                FilteredElementCollector schedulesCollector = new FilteredElementCollector(document);
                schedulesCollector.WherePasses(schedulesFilter);

                IEnumerable<Element> schedulesList = schedulesCollector
                    .Where(element => element.UniqueId == scheduleUID);

                return schedulesList.Cast<ViewSchedule>().First();
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Walks the fields in the definition's field order and returns the first non-calculated
        /// field whose SchedulableField compares equal via == to the given one. Calculated fields
        /// are passed over before GetSchedulableField is called. A null argument, no match or an
        /// error all return null.
        /// </summary>
        public static ScheduleField GetExistingScheduleField(ViewSchedule schedule, SchedulableField schedulableField)
        {
            ScheduleField result = null;

            try
            {
                if (schedule != null && schedulableField != null)
                {
                    IList<ScheduleFieldId> scheduleFieldIds = schedule.Definition.GetFieldOrder();

                    foreach (ScheduleFieldId fieldId in scheduleFieldIds)
                    {
                        // An error reading one field is swallowed so the scan goes on with the
                        // next id.
                        try
                        {
                            ScheduleField field = schedule.Definition.GetField(fieldId);

                            if (field != null && !field.IsCalculatedField)
                            {
                                if (field.GetSchedulableField() == schedulableField)
                                {
                                    return field;
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the category's Id only when exactly one category is given. A null list, an empty
        /// list, or two or more categories (for example walls plus doors) all give
        /// InvalidElementId.
        /// </summary>
        public static ElementId GetCategoryIdForSchedule(List<Category> categories)
        {
            ElementId result = ElementId.InvalidElementId;

            try
            {
                if (categories != null && categories.Count == 1)
                {
                    return categories[0].Id;
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Extension method returning every field the definition lists, in field order, with no
        /// filtering beyond null. A field that fails to load is skipped, and a null schedule gives
        /// an empty list.
        /// </summary>
        public static List<ScheduleField> GetExistingScheduleFields(this ViewSchedule schedule)
        {
            List<ScheduleField> result = new List<ScheduleField>();

            try
            {
                if (schedule != null)
                {
                    IList<ScheduleFieldId> scheduleFieldIds = schedule.Definition.GetFieldOrder();

                    foreach (ScheduleFieldId fieldId in scheduleFieldIds)
                    {
                        try
                        {
                            ScheduleField field = schedule.Definition.GetField(fieldId);

                            if (field != null)
                            {
                                result.Add(field);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Collects the ParameterId of each field that has a valid one, keeping input order and any
        /// duplicates. Null entries and fields whose id is InvalidElementId are left out.
        /// </summary>
        public static List<ElementId> GetParametersIds(List<ScheduleField> inputScheduleFields)
        {
            List<ElementId> result = new List<ElementId>();

            try
            {
                if (inputScheduleFields != null)
                {
                    foreach (ScheduleField scheduleField in inputScheduleFields)
                    {
                        if (scheduleField != null)
                        {
                            if (scheduleField.ParameterId != null && scheduleField.ParameterId != ElementId.InvalidElementId)
                            {
                                result.Add(scheduleField.ParameterId);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the definition's filters in a new list, or an empty list when the schedule or
        /// its definition is null or reading fails.
        /// </summary>
        public static List<ScheduleFilter> GetExistingFilters(ViewSchedule inputSchedule)
        {
            List<ScheduleFilter> result = new List<ScheduleFilter>();

            try
            {
                if (inputSchedule != null && inputSchedule.Definition != null)
                {
                    return inputSchedule.Definition.GetFilters().ToList();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Pairs each filter with the schedule field it refers to by matching FieldId, keeping
        /// filter order. Filters whose field is not found are dropped. Example: filters on fields A
        /// and B with only A present give one pair, for A. The field list is read only when at
        /// least one filter exists.
        /// </summary>
        public static List<ScheduleFieldExtended> GetScheduleFiltersExtended(this ViewSchedule inputSchedule)
        {
            List<ScheduleFieldExtended> result = new List<ScheduleFieldExtended>();

            try
            {
                if (inputSchedule != null)
                {
                    List<ScheduleFilter> filters = GetExistingFilters(inputSchedule);

                    if (filters != null && filters.Count > 0)
                    {
                        // Fields are fetched once per call and reused for every filter lookup.
                        List<ScheduleField> fileds = GetExistingScheduleFields(inputSchedule);

                        if (fileds != null && fileds.Count > 0)
                        {
                            foreach (ScheduleFilter filter in filters)
                            {
                                try
                                {
                                    // Find gives the first field with that id, or null, and the
                                    // check below uses null to skip this filter.
                                    ScheduleField filterScheduleField = fileds.Find(x => x.FieldId == filter.FieldId);

                                    if (filterScheduleField != null)
                                    {
                                        result.Add(new ScheduleFieldExtended(filter, filterScheduleField));
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Same pairing as GetScheduleFiltersExtended, applied to sort/group entries. Each
        /// ScheduleSortGroupField is matched to its field through FieldId, unmatched entries are
        /// dropped, and sort order is kept.
        /// </summary>
        public static List<ScheduleSortGroupFieldExtended> GetScheduleSortFiledsExtended(this ViewSchedule inputSchedule)
        {
            List<ScheduleSortGroupFieldExtended> result = new List<ScheduleSortGroupFieldExtended>();

            try
            {
                if (inputSchedule != null)
                {
                    List<ScheduleSortGroupField> sorts = GetExistingSortFields(inputSchedule);

                    if (sorts != null && sorts.Count > 0)
                    {
                        List<ScheduleField> fileds = GetExistingScheduleFields(inputSchedule);

                        if (fileds != null && fileds.Count > 0)
                        {
                            foreach (ScheduleSortGroupField sortField in sorts)
                            {
                                try
                                {
                                    ScheduleField sortScheduleField = fileds.Find(x => x.FieldId == sortField.FieldId);

                                    if (sortScheduleField != null)
                                    {
                                        result.Add(new ScheduleSortGroupFieldExtended(sortField, sortScheduleField));
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the definition's sort/group fields in a new list, falling back to an empty list
        /// when the schedule or definition is null or the read throws.
        /// </summary>
        public static List<ScheduleSortGroupField> GetExistingSortFields(ViewSchedule inputSchedule)
        {
            List<ScheduleSortGroupField> result = new List<ScheduleSortGroupField>();

            try
            {
                if (inputSchedule != null && inputSchedule.Definition != null)
                {
                    result = inputSchedule.Definition.GetSortGroupFields().ToList();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Copies display settings from neededField onto existingField in place. Each property sits
        /// in its own try block, so a setting the target rejects is skipped and the rest are still
        /// applied. Most setters run only when the values differ. Nothing happens unless both
        /// fields are non-null, and the ref parameter itself is never reassigned.
        /// </summary>
        public static void CopyScheduleFieldInfo(ref ScheduleField existingField, ScheduleField neededField)
        {
            try
            {
                if (existingField != null && neededField != null)
                {
                    // Combined-parameter data is copied only when both fields are
                    // combined-parameter fields and IsValidCombinedParameters accepts the source
                    // data for the target.
                    if (existingField.IsCombinedParameterField && neededField.IsCombinedParameterField)
                    {
                        try
                        {
                            IList<TableCellCombinedParameterData> neededCombinedParameterDatas = neededField.GetCombinedParameters();

                            if (existingField.IsValidCombinedParameters(neededCombinedParameterDatas))
                            {
                                existingField.SetCombinedParameters(neededCombinedParameterDatas);
                            }
                        }
                        catch { }
                    }

                    try
                    {
                        if (existingField.ColumnHeading != neededField.ColumnHeading)
                        {
                            existingField.ColumnHeading = neededField.ColumnHeading;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.GridColumnWidth != neededField.GridColumnWidth)
                        {
                            existingField.GridColumnWidth = neededField.GridColumnWidth;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.DisplayType != neededField.DisplayType)
                        {
                            existingField.DisplayType = neededField.DisplayType;
                        }
                    }
                    catch { }

                    try
                    {
                        // HeadingOrientation is assigned without first comparing the two values.
                        existingField.HeadingOrientation = neededField.HeadingOrientation;
                    }
                    catch { }

                    try
                    {
                        if (existingField.HorizontalAlignment != neededField.HorizontalAlignment)
                        {
                            existingField.HorizontalAlignment = neededField.HorizontalAlignment;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.IsHidden != neededField.IsHidden)
                        {
                            existingField.IsHidden = neededField.IsHidden;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.PercentageBy != neededField.PercentageBy)
                        {
                            existingField.PercentageBy = neededField.PercentageBy;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.PercentageOf != neededField.PercentageOf)
                        {
                            existingField.PercentageOf = neededField.PercentageOf;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.SheetColumnWidth != neededField.SheetColumnWidth)
                        {
                            existingField.SheetColumnWidth = neededField.SheetColumnWidth;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.TotalByAssemblyType != neededField.TotalByAssemblyType)
                        {
                            existingField.TotalByAssemblyType = neededField.TotalByAssemblyType;
                        }
                    }
                    catch { }

                    try
                    {
                        if (existingField.ColumnHeading != neededField.ColumnHeading)
                        {
                            existingField.ColumnHeading = neededField.ColumnHeading;
                        }
                    }
                    catch { }

                    // Format options move only between fields reporting the same spec type id, so
                    // a length field beside an area field keeps its own formatting.
                    try
                    {
                        if (existingField.GetSpecTypeId() == neededField.GetSpecTypeId())
                        {
                            FormatOptions neededFormatOptions = neededField.GetFormatOptions();
                            existingField.SetFormatOptions(neededFormatOptions);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Holds a ScheduleFilter together with the ScheduleField it applies to, as built by
    /// GetScheduleFiltersExtended. Both properties are settable, and nothing checks that the two
    /// still match.
    /// </summary>
    public class ScheduleFieldExtended
    {
        private ScheduleFilter _filter;
        private ScheduleField _field;

        public ScheduleFilter Filter { get => _filter; set => _filter = value; }
        public ScheduleField Field { get => _field; set => _field = value; }

        public ScheduleFieldExtended(ScheduleFilter filter, ScheduleField field)
        {
            _filter = filter;
            _field = field;
        }
    }

    /// <summary>
    /// Holds a sort/group entry together with its ScheduleField, as built by
    /// GetScheduleSortFiledsExtended. Like ScheduleFieldExtended, it stores both values without
    /// validating them.
    /// </summary>
    public class ScheduleSortGroupFieldExtended
    {
        private ScheduleSortGroupField _sortField;
        private ScheduleField _field;

        public ScheduleSortGroupField SortField { get => _sortField; set => _sortField = value; }
        public ScheduleField Field { get => _field; set => _field = value; }

        public ScheduleSortGroupFieldExtended(ScheduleSortGroupField sortField, ScheduleField field)
        {
            _sortField = sortField;
            _field = field;
        }
    }
}
