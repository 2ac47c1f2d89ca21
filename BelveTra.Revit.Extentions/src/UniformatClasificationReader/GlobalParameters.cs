/*
 * Holds the shared names used by the classification reader: the classification data file names,
 * the CCS space classification column names, and a few column captions. The captions come from
 * localized resources or from Revit's labels for built-in parameters. They are static fields, so
 * they are computed once, when the class is first used. GetLevelNameTitle turns a caption template
 * into a per-level title.
 */
using Autodesk.Revit.DB;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader
{
    public class GlobalParameters
    {
        public static string File_uniformatClassification = "UniformatClassifications.txt";
        public static string File_omniClassClassification = "OmniClassTaxonomy.txt";

        public static string File_CunecoClassificationFileName = "CunecoCssClassifications.xml";
        public static string File_CunecoClassificationFileNameTMP = "tmpCunecoCssClassifications.xml";
        public static string File_CCSSpaceFunctionClassification = "CCSSpaceFunctionClassification.xml";

        /// <summary>
        /// Resolved from the localization resources when the class is initialized, so it follows
        /// the UI language active at that moment.
        /// </summary>
        public static string column_ID = Localization.GetString("globalCaptionId");

        /// <summary>
        /// Prefix string; every CCS column name declared below starts with it.
        /// </summary>
        public static string column_MakeVisibleParamStartingString = "CCS";

        public static string column_CCSSpaceClassCode = "CCSSpaceClassCode";
        public static string column_CCSSpaceClassDescription = "CCSSpaceClassDescription";
        public static string column_CCSMainClassCode = "CCSMainClassCode";
        public static string column_CCSSpaceMainClassDescription = "CCSSpaceMainClassDescription";
        public static string column_CCSClassCodeAndDescription = "CCSClassCodeAndDescription";
        public static string column_CCSSubClassCodeAndDescription = "CCSSubClassCodeAndDescription";

        public static string column_GUID = "AGAGUID";

        /// <summary>
        /// LabelUtils returns the label Revit itself shows for the built-in parameter, in Revit's
        /// current language, rather than a fixed string.
        /// </summary>
        public static string Column_Category = LabelUtils.GetLabelFor(BuiltInParameter.ELEM_CATEGORY_PARAM);
        public static string Column_Code = Localization.GetString("columnNameCode");
        public static string Column_Title = LabelUtils.GetLabelFor(BuiltInParameter.RBS_OMNICLASS_TITLE);
        public static string All_CategoryName = Localization.GetString("globalCaptionAll");

        /// <summary>
        /// levelTitle is a composite format template that receives the index as {0}. For example,
        /// "Level {0}" with i = 2 gives "Level 2". A template without a placeholder comes back
        /// unchanged, and one that refers to {1} throws FormatException.
        /// </summary>
        public static string GetLevelNameTitle(string levelTitle, int i)
        {
            return string.Format(levelTitle, i.ToString());
        }
    }
}
