/*
 * Extension methods on double that pass a value to MyUnit.CovertFromAPI together with a target
 * unit. The unit is chosen in three ways: from the document's current format options for one spec,
 * from a fixed UnitTypeId, or, for the parameter chains, by first running Parameter_DUT_ToApi with
 * the parameter's own unit. The reverse chains do the opposite: a fixed-unit ToApi method runs
 * first, then To_Parameter_Dut. Only the parameter chains catch exceptions, and they return 0 when
 * one occurs.
 */
using System;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.UnitUtilities
{
    public static class UnitsFromApiConversionExtensionMethods
    {
        #region RevitAPI Document (project units) to DUT

        /// <summary>
        /// Reads the unit the document currently uses for lengths, so the result follows project
        /// settings rather than a fixed unit. A roundTo of -1 means no rounding. Any other value is
        /// the digit count for Math.Round, e.g. 3.14159 with roundTo 2 gives 3.14. Other negative
        /// values make Math.Round throw ArgumentOutOfRangeException.
        /// </summary>
        public static double Document_Length_DUT_FromApi(this double val, Document doc, int roundTo = -1)
        {
            var resultVal = MyUnit.CovertFromAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId(), val);
            if (roundTo != -1) resultVal = Math.Round(resultVal, roundTo);
            return resultVal;
        }

        /// <summary>
        /// Delegates to ConvertFromApiWithRounding with the length spec, so rounding is decided
        /// there rather than by a roundTo argument here.
        /// </summary>
        public static double Document_Length_DUT_FromApiWithRounding(this double val, Document doc)
        {
            return val.ConvertFromApiWithRounding(SpecTypeId.Length, doc);
        }

        /// <summary>
        /// Same pattern as the length version, using the document's area format; -1 again means
        /// unrounded.
        /// </summary>
        public static double Document_Area_DUT_FromApi(this double val, Document doc, int roundTo = -1)
        {
            var resultVal = MyUnit.CovertFromAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId(), val);
            if (roundTo != -1) resultVal = Math.Round(resultVal, roundTo);
            return resultVal;
        }
        /// <summary>
        /// The volume, pressure and airflow versions have no rounding option and return the
        /// converted value unchanged.
        /// </summary>
        public static double Document_Volume_DUT_FromApi(this double val, Document doc)
        {
            return MyUnit.CovertFromAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId(), val);
        }

        /// <summary>
        /// Reads the format for SpecTypeId.PipingPressure specifically, not for any other pressure
        /// spec.
        /// </summary>
        public static double Document_Pressure_DUT_FromApi(this double val, Document doc)
        {
            return MyUnit.CovertFromAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.PipingPressure).GetUnitTypeId(), val);
        }

        public static double Document_UT_HVAC_Airflow_FromApi(this double val, Document doc)
        {
            return MyUnit.CovertFromAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.AirFlow).GetUnitTypeId(), val);
        }

        #endregion RevitAPI Document (project units) to DUT

        #region Parameter to Internqal (DUT), then Internal to DUT_WATTS (Watts)

        /// <summary>
        /// Two steps: Parameter_DUT_ToApi reads val in p's current unit and hands it to
        /// CovertToAPI, then the result goes through CovertFromAPI with Watts. Any exception in
        /// either step, for example from a null p, yields 0, which a caller cannot tell apart from
        /// a real zero.
        /// </summary>
        public static double Parameter_Dut_To_DUT_WATTS(this double val, Parameter p)
        {
            try {
                return MyUnit.CovertFromAPI(UnitTypeId.Watts, val.Parameter_DUT_ToApi(p));
            } catch { return 0; }
        }

        #endregion Parameter to Internqal (DUT), then Internal to DUT_WATTS (Watts)

        #region Parameter to Internqal (DUT), then Internal to DUT_LITERS_PER_SECOND

        /// <summary>
        /// Same two-step chain as the Watts version, ending in liters per second; failures give 0.
        /// </summary>
        public static double Parameter_Dut_To_DUT_LITERS_PER_SECOND(this double val, Parameter p)
        {
            try {
                return MyUnit.CovertFromAPI(UnitTypeId.LitersPerSecond, val.Parameter_DUT_ToApi(p));
            } catch { return 0; }
        }

        #endregion Parameter to Internqal (DUT), then Internal to DUT_LITERS_PER_SECOND

        #region Parameter to Internqal (DUT), then Internal to DUT_MILLIMETERS

        /// <summary>
        /// Same chain ending in millimeters; failures give 0.
        /// </summary>
        public static double Parameter_Dut_To_DUT_MILLIMETERS(this double val, Parameter p)
        {
            try {
                return MyUnit.CovertFromAPI(UnitTypeId.Millimeters, val.Parameter_DUT_ToApi(p));
            } catch { return 0; }
        }

        #endregion Parameter to Internqal (DUT), then Internal to DUT_MILLIMETERS

        #region DUT (Pascals) to Parameter

        /// <summary>
        /// The reverse direction: val is taken as pascals, passed through CovertToAPI, and then
        /// To_Parameter_Dut expresses it in p's unit. Exceptions give 0.
        /// </summary>
        public static double DUT_PASCALS_To_Parameter_Dut(this double val, Parameter p)
        {
            try {
                return val.DUT_PASCALS_ToApi().To_Parameter_Dut(p);
            } catch { return 0; }
        }

        #endregion DUT (Pascals) to Parameter

        #region DUT (Liters per Second) to Parameter

        /// <summary>
        /// Same reverse chain, starting from liters per second.
        /// </summary>
        public static double DUT_LITERS_PER_SECOND_To_Parameter_Dut(this double val, Parameter p)
        {
            try {
                return val.DUT_LITERS_PER_SECOND_ToApi().To_Parameter_Dut(p);
            } catch { return 0; }
        }

        #endregion DUT (Liters per Second) to Parameter

        /// <summary>
        /// The shared last step of the To_Parameter_Dut chains. It has no try/catch, so any
        /// exception from p or the conversion reaches its caller; the two chains above turn that
        /// into 0.
        /// </summary>
        public static double To_Parameter_Dut(this double api, Parameter p)
        {
            return MyUnit.CovertFromAPI(p.GetUnitTypeId(), api);
        }

        #region XXX_FromAPI

        /// <summary>
        /// Each method in this region passes one constant UnitTypeId and ignores document and
        /// parameter settings. This one and the last five have no matching method in
        /// UnitsToApiConversionExtensionMethods, so a round trip for those units must call
        /// CovertToAPI directly.
        /// </summary>
        public static double DUT_CUBIC_METERS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.CubicMeters, val);
        }

        public static double DUT_CELSIUS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Celsius, val);
        }

        public static double DUT_LITERS_PER_SECOND_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.LitersPerSecond, val);
        }

        public static double DUT_WATTS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Watts, val);
        }

        public static double DUT_SQUARE_METERS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.SquareMeters, val);
        }

        public static double DUT_KILOWATT_HOURS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.KilowattHours, val);
        }

        public static double DUT_DEGREES_AND_MINUTES_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.DegreesMinutes, val);
        }

        public static double DUT_WATTS_PER_SQUARE_METER_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.WattsPerSquareMeter, val);
        }

        public static double DUT_PASCALS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Pascals, val);
        }

        public static double DUT_MILLIMETERS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Millimeters, val);
        }

        /// <summary>
        /// Passes UnitTypeId.Inches.
        /// </summary>
        public static double DUT_DECIMAL_INCHES_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Inches, val);
        }

        public static double DUT_KILOGRAMS_MASS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Kilograms, val);
        }

        public static double DUT_METERS_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.Meters, val);
        }

        public static double DUT_KILOGRAMS_PER_CUBIC_METER_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.KilogramsPerCubicMeter, val);
        }

        public static double DUT_KILONEWTONS_PER_CUBIC_METER_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.KilonewtonsPerCubicMeter, val);
        }

        public static double DUT_CUBIC_METERS_PER_HOUR_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.CubicMetersPerHour, val);
        }

        public static double DUT_LITERS_PER_SECOND_SQUARE_METER_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.LitersPerSecondSquareMeter, val);
        }

        public static double DUT_METERS_PER_SECOND_FromApi(this double val)
        {
            return MyUnit.CovertFromAPI(UnitTypeId.MetersPerSecond, val);
        }
        #endregion XXX_FromAPI

    }
}
