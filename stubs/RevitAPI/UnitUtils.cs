// Stand-in for the Revit host (RevitAPI): UnitUtils converts between internal units and display
// units with the factors of UnitTypeId (slope degrees are the angle of a rise/run ratio), and
// answers spec questions and type-catalog names.
using System;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            var u = UnitTypeId.Info(unitTypeId);
            if (u.Id == UnitTypeId.SlopeDegrees)
                return Math.Atan(value) * 180 / Math.PI;
            return value * u.Factor + u.Offset;
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            var u = UnitTypeId.Info(unitTypeId);
            if (u.Id == UnitTypeId.SlopeDegrees)
                return Math.Tan(value * Math.PI / 180);
            return (value - u.Offset) / u.Factor;
        }

        public static System.Collections.Generic.IList<ForgeTypeId> GetValidUnits(ForgeTypeId specTypeId) => SpecTypeId.Info(specTypeId).Units;

        public static bool IsMeasurableSpec(ForgeTypeId specTypeId) => SpecTypeId.Info(specTypeId)?.Measurable == true;

        /// <summary>LENGTH, AREA, ...; only measurable specs have one.</summary>
        public static string GetTypeCatalogStringForSpec(ForgeTypeId specTypeId)
        {
            var s = SpecTypeId.Info(specTypeId);
            if (s == null || !s.Measurable)
                throw new ArgumentException("The spec has no type-catalog string.", nameof(specTypeId));
            return CatalogName(s.Name);
        }

        /// <summary>MILLIMETERS, SQUARE_FEET, ...; units written in two parts (feet and inches) have none.</summary>
        public static string GetTypeCatalogStringForUnit(ForgeTypeId unitTypeId)
        {
            var u = UnitTypeId.Info(unitTypeId);
            if (u.Id == UnitTypeId.FeetFractionalInches || u.Id == UnitTypeId.FractionalInches
                || u.Id == UnitTypeId.MetersCentimeters || u.Id == UnitTypeId.DegreesMinutes)
                throw new ArgumentException("The unit has no type-catalog string.", nameof(unitTypeId));
            return CatalogName(u.Name);
        }

        private static string CatalogName(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", "_").ToUpperInvariant();
    }
}
