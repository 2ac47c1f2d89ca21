// Stand-in for the Revit host (RevitAPI): SpecTypeId, the kinds of value a parameter holds. A
// measurable spec carries its valid units and the unit, accuracy and symbol that a new metric or
// imperial document starts with (Units reads them); the others carry a label only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    internal sealed class SpecInfo
    {
        public ForgeTypeId Id;
        public string Name, Label;
        public ForgeTypeId[] Units = new ForgeTypeId[0];
        public ForgeTypeId MetricUnit, ImperialUnit;
        public double MetricAccuracy, ImperialAccuracy;
        public bool ShowSymbol;
        public bool Measurable => Units.Length > 0;

        public FormatOptions Default(UnitSystem system)
        {
            var fo = system == UnitSystem.Metric ? new FormatOptions(MetricUnit) { Accuracy = MetricAccuracy }
                                                 : new FormatOptions(ImperialUnit) { Accuracy = ImperialAccuracy };
            if (ShowSymbol)
                fo.SetSymbolTypeId(FormatOptions.GetValidSymbols(fo.GetUnitTypeId()).FirstOrDefault(x => !x.Empty()) ?? new ForgeTypeId());
            return fo;
        }
    }

    public static class SpecTypeId
    {
        /// <summary>
        /// Only the specs declared below are registered, while Revit's SpecTypeId has many more. An
        /// id outside this set gets no SpecInfo, and Info returns null for it.
        /// </summary>
        private static readonly Dictionary<ForgeTypeId, SpecInfo> Specs = new Dictionary<ForgeTypeId, SpecInfo>();

        public static ForgeTypeId Length { get; } = M(nameof(Length), UnitTypeId.Millimeters, 1, UnitTypeId.FeetFractionalInches, 1 / 3072.0, false,
            UnitTypeId.Feet, UnitTypeId.Inches, UnitTypeId.FractionalInches, UnitTypeId.Meters, UnitTypeId.Centimeters, UnitTypeId.MetersCentimeters);
        public static ForgeTypeId SectionDimension { get; } = M(nameof(SectionDimension), UnitTypeId.Millimeters, 1, UnitTypeId.FractionalInches, 1 / 256.0, false,
            UnitTypeId.Feet, UnitTypeId.FeetFractionalInches, UnitTypeId.Inches, UnitTypeId.Meters, UnitTypeId.Centimeters);
        public static ForgeTypeId DuctSize { get; } = M(nameof(DuctSize), UnitTypeId.Millimeters, 1, UnitTypeId.FractionalInches, 1, false,
            UnitTypeId.Inches, UnitTypeId.Centimeters, UnitTypeId.Meters);
        public static ForgeTypeId PipeSize { get; } = M(nameof(PipeSize), UnitTypeId.Millimeters, 1, UnitTypeId.FractionalInches, 1 / 8.0, false,
            UnitTypeId.Inches, UnitTypeId.Centimeters, UnitTypeId.Meters);
        public static ForgeTypeId Area { get; } = M(nameof(Area), UnitTypeId.SquareMeters, 0.01, UnitTypeId.SquareFeet, 0.01, true,
            UnitTypeId.SquareInches, UnitTypeId.SquareCentimeters, UnitTypeId.SquareMillimeters, UnitTypeId.Acres, UnitTypeId.Hectares);
        public static ForgeTypeId Volume { get; } = M(nameof(Volume), UnitTypeId.CubicMeters, 0.01, UnitTypeId.CubicFeet, 0.01, true,
            UnitTypeId.CubicInches, UnitTypeId.CubicYards, UnitTypeId.CubicCentimeters, UnitTypeId.CubicMillimeters, UnitTypeId.Liters, UnitTypeId.UsGallons);
        public static ForgeTypeId Angle { get; } = M(nameof(Angle), UnitTypeId.Degrees, 0.01, UnitTypeId.Degrees, 0.01, true, UnitTypeId.DegreesMinutes);
        public static ForgeTypeId Mass { get; } = M(nameof(Mass), UnitTypeId.Kilograms, 0.01, UnitTypeId.PoundsMass, 0.01, true);
        public static ForgeTypeId Number { get; } = M(nameof(Number), UnitTypeId.General, 0.01, UnitTypeId.General, 0.01, false, UnitTypeId.Fixed);
        public static ForgeTypeId AirFlow { get; } = M(nameof(AirFlow), UnitTypeId.LitersPerSecond, 0.1, UnitTypeId.CubicFeetPerMinute, 1, true,
            UnitTypeId.CubicMetersPerSecond, UnitTypeId.CubicMetersPerHour, UnitTypeId.UsGallonsPerMinute, UnitTypeId.UsGallonsPerHour);
        public static ForgeTypeId PipingPressure { get; } = M(nameof(PipingPressure), UnitTypeId.Kilopascals, 0.01, UnitTypeId.PoundsForcePerSquareInch, 0.01, true,
            UnitTypeId.Pascals, UnitTypeId.Megapascals, UnitTypeId.Bars, UnitTypeId.Atmospheres, UnitTypeId.InchesOfMercury32DegreesFahrenheit,
            UnitTypeId.InchesOfWater60DegreesFahrenheit, UnitTypeId.MillimetersOfMercury, UnitTypeId.FeetOfWater39_2DegreesFahrenheit);
        public static ForgeTypeId HvacVelocity { get; } = M(nameof(HvacVelocity), UnitTypeId.MetersPerSecond, 0.1, UnitTypeId.FeetPerMinute, 1, true,
            UnitTypeId.CentimetersPerMinute, UnitTypeId.FeetPerSecond);
        public static ForgeTypeId HvacTemperature { get; } = M(nameof(HvacTemperature), UnitTypeId.Celsius, 1, UnitTypeId.Fahrenheit, 1, true,
            UnitTypeId.Kelvin, UnitTypeId.Rankine);
        public static ForgeTypeId Custom { get; } = N("", nameof(Custom));

        public static class Boolean { public static ForgeTypeId YesNo { get; } = N("bool.", nameof(YesNo), "Yes/No"); }
        public static class Int
        {
            public static ForgeTypeId Integer { get; } = N("int.", nameof(Integer));
            public static ForgeTypeId NumberOfPoles { get; } = N("int.", nameof(NumberOfPoles));
        }
        public static class String
        {
            public static ForgeTypeId Text { get; } = N("string.", nameof(Text));
            public static ForgeTypeId MultilineText { get; } = N("string.", nameof(MultilineText));
            public static ForgeTypeId Url { get; } = N("string.", nameof(Url), "URL");
        }
        public static class Reference
        {
            public static ForgeTypeId Image { get; } = N("reference.", nameof(Image));
            public static ForgeTypeId LoadClassification { get; } = N("reference.", nameof(LoadClassification));
            public static ForgeTypeId Material { get; } = N("reference.", nameof(Material));
        }

        private static ForgeTypeId M(string name, ForgeTypeId metric, double metricAccuracy, ForgeTypeId imperial, double imperialAccuracy,
            bool showSymbol, params ForgeTypeId[] otherUnits)
        {
            var id = N("aec:", name);
            var s = Specs[id];
            s.Units = new[] { metric, imperial }.Concat(otherUnits).Distinct().ToArray();
            s.MetricUnit = metric; s.MetricAccuracy = metricAccuracy;
            s.ImperialUnit = imperial; s.ImperialAccuracy = imperialAccuracy;
            s.ShowSymbol = showSymbol;
            return id;
        }

        private static ForgeTypeId N(string group, string name, string label = null)
        {
            // Every id gets the same version suffix here, whatever the spec; the ids of Revit's
            // own specs carry their own versions.
            var id = new ForgeTypeId("autodesk.spec." + group + char.ToLowerInvariant(name[0]) + name.Substring(1) + "-2.0.0");
            Specs[id] = new SpecInfo
            {
                Id = id, Name = name,
                Label = label ?? char.ToUpperInvariant(name[0]) + Regex.Replace(name.Substring(1), "(?<=[a-z0-9])(?=[A-Z])", " ").ToLowerInvariant(),
            };
            return id;
        }

        /// <summary>The spec behind an id, or null when the id is no spec.</summary>
        internal static IList<ForgeTypeId> All() => Specs.Keys.ToList();

        internal static SpecInfo Info(ForgeTypeId specTypeId) =>
            specTypeId != null && Specs.TryGetValue(specTypeId, out var s) ? s : null;
    }
}
