/*
 * Extension methods that hand a value to CovertToAPI, choosing its unit in three ways: from a
 * parameter or FormatOptions, from the document's project units for a spec, or from a fixed
 * UnitTypeId. The Parameter overload of Parameter_DUT_ToApi is also the first step of the
 * parameter chains in UnitsFromApiConversionExtensionMethods. DUT_PASCALS_ToApi and
 * DUT_LITERS_PER_SECOND_ToApi feed that class's To_Parameter_Dut chains. None of these methods
 * catch exceptions.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.UnitUtilities
{
    public static class UnitsToApiConversionExtensionMethods
    {
        #region ParameterDut (double val, Parameter p) convert to api (from the currently applied parameter unit)

        /// <summary>
        /// val is read as being in whatever unit p currently uses, so the same number is
        /// interpreted differently for a parameter set to millimeters and one set to feet.
        /// </summary>
        public static double Parameter_DUT_ToApi(this double val, Parameter p)
        {
            return val.CovertToAPI(p.GetUnitTypeId());
        }

        /// <summary>
        /// Overload for when only FormatOptions are available, such as the result of
        /// doc.GetUnits().GetFormatOptions(spec), which the document methods below build inline.
        /// </summary>
        public static double Parameter_DUT_ToApi(this double val, FormatOptions fo)
        {
            return val.CovertToAPI(fo.GetUnitTypeId());
        }

        #endregion ParameterDut (double val, Parameter p) convert to api (from the currently applied parameter unit)

        #region RevitAPI Document (project units) to DUT

        /// <summary>
        /// Each document method looks up the project's current unit for one spec at call time, so
        /// changing project units changes how the same val is interpreted.
        /// </summary>
        public static double Document_Length_DUT_ToApi(this double val, Document doc)
        {
            return val.CovertToAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
        }

        public static double Document_Angle_DUT_ToApi(this double val, Document doc)
        {
            return val.CovertToAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.Angle).GetUnitTypeId());
        }

        /// <summary>
        /// Document-first forms of the length and angle methods for call sites that start from doc;
        /// they only swap the argument order.
        /// </summary>
        public static double Length_DUT_ToApi(this Document doc, double val) => val.Document_Length_DUT_ToApi(doc);

        public static double Angle_DUT_ToApi(this Document doc, double val) => val.Document_Angle_DUT_ToApi(doc);

        /// <summary>
        /// Velocity and angle have no document-based FromApi counterpart, unlike airflow and area.
        /// </summary>
        public static double Document_HVAC_Velocity_DUT_ToApi(this double val, Document doc)
        {
            return val.CovertToAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.HvacVelocity).GetUnitTypeId());
        }

        public static double Document_UT_HVAC_Airflow_DUT_ToApi(this double val, Document doc)
        {
            return val.CovertToAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.AirFlow).GetUnitTypeId());
        }

        public static double Document_Area_DUT_ToApi(this double val, Document doc)
        {
            return val.CovertToAPI(doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId());
        }

        #endregion RevitAPI Document (project units) to DUT

        #region the XXX_ToAPI methods

        /// <summary>
        /// Fixed-unit conversions matching the XXX_FromAPI region, independent of document
        /// settings.
        /// </summary>
        public static double DUT_CELSIUS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Celsius);
        }

        public static double DUT_LITERS_PER_SECOND_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.LitersPerSecond);
        }

        public static double DUT_WATTS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Watts);
        }

        public static double DUT_SQUARE_METERS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.SquareMeters);
        }

        public static double DUT_KILOWATT_HOURS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.KilowattHours);
        }

        public static double DUT_DEGREES_AND_MINUTES_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.DegreesMinutes);
        }

        public static double DUT_WATTS_PER_SQUARE_METER_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.WattsPerSquareMeter);
        }

        public static double DUT_PASCALS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Pascals);
        }

        public static double DUT_MILLIMETERS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Millimeters);
        }

        public static double DUT_DECIMAL_INCHES_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Inches);
        }

        public static double DUT_KILOGRAMS_MASS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Kilograms);
        }

        public static double DUT_METERS_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.Meters);
        }

        public static double DUT_KILOGRAMS_PER_CUBIC_METER_ToApi(this double val)
        {
            return val.CovertToAPI(UnitTypeId.KilogramsPerCubicMeter);
        }

        #endregion the XXX_ToAPI methods
    }
}
