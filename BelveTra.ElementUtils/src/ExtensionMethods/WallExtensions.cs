/*
 * Tests whether a parameter belongs to a fixed list of built-in wall parameters, matched against
 * the enum value ParameterUtilsAc resolves for it.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils.ExtensionMethods
{
    public static class WallExtensions
    {
        /// <summary>
        /// Public and mutable, so entries added or removed anywhere change the result of
        /// IsWallConstrainsParameter for every caller.
        /// </summary>
        public static List<BuiltInParameter> WallConsrainsParameters = new List<BuiltInParameter>()
        {
            (BuiltInParameter)(-1001122),
            BuiltInParameter.WALL_BASE_CONSTRAINT, // -1001107
            BuiltInParameter.WALL_BASE_OFFSET, // -1001108
            (BuiltInParameter)(-1001118),
            (BuiltInParameter)(-1012829),
            BuiltInParameter.WALL_HEIGHT_TYPE, // -1001103
            BuiltInParameter.WALL_USER_HEIGHT_PARAM, // -1001105
            BuiltInParameter.WALL_TOP_OFFSET, // -1001109
            (BuiltInParameter)(-1001117),
            (BuiltInParameter)(-1012828),
            (BuiltInParameter)(-1001007),
            (BuiltInParameter)(-1001713),
        };

        public static bool IsWallConstrainsParameter(this Parameter p)
        {
            var isWallParameter = false;
            // The parameter's enum is resolved again for each list entry until one matches; if
            // resolution throws, the catch leaves the result false.
            try
            {
                isWallParameter =
                WallConsrainsParameters
                .Any(x => x == ParameterUtilsAc.GetBuiltInParameterEnum(p));
            }
            catch
            {
            }

            return isWallParameter;
        }
    }
}
