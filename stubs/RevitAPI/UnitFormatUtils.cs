// Stand-in for the Revit host (RevitAPI): UnitFormatUtils writes a value in internal units as the
// text a document shows (its unit, rounding, symbol, digit grouping; feet-and-fractional-inch and
// fractional-inch text) and reads such text back, also with another valid unit's symbol
// ("1' - 6 1/2\"", "18\"", "1.5 m", "450 mm").
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Format converts a value from internal units to the display unit of the spec's format
    /// options, rounds it to their accuracy and adds a symbol. TryParse reads text term by term,
    /// converts each term to internal units and sums them, so feet and inches add up. Unlike Revit,
    /// which follows Units.DecimalSymbol, formatted text here always uses a period as the decimal
    /// separator.
    /// </summary>
    public static class UnitFormatUtils
    {
        private static readonly Regex Term = new Regex(
            @"\G\s*(?:(?<w>\d+)\s+(?<n>\d+)\s*/\s*(?<d>\d+)|(?<n>\d+)\s*/\s*(?<d>\d+)|(?<v>\d*\.?\d+))\s*(?<sym>[^\d\s.\-][^\d\s\-]*)?");

        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions formatValueOptions)
        {
            var fo = formatValueOptions?.GetFormatOptions();
            if (fo == null || fo.UseDefault)
                fo = units.GetFormatOptions(specTypeId);
            var unit = fo.GetUnitTypeId();
            double v = UnitUtils.ConvertFromInternalUnits(value, unit);
            if (unit == UnitTypeId.FeetFractionalInches || unit == UnitTypeId.FractionalInches)
                return Fractional(v, fo.Accuracy, unit == UnitTypeId.FeetFractionalInches, fo.RoundingMethod);
            if (unit == UnitTypeId.MetersCentimeters)
            {
                double cm = Round(Math.Abs(v) / fo.Accuracy, fo.RoundingMethod) * fo.Accuracy * 100;
                long m = (long)Math.Floor(cm / 100 + 1e-9);
                return (v < 0 && cm > 0 ? "-" : "") + m + " m " + Decimal(cm - m * 100, fo.Accuracy * 100, fo.SuppressTrailingZeros, null) + " cm";
            }
            string group = fo.UseDigitGrouping && !forEditing ? Grouping(units.DigitGroupingSymbol) : null;
            string text = Decimal(v, fo.Accuracy, fo.SuppressTrailingZeros, group, fo.RoundingMethod);
            var symbol = fo.GetSymbolTypeId();
            if (symbol.Empty() && formatValueOptions?.AppendUnitSymbol == true)
                symbol = FormatOptions.GetValidSymbols(unit).FirstOrDefault(s => !s.Empty()) ?? symbol;
            if (symbol.Empty())
                return text;
            string label = UnitTypeId.SymbolLabel(symbol);
            return text + (char.IsLetter(label[0]) ? " " : "") + label;
        }

        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value)
        {
            value = 0;
            var display = units.GetFormatOptions(specTypeId).GetUnitTypeId();
            var valid = SpecTypeId.Info(specTypeId).Units;
            string s = (stringToParse ?? string.Empty).Trim();
            int sign = 1;
            if (s.StartsWith("-")) { sign = -1; s = s.Substring(1); }
            if (s.Trim().Length == 0)
                return false;
            double total = 0;
            int pos = 0, terms = 0;
            while (pos < s.Length && s.Substring(pos).Trim().Length > 0)
            {
                if (terms > 0)
                    pos += Regex.Match(s.Substring(pos), @"^\s*-?").Length; // 1' - 6"
                var m = Term.Match(s, pos);
                if (!m.Success)
                    return false;
                double x = m.Groups["v"].Success ? double.Parse(m.Groups["v"].Value, CultureInfo.InvariantCulture)
                    : (m.Groups["w"].Success ? double.Parse(m.Groups["w"].Value) : 0) + double.Parse(m.Groups["n"].Value) / double.Parse(m.Groups["d"].Value);
                ForgeTypeId unit;
                if (m.Groups["sym"].Success)
                    unit = valid.FirstOrDefault(u => UnitTypeId.Info(u).Symbols.Any(y => string.Equals(UnitTypeId.SymbolLabel(y), m.Groups["sym"].Value, StringComparison.OrdinalIgnoreCase)));
                else if (terms == 0)
                    unit = display;
                else
                    unit = display == UnitTypeId.FeetFractionalInches ? UnitTypeId.Inches : display == UnitTypeId.MetersCentimeters ? UnitTypeId.Centimeters : null;
                if (unit == null)
                    return false;
                total += UnitUtils.ConvertToInternalUnits(x, unit);
                terms++;
                pos = m.Index + m.Length;
            }
            value = sign * total;
            return true;
        }

        private static string Decimal(double v, double accuracy, bool suppressTrailingZeros, string group, RoundingMethod rounding = RoundingMethod.Nearest)
        {
            int decimals = 0;
            while (decimals < 15 && accuracy > 0 && Math.Abs(accuracy * Math.Pow(10, decimals) - Math.Round(accuracy * Math.Pow(10, decimals))) > 1e-9)
                decimals++;
            double r = accuracy > 0 ? Round(v / accuracy, rounding) * accuracy : v;
            string s = r.ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (suppressTrailingZeros && s.Contains("."))
                s = s.TrimEnd('0').TrimEnd('.');
            if (s.StartsWith("-") && s.Trim('-', '0', '.').Length == 0)
                s = s.Substring(1);
            if (group != null)
            {
                int dot = s.Contains(".") ? s.IndexOf('.') : s.Length, start = s.StartsWith("-") ? 1 : 0;
                for (int i = dot - 3; i > start; i -= 3)
                    s = s.Insert(i, group);
            }
            return s;
        }

        /// <summary>Feet and inches ("1' - 6 1/2\"") or inches ("6 1/2\""), rounded to accuracy, fractions reduced.</summary>
        private static string Fractional(double v, double accuracy, bool feet, RoundingMethod rounding)
        {
            double step = feet ? accuracy * 12 : accuracy;
            long den = step > 0 && step < 1 ? (long)Math.Round(1 / step) : 1;
            long ticks = (long)Round(Math.Abs(v) * (feet ? 12 : 1) * den, rounding);
            string sign = v < 0 && ticks != 0 ? "-" : "";
            long inches = ticks / den, num = ticks % den, g = Gcd(num, den);
            string frac = num == 0 ? "" : num / g + "/" + den / g;
            if (!feet)
                return sign + (inches == 0 && num != 0 ? frac : inches + (num == 0 ? "" : " " + frac)) + "\"";
            return sign + inches / 12 + "' - " + inches % 12 + (num == 0 ? "" : " " + frac) + "\"";
        }

        /// <summary>Whole steps: nearest (halves away from zero), up or down, forgiving float noise.</summary>
        private static double Round(double steps, RoundingMethod rounding) =>
            rounding == RoundingMethod.Up ? Math.Ceiling(steps - 1e-9) : rounding == RoundingMethod.Down ? Math.Floor(steps + 1e-9)
            : Math.Round(steps, MidpointRounding.AwayFromZero);

        private static long Gcd(long a, long b) => b == 0 ? a : Gcd(b, a % b);

        private static string Grouping(DigitGroupingSymbol symbol) =>
            symbol == DigitGroupingSymbol.Dot ? "." : symbol == DigitGroupingSymbol.Comma ? "," : symbol == DigitGroupingSymbol.Space ? " "
            : symbol == DigitGroupingSymbol.Apostrophe ? "'" : "`";
    }
}
