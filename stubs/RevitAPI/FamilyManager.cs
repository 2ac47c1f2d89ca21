// Stand-in for the Revit host (RevitAPI): the family manager of a family document: its types (FamilyType), each
// holding a value per family parameter, and the current type whose values Set writes.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();
        public FamilyType(string name) { Name = name; }
        public string Name { get; }
        public bool HasValue(FamilyParameter parameter) => Values.ContainsKey(parameter);
        public double? AsDouble(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) && v is double d ? d : (double?)null;
        public int? AsInteger(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) && v is int i ? i : (int?)null;
        public string AsString(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) ? v as string : null;
        public ElementId AsElementId(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) ? v as ElementId : null;
        public string AsValueString(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) ? v?.ToString() : null;
    }
}
