using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities.Extensions;
using System.Text.RegularExpressions;

namespace BelveTra.Revit.UnitUtilities
{
    /// <summary>
    /// Wrapper around conversions used inside the Revit ApI to apply unit conversions for various input 
    /// and display situations 
    /// Not all unit conversion types are supported here.  Having copied over a larger subset of UnitTyes conversions
    /// primarily used by myself in my own tools these functions should be of sufficient flexability for the majority of use cases.
    /// If some conversion unit type needed does not exist it may be quickly added to ImperialDutRatio.
    /// 
    /// For usage examples see the convenience versions of the variouse coversion extensions methods.
    /// </summary>
    public static class MyUnit
    {
        public static bool IsFamilyTypeForgeId(this ForgeTypeId id)
        {
            try
            {
                // The prefix check ignores case through ToLower. Null or empty ids return false
                // before TypeId is read.
                if (IsValidForgeId(id) && id.TypeId.ToLower().StartsWith("autodesk.revit.category.family"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                
            }
            return false;
        }
        public static ForgeTypeId GetDisplayUnitTypeId(this Parameter p)
        {
            try
            {
                // Null is returned for a null parameter, for None or ElementId storage, and
                // whenever the unit lookup throws.
                if (p != null && p.StorageType != StorageType.None && p.StorageType != StorageType.ElementId)
                {
                    return p.GetUnitTypeId();
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        public static bool IsValidForgeId(this ForgeTypeId id)
        {
            // A null id and an empty id both count as invalid.
            if (id == null || id.Empty())
                return false;
            return true;
        }

        public static bool IsValidUnitType(ForgeTypeId ut)
        {
            try
            {
                if (IsValidForgeId(ut))
                {
                    // Only measurable specs pass. An exception from the check reads as false.
                    return UnitUtils.IsMeasurableSpec(ut);
                }
            }
            catch
            {
                
            }
            return false;
        }

        public static bool HasDisplayUnitType(ForgeTypeId id)
        {
            try
            {
                if (IsValidForgeId(id))
                {
                    // Any valid id not in this list is treated as having a display unit, including
                    // specs not named here.
                    if (id != SpecTypeId.Boolean.YesNo
                        && id != SpecTypeId.String.Url
                        && id != SpecTypeId.String.Text
                        && id != SpecTypeId.String.MultilineText
                        && id != SpecTypeId.Reference.Image
                        && id != SpecTypeId.Reference.LoadClassification
                        && id != SpecTypeId.Reference.Material
                        && id != SpecTypeId.Int.Integer
                        && id != SpecTypeId.Int.NumberOfPoles
                        && id != SpecTypeId.Number)
                        return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public static bool HasDisplayUnitType(Parameter parameter)
        {
            try
            {
                // A null parameter or definition throws inside the try and returns false.
                return HasDisplayUnitType(parameter.Definition.GetDataType());
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Some functions expect an internal Revit API length (in feet) to always be the default unit.  This function makes use of those makes default conversions easier.
        /// </summary>
        /// <param name="doc">Revit API Document</param>
        /// <param name="mm">Unit in millimeters, converted to API feet</param>
        /// <param name="inch">Same function will return the same value passed as decimal inches, if the active document is imperial in nature.</param>
        /// <returns></returns>
        public static double DefaultLengthToApiByDocumentUnits(Document doc, double mm, double inch)
        {
            try
            {
                // Only METRIC uses the millimeter argument; every other display system uses the
                // inch argument. 304.8 mm gives 1 ft, and 6 inches gives 0.5 ft. A null doc throws
                // and returns 0.
                if (doc.DisplayUnitSystem == DisplayUnit.METRIC)
                    return MillimetersToFeet(mm);
                return inch / 12d;// to feet            
            }
            catch
            {
                
            }
            return 0;
        }
        public static double FloorValueIfMillimeters(Document doc, double val)
        {
            // Flooring applies only when the document length unit is exactly millimeters. 12.9
            // gives 12, and negatives move down, so -0.5 gives -1.
            if (doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId() == UnitTypeId.Millimeters)
                return System.Math.Floor(val);
            return val;
        }

        public static double MillimetersToFeet(this double mm)
        {
            // 304.8 mm per foot, so 609.6 gives 2.
            return mm / 304.8;
        }


        /// <summary>
        /// Given two arbitrary input Types convert any conversion between the two.
        /// </summary>
        /// <param name="value">Arbitrary number</param>
        /// <param name="from">Originating Units</param>
        /// <param name="to">Target Output Units</param>
        /// <returns></returns>
        public static double CovertBetweenValues(double value, ForgeTypeId from, ForgeTypeId to)
        {
            // Both legs go through the ratio table, so an unlisted unit on either side counts as
            // ratio 1. For example, 1000 mm becomes 3.28084 ft and then 1.0 m.
            double api = CovertToAPI(value, from);
            return CovertFromAPI(to, api);
        }
        /// <summary>
        /// Returns how many of the given unit make one internal unit. CovertFromAPI multiplies by
        /// it and CovertToAPI divides by it. Millimeters gives 304.8, so 2 ft becomes 609.6 mm and
        /// back. Checks run top to bottom and the first match wins.
        /// </summary>
        private static double ImperialDutRatio(ForgeTypeId dut)
        {
            if (dut == UnitTypeId.Acres)
                return 0.0000229568411386593;
            if (dut == UnitTypeId.Amperes)
                return 1;
            if (dut == UnitTypeId.Atmospheres)
                return 0.0000323793722675857;
            if (dut == UnitTypeId.Bars)
                return 0.0000328083989501312;
            if (dut == UnitTypeId.BritishThermalUnits)
                return 0.0000880550918411529;
            if (dut == UnitTypeId.BritishThermalUnitsPerHour)
                return 0.316998330628151;
            if (dut == UnitTypeId.BritishThermalUnitsPerSecond)
                return 0.0000880550918411529;
            if (dut == UnitTypeId.Calories)
                return 0.0221895098882201;
            if (dut == UnitTypeId.CaloriesPerSecond)
                return 0.0221895098882201;
            if (dut == UnitTypeId.Candelas)
                return 1;
            if (dut == UnitTypeId.CandelasPerSquareMeter)
                return 10.7639104167097;
            if (dut == UnitTypeId.Candelas)
                return 1;
            // Celsius and Kelvin scale by 1 because they differ from the internal unit only by an
            // offset, which the callers apply.
            if (dut == UnitTypeId.Celsius)
                return 1;
            if (dut == UnitTypeId.Centimeters)
                return 30.48;
            if (dut == UnitTypeId.CentimetersPerMinute)
                return 1828.8;
            if (dut == UnitTypeId.Centipoises)
                return 3280.83989501312;
            if (dut == UnitTypeId.CubicCentimeters)
                return 28316.846592;
            if (dut == UnitTypeId.CubicFeet)
                return 1;
            if (dut == UnitTypeId.CubicFeetPerKip)
                return 14593.9029372064;
            if (dut == UnitTypeId.CubicFeetPerMinute)
                return 60;
            if (dut == UnitTypeId.CubicInches)
                return 1728;
            if (dut == UnitTypeId.CubicMeters)
                return 0.028316846592;
            if (dut == UnitTypeId.CubicMetersPerHour)
                return 101.9406477312;
            if (dut == UnitTypeId.CubicMetersPerKilonewton)
                return 92.90304;
            if (dut == UnitTypeId.CubicMetersPerSecond)
                return 0.028316846592;
            if (dut == UnitTypeId.CubicMillimeters)
                return 28316846.592;
            if (dut == UnitTypeId.CubicYards)
                return 0.037037037037037;
            if (dut == UnitTypeId.CyclesPerSecond)
                return 1;
            if (dut == UnitTypeId.Degrees)
                return 57.2957795130823;
            if (dut == UnitTypeId.Feet)
                return 1;
            if (dut == UnitTypeId.Inches)
                return 12;
            if (dut == UnitTypeId.DegreesMinutes)
                return 57.2957795130823;
            if (dut == UnitTypeId.Fahrenheit)
                return 1.8;
            if (dut == UnitTypeId.FeetFractionalInches)
                return 1;
            if (dut == UnitTypeId.FeetOfWater39_2DegreesFahrenheit)
                return 0.00109764531546318;
            if (dut == UnitTypeId.FeetOfWater39_2DegreesFahrenheitPer100Feet)
                return 0.109761336731934;
            if (dut == UnitTypeId.FeetPerKip)
                return 14593.9029372064;
            if (dut == UnitTypeId.FeetPerMinute)
                return 60;
            if (dut == UnitTypeId.FeetPerSecond)
                return 1;
            if (dut == UnitTypeId.Fixed)
                return 1;
            if (dut == UnitTypeId.Footcandles)
                return 1.0000000387136;
            if (dut == UnitTypeId.Footlamberts)
                return 3.1415927449471;
            if (dut == UnitTypeId.FractionalInches)
                return 12;
            if (dut == UnitTypeId.UsGallons)
                return 7.48051905367236;
            if (dut == UnitTypeId.UsGallonsPerHour)
                return 26929.8685932205;
            if (dut == UnitTypeId.UsGallonsPerMinute)
                return 448.831143220342;
            if (dut == UnitTypeId.General)
                return 1;
            if (dut == UnitTypeId.Hectares)
                return 0.000009290304;
            if (dut == UnitTypeId.Hertz)
                return 1;
            if (dut == UnitTypeId.Horsepower)
                return 0.00012458502883053;
            if (dut == UnitTypeId.InchesOfMercury32DegreesFahrenheit)
                return 0.000968831370233344;
            if (dut == UnitTypeId.InchesOfWater60DegreesFahrenheit)
                return 0.0131845358262865;
            if (dut == UnitTypeId.InchesOfWater60DegreesFahrenheitPer100Feet)
                return 1.31845358262865;
            if (dut == UnitTypeId.InverseDegreesCelsius)
                return 1;
            if (dut == UnitTypeId.InverseDegreesFahrenheit)
                return 0.555555555555556;
            if (dut == UnitTypeId.InverseKilonewtons)
                return 3280.83989501312;
            if (dut == UnitTypeId.InverseKips)
                return 14593.9029372064;
            if (dut == UnitTypeId.Joules)
                return 0.09290304;
            if (dut == UnitTypeId.Kelvin)
                return 1;
            if (dut == UnitTypeId.Kiloamperes)
                return 0.001;
            if (dut == UnitTypeId.Kilocalories)
                return 0.0000221895098882201;
            if (dut == UnitTypeId.KilocaloriesPerSecond)
                return 0.0000221895098882201;
            if (dut == UnitTypeId.KilogramsForce)
                return 0.0310810655372411;
            if (dut == UnitTypeId.KilogramsForcePerMeter)
                return 0.101971999794098;
            if (dut == UnitTypeId.KilogramsForcePerSquareMeter)
                return 0.334553805098747;
            if (dut == UnitTypeId.KilogramsPerCubicMeter)
                return 35.3146667214886;
            if (dut == UnitTypeId.KilogramForceMeters)
                return 0.00947350877575109;
            if (dut == UnitTypeId.KilogramForceMetersPerMeter)
                return 0.0310810655372411;
            if (dut == UnitTypeId.Kilonewtons)
                return 0.0003048;
            if (dut == UnitTypeId.KilonewtonsPerCubicMeter)
                return 0.0107639104167097;
            if (dut == UnitTypeId.KilonewtonsPerMeter)
                return 0.001;
            if (dut == UnitTypeId.KilonewtonsPerSquareMeter)
                return 0.00328083989501312;
            if (dut == UnitTypeId.KilonewtonMeters)
                return 0.00009290304;
            if (dut == UnitTypeId.KilonewtonMetersPerDegree)
                return 0.00009290304;
            if (dut == UnitTypeId.KilonewtonMetersPerDegreePerMeter)
                return 0.0003048;
            if (dut == UnitTypeId.KilonewtonMetersPerMeter)
                return 0.0003048;
            if (dut == UnitTypeId.Kilopascals)
                return 0.00328083989501312;
            if (dut == UnitTypeId.Kilovolts)
                return 0.00009290304;
            if (dut == UnitTypeId.KilovoltAmperes)
                return 0.00009290304;
            if (dut == UnitTypeId.Kilowatts)
                return 0.00009290304;
            if (dut == UnitTypeId.KilowattHours)
                return 2.58064e-8;
            if (dut == UnitTypeId.Kips)
                return 0.0000685217658567918;
            if (dut == UnitTypeId.KipsPerCubicFoot)
                return 0.0000685217658567918;
            if (dut == UnitTypeId.KipsPerCubicInch)
                return 3.96537996856434e-8;
            if (dut == UnitTypeId.KipsPerFoot)
                return 0.0000685217658567918;
            if (dut == UnitTypeId.KipsPerInch)
                return 0.00000571014715473265;
            if (dut == UnitTypeId.KipsPerSquareFoot)
                return 0.0000685217658567918;
            if (dut == UnitTypeId.KipsPerSquareInch)
                return 4.75845596227721e-7;
            if (dut == UnitTypeId.KipFeet)
                return 0.0000685217658567918;
            if (dut == UnitTypeId.KipFeetPerDegree)
                return 0.0000208854342331501;
            if (dut == UnitTypeId.KipFeetPerDegreePerFoot)
                return 0.0000208854342331501;
            if (dut == UnitTypeId.KipFeetPerFoot)
                return 0.0000685217658567918;
            if (dut == UnitTypeId.Liters)
                return 28.316846592;
            if (dut == UnitTypeId.LitersPerSecond)
                return 28.316846592;
            if (dut == UnitTypeId.Lumens)
                return 1;
            if (dut == UnitTypeId.Lux)
                return 10.7639104167097;
            if (dut == UnitTypeId.Meganewtons)
                return 3.048e-7;
            if (dut == UnitTypeId.MeganewtonsPerMeter)
                return 0.000001;
            if (dut == UnitTypeId.MeganewtonsPerSquareMeter)
                return 0.00000328083989501312;
            if (dut == UnitTypeId.MeganewtonMeters)
                return 0.00000009290304;
            if (dut == UnitTypeId.MeganewtonMetersPerMeter)
                return 3.048e-7;
            if (dut == UnitTypeId.Megapascals)
                return 0.00000328083989501312;
            if (dut == UnitTypeId.Meters)
                return 0.3048;
            if (dut == UnitTypeId.MetersCentimeters)
                return 0.3048;
            if (dut == UnitTypeId.MetersPerKilonewton)
                return 1000;
            if (dut == UnitTypeId.MetersPerSecond)
                return 0.3048;
            if (dut == UnitTypeId.Milliamperes)
                return 1000;
            if (dut == UnitTypeId.Millimeters)
                return 304.8;
            if (dut == UnitTypeId.MillimetersOfMercury)
                return 0.0246083170946002;
            if (dut == UnitTypeId.Millivolts)
                return 92.90304;
            if (dut == UnitTypeId.Newtons)
                return 0.3048;
            if (dut == UnitTypeId.NewtonsPerMeter)
                return 1;
            if (dut == UnitTypeId.NewtonsPerSquareMeter)
                return 3.28083989501312;
            if (dut == UnitTypeId.NewtonMeters)
                return 0.09290304;
            if (dut == UnitTypeId.NewtonMetersPerMeter)
                return 0.3048;
            if (dut == UnitTypeId.Pascals)
                return 3.28083989501312;
            if (dut == UnitTypeId.PascalsPerMeter)
                return 10.7639104167097;
            if (dut == UnitTypeId.PascalSeconds)
                return 3.28083989501312;
            if (dut == UnitTypeId.Percentage)
                return 100;
            if (dut == UnitTypeId.PoundsForce)
                return 0.0685217658567918;
            if (dut == UnitTypeId.PoundsForcePerCubicFoot)
                return 0.0685217658567918;
            if (dut == UnitTypeId.PoundsForcePerFoot)
                return 0.0685217658567918;
            if (dut == UnitTypeId.PoundsForcePerSquareFoot)
                return 0.0685217658567917;
            if (dut == UnitTypeId.PoundsForcePerSquareInch)
                return 0.000475845616460903;
            if (dut == UnitTypeId.PoundsMassPerCubicFoot)
                return 2.20462262184878;
            if (dut == UnitTypeId.PoundsMassPerCubicInch)
                return 0.00127582327653286;
            if (dut == UnitTypeId.PoundsMassPerFootHour)
                return 7936.64143865559;
            if (dut == UnitTypeId.PoundsMassPerFootSecond)
                return 2.20462262184878;
            if (dut == UnitTypeId.PoundForceFeet)
                return 0.0685217658567918;
            if (dut == UnitTypeId.PoundForceFeetPerFoot)
                return 0.0685217658567918;
            if (dut == UnitTypeId.Rankine)
                return 1.8;
            if (dut == UnitTypeId.SquareCentimeters)
                return 929.0304;
            if (dut == UnitTypeId.SquareFeet)
                return 1;
            if (dut == UnitTypeId.SquareFeetPerKip)
                return 14593.9029372064;
            if (dut == UnitTypeId.SquareInches)
                return 144;
            if (dut == UnitTypeId.SquareMeters)
                return 0.09290304;
            if (dut == UnitTypeId.SquareMetersPerKilonewton)
                return 304.8;
            if (dut == UnitTypeId.SquareMillimeters)
                return 92903.04;
            if (dut == UnitTypeId.Therms)
                return 8.80547457016663e-10;
            if (dut == UnitTypeId.TonnesForce)
                return 0.0000310810655372411;
            if (dut == UnitTypeId.TonnesForcePerMeter)
                return 0.000101971999794098;
            if (dut == UnitTypeId.TonnesForcePerSquareMeter)
                return 0.000334553805098747;
            if (dut == UnitTypeId.TonneForceMeters)
                return 0.00000947350877575109;
            if (dut == UnitTypeId.TonneForceMetersPerMeter)
                return 0.0000310810655372411;
            if (dut == UnitTypeId.Volts)
                return 0.09290304;
            if (dut == UnitTypeId.VoltAmperes)
                return 0.09290304;
            if (dut == UnitTypeId.Watts)
                return 0.09290304;
            if (dut == UnitTypeId.WattsPerSquareFoot)
                return 0.09290304;
            if (dut == UnitTypeId.WattsPerSquareMeter)
                return 1;
            if (dut == UnitTypeId.LitersPerSecondSquareMeter)
                return 304.8;
            if (dut == UnitTypeId.CubicFeetPerMinuteSquareFoot)
                return 59.9999999999886;
            // Any unit not listed above falls back to 1, so its values pass through unconverted
            // and no error is raised.
            return 1;
        }
        public static int GetDisplayUnitRounding(ForgeTypeId ut, Document document)
        {
            // 2 is also what is returned for an empty or null id, a null document, or any
            // exception, because the whole body sits inside the try.
            int numDecimals = 2;
            try
            {
                if (!ut.Empty())
                {
                    Units u = document.GetUnits();
                    FormatOptions fo = u?.GetFormatOptions(ut);
                    if (fo != null)
                    {
                        // Fractional units skip this parsing and keep the default of 2. Their
                        // precision is a fraction step, not a decimal count.
                        if (!IsFractional(fo.GetUnitTypeId()))
                        {
                            // Decimal places are read from the text of Accuracy. 0.01 prints as
                            // "0.01" and gives 2; 0.5 gives 1; 1 or 10 give 0; 1E-05 has no
                            // separator, so its exponent gives 5. Splitting on both '.' and ','
                            // lets a comma decimal separator in the current culture ("0,01") count
                            // the same.
                            String accStr = fo.Accuracy.ToString();

                            string[] parts = accStr.Split('.', ',');

                            if (parts.Length == 2)
                                numDecimals = parts[1].Length;
                            else if (parts.Length == 1)
                            {
                                string[] parts2 = parts[0].Split('E', 'e');
                                if (parts2.Length == 2)
                                {
                                    try
                                    {
                                        int pow = Int32.Parse(parts2[1]);
                                        if (pow < 0)
                                        {
                                            numDecimals = pow * -1;
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                                else
                                    numDecimals = 0;
                            }
                            // Math.Round accepts at most 15 fractional digits and throws above
                            // that, so the count is capped here.
                            if (numDecimals > 15)
                                numDecimals = 15;
                        }
                    }
                }
            }
            catch
            {

            }
            return numDecimals;
        }
        
        static double RoundOff(double d, int untill)
        {
            // Adds 0.000001 before rounding so a value a hair under a step, or exactly on a half,
            // moves up. 11.9999995 gives 12, and 2.5 gives 3 where Math.Round's default banker's
            // rounding alone would give 2. The result is a whole multiple of untill, cut to int
            // and returned as a double. Every caller here passes 1.
            int val = (int)System.Math.Round((d + 0.000001) / untill) * untill;
            return Convert.ToDouble(val);
        }

        /// <summary>
        /// Only one leading '-' is removed. val is edited through ref, so the caller continues with
        /// the unsigned text, and the returned sign is 1 or -1.
        /// </summary>
        private static int GetSignEditString(ref string val)
        {
            int sign = 1;
            if (val.StartsWith("-"))
            {
                sign = -1;
                val = val.Substring(1);
            }
            return sign;
        }

        /// <summary>
        /// Each Replace is repeated until nothing changes, because one pass can leave a new pair.
        /// Three spaces become two after one pass and one after the next. Spaces are collapsed
        /// first so the later steps only need to remove a single space around '/', '-' and '"'. "1'
        /// - 1 / 2 \"" ends as "1'-1/2\"".
        /// </summary>
        private static string PrepareStringForConversion(string val)
        {
            val = val.Trim();
            while (val.Contains("  "))
                val = val.Replace("  ", " ");
            while (val.Contains("/ "))
                val = val.Replace("/ ", "/");
            while (val.Contains(" /"))
                val = val.Replace(" /", "/");
            // Repeated dashes collapse to one, so "1'--1\"" is read as "1'-1\"". A leading "- 5"
            // also becomes "-5", so the sign check can see it.
            while (val.Contains("--"))
                val = val.Replace("--", "-");
            while (val.Contains(" -"))
                val = val.Replace(" -", "-");
            while (val.Contains("- "))
                val = val.Replace("- ", "-");
            while (val.Contains("\" "))
                val = val.Replace("\" ", "\"");
            while (val.Contains(" \""))
                val = val.Replace(" \"", "\"");
            return val;
        }
        /// <summary>
        /// fractionable strings parmaeter check routine.
        /// 
        /// </summary>
        /// <param name="exp">fractionable input string</param>
        /// <returns>valid or not</returns>
        public static bool CheckStringForFractions(string exp)
        {
            try
            {
                exp = PrepareStringForConversion(exp);
                // The sign is stripped before matching so the patterns never see it. "-1'" is
                // checked as "1'", and the sign itself plays no part in the result.
                int sign = GetSignEditString(ref exp);
                bool isValid = false;
                Regex r = null;
                // The patterns are tried in order until one matches. Each one is anchored with ^
                // and $, so the whole cleaned string must fit a single pattern.
                if (!isValid)
                {
                    r = new Regex(@"(?:^(?:\d+)*(?:\'))$");// 1',' 12 '   captures entire imperial foot string
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:^(?:\d+)*(?:\x22))$");// 1",  12 " captures entire imperial inches string
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:(?:^\d+)+(\/))+(?:(?:\d+)*(?:\x22))$)");//  1/2", 12/11 ", 
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:^\d+)+(\')+(\-)+(?:\d+)*(?:\x22)$)");// 1'-1", 1'-12 "
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:^\d+)+(\')+(\-)+(?:(?:\d+)+(\/)+(?:\d+))*(?:\x22)$)");//  1'-1/2", 1'-12/32 "
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:^\d+)+(\')+(\-)+(?:\d+)+(\s))+(?:(?:\d+)*(?:\x22)$)");//  1'-1 1", 1'-12 12 "
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:^\d+)+(\')+(\-)+(?:\d+)+(\s))+(?:(?:\d+)+(\/)+(?:\d+)*(?:\x22)$)");//  1'-1 1/2", 1'-2 12/31 "
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:^\d+)+(\s))+(?:(?:\d+)+(\/)+(?:\d+)*(?:\x22)$)");//  1 1/2", 12 12/31 "
                    isValid = r.IsMatch(exp);
                }
                if (!isValid)
                {
                    r = new Regex(@"(?:(?:^\d+)+(\s))+(?:(?:\d+)*(?:\x22)$)");//  1 1", 12 12 "
                    isValid = r.IsMatch(exp);
                }
                return isValid;
            }
            catch
            {
                // A null input throws at Trim and ends up here, reported as not valid.
                return false;
            }
        }

        /// <summary>
        /// Useful when geometric library functions require it (Normally Autodesk.Revit.DB.XYZ) method knot functions.
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double DegreesToRadians(this double degrees)
        {
            // 180 degrees gives π.
            return degrees / 180 * System.Math.PI;
        }


        /// <summary>
        /// Useful when geometric library functions (Normally Autodesk.Revit.DB.XYZ methods, give Radians, but user expects degrees.
        /// </summary>
        /// <param name="radians"></param>
        /// <returns></returns>
        public static double RadiansToDegrees(double radians)
        {
            // π gives 180 degrees.
            return radians * 180 / System.Math.PI;
        }


        /// <summary>
        /// Get the unit type that applies in the DocumentType id.
        /// </summary>
        /// <param name="doc">Revit API Document</param>
        /// <param name="ut">ProjectTyp Id to query from document</param>
        /// <returns></returns>
        public static ForgeTypeId GetDisplayUnitType(Document doc, ForgeTypeId ut)
        {
            try
            {
                // Any failure, including a null document or a spec without format options, returns
                // Feet. Callers cannot tell this fallback from a real Feet setting.
                return doc.GetUnits().GetFormatOptions(ut).GetUnitTypeId();
            }
            catch
            {

            }
            return UnitTypeId.Feet;
        }


        
        public static string GetLenghtUnitsSymbol(this ForgeTypeId dut)
        {
            try
            {
                // Only metric length units return a symbol. Every other unit, and any failure,
                // returns an empty string. The first non-empty symbol in the order GetValidSymbols
                // gives is used.
                if (dut == UnitTypeId.Millimeters || dut == UnitTypeId.Meters || dut == UnitTypeId.Centimeters)
                {
                    IList<ForgeTypeId> validForgeTypeIdForSymbols = FormatOptions.GetValidSymbols(dut);
                    foreach (ForgeTypeId f in validForgeTypeIdForSymbols)
                    {
                        if (!f.Empty())
                        {
                            return LabelUtils.GetLabelForSymbol(f);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return "";
        }

        /// <summary>
        /// Metric Imperial unit stripping
        /// </summary>
        /// <returns>document display precisions used for rounding values.</returns>
        public static ForgeTypeId GetLengthDisplayUnitTypeMillimetersOrDecmalInches(Document doc)
        {
            try
            {
                DisplayUnit du = doc.DisplayUnitSystem;
                // IMPERIAL maps to decimal inches. METRIC, any other value, and a failure to read
                // the document all map to millimeters.
                switch (du)
                {
                    case DisplayUnit.IMPERIAL:
                        return UnitTypeId.Inches;
                    default:
                        break;
                }
            }
            catch
            {
                
            }
            return UnitTypeId.Millimeters;//default to metric for units we've not handled or where abnormal error occurs 
        }


        /// <summary>
        /// Converts a given number from the Revit native internal units (Feet and Radians) to a specified display unit type
        /// </summary>
        /// <param name="value">Original Number from which to derive a specified display unit type</param>
        /// <param name="dut">Display Unit Type to convert to.</param>
        /// <returns></returns>
        public static double ConvertFromInternalUnits(double value, Autodesk.Revit.DB.ForgeTypeId dut)
        {
            // Thin pass-through to UnitUtils.
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(value, dut);
        }


        /// <summary>
        /// Converts a given value in the revit internal api units into the projects current length unit format
        /// </summary>
        /// <param name="value">Some length in Revit API internal units</param>
        /// <param name="doc">Document from which to inference the defined unit by the project</param>
        /// <returns></returns>
        public static double ConvertFromInternalUnitsLength(double value, Document doc)
        {
            // Uses UnitUtils, not the ratio table.
            return UnitUtils.ConvertFromInternalUnits(value, doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
        }
        /// <summary>
        /// Converts a given value in the revit internal api units for area into the projects current area unit format
        /// </summary>
        /// <param name="value">Some area in Revit API internal units</param>
        /// <param name="doc">Document from which to inference the defined unit by the project</param>
        /// <returns></returns>
        public static double ConvertFromInternalUnitsArea(double value, Document doc)
        {
            // Uses UnitUtils, not the ratio table.
            return UnitUtils.ConvertFromInternalUnits(value, doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId());
        }

        /// <summary>
        /// Converts a given value in the revit internal api units into the provided parameters current unit format
        /// </summary>
        /// <param name="value">Some value in Revit API internal units</param>
        /// <param name="p">The parameter in guestion.</param>
        /// <returns></returns>
        public static double ConvertFromInternalUnitsParameter(double value, Parameter p)
        {
            // Uses the parameter's own unit.
            return UnitUtils.ConvertFromInternalUnits(value, p.GetUnitTypeId());
        }
        /// <summary>
        /// Converts a Revit API internal length (feet) to millimeters.
        /// </summary>
        /// <param name="value">Input value in Revit API internal units</param>
        /// <returns>Value in millimeters</returns>
        public static double ConvertFromInternalUnitsToMillimeters(this double value)
        {
            // 1 ft gives 304.8 mm.
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.Millimeters);
        }


      
        /// <summary>
        /// Se Document.ConvertFromInternalUnitsToMillimeters for a sample of what this does.  However output unit is square millimeters
        /// </summary>
        /// <param name="value">Revit API Area based input</param>
        /// <returns>Value in square millimeters</returns>
        public static double ConvertFromInternalUnitsToSQUAREMILLIMETERS(double value)
        {
            // Square millimeters.
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.SquareMillimeters);
        }
        /// <summary>
        /// Se Document.ConvertFromInternalUnitsToMillimeters for a sample of what this does.  However output unit is cubic millimeters
        /// </summary>
        /// <param name="value">Revit API Volume based input</param>
        /// <returns>Value in cubic millimeters</returns>
        public static double ConvertFromInternalUnitsToCUBICMILLIMETERS(double value)
        {
            // Cubic millimeters.
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.CubicMillimeters);
        }

        /// <summary>
        /// Converts a Revit API internal length (feet) to decimal inches.
        /// </summary>
        /// <param name="value">Revit API internal length input.</param>
        /// <returns>Value in U.S. imperial inches (decimal).</returns>
        public static double ConvertFromInternalUnitsToDecimalInches(this double value)
        {
            // 1 ft gives 12 inches.
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.Inches); ;
        }
       

        /// <summary>
        /// Covert from Revit API units to some arbitrary output unit type.
        /// </summary>
        /// <param name="to">Displays units to which to convert</param>
        /// <param name="value">Revit API unit based number.</param>
        /// <returns></returns>
        public static double CovertFromAPI(ForgeTypeId to, double value)
        {
            if(to == UnitTypeId.Fahrenheit)
            {
                // Internal temperatures are in kelvin. Multiplying by 1.8 gives Rankine, and
                // subtracting 459.67 gives Fahrenheit: 273.15 K gives 491.67 and then 32 °F. This
                // check and the Celsius one must come before the generic ratio line, which only
                // scales and cannot apply the offset.
                return value * ImperialDutRatio(to) - 459.67;
            }
            if (to == UnitTypeId.Celsius)
            {
                // Kelvin to Celsius is a pure offset: 273.15 gives 0.
                return value - 273.15;
            }
            if(to == UnitTypeId.SlopeDegrees)
            {
                // The internal slope is taken as a tangent, rise over run. Atan gives radians,
                // which are then scaled to degrees: 1.0 gives π/4 and then 45.
                double val = System.Math.Atan(value);
                return CovertFromAPI(UnitTypeId.Degrees, val);
            }
            return value * ImperialDutRatio(to);
        }

        /// <summary>
        /// Covert from Revit API units to the document's display unit for the given spec.
        /// </summary>
        /// <param name="oDocument">Current document</param>
        /// <param name="ut">DisplayUnitType from Revit API</param>
        /// <param name="value">Revit API unit based number.</param>
        /// <returns></returns>
        public static double CovertFromAPI(Document oDocument, ForgeTypeId ut, double value)
        {
            // The target unit is the document's unit for the spec. The arithmetic then goes
            // through the ratio table, not UnitUtils.
            ForgeTypeId to = oDocument.GetUnits().GetFormatOptions(ut).GetUnitTypeId();
            return CovertFromAPI(to, value);
        }

        /// <summary>
        /// Covert  a value adjusting for decimal locations in output.  
        /// </summary>
        /// <param name="oDocument">Current document</param>
        /// <param name="ut">DisplayUnitType from Revit API</param>
        /// <param name="value">Revit API unit based number.</param>
        /// <param name="decimals">Decimal locations to output</param>
        /// <returns></returns>
        public static double CovertFromAPI(Document oDocument, ForgeTypeId ut, double value, int decimals)
        {
            var val = CovertFromAPI(oDocument, ut, value);
            // Math.Round's default midpoint rule rounds halves to even, so 2.5 with 0 decimals
            // gives 2.
            return System.Math.Round(val, decimals);
        }

        /// <summary>
        /// Converts ose of most useful functions, return the current display unit adjusted mm of any Revit API Number (not strictly useful for numbers not in reference to Revit API INTERNAL Units (in feet and radians)
        /// </summary>
        /// <param name="number">Revit API Length number</param>
        /// <param name="document">The target Document</param>
        /// <param name="useDisplayUnitsForConversion">Optionally use revits current functions for getting the unit display types if not already specified in wrapper functions.</param>
        /// <returns>Numerical conversion to Millimeters with rounding adjusted for any extended decimal locations</returns>
        public static double ConvertToMillimetersFromApiWithRounding(double number, Document document, bool useDisplayUnitsForConversion = true, bool roundOf = true)
        {
            // Fixed millimeter target, length precision.
            return ConvertFromApiWithRounding(number, UnitTypeId.Millimeters, SpecTypeId.Length, document, useDisplayUnitsForConversion, roundOf); ;
        }

        /// <summary>
        /// Converts a Revit API Angle to desired unit of choice
        /// </summary>
        /// <param name="number">Revit API Angle number</param>
        /// <param name="document">The target Document</param>
        /// <param name="useDisplayUnitsForConversion">Optionally use revits current functions for getting the unit display types if not already specified in wrapper functions.</param>
        /// <returns>Numerical conversion to specified with rounding adjusted for any extended decimal locations</returns>
        public static double ConvertToDecimalDegreesFromApiWithRounding(double number, Document document, bool useDisplayUnitsForConversion = true, bool roundOf = true)
        {
            // Fixed degree target, angle precision.
            return ConvertFromApiWithRounding(number, UnitTypeId.Degrees, SpecTypeId.Angle, document, useDisplayUnitsForConversion, roundOf);
        }
        

        /// <summary>
        /// Converts a Revit API size unit to the specified size string format defined vai the document API dynamically as Revit API does not include duct size class anymore.
        /// </summary>
        /// <param name="number">Number from revit API</param>
        /// <param name="document">Revit API Document</param>
        /// <param name="useDisplayUnitsForConversion">Optionally use revits current functions for getting the unit display types if not already specified in wrapper functions.</param>
        /// <returns></returns>
        public static double ConvertToHVACDuctSizeFromApiWithRounding(double number, Document document, bool useDisplayUnitsForConversion = false, bool roundOf = true)
        {
            // The duct size unit is read from the document's settings on every call.
            return ConvertFromApiWithRounding(number, document.GetUnits().GetFormatOptions(SpecTypeId.DuctSize).GetUnitTypeId(), SpecTypeId.DuctSize, document, useDisplayUnitsForConversion, roundOf); ;
        }
        /// <summary>
        /// Converts a Revit API Length units to either millimeters (if doc is in metric mode) or decimal inches (if the doc is in imperial mode)
        /// </summary>
        /// <param name="number">Revit API length number</param>
        /// <param name="document">The target Document</param>
        /// <param name="useDisplayUnitsForConversion">Optionally use revits current functions for getting the unit display types if not already specified in wrapper functions.</param>
        /// <returns>Numerical conversion to specified with rounding adjusted for any extended decimal locations</returns>
        public static double ConvertToLengthToMillimetersOrDecimalInchesFromApiWithRounding(this double number, Document document, bool useDisplayUnitsForConversion = true, bool roundOf = true)
        {
            return ConvertFromApiWithRounding(number, GetLengthDisplayUnitTypeMillimetersOrDecmalInches(document), SpecTypeId.Length, document, useDisplayUnitsForConversion, roundOf);
        }
        /// <summary>
        /// Converts a Revit API Angle to desired unit of choice
        /// </summary>
        /// <param name="number">Revit API Angle number</param>
        /// <param name="document">The target Document</param>
        /// <returns>Numerical conversion to specified with rounding adjusted for any extended decimal locations</returns>
        public static double ConvertAngleFromApiWithRounding(double number, Document document)
        {
            // The document's angle unit becomes the target.
            return ConvertFromApiWithRounding(number, document.GetUnits().GetFormatOptions(SpecTypeId.Angle).GetUnitTypeId(), SpecTypeId.Angle, document);
        }
        /// <summary>
        /// The document's unit for ut becomes the target, and the flags keep their defaults, so
        /// rounding uses the document's precision.
        /// </summary>
        public static double ConvertFromApiWithRounding(this double number, ForgeTypeId ut, Document document)
        {
            return ConvertFromApiWithRounding(number, document.GetUnits().GetFormatOptions(ut).GetUnitTypeId(), ut, document);
        }
        /// <summary>
        /// Converts a Revit API Length units and specified a hardcoded display unit type a length based unit type
        /// </summary>
        /// <param name="number">Revit API length number</param>
        /// <param name="displayUnitType">Target display unit type</param>
        /// <param name="document">The target Document</param>
        /// <param name="useDisplayUnitsForConversion">Optionally use revits current functions for getting the unit display types if not already specified in wrapper functions.</param>
        /// <returns>Numerical conversion to specified with rounding adjusted for any extended decimal locations</returns>
        public static double ConvertFromApiWithRounding(double number, ForgeTypeId displayUnitType, ForgeTypeId ut, Document document, bool useDisplayUnitsForConversion = false, bool roundOf = true)
        {
            try
            {
                // The decimal count always comes from the document's format for ut, even when
                // useDisplayUnitsForConversion makes the value convert to displayUnitType instead.
                // The target unit and the precision can therefore come from different settings.
                int numDecimals = GetDisplayUnitRounding(ut, document);
                double val = 0d;
                // With a null document nothing is converted, and the method falls through to
                // rounding the raw internal value to 2 decimals.
                if (document != null)
                {
                    // The default path converts with the document's unit for ut and ignores
                    // displayUnitType. displayUnitType is used only when the flag is true.
                    if(!useDisplayUnitsForConversion)
                    {
                        val = CovertFromAPI(document, ut, number);
                    }
                    else
                    {
                        val = CovertFromAPI(displayUnitType, number);
                    }
                    
                    // With roundOf false and a zero-decimal accuracy, the RoundOff step is skipped
                    // and one decimal is kept instead, so 11.96 stays 12.0 rather than snapping to
                    // a whole number.
                    if (roundOf && numDecimals == 0)   // to avoid 11.99999999" rounding to 12.00 instead of 1'-0", we are forcing 0 decimal places to do an initial, 1 decimal rounding here as getting decimal display unit types from the current document is problematic
                        val = RoundOff(val, 1);
                    else if(!roundOf && numDecimals == 0)
                    {
                        numDecimals = 1;
                    }
                    // When the document asks for more than 15 decimals the count has already been
                    // capped at 15 above.
                    return System.Math.Round(val + 0.000000000000001, numDecimals);//adding epsilon to avoid 1.585 rounding to up by one.
                }
            }
            catch
            {

            }
            // The fallback rounds the raw input, which is still in internal units.
            return System.Math.Round(number, 2);
        }

        public static double CovertFromApiWithRoundingLengthOnly(double number, Autodesk.Revit.DB.Document document)
        {
            try
            {
                int numDecimals = GetDisplayUnitRounding(SpecTypeId.Length, document);
                double val = 0d;
                if (document != null)
                {
                    val = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(number, document);
                    // This applies the same 0-decimal pre-rounding as the general method, but with
                    // no option to skip it.
                    if (numDecimals == 0)   // to avoid 11.99999999" rounding to 12.00 instead of 1'-0", we are forcing 0 decimal places to do an initial, 1 decimal rounding here as getting decimal display unit types from the current document is problematic
                        val = RoundOff(val, 1);
                    return System.Math.Round(val + 0.000000000000001, numDecimals);//adding epsilon to avoid 1.585 rounding to up by one.
                }
            }
            catch
            {

            }
            return System.Math.Round(number, 2);
        }
        /// <summary>
        /// Converts a double parameter value from Revit API units to its display units with rounding
        /// </summary>
        /// <param name="parameter">The parameter to read</param>
        /// <param name="roundImperialFractional">Round fractional imperial values to the document accuracy</param>
        /// <returns>Numerical conversion to specified with rounding adjusted for any extended decimal locations</returns>
        public static double CovertFromApiWithRounding(Parameter parameter, bool roundImperialFractional = false)
        {
            try
            {
                // This default of 2 decimals is used by the Number path and the unrounded
                // fractional path.
                int numDecimals = 2;// if not using document.DisplayUnitType overrides, set the number decimals to 2 by default like in Revit native display
                double val = 0d;
                if (parameter != null)
                {
                    if (parameter.StorageType == StorageType.Double)
                    {
                        // Plain Number parameters have no unit, so the raw double is kept, and it
                        // stays 0 when the parameter has no value.
                        if (parameter.Definition.GetDataType() == SpecTypeId.Number)
                        {
                            if(parameter.HasValue)
                                val = parameter.AsDouble();
                        }
                        else
                        {
                            // val holds this converted value for the fractional paths below. The
                            // non-fractional path reconverts from AsDouble instead.
                            val = parameter.AsDouble().To_Parameter_Dut(parameter);
                            try
                            {
                                bool isFractional = IsFractional(parameter.GetUnitTypeId());
                                if(!isFractional)
                                {
                                    // useDisplayUnitsForConversion is left false, so the
                                    // conversion uses the document's unit for the data type. The
                                    // parameter's unit id passed here would matter only if that
                                    // flag were set.
                                    return ConvertFromApiWithRounding(parameter.AsDouble(), parameter.GetUnitTypeId(), parameter.Definition.GetDataType(), parameter.Element.Document);
                                }
                                // Fractional units reach this rounding only when the caller asks
                                // for it. Otherwise they fall through to plain 2-decimal rounding
                                // of val.
                                if (isFractional && roundImperialFractional && !parameter.Definition.GetDataType().Empty())
                                {
                                    Units u = parameter.Element.Document.GetUnits();
                                    FormatOptions fo = null;
                                    // A missing format for the data type is tolerated here; fo
                                    // then stays null.
                                    try
                                    {
                                        fo = u.GetFormatOptions(parameter.Definition.GetDataType());
                                    }
                                    catch
                                    {

                                    }
                                    // Without format options the fractional value falls through to
                                    // 2-decimal rounding.
                                    if (fo != null)
                                        return RoundToMultiple(val, fo.Accuracy);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                // Only Number parameters and fractional units that skip the multiple rounding
                // reach this line.
                return System.Math.Round(val + 0.000000000000001, numDecimals);//adding epsilon to avoid 1.585 rounding to up by one.
            }
            catch
            {

            }
            // Reached only when an exception escapes, so 0 here is also what a failure looks like
            // to the caller.
            return 0;
        }

       
        public static bool IsFractional(ForgeTypeId dut)
        {
            // Plain Inches counts as fractional here along with FractionalInches and the rise
            // units, so decimal-inch values skip the decimal-place paths too.
            return dut == UnitTypeId.Inches
                || dut == UnitTypeId.FractionalInches
                || dut == UnitTypeId.RiseDividedBy12Inches
                || dut == UnitTypeId.RiseDividedBy120Inches
                || dut == UnitTypeId.RiseDividedBy1Foot;
        }
        /// <summary>
        /// multiple must be nonzero. Math.Round's default sends halves to the even multiple: 0.375
        /// with 0.25 gives 1.5, which rounds to 2, giving 0.5. 3.53 with 0.0625 gives 56.48, which
        /// rounds to 56, giving 3.5.
        /// </summary>
        public static double RoundToMultiple(double d, double multiple)
        {
            return System.Math.Round(d / multiple)* multiple;
        }
        /// <summary>
        /// A convenience function that converts from the Revit API internal Document value to millimeters of specific rounding desired.
        /// </summary>
        /// <param name="number">Input number in Revit API internal units (feet/radians)</param>
        /// <param name="document">Document involved; no conversion is done when it is null</param>
        /// <param name="roundTo">number of decimals to which to round</param>
        /// <returns>Millimeters adjusted with supporessed digit extended decimals</returns>
        public static double ConvertToMillimetersFromApiWithRoundingSpecified(double number, Document document, int roundTo)
        {
            try
            {
                double val = number;
                if (document != null)
                {
                    val = CovertFromAPI(UnitTypeId.Millimeters, number);
                }
                
                // Zero decimals goes through RoundOff, which pushes halves up. Other counts use
                // Math.Round, which rounds halves to even. With a null document the value is
                // rounded unconverted.
                if (roundTo == 0)   
                    return RoundOff(val, 1);
                else
                    return System.Math.Round(val, roundTo);
            }
            catch
            {

            }
            // A failure returns the raw input rounded to 2 decimals, with no conversion.
            return System.Math.Round(number, 2);
        }
        /// <summary>
        /// A convenience function that converts from the Revit API internal Document value to Decimal Inches of specific rounding desired.
        /// </summary>
        /// <param name="number">Input number in Revit API internal units (feet/radians)</param>
        /// <param name="document">Document involved; no conversion is done when it is null</param>
        /// <param name="roundTo">number of decimals to which to round</param>
        /// <returns>Decimal inches adjusted with supporessed digit extended decimals</returns>
        public static double ConvertToDecimalInchesFromApiWithRoundingSpecified(double number, Document document, int roundTo)
        {
            try
            {
                double val = number;
                if (document != null)
                {
                    val = CovertFromAPI(UnitTypeId.Inches, number);
                }

                // Same rule as the millimeter version: RoundOff for 0 decimals, banker's rounding
                // otherwise, and no conversion without a document.
                if (roundTo == 0)
                    return RoundOff(val, 1);
                else
                    return System.Math.Round(val, roundTo);
            }
            catch
            {

            }
            return System.Math.Round(number, 2);
        }

        /// <summary>
        /// A convenience function that converts from the Revit API internal Document value to decimal degrees of specific rounding desired.
        /// </summary>
        /// <param name="number">Input number in Revit API internal units (feet/radians)</param>
        /// <param name="document">Document involved; no conversion is done when it is null</param>
        /// <param name="roundTo">number of decimals to which to round</param>
        /// <returns>Decimal degrees adjusted with supporessed digit extended decimals</returns>
        public static double ConvertToDecimalDegreesFromApiWithRoundingSpecified(double number, Document document, int roundTo)
        {
            try
            {
                double val = number;
                if (document != null)
                {
                    val = CovertFromAPI(UnitTypeId.Degrees, number);
                }
                
                // Same rule as the millimeter version: RoundOff for 0 decimals, banker's rounding
                // otherwise, and no conversion without a document.
                if (roundTo == 0)
                    return RoundOff(val, 1);
                else
                    return System.Math.Round(val, roundTo);
            }
            catch
            {

            }
            return System.Math.Round(number, 2);
        }

        /// <summary>
        /// Converts a Revit API length to any generic string output format.  All format options are derived from the document specific settings such as precisions
        /// </summary>
        /// <param name="value">Revit API length number</param>
        /// <param name="doc">Revit API Document </param>
        /// <param name="appendUnitSymbol">true to append it units from the document used otherwise false </param>
        /// <returns> A output string that is immeidately derivable from the tags same length tag text.</returns>
        public static string ConvertLengthFromApiToVisibleStringValue(this double value, Document doc, bool appendUnitSymbol = false, FormatOptions fo = null, double accuracy = -1)
        {
            // Length spec, using the document's units.
            return ConvertFromApiToVisibleStringValue(value, doc, SpecTypeId.Length, appendUnitSymbol, fo, accuracy);
        }

        /// <summary>
        /// Converts a Revit API Angle to a visible string with the symbols seen directly inside some revit tags.
        /// </summary>
        /// <param name="value">A Revit API based input angle</param>
        /// <param name="doc">THe same library is used for metric and imperial with the right suffix settings.</param>
        /// <returns></returns>
        public static string ConvertAngleFromApiToVisibleStringValue(double value, Document doc, bool appendUnitSymbol = false, FormatOptions fo = null, double accuracy = -1)
        {
            // Angle spec, using the document's units.
            return ConvertFromApiToVisibleStringValue(value, doc, SpecTypeId.Angle, appendUnitSymbol, fo, accuracy);
        }

        public static string ConvertFromApiToVisibleStringValue(double value, Document doc, Parameter p)
        {
            // Passing null units makes the full overload read units from doc.
            return ConvertFromApiToVisibleStringValue(value, doc, p.Definition.GetDataType(), null, false, null, -1);
        }
        public static string ConvertFromApiToVisibleStringValue(double value, Document doc, ForgeTypeId unitType)
        {
            // The unit symbol is not appended by default.
            return ConvertFromApiToVisibleStringValue(value, doc, unitType, null, false, null, -1);
        }
        public static string ConvertAreaFromApiToVisibleStringValue(this double value, Document doc)
        {
            // The area unit comes from the document.
            return ConvertFromApiToVisibleStringValue(value, doc, SpecTypeId.Area, null, false, null, -1);
        }
        public static string ConvertFromApiToVisibleStringValue(double value, Document doc, FamilyParameter parameter, bool appendUnitSymbol = true, FormatOptions fo = null, double accuracy = -1)
        {
            // The parameter's data type selects the spec.
            return ConvertFromApiToVisibleStringValue(value, doc, parameter.Definition.GetDataType(), appendUnitSymbol, fo, accuracy);
        }
        public static string ConvertMassFromApiToVisibleStringValue(double value, Document doc, bool appendUnitSymbol = true, FormatOptions fo = null, double accuracy = -1)
        {
            // The unit symbol is appended by default.
            return ConvertFromApiToVisibleStringValue(value, doc, SpecTypeId.Mass, appendUnitSymbol, fo, accuracy);
        }

        #region Convert from API with format value options and optionally specified formatOptions
        public static string ConvertFromApiToVisibleStringValue(double value, Document doc, ForgeTypeId unitType, bool appendUnitSymbol = true, FormatOptions fo = null, double accuracy = -1)
        {
            // The document's units are read here.
            return ConvertFromApiToVisibleStringValue(value, doc, unitType, doc.GetUnits(), appendUnitSymbol, fo, accuracy);
        }
        public static string ConvertLengthFromApiToVisibleStringValue(this double value, Document doc, Units units, bool appendUnitSymbol, FormatOptions fo = null, double accuracy = -1)
        {
            // The caller-supplied units are used, not doc's.
            return ConvertFromApiToVisibleStringValue(value, doc, SpecTypeId.Length, units, appendUnitSymbol, fo, accuracy);
        }
        public static string ConvertPipeSizeFromApiToVisibleStringValue(double value, Document doc, bool appendUnitSymbol, FormatOptions fo = null, double accuracy = -1)
        {
            // Null units makes the formatter use the document's units.
            return ConvertFromApiToVisibleStringValue(value, doc, SpecTypeId.PipeSize, null, appendUnitSymbol, fo, accuracy);
        }
        public static string ConvertFromApiToVisibleStringValue(double value, Document doc, ForgeTypeId unitType, Units units, bool appendUnitSymbol, FormatOptions fo = null, double accuracy = -1)
        {
            try
            {
                FormatValueOptions fopts = new FormatValueOptions();
                fopts.AppendUnitSymbol = appendUnitSymbol;
                // Units passed in take priority over the document's. doc is read only when units
                // is null.
                if (units == null)
                    units = doc.GetUnits();
                // -1 is the sentinel for keeping the document's accuracy. Any other value
                // overwrites Accuracy on fo, and a FormatOptions passed in by the caller is
                // changed in place.
                if (!accuracy.IsDoubleEqual(-1))
                {
                    if (fo == null)
                        fo = units.GetFormatOptions(unitType);
                    fo.Accuracy = accuracy;
                }
                // suppressed stays false when the options cannot be read or the unit does not
                // allow suppression.
                bool suppressed = false;
                try
                {
                    if (fo == null)
                        fo = units.GetFormatOptions(unitType);
                    // Trailing zeros are suppressed whenever the unit allows it. The fourth
                    // argument to Format is the forEditing flag and receives !suppressed, so it is
                    // true only when suppression could not be set.
                    if (FormatOptions.CanSuppressTrailingZeros(fo.GetUnitTypeId()))
                    {
                        fo.SuppressTrailingZeros = true;
                        suppressed = true;
                    }
                }
                catch
                {

                }
                // If format options could not be obtained, Format uses the defaults in units.
                if(fo != null)
                    fopts.SetFormatOptions(fo);

                // The units object chosen above is used for formatting, not doc's.
                return UnitFormatUtils.Format(units, unitType, value, !suppressed, fopts);

            }
            catch
            {
                
            }
            // This fallback string is the unconverted internal value in the current culture, with
            // no rounding or symbol.
            return value.ToString();
        }


        public static string ConvertFromApiToVisibleStringValue(double value, Document doc, ForgeTypeId unitType, ref bool converted, bool appendUnitSymbol = true, FormatOptions fo = null)
        {
            // converted starts true and becomes false only when the outer block throws. A failure
            // while removing the symbol still counts as converted.
            converted = true;
            try
            {
                FormatValueOptions fopts = new FormatValueOptions();
                fopts.AppendUnitSymbol = appendUnitSymbol;
                bool suppressed = false;
                try
                {
                    if (fo == null)
                        fo = doc.GetUnits().GetFormatOptions(unitType);
                    if (FormatOptions.CanSuppressTrailingZeros(fo.GetUnitTypeId()))
                    {
                        fo.SuppressTrailingZeros = true;
                        suppressed = true;
                    }
                }
                catch
                {

                }
                if (fo != null)
                    fopts.SetFormatOptions(fo);

                // Formatting always uses the document's units, since this overload takes none.
                String ret = UnitFormatUtils.Format(doc.GetUnits(),
                                        unitType,
                                        value,
                                        !suppressed,
                                        fopts);
                try
                {
                    if (!appendUnitSymbol)
                    {
                        // The symbol removed comes from the document's own format for unitType,
                        // not from the fo passed in, and every occurrence of that text in the
                        // string is removed.
                        FormatOptions ffo = doc.GetUnits().GetFormatOptions(unitType);
                        string unitsString = LabelUtils.GetLabelForSymbol(ffo.GetSymbolTypeId());
                        ret = ret.Replace(unitsString, "").Trim();
                    }
                }
                catch (Exception ex)
                {

                }
                return ret;
            }
            catch
            {
                converted = false;
            }
            return value.ToString();
        }
        

        #endregion

        /// <summary>
        /// Get the associated label for a unit type.
        /// </summary>
        /// <param name="dut">Display Unit Type we are interested in.</param>
        /// <returns></returns>
        public static string GetLabel(ForgeTypeId dut)
        {
            // The label follows Revit's language.
            return LabelUtils.GetLabelForUnit(dut);
        }
        public static string GetLabelForMillimeters()
        {
            // The label comes from Revit and follows its language.
            return LabelUtils.GetLabelForUnit(UnitTypeId.Millimeters);
        }
        public static string GetLabelForDut_Liters_Per_Second()
        {
            // Liters per second label.
            return LabelUtils.GetLabelForUnit(UnitTypeId.LitersPerSecond);
        }
        public static string GetLabelForArea(Document doc)
        {
            // The label follows the document's current area unit.
            return LabelUtils.GetLabelForUnit(doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId());
        }
        public static string GetLabelForParameterUnits(Parameter p)
        {
            // A null parameter is not checked here.
            return LabelUtils.GetLabelForUnit(p.GetUnitTypeId());
        }
        /// <summary>
        /// Get a UnitType associated label when passed a Parameter, falling back to the General unit label.
        /// </summary>
        /// <param name="p">The parameter, may be null</param>
        /// <returns></returns>
        public static string GetLabelForParameterUnitsAndGeneralAsDefault(Parameter p)
        {
            // A null parameter gets the General label instead of throwing.
            if (p != null)
                return LabelUtils.GetLabelForUnit(p.GetUnitTypeId());
            else
                return LabelUtils.GetLabelForUnit(UnitTypeId.General);
        }

        /// <summary>
        /// Get a UnitType associated label when passed a Family Parameter.
        /// </summary>
        /// <param name="p">FamilyParameter p = FamilyManager.Parameters[0]; - whatever this type is</param>
        /// <returns></returns>
        public static string GetLabelForParameterUnits(FamilyParameter p)
        {
            // The label follows the family parameter's unit.
            return LabelUtils.GetLabelForUnit(p.GetUnitTypeId());
        }
        #region Convert to API with format value options and optionally specified formatOptions


        /// <summary>
        /// The source unit is whatever the document currently uses for this spec.
        /// </summary>
        public static double CovertToAPI(double value, Document oDocument, ForgeTypeId ut)
        {
            ForgeTypeId from = oDocument.GetUnits().GetFormatOptions(ut).GetUnitTypeId();
            return CovertToAPI(value, from);
        }
        /// <summary>
        /// Reverses CovertFromAPI for the same unit. Offsets are undone before scaling.
        /// </summary>
        public static double CovertToAPI(this double value, ForgeTypeId from)
        {
            if(from == UnitTypeId.Fahrenheit)
            {
                // Inverse of the Fahrenheit output path: 32 plus 459.67 is 491.67, divided by 1.8
                // gives 273.15 K.
                return (value + 459.67) / ImperialDutRatio(from); ;
            }
            if (from == UnitTypeId.Celsius)
            {
                return value + 273.15;
            }
            if(from == UnitTypeId.SlopeDegrees)
            {
                // Degrees are first turned into radians through the ratio table and then back into
                // a tangent: 45 gives π/4 and then 1.0.
                double val = CovertToAPI(value, UnitTypeId.Degrees);
                return System.Math.Tan(val);
            }
            // Dividing by the same ratio that CovertFromAPI multiplies by makes the two directions
            // exact inverses for every unit in the table.
            return value / ImperialDutRatio(from);
        }

        /// <summary>
        /// Converts a value in the parameter's display units to revit API internal values consumable by revit API methods requiring native internal typd values in feet and radians.
        /// </summary>
        /// <param name="value">A input value to convert</param>
        /// <param name="p">Parameter of arbitrary type.</param>
        /// <returns></returns>
        public static double ConvertToInternalUnitsParameter(double value, Parameter p)
        {
            // The value is read as being in the parameter's own unit.
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(value, p.GetUnitTypeId());
        }
        /// <summary>
        /// Converts a value in the family parameter's display units to revit API internal values consumable by revit API methods requiring native internal typd values in feet and radians.
        /// </summary>
        /// <param name="value">A input value to convert</param>
        /// <param name="p">Family Parameter.</param>
        /// <returns></returns>
        public static double ConvertToInternalUnitsParameter(double value, FamilyParameter p)
        {
            // The value is read as being in the family parameter's own unit.
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(value, p.GetUnitTypeId());
        }

        /// <summary>
        /// Converts a value in kilonewtons to revit API internal values.
        /// </summary>
        /// <param name="value">A input value to convert</param>
        /// <returns></returns>
        public static double ConvertToInternalUnitsKilonewtons(double value)
        {
            // Kilonewtons in, internal force units out.
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Kilonewtons);
        }

        /// <summary>
        /// Converts a value in millimeters to revit API internal values (feet). Shortened to  make excessive code tidier where preferred.
        /// </summary>
        /// <param name="value">A input value to convert</param>
        /// <returns></returns>
        public static double ConvertToInternalUnitsMillimeters(this double value)
        {
            // 304.8 mm gives 1 ft.
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Millimeters);
        }
        /// <summary>
        /// Converts a visible length string formatted with the document units to a double native internal format
        /// </summary>
        /// <param name="value">A visible length string</param>
        /// <param name="doc">The document to get the metric imperial and length precision settings from</param>
        /// <returns>Value converted to Revit API internal units, or 0 when it could not be parsed</returns>
        public static double ConvertLengthToApiFromVisibleStringValue(string value, Document doc)
        {
            bool converted = false;
            // Success is not reported here, so 0 means either a parsed zero or a failed parse.
            return ConvertToApiFromVisibleStringValue(value, doc, SpecTypeId.Length, ref converted);
        }
        public static double ConvertAngleToApiFromVisibleStringValue(string value, Document doc, ref bool converted)
        {
            // Angle spec.
            return ConvertToApiFromVisibleStringValue(value, doc, SpecTypeId.Angle, ref converted);
        }
        public static double ConvertAreaToApiFromVisibleStringValue(string value, Document doc, ref bool converted)
        {
            // Area spec.
            return ConvertToApiFromVisibleStringValue(value, doc, SpecTypeId.Area, ref converted);
        }
        public static double ConvertToApiFromVisibleStringValue(string value, Document doc, ForgeTypeId unitType)
        {
            bool converted = false;
            // The converted flag is dropped, so a failed parse and a real zero both return 0.
            return ConvertToApiFromVisibleStringValue(value, doc, unitType, ref converted);
        }
        public static double ConvertLengthToApiFromVisibleStringValue(string value, Document doc, ref bool converted)
        {
            // Length spec.
            return ConvertToApiFromVisibleStringValue(value, doc, SpecTypeId.Length, ref converted);
        }
        public static bool ConvertToApiFromVisibleStringValue(string value, Units units, ForgeTypeId unitType, out double result)
        {
            bool converted = false;
            // Returns the parse flag and passes the value through out.
            result = ConvertToApiFromVisibleStringValue(value, units, unitType, ref converted);
            return converted;
        }
        public static double ConvertToApiFromVisibleStringValue(string value, Document doc, ForgeTypeId unitType, ref bool converted)
        {
            // A null doc gives null units. Any exception in the parse step below then ends with
            // converted false.
            return ConvertToApiFromVisibleStringValue(value, doc?.GetUnits(), unitType, ref converted);
        }

        /// <summary>
        /// A blank value returns 0 and leaves converted unchanged. A failed TryParse also leaves it
        /// unchanged, so callers must pass it in as false, as the wrappers above do.
        /// </summary>
        public static double ConvertToApiFromVisibleStringValue(string value, Units units, ForgeTypeId unitType, ref bool converted)
        {
            double result = 0;
            try
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // TryParse reads the text using the format in units, so the same string can
                    // parse differently per document.
                    if (UnitFormatUtils.TryParse(units, unitType, value, out result))
                    {
                        converted = true;
                    }
                    else if (units.GetFormatOptions(unitType).UseDigitGrouping)
                    {
                        //try to see if the string contains digit grouping symbol.
                        value = value.Replace(ToStringRepresentation(units.DigitGroupingSymbol), "");//test for doubles with digit grouping
                        if (UnitFormatUtils.TryParse(units, unitType, value, out result))
                        {
                            converted = true;
                        }
                    }
                }
            }
            catch
            {
                // On an exception result keeps whatever it held when the throw happened, which
                // starts at 0.
                converted = false;
            }

            return result;
        }

        /// <summary>
        /// Maps the grouping enum to the character stripped before reparsing. Unlisted values give
        /// an empty string.
        /// </summary>
        public static string ToStringRepresentation(this DigitGroupingSymbol enu)
        {
            switch (enu)
            {
                case DigitGroupingSymbol.Dot: return ".";
                case DigitGroupingSymbol.Comma: return ",";
                case DigitGroupingSymbol.Space: return " ";
                case DigitGroupingSymbol.Apostrophe: return "'";
                default: return String.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>General as a only choice</returns>
        public static (string, ForgeTypeId) GetGeneralType()
        {
            // A single entry, for specs whose only choice is General.
            return (LabelUtils.GetLabelForUnit(UnitTypeId.General), UnitTypeId.General);
        }
        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>Pressure</returns>
        public static List<(string, ForgeTypeId)> GetPressureUnitTypes()
        {
            // Entries appear in the dropdown in the order they are added.
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.InchesOfWater60DegreesFahrenheit), UnitTypeId.InchesOfWater60DegreesFahrenheit));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Pascals), UnitTypeId.Pascals));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Kilopascals), UnitTypeId.Kilopascals));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Megapascals), UnitTypeId.Megapascals));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.PoundsForcePerSquareInch), UnitTypeId.PoundsForcePerSquareInch));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.InchesOfMercury32DegreesFahrenheit), UnitTypeId.InchesOfMercury32DegreesFahrenheit));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.MillimetersOfMercury), UnitTypeId.MillimetersOfMercury));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Atmospheres), UnitTypeId.Atmospheres));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Bars), UnitTypeId.Bars));
            return ret;
        }

        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>Velocity</returns>
        public static List<(string, ForgeTypeId)> GetVelocityUnitTypes()
        {
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            // Display order.
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.MetersPerSecond), UnitTypeId.MetersPerSecond));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.FeetPerMinute), UnitTypeId.FeetPerMinute));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.CentimetersPerMinute), UnitTypeId.CentimetersPerMinute));
            return ret;
        }
        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>HVAC Density</returns>
        public static List<(string, ForgeTypeId)> GetFlowDensityUnitTypes()
        {
            // Display order.
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.CubicFeetPerMinuteSquareFoot), UnitTypeId.CubicFeetPerMinuteSquareFoot));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.LitersPerSecondSquareMeter), UnitTypeId.LitersPerSecondSquareMeter));
            return ret;
        }
        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>HVAC Flow</returns>
        public static List<(string, ForgeTypeId)> GetFlowUnitTypes()
        {
            // Display order.
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.CubicFeetPerMinute), UnitTypeId.CubicFeetPerMinute));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.LitersPerSecond), UnitTypeId.LitersPerSecond));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.CubicMetersPerSecond), UnitTypeId.CubicMetersPerSecond));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.CubicMetersPerHour), UnitTypeId.CubicMetersPerHour));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.UsGallonsPerMinute), UnitTypeId.UsGallonsPerMinute));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.UsGallonsPerHour), UnitTypeId.UsGallonsPerHour));
            return ret;
        }
        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>Length</returns>
        public static List<(string, ForgeTypeId)> GetLengthUnitTypes()
        {
            // Entries appear in the dropdown in the order they are added, imperial before metric.
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Feet), UnitTypeId.Feet));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.FeetFractionalInches), UnitTypeId.FeetFractionalInches));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Inches), UnitTypeId.Inches));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.FractionalInches), UnitTypeId.FractionalInches));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Meters), UnitTypeId.Meters));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Centimeters), UnitTypeId.Centimeters));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Millimeters), UnitTypeId.Millimeters));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.MetersCentimeters), UnitTypeId.MetersCentimeters));

            return ret;
        }
        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>area</returns>
        public static List<(string, ForgeTypeId)> GetAreaUnitTypes()
        {
            // Display order.
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.SquareFeet), UnitTypeId.SquareFeet));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.SquareInches), UnitTypeId.SquareInches));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.SquareMeters), UnitTypeId.SquareMeters));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.SquareCentimeters), UnitTypeId.SquareCentimeters));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.SquareMillimeters), UnitTypeId.SquareMillimeters));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Acres), UnitTypeId.Acres));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Hectares), UnitTypeId.Hectares));
            return ret;
        }
        /// <summary>
        /// Some functions may wish to have a combo box dropdown withboxing. This function and the other variations of it return all tuples of  UIFriendlyName and valid UnitTypeId for item.
        /// </summary>
        /// <returns>angle</returns>
        public static List<(string, ForgeTypeId)> GetAngleUnitTypes()
        {
            // Display order.
            List<(string, ForgeTypeId)> ret = new List<(string, ForgeTypeId)>();
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.Degrees), UnitTypeId.Degrees));
            ret.Add((LabelUtils.GetLabelForUnit(UnitTypeId.DegreesMinutes), UnitTypeId.DegreesMinutes));
            return ret;
        }
    }
}
