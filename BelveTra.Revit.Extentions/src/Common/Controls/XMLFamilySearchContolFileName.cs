/*
 * Static holder of the family search settings XML file name. Assigning XmlFileName changes it for
 * all later readers.
 */
namespace BelveTra.Revit.Extentions.Common.Controls
{
    public static class XMLFamilySearchContolFileName
    {
        static private string _xmlFileName = "FamilySearchContolSettings.xml";
        public static string XmlFileName
        {
            get { return XMLFamilySearchContolFileName._xmlFileName; }
            set { XMLFamilySearchContolFileName._xmlFileName = value; }
        }
    }
}
