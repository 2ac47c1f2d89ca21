// Stand-in for the Revit host (RevitAPI): schedule views. A ViewSchedule holds its definition: the
// fields in order (each made from a schedulable field, with its display settings stored), the
// filters and the sort/group fields, all by field id.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType { Instance = 0, ElementType = 1, Count = 2, ViewBased = 3, Formula = 4, Percentage = 5, CombinedParameter = 13 }
    public enum ScheduleFilterType { Equal = 0, NotEqual = 1, GreaterThan = 2, GreaterThanOrEqual = 3, LessThan = 4, LessThanOrEqual = 5, Contains = 6, NotContains = 7, BeginsWith = 8 }
    public enum ScheduleFieldDisplayType { Standard = 0, Totals = 1, MinMax = 2, Max = 3, Min = 4 }
    public enum ScheduleHeadingOrientation { Horizontal = 0, Vertical = 1 }
    public enum ScheduleHorizontalAlignment { Left = 0, Center = 1, Right = 2 }
    public enum ScheduleSortOrder { Ascending = 0, Descending = 1 }

    public class ScheduleFieldId
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override bool Equals(object obj) => obj is ScheduleFieldId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
    }

    public class SchedulableField
    {
        public SchedulableField(ScheduleFieldType fieldType) : this(fieldType, ElementId.InvalidElementId) { }
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        public override bool Equals(object obj) => obj is SchedulableField o && o.FieldType == FieldType && o.ParameterId == ParameterId;
        public override int GetHashCode() => (int)FieldType ^ (ParameterId?.IntegerValue ?? 0);
        public static bool operator ==(SchedulableField a, SchedulableField b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(SchedulableField a, SchedulableField b) => !(a == b);
    }

    public class TableCellCombinedParameterData
    {
        public ElementId ParamId { get; set; } = ElementId.InvalidElementId;
    }

    public class ScheduleField
    {
        private readonly SchedulableField _source;
        private IList<TableCellCombinedParameterData> _combined;
        private FormatOptions _formatOptions = new FormatOptions();
        internal ScheduleField(ScheduleFieldId id, SchedulableField source) { FieldId = id; _source = source; }

        public ScheduleFieldId FieldId { get; }
        public ElementId ParameterId => _source.ParameterId;
        public ScheduleFieldType FieldType => _source.FieldType;
        public bool IsCalculatedField => FieldType == ScheduleFieldType.Formula || FieldType == ScheduleFieldType.Percentage;
        public SchedulableField GetSchedulableField() => _source;
        public bool IsCombinedParameterField => _combined != null;
        public IList<TableCellCombinedParameterData> GetCombinedParameters() => _combined?.ToList() ?? new List<TableCellCombinedParameterData>();
        public bool IsValidCombinedParameters(IList<TableCellCombinedParameterData> data) => data != null && data.Count > 0;
        public void SetCombinedParameters(IList<TableCellCombinedParameterData> data) => _combined = data.ToList();
        public string ColumnHeading { get; set; }
        public double GridColumnWidth { get; set; }
        public ScheduleFieldDisplayType DisplayType { get; set; }
        public ScheduleHeadingOrientation HeadingOrientation { get; set; }
        public ScheduleHorizontalAlignment HorizontalAlignment { get; set; }
        public bool IsHidden { get; set; }
        public ScheduleFieldId PercentageBy { get; set; }
        public ScheduleFieldId PercentageOf { get; set; }
        public double SheetColumnWidth { get; set; }
        public bool TotalByAssemblyType { get; set; }
        /// <summary>The spec of the field's values (the stand-in's way of giving a field one).</summary>
        public ForgeTypeId Spec { get; set; } = new ForgeTypeId();
        public ForgeTypeId GetSpecTypeId() => Spec;
        public FormatOptions GetFormatOptions() => _formatOptions;
        public void SetFormatOptions(FormatOptions formatOptions) => _formatOptions = formatOptions;
        /// <summary>Numbers can be totalled: fields of double storage, counts and formulas.</summary>
        public bool CanTotal() => FieldType == ScheduleFieldType.Count || IsCalculatedField || !Spec.Empty() || _storage == StorageType.Double || _storage == StorageType.Integer;
        internal StorageType _storage;
        /// <summary>
        /// When a column heading is set, this stub returns the heading; Revit's GetName gives the
        /// field's own name whatever the heading is.
        /// </summary>
        public string GetName() => ColumnHeading ?? _name;
        internal string _name;
    }

    public class ScheduleFilter
    {
        public ScheduleFilter(ScheduleFieldId fieldId) { FieldId = fieldId; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType, (object)value) { }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType, (object)value) { }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType, (object)value) { }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType, (object)value) { }
        private ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, object value) { FieldId = fieldId; FilterType = filterType; Value = value; }
        public ScheduleFieldId FieldId { get; set; }
        public ScheduleFilterType FilterType { get; set; }
        /// <summary>The value compared with (the stand-in keeps it as given).</summary>
        public object Value { get; }
    }

    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId) { FieldId = fieldId; }
        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder) { FieldId = fieldId; SortOrder = sortOrder; }
        public ScheduleFieldId FieldId { get; set; }
        public bool ShowHeader { get; set; }
        public ScheduleSortOrder SortOrder { get; set; } = ScheduleSortOrder.Ascending;
    }

    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> _fields = new List<ScheduleField>();
        private readonly List<ScheduleFilter> _filters = new List<ScheduleFilter>();
        private readonly List<ScheduleSortGroupField> _sorts = new List<ScheduleSortGroupField>();
        private int _nextId;
        private readonly Document _document;
        internal ScheduleDefinition(ElementId categoryId) { CategoryId = categoryId; }
        internal ScheduleDefinition(Document document, ElementId categoryId) : this(categoryId) { _document = document; }
        public bool IsItemized { get; set; } = true;
        public bool ShowGrandTotal { get; set; }
        public bool ShowGrandTotalCount { get; set; }
        public bool ShowGrandTotalTitle { get; set; }
        public bool IncludeLinkedFiles { get; set; }
        public void ClearFields() { _fields.Clear(); _filters.Clear(); _sorts.Clear(); }
        public bool CanFilter() => true;
        public int GetFieldCount() => _fields.Count;
        public ScheduleField GetField(int index) => _fields[index];
        public void RemoveField(int index) { var id = _fields[index].FieldId; _fields.RemoveAt(index); _filters.RemoveAll(f => f.FieldId == id); _sorts.RemoveAll(f => f.FieldId == id); }
        public void RemoveField(ScheduleFieldId fieldId) => RemoveField(_fields.FindIndex(f => f.FieldId == fieldId));
        /// <summary>
        /// Ids that match no field are dropped, and any fields left out keep their places after the
        /// listed ones. Revit instead requires the list to hold every field of the schedule exactly
        /// once and throws otherwise.
        /// </summary>
        public void SetFieldOrder(IList<ScheduleFieldId> fieldIds) { var ordered = fieldIds.Select(GetField).Where(f => f != null).ToList(); _fields.RemoveAll(ordered.Contains); _fields.InsertRange(0, ordered); }
        public void ClearFilters() => _filters.Clear();
        public void SetFilters(IList<ScheduleFilter> filters) { _filters.Clear(); _filters.AddRange(filters); }
        public void ClearSortGroupFields() => _sorts.Clear();
        public void SetSortGroupFields(IList<ScheduleSortGroupField> fields) { _sorts.Clear(); _sorts.AddRange(fields); }
        public int GetSortGroupFieldCount() => _sorts.Count;
        public bool IsValidCombinedParameters(IList<TableCellCombinedParameterData> data) => data != null && data.Count > 0;
        public ScheduleField InsertCombinedParameterField(IList<TableCellCombinedParameterData> data, string name, int index)
        {
            var f = new ScheduleField(new ScheduleFieldId(_nextId++), new SchedulableField(ScheduleFieldType.CombinedParameter)) { _name = name };
            f.SetCombinedParameters(data);
            _fields.Insert(index, f);
            return f;
        }
        /// <summary>
        /// A count field and one field per parameter that the document's elements of the category
        /// carry: instance parameters, and those of their types.
        /// </summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            var result = new List<SchedulableField> { new SchedulableField(ScheduleFieldType.Count) };
            if (_document == null) return result;
            // Parameters are gathered only from elements that are in the document here, so a
            // category with no elements yields only the count field. In Revit the schedulable
            // fields depend on the category, not on which elements exist.
            foreach (Element e in _document.Elements.Where(x => x.Category != null && x.Category.Id == CategoryId && !(x is ElementType)))
            {
                foreach (Parameter p in e.GetOrderedParameters())
                    if (!result.Contains(new SchedulableField(ScheduleFieldType.Instance, p.Id))) result.Add(new SchedulableField(ScheduleFieldType.Instance, p.Id));
                if (_document.GetElement(e.GetTypeId()) is Element type)
                    foreach (Parameter p in type.GetOrderedParameters())
                        if (!result.Contains(new SchedulableField(ScheduleFieldType.ElementType, p.Id))) result.Add(new SchedulableField(ScheduleFieldType.ElementType, p.Id));
            }
            return result;
        }

        public ElementId CategoryId { get; }
        public ScheduleField AddField(SchedulableField schedulableField)
        {
            var f = new ScheduleField(new ScheduleFieldId(_nextId++), schedulableField);
            // The field's values are numbers when the elements carry the parameter as numbers.
            f._storage = _document?.Elements.SelectMany(e => e.GetOrderedParameters()).FirstOrDefault(p => p.Id == schedulableField.ParameterId)?.StorageType ?? StorageType.None;
            _fields.Add(f);
            return f;
        }
        public IList<ScheduleFieldId> GetFieldOrder() => _fields.Select(f => f.FieldId).ToList();
        /// <summary>
        /// An id that matches no field gives null in this stub, unlike Revit, which throws
        /// ArgumentException.
        /// </summary>
        public ScheduleField GetField(ScheduleFieldId fieldId) => _fields.FirstOrDefault(f => f.FieldId == fieldId);
        public void AddFilter(ScheduleFilter filter) => _filters.Add(filter);
        public IList<ScheduleFilter> GetFilters() => _filters.ToList();
        public void AddSortGroupField(ScheduleSortGroupField field) => _sorts.Add(field);
        public IList<ScheduleSortGroupField> GetSortGroupFields() => _sorts.ToList();
    }

    public class ViewSchedule : View
    {
        private ViewSchedule(Document document, ElementId categoryId) : base(document, ViewType.Schedule, ElementId.InvalidElementId) { Definition = new ScheduleDefinition(document, categoryId); }
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) => new ViewSchedule(document, categoryId);
        /// <summary>
        /// The area scheme id is ignored here, while Revit uses it to choose the area scheme of an
        /// area schedule.
        /// </summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId, ElementId areaSchemeId) => new ViewSchedule(document, categoryId);
        /// <summary>Model categories can be scheduled; annotation and internal ones (and invalid ids) cannot.</summary>
        public static bool IsValidCategoryForSchedule(ElementId categoryId) => categoryId != null && categoryId.IntegerValue < 0 && System.Enum.IsDefined(typeof(BuiltInCategory), categoryId.IntegerValue);
        public static string GetDefaultNameForSchedule(Document document, ElementId categoryId)
        {
            string name = LabelUtils.GetLabelFor((BuiltInCategory)categoryId.IntegerValue) + " Schedule";
            int n = 1;
            string candidate = name;
            while (document.Elements.OfType<ViewSchedule>().Any(v => v.Name == candidate)) candidate = name + " " + (++n);
            return candidate;
        }
        public ScheduleDefinition Definition { get; }
        public bool IsTitleblockRevisionSchedule { get; set; }
        public ElementId BodyTextTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId HeaderTextTypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId TitleTextTypeId { get; set; } = ElementId.InvalidElementId;
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The storage of a built-in parameter, as the elements in the document carry it; None when none does.</summary>
        public StorageType get_TypeOfStorage(BuiltInParameter parameterId) =>
            Elements.Select(e => e.get_Parameter(parameterId)).FirstOrDefault(p => p != null)?.StorageType ?? StorageType.None;
    }
}
