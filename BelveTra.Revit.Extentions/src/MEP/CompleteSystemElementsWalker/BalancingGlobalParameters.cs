/*
 * Holds the names of the parameters that Balancer looks up on Revit elements. The fields are
 * static and writable, so changing one affects every later lookup.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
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
