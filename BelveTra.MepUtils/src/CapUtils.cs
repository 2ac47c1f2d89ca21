/*
 * Reports whether an element is a family instance whose family's part-type parameter equals 9; any
 * exception thrown while reading the family or parameter makes the answer false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using System;

namespace BelveTra.MepUtils
{
    public class CapUtils
    {
        public static bool IsCap(Element element)
        {
            // Null and anything that is not a family instance are rejected here.
            if (!(element is FamilyInstance fi))
                return false;
            try
            {
                var partType = ParameterUtilsAc.GetParameterValueAsInteger(fi.Symbol.Family, BuiltInParameter.FAMILY_CONTENT_PART_TYPE, -1);
                if (partType == 9)
                    return true;
            }
            catch (Exception) { }
            return false;
        }
    }
}
