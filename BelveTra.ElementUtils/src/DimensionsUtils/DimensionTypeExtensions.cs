/*
 * Reads the dimension type's DIM_STYLE_DIM_LINE_SNAP_DIST built-in parameter as a double through
 * ParameterUtilsAc, passing 0 as the final argument.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.ElementUtils.DimensionsUtils
{
    public static class DimensionTypeExtensions
    {
        public static double GetSnapDistance(this DimensionType dimensionType)
        {
            return ParameterUtilsAc.GetParameterValueAsDouble(dimensionType, Autodesk.Revit.DB.BuiltInParameter.DIM_STYLE_DIM_LINE_SNAP_DIST, 0d);
        }
    }
}
