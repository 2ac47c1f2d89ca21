/*
 * Shared static settings: a list of integer parameter identifiers excluded from copying, and the
 * two parameter names "Cut Angle End" and "Cut Angle Start".
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;

namespace BelveTra.ElementExtentions
{
    public static class GlobalSettings
    {
        public static List<int> DontCopySuchParameters = new List<int>()
        {
            -1002051,
            -1002052,
            -1002002,
            -1002050,
            -1002000,
            -1002001,
        };

        public static string CUT_ANGLE_END = "Cut Angle End";

        public static string CUT_ANGLE_START = "Cut Angle Start";
    }
}
