// Stand-in for the Revit host (RevitAPI): Parameter, Definition and ParameterSet; values are stored (a framing
// member's end heights are those of its location line).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public abstract class Definition
    {
        public string Name { get; set; }
        /// <summary>The spec of the values (the stand-in's way of giving a definition one).</summary>
        public ForgeTypeId DataType { get; set; } = new ForgeTypeId();
        public ForgeTypeId GetDataType() => DataType;
        /// <summary>The parameter group the definition shows under.</summary>
        public ForgeTypeId GroupTypeId { get; set; } = new ForgeTypeId();
        public ForgeTypeId GetGroupTypeId() => GroupTypeId;
    }

    public class InternalDefinition : Definition
    {
        public BuiltInParameter BuiltInParameter { get; set; } = BuiltInParameter.INVALID;
        public bool Visible { get; set; } = true;
        public bool VariesAcrossGroups { get; private set; }
        public ICollection<ElementId> SetAllowVaryBetweenGroups(Document document, bool allowVaryBetweenGroups)
        {
            VariesAcrossGroups = allowVaryBetweenGroups;
            return new List<ElementId>();
        }
    }

    /// <summary>A shared parameter's definition from a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        public Guid GUID { get; set; }
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = string.Empty;
        /// <summary>The group of the shared parameter file the definition is in.</summary>
        public DefinitionGroup OwnerGroup { get; internal set; }
    }

    public class Parameter
    {
        private object _value;
        internal Parameter Copy() => new Parameter(Definition, StorageType, _value) { GUID = GUID, IsReadOnly = IsReadOnly };

        public Parameter(string name, StorageType storageType, object value = null)
            : this(new InternalDefinition { Name = name }, storageType, value) { }

        public Parameter(BuiltInParameter builtIn, string name, StorageType storageType, object value = null)
            : this(new InternalDefinition { Name = name, BuiltInParameter = builtIn }, storageType, value) { }

        public Parameter(Definition definition, StorageType storageType, object value = null)
        {
            Definition = definition;
            StorageType = storageType;
            _value = value;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public Element Element { get; internal set; }
        public Guid GUID { get; set; } = Guid.Empty;
        public bool IsShared => GUID != Guid.Empty;
        public bool IsReadOnly { get; set; }
        public bool UserModifiable => !IsReadOnly;
        public bool HasValue => _value != null;
        /// <summary>
        /// A parameter that is not built-in gets an id made from the hash of its name here; in
        /// Revit such a parameter's Id is the id of its ParameterElement.
        /// </summary>
        public ElementId Id => Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID
            ? new ElementId((int)d.BuiltInParameter) : new ElementId(Definition.Name.GetHashCode());

        /// <summary>The document's display unit for the parameter's spec.</summary>
        public ForgeTypeId GetUnitTypeId() => Element.Document.GetUnits().GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();

        public double AsDouble() => EndElevation(out int end, out LocationCurve along, out Level level) ? along.Curve.GetEndPoint(end).Z - level.Elevation : _value is double d ? d : 0.0;
        public int AsInteger() => _value is int i ? i : 0;
        public string AsString() => _value as string;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// This stub gives the raw value's ToString with no units, whereas Revit formats the value
        /// in the document's display units.
        /// </summary>
        public string AsValueString() => _value?.ToString();

        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        /// <summary>Reads the text as a number for numeric parameters (internal units), as is for text.</summary>
        public bool SetValueString(string valueString)
        {
            switch (StorageType)
            {
                // Revit reads such text in the document's display units, not in internal units as
                // this stub does.
                case StorageType.Double: return double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out var d) && Set(d);
                case StorageType.Integer: return int.TryParse(valueString, out var i) && Set(i);
                case StorageType.String: return Set(valueString);
                default: return false;
            }
        }

        private bool SetValue(StorageType type, object value)
        {
            // On a read-only parameter this stub returns false, whereas Revit's Set throws
            // InvalidOperationException.
            if (IsReadOnly || type != StorageType)
                return false;
            _value = value;
            // Setting a member's end height moves that end of its location line.
            if (EndElevation(out int end, out LocationCurve along, out Level level))
            {
                XYZ moved = along.Curve.GetEndPoint(end), other = along.Curve.GetEndPoint(1 - end);
                moved = new XYZ(moved.X, moved.Y, level.Elevation + (double)value);
                if (!moved.IsAlmostEqualTo(along.Curve.GetEndPoint(end)) && !moved.IsAlmostEqualTo(other))
                    along.Curve = end == 0 ? Line.CreateBound(moved, other) : Line.CreateBound(other, moved);
            }
            return true;
        }

        /// <summary>The end heights of a framing member above its level are those of the ends of its location line.</summary>
        private bool EndElevation(out int end, out LocationCurve along, out Level level)
        {
            var builtIn = (Definition as InternalDefinition)?.BuiltInParameter;
            end = builtIn == BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION ? 1 : 0;
            along = Element?.Location as LocationCurve;
            level = Element?.Document?.GetElement(Element.LevelId) as Level;
            return (builtIn == BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION || builtIn == BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION)
                && along?.Curve is Line && level != null;
        }
    }

    public abstract class ParameterValue { }

    public class StringParameterValue : ParameterValue
    {
        public StringParameterValue(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class DoubleParameterValue : ParameterValue
    {
        public DoubleParameterValue(double value) { Value = value; }
        public double Value { get; set; }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> _items = new List<Parameter>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Parameter item) { _items.Add(item); return true; }
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
