/*
 * Shared string names for interference-check rules. The four parameter names are the shape
 * parameters added to a rule's RuleParameterSet. The field names serve as grid column names,
 * lookup table names and data column names in the controller. They are public static fields, not
 * readonly, so any code can reassign them.
 */
namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheck
{
    public class InterferenceCheckConstants
    {
        public InterferenceCheckConstants() { }

        public static string Width_ParameterName = "Width";
        public static string Height_ParameterName = "Height";
        public static string Radius_ParameterName = "Radius";
        public static string Depth_ParameterName = "Depth";

        /// <summary>
        /// The configuration's key field; each rule row stores a new Guid string here.
        /// </summary>
        public static string Guid_FieldName = "Guid";
        public static string RuleParameterSet_FieldName = "RuleParameterSet";
        public static string RelatedCategory_FieldName = "RelatedCategory";
        public static string RelatedCategory1_FieldName = "RelatedCategory1";
        public static string RuleName_FieldName = "RuleName";
        public static string InsertFamilyType_FieldName = "InsertFamilyType";
        public static string FunctionName_FieldName = "FunctionName";
        public static string Shape_FieldName = "Shape";
        public static string Active_FieldName = "Active";
    }
}
