/*
 * Carries a search request as plain text settings and keeps two replaceable file names for XML
 * search settings. The first text, type and condition triple is what the search manager reads.
 */
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Forms
{
    public class MSearchRequestManager
    {


        /// <summary>
        /// Text that names are compared against.
        /// </summary>
        public string SearchText { get; set; }
        /// <summary>
        /// Must equal a localized combo box string to select family name or type name mode.
        /// </summary>
        public string SearchType { get; set; }
        public string SearchCondition { get; set; }

        public string SearchTextAnd { get; set; }
        public string SearchTypeAnd { get; set; }
        public string SearchConditionAnd { get; set; }



    }

    public static class XMLFamilySearchContolFileName
    {
        /// <summary>
        /// Default file name; since the field is static, setting XmlFileName changes it for every
        /// user of this class.
        /// </summary>
        private static string _xmlFileName = "FamilySearchContolSettings.xml";
        public static string XmlFileName
        {
            get { return _xmlFileName; }
            set
            {
                _xmlFileName = value;
            }
        }


    }

    public static class XMLFamilyAssemblySearchContolFileName
    {
        /// <summary>
        /// Separate default name, so these settings are kept apart from the family search file.
        /// </summary>
        private static string _xmlFileName = "FamilySearchAssemblyContolSettings.xml";
        public static string XmlFileName
        {
            get { return _xmlFileName; }
            set
            {
                _xmlFileName = value;
            }
        }


    }
}
