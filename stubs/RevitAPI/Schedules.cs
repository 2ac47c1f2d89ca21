// Stand-in for the Revit host (RevitAPI): schedule views. A ViewSchedule holds its definition: the
// fields in order (each made from a schedulable field, with its display settings stored), the
// filters and the sort/group fields, all by field id.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType { Instance = 0, ElementType = 1, Count = 2, ViewBased = 3, Formula = 4, Percentage = 5 }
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
    }

    public class ScheduleFilter
    {
        public ScheduleFilter(ScheduleFieldId fieldId) { FieldId = fieldId; }
        public ScheduleFieldId FieldId { get; }
    }

    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId) { FieldId = fieldId; }
        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder) { FieldId = fieldId; SortOrder = sortOrder; }
        public ScheduleFieldId FieldId { get; }
        public ScheduleSortOrder SortOrder { get; set; } = ScheduleSortOrder.Ascending;
    }

    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> _fields = new List<ScheduleField>();
        private readonly List<ScheduleFilter> _filters = new List<ScheduleFilter>();
        private readonly List<ScheduleSortGroupField> _sorts = new List<ScheduleSortGroupField>();
        private int _nextId;
        internal ScheduleDefinition(ElementId categoryId) { CategoryId = categoryId; }

        public ElementId CategoryId { get; }
        public ScheduleField AddField(SchedulableField schedulableField) { var f = new ScheduleField(new ScheduleFieldId(_nextId++), schedulableField); _fields.Add(f); return f; }
        public IList<ScheduleFieldId> GetFieldOrder() => _fields.Select(f => f.FieldId).ToList();
        public ScheduleField GetField(ScheduleFieldId fieldId) => _fields.FirstOrDefault(f => f.FieldId == fieldId);
        public void AddFilter(ScheduleFilter filter) => _filters.Add(filter);
        public IList<ScheduleFilter> GetFilters() => _filters.ToList();
        public void AddSortGroupField(ScheduleSortGroupField field) => _sorts.Add(field);
        public IList<ScheduleSortGroupField> GetSortGroupFields() => _sorts.ToList();
    }

    public class ViewSchedule : View
    {
        private ViewSchedule(Document document, ElementId categoryId) : base(document, ViewType.Schedule, ElementId.InvalidElementId) { Definition = new ScheduleDefinition(categoryId); }
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) => new ViewSchedule(document, categoryId);
        public ScheduleDefinition Definition { get; }
        public bool IsTitleblockRevisionSchedule { get; set; }
    }
}
