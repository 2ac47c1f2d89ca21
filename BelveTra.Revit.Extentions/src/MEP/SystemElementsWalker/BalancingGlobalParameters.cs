/*
 * Names of the Revit parameters that the balancing code looks up by name on elements; they are
 * mutable static fields, not constants.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
    public class BalancingGlobalParameters
    {
        public static string PressureDropB_ParameterName = "Pressure Drop B";

        public static string Balanced_ParameterName = "Balanced";

        public static string CenterRadius_ParameterName = "Center Radius";

        public static string NominalDiameter_ParameterName = "Nominal Diameter";

        public static string PressureDrop_ParameterName = "Pressure Drop";
    }
}
