using Ac.Mui;

namespace BelveTra.Revit.Extentions.Forms.SharedParameterCreationManager
{
    /// <summary>
    /// Column names of the shared-parameter table. The shown columns are named by their caption
    /// codes, which the form's grouping fields (SharedParameterCreationManagerFormControler) name;
    /// the hidden ones carry the definition, the file path and the built-in type data.
    /// </summary>
    public static class SharedCreationManagerConstants
    {
        public static string column_Selected = "globalCaptionSelected";
        public static string column_FileName = "globalCaptionFileName";
        public static string column_Group = "globalCaptionGroup";
        public static string column_ParameterName = "globalCaptionParameterName";
        public static string column_ParameterType = "globalCaptionParameterType";
        public static string column_ParameterGroup = "globalCaptionParameterGroup";
        public static string column_IsInstance = "globalCaptionIsInstance";
        public static string column_ParameterUnits = "columnHeaderParameterUnits";
        public static string column_ParameterValue = "columnHeaderParameterValue";
        public static string column_GUID = "guid";
        public static string column_FilePath = "FilePath";
        public static string column_ParameterDefinition = "ParameterDefinition";
        public static string column_BuiltInStorageType = "BuiltInStorageType";
        public static string column_BuiltInUnits = "BuiltInUnits";
        public static string column_BuiltInType = "BuiltInType";

        /// <summary>The column's name in the list of selectable columns: its caption.</summary>
        public static string GetColumnName(string columnName)
        {
            return Localization.GetString(GetGlobalCaptionName(columnName));
        }

        /// <summary>The caption code of the column, which is its name.</summary>
        public static string GetGlobalCaptionName(string columnName)
        {
            return columnName;
        }
    }
}
