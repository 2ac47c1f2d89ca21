// Stand-in for the Revit host (RevitAPI): a document's Units (one FormatOptions per measurable spec,
// starting from the spec's metric or imperial defaults), FormatOptions, FormatValueOptions and the
// unit enums. Getters hand out copies, as the host does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Units maps each measurable spec to a FormatOptions and falls back to the spec's defaults for
    /// its unit system until one is set. Units.SetFormatOptions and FormatValueOptions both store a
    /// copy, so later changes to the caller's object do not reach them. The option setters here
    /// store any value: Accuracy takes numbers that Revit rejects as not valid for the unit.
    /// </summary>
    public enum UnitSystem { Metric = 0, Imperial = 1 }
    public enum DisplayUnit { IMPERIAL = 0, METRIC = 1 }
    public enum DigitGroupingSymbol { Dot = 0, Comma = 1, Space = 2, Apostrophe = 3, Tick = 4 }
    public enum RoundingMethod { Nearest = 0, Up = 1, Down = 2 }

    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _formats = new Dictionary<ForgeTypeId, FormatOptions>();

        public Units(UnitSystem unitSystem) { UnitSystem = unitSystem; }

        internal Units(Units other) : this(other.UnitSystem)
        {
            DigitGroupingSymbol = other.DigitGroupingSymbol;
            foreach (var kv in other._formats) _formats[kv.Key] = new FormatOptions(kv.Value);
        }

        internal UnitSystem UnitSystem { get; }
        public DigitGroupingSymbol DigitGroupingSymbol { get; set; } = DigitGroupingSymbol.Comma;

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            new FormatOptions(_formats.TryGetValue(specTypeId ?? new ForgeTypeId(), out var fo) ? fo : Spec(specTypeId).Default(UnitSystem));

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions formatOptions)
        {
            Spec(specTypeId);
            _formats[specTypeId] = new FormatOptions(formatOptions);
        }

        private static SpecInfo Spec(ForgeTypeId specTypeId)
        {
            var s = SpecTypeId.Info(specTypeId);
            if (s == null || !s.Measurable)
                throw new ArgumentException("The spec is not measurable.", nameof(specTypeId));
            return s;
        }
    }

    public class FormatOptions
    {
        private ForgeTypeId _unit = new ForgeTypeId(), _symbol = new ForgeTypeId();

        public FormatOptions() { UseDefault = true; }
        public FormatOptions(ForgeTypeId unitTypeId) : this(unitTypeId, new ForgeTypeId()) { }
        public FormatOptions(ForgeTypeId unitTypeId, ForgeTypeId symbolTypeId)
        {
            SetUnitTypeId(unitTypeId);
            SetSymbolTypeId(symbolTypeId);
            Accuracy = unitTypeId == UnitTypeId.FeetFractionalInches ? 1 / 3072.0 : unitTypeId == UnitTypeId.FractionalInches ? 1 / 256.0 : 0.01;
        }

        public FormatOptions(FormatOptions other)
        {
            _unit = other._unit; _symbol = other._symbol; UseDefault = other.UseDefault; Accuracy = other.Accuracy;
            SuppressTrailingZeros = other.SuppressTrailingZeros; UseDigitGrouping = other.UseDigitGrouping;
            RoundingMethod = other.RoundingMethod;
        }

        public bool UseDefault { get; set; }
        /// <summary>Rounding step in the display unit (feet for feet-and-inches, inches for fractional inches).</summary>
        public double Accuracy { get; set; }
        public bool SuppressTrailingZeros { get; set; }
        public bool UseDigitGrouping { get; set; }
        public RoundingMethod RoundingMethod { get; set; }

        public ForgeTypeId GetUnitTypeId() => _unit;
        public ForgeTypeId GetSymbolTypeId() => _symbol;

        public void SetUnitTypeId(ForgeTypeId unitTypeId)
        {
            UnitTypeId.Info(unitTypeId);
            _unit = unitTypeId;
            if (!GetValidSymbols(unitTypeId).Contains(_symbol)) _symbol = new ForgeTypeId();
        }

        public void SetSymbolTypeId(ForgeTypeId symbolTypeId)
        {
            if (!GetValidSymbols(_unit).Contains(symbolTypeId ?? new ForgeTypeId()))
                throw new ArgumentException("The symbol is not valid for the unit.", nameof(symbolTypeId));
            _symbol = symbolTypeId;
        }

        /// <summary>The empty id (no symbol) first, then the unit's symbols.</summary>
        public static IList<ForgeTypeId> GetValidSymbols(ForgeTypeId unitTypeId) =>
            new[] { new ForgeTypeId() }.Concat(UnitTypeId.Info(unitTypeId).Symbols).ToList();

        /// <summary>Units written with fractions or in two parts keep their zeros.</summary>
        public static bool CanSuppressTrailingZeros(ForgeTypeId unitTypeId) =>
            UnitTypeId.Info(unitTypeId) != null && unitTypeId != UnitTypeId.FeetFractionalInches && unitTypeId != UnitTypeId.FractionalInches
            && unitTypeId != UnitTypeId.MetersCentimeters && unitTypeId != UnitTypeId.DegreesMinutes;
    }

    public class FormatValueOptions
    {
        private FormatOptions _formatOptions = new FormatOptions();
        /// <summary>True: a symbol is written even where the format options name none.</summary>
        public bool AppendUnitSymbol { get; set; }
        public FormatOptions GetFormatOptions() => new FormatOptions(_formatOptions);
        public void SetFormatOptions(FormatOptions formatOptions) => _formatOptions = new FormatOptions(formatOptions);
    }
}
