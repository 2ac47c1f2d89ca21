// Stand-in for the Revit host (RevitAPI): UnitTypeId, the display units. Each unit carries its
// label, its unit symbols and how many of it make one internal unit (internal units are feet,
// kilograms, seconds, kelvin, amperes, candelas and radians); the factors follow from the SI
// definitions below. UnitUtils, FormatOptions and LabelUtils read this table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Each display unit is registered once, as the static properties initialize, with its label,
    /// symbols, factor from internal units and offset, in two lookup tables. Info and SymbolLabel
    /// read those tables and throw ArgumentException for an id that was never registered. Only the
    /// units listed here exist, a subset of Revit's UnitTypeId, so any other unit id fails.
    /// </summary>
    internal sealed class UnitInfo
    {
        public ForgeTypeId Id;
        public string Name, Label;
        public double Factor, Offset;
        public List<ForgeTypeId> Symbols = new List<ForgeTypeId>();
    }

    public static class UnitTypeId
    {
        private static readonly Dictionary<ForgeTypeId, UnitInfo> Units = new Dictionary<ForgeTypeId, UnitInfo>();
        private static readonly Dictionary<ForgeTypeId, string> SymbolLabels = new Dictionary<ForgeTypeId, string>();

        // SI value of one internal unit or of one outside unit.
        private const double Ft = 0.3048, Ft2 = Ft * Ft, Ft3 = Ft2 * Ft, Pa = 1 / Ft, PaPerM = 1 / Ft2,
            Lbf = 4.4482216152605, Kip = 1000 * Lbf, G = 9.80665, Lbm = 0.45359237, Btu = 1055.05585262,
            Cal = 4.1868, Gal = 3.785411784e-3, Deg = Math.PI / 180;

        // Length
        public static ForgeTypeId Feet { get; } = U(nameof(Feet), 1, "'", "ft");
        public static ForgeTypeId FeetFractionalInches { get; } = U(nameof(FeetFractionalInches), 1, "Feet and fractional inches");
        public static ForgeTypeId Inches { get; } = U(nameof(Inches), 12, "\"", "in");
        public static ForgeTypeId FractionalInches { get; } = U(nameof(FractionalInches), 12);
        public static ForgeTypeId Meters { get; } = U(nameof(Meters), Ft, "m");
        public static ForgeTypeId Centimeters { get; } = U(nameof(Centimeters), 100 * Ft, "cm");
        public static ForgeTypeId Millimeters { get; } = U(nameof(Millimeters), 1000 * Ft, "mm");
        public static ForgeTypeId MetersCentimeters { get; } = U(nameof(MetersCentimeters), Ft, "Meters and centimeters");
        // Area and volume
        public static ForgeTypeId SquareFeet { get; } = U(nameof(SquareFeet), 1, "ft²", "SF");
        public static ForgeTypeId SquareInches { get; } = U(nameof(SquareInches), 144, "in²");
        public static ForgeTypeId SquareMeters { get; } = U(nameof(SquareMeters), Ft2, "m²");
        public static ForgeTypeId SquareCentimeters { get; } = U(nameof(SquareCentimeters), 1e4 * Ft2, "cm²");
        public static ForgeTypeId SquareMillimeters { get; } = U(nameof(SquareMillimeters), 1e6 * Ft2, "mm²");
        public static ForgeTypeId Acres { get; } = U(nameof(Acres), Ft2 / 4046.8564224, "acres");
        public static ForgeTypeId Hectares { get; } = U(nameof(Hectares), Ft2 / 1e4, "hectares");
        public static ForgeTypeId CubicFeet { get; } = U(nameof(CubicFeet), 1, "ft³", "CF");
        public static ForgeTypeId CubicInches { get; } = U(nameof(CubicInches), 1728, "in³");
        public static ForgeTypeId CubicYards { get; } = U(nameof(CubicYards), 1 / 27.0, "yd³");
        public static ForgeTypeId CubicMeters { get; } = U(nameof(CubicMeters), Ft3, "m³");
        public static ForgeTypeId CubicCentimeters { get; } = U(nameof(CubicCentimeters), 1e6 * Ft3, "cm³");
        public static ForgeTypeId CubicMillimeters { get; } = U(nameof(CubicMillimeters), 1e9 * Ft3, "mm³");
        public static ForgeTypeId Liters { get; } = U(nameof(Liters), 1000 * Ft3, "L");
        public static ForgeTypeId UsGallons { get; } = U(nameof(UsGallons), Ft3 / Gal, "gal");
        // Angle, slope, plain numbers
        public static ForgeTypeId Degrees { get; } = U(nameof(Degrees), 1 / Deg, "°");
        public static ForgeTypeId DegreesMinutes { get; } = U(nameof(DegreesMinutes), 1 / Deg, "Degrees minutes seconds");
        public static ForgeTypeId SlopeDegrees { get; } = U(nameof(SlopeDegrees), 1, "°"); // rise/run to degrees in UnitUtils
        public static ForgeTypeId RiseDividedBy12Inches { get; } = U(nameof(RiseDividedBy12Inches), 12);
        public static ForgeTypeId RiseDividedBy120Inches { get; } = U(nameof(RiseDividedBy120Inches), 120);
        public static ForgeTypeId RiseDividedBy1Foot { get; } = U(nameof(RiseDividedBy1Foot), 1);
        public static ForgeTypeId Percentage { get; } = U(nameof(Percentage), 100, "%");
        public static ForgeTypeId General { get; } = U(nameof(General), 1);
        public static ForgeTypeId Fixed { get; } = U(nameof(Fixed), 1);
        // Mass and density
        public static ForgeTypeId Kilograms { get; } = U(nameof(Kilograms), 1, "kg");
        public static ForgeTypeId PoundsMass { get; } = U(nameof(PoundsMass), 1 / Lbm, "lb");
        public static ForgeTypeId KilogramsPerCubicMeter { get; } = U(nameof(KilogramsPerCubicMeter), 1 / Ft3, "kg/m³");
        public static ForgeTypeId PoundsMassPerCubicFoot { get; } = U(nameof(PoundsMassPerCubicFoot), 1 / Lbm, "lb/ft³");
        public static ForgeTypeId PoundsMassPerCubicInch { get; } = U(nameof(PoundsMassPerCubicInch), 1 / Lbm / 1728, "lb/in³");
        // Temperature (kelvin inside)
        public static ForgeTypeId Kelvin { get; } = U(nameof(Kelvin), 1, "K");
        public static ForgeTypeId Celsius { get; } = U(nameof(Celsius), 1, "°C", offset: -273.15);
        public static ForgeTypeId Fahrenheit { get; } = U(nameof(Fahrenheit), 1.8, "°F", offset: -459.67);
        public static ForgeTypeId Rankine { get; } = U(nameof(Rankine), 1.8, "°R");
        public static ForgeTypeId InverseDegreesCelsius { get; } = U(nameof(InverseDegreesCelsius), 1, "1/°C");
        public static ForgeTypeId InverseDegreesFahrenheit { get; } = U(nameof(InverseDegreesFahrenheit), 1 / 1.8, "1/°F");
        // Velocity, flow
        public static ForgeTypeId FeetPerSecond { get; } = U(nameof(FeetPerSecond), 1, "ft/s");
        public static ForgeTypeId FeetPerMinute { get; } = U(nameof(FeetPerMinute), 60, "FPM");
        public static ForgeTypeId MetersPerSecond { get; } = U(nameof(MetersPerSecond), Ft, "m/s");
        public static ForgeTypeId CentimetersPerMinute { get; } = U(nameof(CentimetersPerMinute), 100 * Ft * 60, "cm/min");
        public static ForgeTypeId CubicFeetPerMinute { get; } = U(nameof(CubicFeetPerMinute), 60, "CFM");
        public static ForgeTypeId LitersPerSecond { get; } = U(nameof(LitersPerSecond), 1000 * Ft3, "L/s");
        public static ForgeTypeId CubicMetersPerSecond { get; } = U(nameof(CubicMetersPerSecond), Ft3, "m³/s");
        public static ForgeTypeId CubicMetersPerHour { get; } = U(nameof(CubicMetersPerHour), 3600 * Ft3, "m³/h");
        public static ForgeTypeId UsGallonsPerMinute { get; } = U(nameof(UsGallonsPerMinute), 60 * Ft3 / Gal, "GPM");
        public static ForgeTypeId UsGallonsPerHour { get; } = U(nameof(UsGallonsPerHour), 3600 * Ft3 / Gal, "GPH");
        public static ForgeTypeId CubicFeetPerMinuteSquareFoot { get; } = U(nameof(CubicFeetPerMinuteSquareFoot), 60, "CFM/SF");
        public static ForgeTypeId LitersPerSecondSquareMeter { get; } = U(nameof(LitersPerSecondSquareMeter), 1000 * Ft, "L/(s·m²)");
        // Pressure and stress
        public static ForgeTypeId Pascals { get; } = U(nameof(Pascals), Pa, "Pa");
        public static ForgeTypeId Kilopascals { get; } = U(nameof(Kilopascals), Pa / 1e3, "kPa");
        public static ForgeTypeId Megapascals { get; } = U(nameof(Megapascals), Pa / 1e6, "MPa");
        public static ForgeTypeId Bars { get; } = U(nameof(Bars), Pa / 1e5, "bar");
        public static ForgeTypeId Atmospheres { get; } = U(nameof(Atmospheres), Pa / 101325, "atm");
        public static ForgeTypeId PoundsForcePerSquareInch { get; } = U(nameof(PoundsForcePerSquareInch), Pa * 0.0254 * 0.0254 / Lbf, "psi");
        public static ForgeTypeId PoundsForcePerSquareFoot { get; } = U(nameof(PoundsForcePerSquareFoot), Pa * Ft2 / Lbf, "psf");
        public static ForgeTypeId KipsPerSquareInch { get; } = U(nameof(KipsPerSquareInch), Pa * 0.0254 * 0.0254 / Kip, "ksi");
        public static ForgeTypeId KipsPerSquareFoot { get; } = U(nameof(KipsPerSquareFoot), Pa * Ft2 / Kip, "ksf");
        public static ForgeTypeId NewtonsPerSquareMeter { get; } = U(nameof(NewtonsPerSquareMeter), Pa, "N/m²");
        public static ForgeTypeId KilonewtonsPerSquareMeter { get; } = U(nameof(KilonewtonsPerSquareMeter), Pa / 1e3, "kN/m²");
        public static ForgeTypeId MeganewtonsPerSquareMeter { get; } = U(nameof(MeganewtonsPerSquareMeter), Pa / 1e6, "MN/m²");
        public static ForgeTypeId KilogramsForcePerSquareMeter { get; } = U(nameof(KilogramsForcePerSquareMeter), Pa / G, "kgf/m²");
        public static ForgeTypeId TonnesForcePerSquareMeter { get; } = U(nameof(TonnesForcePerSquareMeter), Pa / G / 1e3, "Tf/m²");
        public static ForgeTypeId InchesOfMercury32DegreesFahrenheit { get; } = U(nameof(InchesOfMercury32DegreesFahrenheit), Pa / 3386.389, "inHg");
        public static ForgeTypeId InchesOfWater60DegreesFahrenheit { get; } = U(nameof(InchesOfWater60DegreesFahrenheit), Pa / 248.84, "inH2O");
        public static ForgeTypeId MillimetersOfMercury { get; } = U(nameof(MillimetersOfMercury), Pa / 133.322387415, "mmHg");
        public static ForgeTypeId FeetOfWater39_2DegreesFahrenheit { get; } = U(nameof(FeetOfWater39_2DegreesFahrenheit), Pa / 2988.98, "ftH2O");
        public static ForgeTypeId PascalsPerMeter { get; } = U(nameof(PascalsPerMeter), PaPerM, "Pa/m");
        public static ForgeTypeId InchesOfWater60DegreesFahrenheitPer100Feet { get; } = U(nameof(InchesOfWater60DegreesFahrenheitPer100Feet), PaPerM * 100 * Ft / 248.84, "inH2O/100ft");
        public static ForgeTypeId FeetOfWater39_2DegreesFahrenheitPer100Feet { get; } = U(nameof(FeetOfWater39_2DegreesFahrenheitPer100Feet), PaPerM * 100 * Ft / 2988.98, "ftH2O/100ft");
        public static ForgeTypeId PascalSeconds { get; } = U(nameof(PascalSeconds), Pa, "Pa·s");
        public static ForgeTypeId Centipoises { get; } = U(nameof(Centipoises), Pa * 1000, "cP");
        public static ForgeTypeId PoundsMassPerFootSecond { get; } = U(nameof(PoundsMassPerFootSecond), 1 / Lbm, "lb/(ft·s)");
        public static ForgeTypeId PoundsMassPerFootHour { get; } = U(nameof(PoundsMassPerFootHour), 3600 / Lbm, "lb/(ft·h)");
        // Force (kg·ft/s² inside), linear force, moment, springs, weight density
        public static ForgeTypeId Newtons { get; } = U(nameof(Newtons), Ft, "N");
        public static ForgeTypeId Kilonewtons { get; } = U(nameof(Kilonewtons), Ft / 1e3, "kN");
        public static ForgeTypeId Meganewtons { get; } = U(nameof(Meganewtons), Ft / 1e6, "MN");
        public static ForgeTypeId PoundsForce { get; } = U(nameof(PoundsForce), Ft / Lbf, "lbf");
        public static ForgeTypeId Kips { get; } = U(nameof(Kips), Ft / Kip, "kip");
        public static ForgeTypeId KilogramsForce { get; } = U(nameof(KilogramsForce), Ft / G, "kgf");
        public static ForgeTypeId TonnesForce { get; } = U(nameof(TonnesForce), Ft / G / 1e3, "Tf");
        public static ForgeTypeId NewtonsPerMeter { get; } = U(nameof(NewtonsPerMeter), 1, "N/m");
        public static ForgeTypeId KilonewtonsPerMeter { get; } = U(nameof(KilonewtonsPerMeter), 1e-3, "kN/m");
        public static ForgeTypeId MeganewtonsPerMeter { get; } = U(nameof(MeganewtonsPerMeter), 1e-6, "MN/m");
        public static ForgeTypeId PoundsForcePerFoot { get; } = U(nameof(PoundsForcePerFoot), Ft / Lbf, "lbf/ft");
        public static ForgeTypeId KipsPerFoot { get; } = U(nameof(KipsPerFoot), Ft / Kip, "kip/ft");
        public static ForgeTypeId KipsPerInch { get; } = U(nameof(KipsPerInch), 0.0254 / Kip, "kip/in");
        public static ForgeTypeId KilogramsForcePerMeter { get; } = U(nameof(KilogramsForcePerMeter), 1 / G, "kgf/m");
        public static ForgeTypeId TonnesForcePerMeter { get; } = U(nameof(TonnesForcePerMeter), 1 / G / 1e3, "Tf/m");
        public static ForgeTypeId NewtonMeters { get; } = U(nameof(NewtonMeters), Ft2, "N-m");
        public static ForgeTypeId KilonewtonMeters { get; } = U(nameof(KilonewtonMeters), Ft2 / 1e3, "kN-m");
        public static ForgeTypeId MeganewtonMeters { get; } = U(nameof(MeganewtonMeters), Ft2 / 1e6, "MN-m");
        public static ForgeTypeId PoundForceFeet { get; } = U(nameof(PoundForceFeet), Ft / Lbf, "lbf-ft");
        public static ForgeTypeId KipFeet { get; } = U(nameof(KipFeet), Ft / Kip, "kip-ft");
        public static ForgeTypeId KilogramForceMeters { get; } = U(nameof(KilogramForceMeters), Ft2 / G, "kgf-m");
        public static ForgeTypeId TonneForceMeters { get; } = U(nameof(TonneForceMeters), Ft2 / G / 1e3, "Tf-m");
        public static ForgeTypeId NewtonMetersPerMeter { get; } = U(nameof(NewtonMetersPerMeter), Ft, "N-m/m");
        public static ForgeTypeId KilonewtonMetersPerMeter { get; } = U(nameof(KilonewtonMetersPerMeter), Ft / 1e3, "kN-m/m");
        public static ForgeTypeId MeganewtonMetersPerMeter { get; } = U(nameof(MeganewtonMetersPerMeter), Ft / 1e6, "MN-m/m");
        public static ForgeTypeId PoundForceFeetPerFoot { get; } = U(nameof(PoundForceFeetPerFoot), Ft / Lbf, "lbf-ft/ft");
        public static ForgeTypeId KipFeetPerFoot { get; } = U(nameof(KipFeetPerFoot), Ft / Kip, "kip-ft/ft");
        public static ForgeTypeId KilogramForceMetersPerMeter { get; } = U(nameof(KilogramForceMetersPerMeter), Ft / G, "kgf-m/m");
        public static ForgeTypeId TonneForceMetersPerMeter { get; } = U(nameof(TonneForceMetersPerMeter), Ft / G / 1e3, "Tf-m/m");
        public static ForgeTypeId KilonewtonMetersPerDegree { get; } = U(nameof(KilonewtonMetersPerDegree), Ft2 * Deg / 1e3, "kN-m/°");
        public static ForgeTypeId KipFeetPerDegree { get; } = U(nameof(KipFeetPerDegree), Ft * Deg / Kip, "kip-ft/°");
        public static ForgeTypeId KilonewtonMetersPerDegreePerMeter { get; } = U(nameof(KilonewtonMetersPerDegreePerMeter), Ft * Deg / 1e3, "kN-m/°/m");
        public static ForgeTypeId KipFeetPerDegreePerFoot { get; } = U(nameof(KipFeetPerDegreePerFoot), Deg / Kip * Ft, "kip-ft/°/ft");
        public static ForgeTypeId InverseKilonewtons { get; } = U(nameof(InverseKilonewtons), 1e3 / Ft, "1/kN");
        public static ForgeTypeId InverseKips { get; } = U(nameof(InverseKips), Kip / Ft, "1/kip");
        public static ForgeTypeId MetersPerKilonewton { get; } = U(nameof(MetersPerKilonewton), 1e3, "m/kN");
        public static ForgeTypeId FeetPerKip { get; } = U(nameof(FeetPerKip), Kip / Ft, "ft/kip");
        public static ForgeTypeId SquareMetersPerKilonewton { get; } = U(nameof(SquareMetersPerKilonewton), Ft * 1e3, "m²/kN");
        public static ForgeTypeId SquareFeetPerKip { get; } = U(nameof(SquareFeetPerKip), Kip / Ft, "ft²/kip");
        public static ForgeTypeId CubicMetersPerKilonewton { get; } = U(nameof(CubicMetersPerKilonewton), Ft2 * 1e3, "m³/kN");
        public static ForgeTypeId CubicFeetPerKip { get; } = U(nameof(CubicFeetPerKip), Kip / Ft, "ft³/kip");
        public static ForgeTypeId KilonewtonsPerCubicMeter { get; } = U(nameof(KilonewtonsPerCubicMeter), PaPerM / 1e3, "kN/m³");
        public static ForgeTypeId PoundsForcePerCubicFoot { get; } = U(nameof(PoundsForcePerCubicFoot), PaPerM * Ft3 / Lbf, "lbf/ft³");
        public static ForgeTypeId KipsPerCubicFoot { get; } = U(nameof(KipsPerCubicFoot), PaPerM * Ft3 / Kip, "kip/ft³");
        public static ForgeTypeId KipsPerCubicInch { get; } = U(nameof(KipsPerCubicInch), PaPerM * Ft3 / Kip / 1728, "kip/in³");
        // Energy and power (kg·ft²/s² and kg·ft²/s³ inside)
        public static ForgeTypeId Joules { get; } = U(nameof(Joules), Ft2, "J");
        public static ForgeTypeId KilowattHours { get; } = U(nameof(KilowattHours), Ft2 / 3.6e6, "kWh");
        public static ForgeTypeId BritishThermalUnits { get; } = U(nameof(BritishThermalUnits), Ft2 / Btu, "BTU");
        public static ForgeTypeId Calories { get; } = U(nameof(Calories), Ft2 / Cal, "cal");
        public static ForgeTypeId Kilocalories { get; } = U(nameof(Kilocalories), Ft2 / Cal / 1e3, "kcal");
        public static ForgeTypeId Therms { get; } = U(nameof(Therms), Ft2 / Btu / 1e5, "therm");
        public static ForgeTypeId Watts { get; } = U(nameof(Watts), Ft2, "W");
        public static ForgeTypeId Kilowatts { get; } = U(nameof(Kilowatts), Ft2 / 1e3, "kW");
        public static ForgeTypeId BritishThermalUnitsPerHour { get; } = U(nameof(BritishThermalUnitsPerHour), Ft2 * 3600 / Btu, "BTU/h");
        public static ForgeTypeId BritishThermalUnitsPerSecond { get; } = U(nameof(BritishThermalUnitsPerSecond), Ft2 / Btu, "BTU/s");
        public static ForgeTypeId CaloriesPerSecond { get; } = U(nameof(CaloriesPerSecond), Ft2 / Cal, "cal/s");
        public static ForgeTypeId KilocaloriesPerSecond { get; } = U(nameof(KilocaloriesPerSecond), Ft2 / Cal / 1e3, "kcal/s");
        public static ForgeTypeId Horsepower { get; } = U(nameof(Horsepower), Ft2 / 745.69987158227, "hp");
        public static ForgeTypeId WattsPerSquareMeter { get; } = U(nameof(WattsPerSquareMeter), 1, "W/m²");
        public static ForgeTypeId WattsPerSquareFoot { get; } = U(nameof(WattsPerSquareFoot), Ft2, "W/ft²");
        // Electrical, frequency, lighting
        public static ForgeTypeId Amperes { get; } = U(nameof(Amperes), 1, "A");
        public static ForgeTypeId Kiloamperes { get; } = U(nameof(Kiloamperes), 1e-3, "kA");
        public static ForgeTypeId Milliamperes { get; } = U(nameof(Milliamperes), 1e3, "mA");
        public static ForgeTypeId Volts { get; } = U(nameof(Volts), Ft2, "V");
        public static ForgeTypeId Kilovolts { get; } = U(nameof(Kilovolts), Ft2 / 1e3, "kV");
        public static ForgeTypeId Millivolts { get; } = U(nameof(Millivolts), Ft2 * 1e3, "mV");
        public static ForgeTypeId VoltAmperes { get; } = U(nameof(VoltAmperes), Ft2, "VA");
        public static ForgeTypeId KilovoltAmperes { get; } = U(nameof(KilovoltAmperes), Ft2 / 1e3, "kVA");
        public static ForgeTypeId Hertz { get; } = U(nameof(Hertz), 1, "Hz");
        public static ForgeTypeId CyclesPerSecond { get; } = U(nameof(CyclesPerSecond), 1, "cps");
        public static ForgeTypeId Candelas { get; } = U(nameof(Candelas), 1, "cd");
        public static ForgeTypeId CandelasPerSquareMeter { get; } = U(nameof(CandelasPerSquareMeter), 1 / Ft2, "cd/m²");
        public static ForgeTypeId Footlamberts { get; } = U(nameof(Footlamberts), Math.PI, "fL");
        public static ForgeTypeId Lumens { get; } = U(nameof(Lumens), 1, "lm");
        public static ForgeTypeId Lux { get; } = U(nameof(Lux), 1 / Ft2, "lx");
        public static ForgeTypeId Footcandles { get; } = U(nameof(Footcandles), 1, "fc");

        /// <summary>Registers a unit. A "symbol" that starts with a capital and has a space is its label instead.</summary>
        private static ForgeTypeId U(string name, double factor, params string[] symbols) => U(name, factor, symbols, 0);
        private static ForgeTypeId U(string name, double factor, string symbol, double offset) => U(name, factor, new[] { symbol }, offset);

        private static ForgeTypeId U(string name, double factor, string[] symbols, double offset)
        {
            string label = symbols.FirstOrDefault(s => s.Length > 3 && char.IsUpper(s[0]) && s.Contains(' '));
            var info = new UnitInfo
            {
                Id = new ForgeTypeId("autodesk.unit.unit:" + char.ToLowerInvariant(name[0]) + name.Substring(1) + "-1.0.1"),
                Name = name, Factor = factor, Offset = offset,
                Label = label ?? char.ToUpperInvariant(name[0]) + Regex.Replace(name.Substring(1), "(?<=[a-z0-9])(?=[A-Z])", " ").ToLowerInvariant(),
            };
            foreach (string s in symbols.Where(s => s != label))
            {
                // Symbol ids are built from the unit's name and an index within that unit, so the
                // first Feet symbol becomes autodesk.unit.symbol:feet.0. These differ from the ids
                // of Revit's SymbolTypeId.
                var id = new ForgeTypeId("autodesk.unit.symbol:" + info.Id.TypeId.Substring(19).Replace("-1.0.1", "") + "." + info.Symbols.Count);
                info.Symbols.Add(id);
                SymbolLabels[id] = s;
            }
            Units[info.Id] = info;
            return info.Id;
        }

        internal static UnitInfo Info(ForgeTypeId unitTypeId) =>
            unitTypeId != null && Units.TryGetValue(unitTypeId, out var u) ? u : throw new ArgumentException("Not a valid unit.", nameof(unitTypeId));

        internal static string SymbolLabel(ForgeTypeId symbolTypeId) =>
            symbolTypeId != null && SymbolLabels.TryGetValue(symbolTypeId, out var s) ? s : throw new ArgumentException("Not a valid symbol.", nameof(symbolTypeId));
    }
}
