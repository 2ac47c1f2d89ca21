using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// Describes a parameter shown in the element browsers and schedules: a real parameter read from an
    /// element (built-in, shared or project parameter, instance or type), or a named column that has no
    /// parameter behind it (mlCode is then the caption key). Value and ApiValueDouble carry a read or
    /// saved value.
    /// </summary>
    public class ParameterInfo : ParameterInfoBase
    {
        public StorageType StorageType { get; set; } = StorageType.None;
        public BuiltInParameter BuiltinParam { get; set; } = BuiltInParameter.INVALID;
        public bool IsBuiltinParameter => BuiltinParam != BuiltInParameter.INVALID;
        public bool IsShared { get; set; }
        /// <summary>Integer value of the parameter's ElementId; -1 when there is none.</summary>
        public int ParameterId { get; set; } = -1;
        public string mlCode { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public Definition Definition { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public Parameter P { get; set; }
        public bool IsReadOnly { get; set; }
        public string Value { get; set; }
        public double ApiValueDouble { get; set; }
        /// <summary>The unit a number parameter is shown in.</summary>
        public ForgeTypeId DisplayUnitType { get; set; }
        /// <summary>Extra settings kept with the parameter, such as whether its column shows a total.</summary>
        public List<StorageClasses.KeyValue> KeyValueList { get; set; }

        public ParameterInfo() { }

        /// <summary>Without the flag the parameter is taken as a type parameter.</summary>
        public ParameterInfo(Parameter parameter, bool instance = false)
        {
            P = parameter;
            Definition = parameter.Definition;
            Name = parameter.Definition.Name;
            StorageType = parameter.StorageType;
            ParameterType = parameter.Definition.GetDataType();
            BuiltinParam = (parameter.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
            IsShared = parameter.IsShared;
            SharedGUID = parameter.IsShared ? parameter.GUID.ToString() : null;
            ParameterId = parameter.Id.IntegerValue;
            IsReadOnly = parameter.IsReadOnly;
            Instance = instance;
            if (StorageType == StorageType.Double && parameter.Element != null && UnitUtils.IsMeasurableSpec(parameter.Definition.GetDataType()))
                DisplayUnitType = parameter.GetUnitTypeId();
        }

        public ParameterInfo(string name, StorageType storageType, string mlCode = null)
        {
            Name = name;
            StorageType = storageType;
            this.mlCode = mlCode;
            Instance = true;
        }

        public ParameterInfo(string name, bool instance, string sharedGroupOwner, string mlCode)
        {
            Name = name;
            Instance = instance;
            SharedGroupOwner = sharedGroupOwner;
            this.mlCode = mlCode;
            StorageType = StorageType.String;
        }

        public bool IsEqual(ParameterInfo other) =>
            other != null && Name == other.Name && Instance == other.Instance && BuiltinParam == other.BuiltinParam && SharedGUID == other.SharedGUID;

        public static string GetParameterInfoName(ParameterInfo parameterInfo) =>
            parameterInfo == null ? string.Empty : parameterInfo.Definition?.Name ?? parameterInfo.Name;

        public static ParameterInfo GetTypeParameterInfo() => new ParameterInfo("Type", StorageType.String, "globalCaptionType");

        public static ParameterInfo GetMarkParameterInfo() =>
            new ParameterInfo("Mark", StorageType.String, "globalCaptionMark") { BuiltinParam = BuiltInParameter.ALL_MODEL_MARK };

        /// <summary>The element's own parameter: built-in by its id, shared by its GUID, otherwise by name.</summary>
        public static Parameter GetParameter(Element element, ParameterInfo parameterInfo)
        {
            if (element == null || parameterInfo == null) return null;
            if (parameterInfo.IsBuiltinParameter) return element.get_Parameter(parameterInfo.BuiltinParam);
            if (parameterInfo.IsShared && Guid.TryParse(parameterInfo.SharedGUID, out Guid guid)) return element.get_Parameter(guid);
            return element.LookupParameter(GetParameterInfoName(parameterInfo));
        }

        /// <summary>Looks on the element, then on its type; instance tells where it was found.</summary>
        public static Parameter GetParameterInstanceOrType(Element element, ParameterInfo parameterInfo, ref bool instance)
        {
            Parameter parameter = GetParameter(element, parameterInfo);
            instance = parameter != null;
            if (parameter == null && element != null)
                parameter = GetParameter(element.Document.GetElement(element.GetTypeId()), parameterInfo);
            return parameter;
        }

        /// <summary>The storage type of the first element that has the parameter, else the one known.</summary>
        public static StorageType GetStorageType(List<ElementInfoCS> elements, ParameterInfo parameterInfo)
        {
            bool instance = false;
            foreach (ElementInfoCS e in elements ?? new List<ElementInfoCS>())
            {
                Parameter parameter = GetParameterInstanceOrType(e.Element, parameterInfo, ref instance);
                if (parameter != null) return parameter.StorageType;
            }
            return parameterInfo.StorageType;
        }

        /// <summary>A table like ElementInfoCS.GetElementsDataStructure whose rows hold a ParameterInfo.</summary>
        public static DataTable GetElementsDataStructure4ParameterInfo()
        {
            var dt = new DataTable();
            dt.Columns.Add("Index");
            dt.Columns.Add("Element", typeof(ParameterInfo));
            dt.Columns.Add("FamilyName");
            dt.Columns.Add("TypeName");
            dt.Columns.Add("FamilyTypeName");
            return dt;
        }

        /// <summary>The ids of the parameters behind the grouping fields, looked up by name in the given lists in turn.</summary>
        public static List<ElementId> GetFieldsParametrIds(List<string> fields, params List<ParameterInfo>[] parameterLists)
        {
            var ids = new List<ElementId>();
            foreach (string field in fields ?? new List<string>())
            {
                ParameterInfo pi = parameterLists.Where(l => l != null).SelectMany(l => l).FirstOrDefault(x => GetParameterInfoName(x) == field);
                if (pi == null) continue;
                ElementId id = pi.IsBuiltinParameter ? new ElementId((int)pi.BuiltinParam) : new ElementId(pi.ParameterId);
                if (id.IntegerValue != -1) ids.Add(id);
            }
            return ids;
        }

        /// <summary>The parameters of the elements and of their types, one per name.</summary>
        public static List<ParameterInfo> ExtractParametersFromElements(List<Element> elements, bool onlyEditable)
        {
            var result = new List<ParameterInfo>();
            foreach (Element element in elements ?? new List<Element>())
            {
                AddParameters(result, element, true, onlyEditable);
                AddParameters(result, element.Document.GetElement(element.GetTypeId()), false, onlyEditable);
            }
            return result;
        }

        /// <summary>The type's parameters, and with includeInstanceParameters those of an instance of it placed in the document.</summary>
        public static List<ParameterInfo> ExtractParametersFromSymbol(Document doc, FamilySymbol symbol, bool onlyEditable, bool includeInstanceParameters)
        {
            var result = new List<ParameterInfo>();
            AddParameters(result, symbol, false, onlyEditable);
            if (includeInstanceParameters)
                AddParameters(result, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .FirstOrDefault(x => x.Symbol?.Id == symbol.Id), true, onlyEditable);
            return result;
        }

        /// <summary>The parameters (instance or type) that every element has.</summary>
        public static List<ParameterInfo> ExtractCommonParametersFromElements(List<Element> elements)
        {
            List<ParameterInfo> all = ExtractParametersFromElements(elements, false);
            bool instance = false;
            return all.Where(pi => elements.All(e => GetParameterInstanceOrType(e, pi, ref instance) != null)).ToList();
        }

        private static void AddParameters(List<ParameterInfo> result, Element element, bool instance, bool onlyEditable)
        {
            if (element == null) return;
            foreach (Parameter p in element.Parameters)
                if ((!onlyEditable || !p.IsReadOnly) && !result.Any(x => x.Name == p.Definition.Name))
                    result.Add(new ParameterInfo(p, instance));
        }

        /// <summary>Keeps the values of the element's parameters named in the list (those it has).</summary>
        public static List<ParameterInfo> SaveParameters(Element element, List<ParameterInfo> parameters)
        {
            var saved = new List<ParameterInfo>();
            bool instance = false;
            foreach (ParameterInfo pi in parameters ?? new List<ParameterInfo>())
            {
                Parameter p = GetParameterInstanceOrType(element, pi, ref instance);
                if (p == null || !p.HasValue) continue;
                var s = new ParameterInfo(p, instance);
                if (p.StorageType == StorageType.Double) s.ApiValueDouble = p.AsDouble();
                else s.Value = p.StorageType == StorageType.String ? p.AsString()
                    : (p.StorageType == StorageType.Integer ? p.AsInteger() : p.AsElementId().IntegerValue).ToString();
                saved.Add(s);
            }
            return saved;
        }

        /// <summary>Writes saved values back onto the element's writable parameters with the same id.</summary>
        public static void RestoreParameters(Element element, List<ParameterInfo> saved)
        {
            foreach (ParameterInfo s in saved ?? new List<ParameterInfo>())
            {
                Parameter p = element.Parameters.Cast<Parameter>().FirstOrDefault(x => x.Id.IntegerValue == s.ParameterId);
                if (p == null || p.IsReadOnly || p.StorageType != s.StorageType) continue;
                switch (s.StorageType)
                {
                    case StorageType.Double: p.Set(s.ApiValueDouble); break;
                    case StorageType.String: p.Set(s.Value); break;
                    case StorageType.Integer: p.Set(int.Parse(s.Value)); break;
                    case StorageType.ElementId: p.Set(new ElementId(int.Parse(s.Value))); break;
                }
            }
        }
    }
}
