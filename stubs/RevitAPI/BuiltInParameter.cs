// Stand-in for the Revit host (RevitAPI): ids of the built-in parameters the suite reads.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK = -1001203,
        ALL_MODEL_TYPE_MARK = -1001205,
        ALL_MODEL_INSTANCE_COMMENTS = -1010106,
        ELEM_FAMILY_PARAM = -1002052,
        ELEM_TYPE_PARAM = -1002051,
        SYMBOL_NAME_PARAM = -1002002,
        WALL_BASE_CONSTRAINT = -1001107,
        WALL_BASE_OFFSET = -1001108,
        WALL_USER_HEIGHT_PARAM = -1001300,
    }
}
