/*
 * Holds three identifier strings in public static fields that are not readonly, so any code can
 * reassign them for the whole process.
 */
using BelveTra.BimCore.Models.NamingPartInfo;
using Autodesk.Revit.DB;

namespace BelveTra.BimCore.Models.Parameters
{
    public static class ParamInfoGuids
    {
        public static string Id_Param = "ID_PARAM-Instance--1--1002100";
        public static string Mark_by_Door_Number_Param = "DOOR_NUMBER-Instance--1--1001203";
        public static string Mark_All_Model_Mark_Param = "ALL_MODEL_MARK-Instance--1--1001203";
    }
}
