/*
 * Static holder of the assembly search settings XML file name. Assigning XmlFileName changes the
 * name that every later reader in the process gets.
 */
namespace BelveTra.Revit.Extentions.Common.Controls
{
    public static class XMLFamilyAssemblySearchContolFileName
    {
        static private string _xmlFileName = "FamilySearchAssemblyContolSettings.xml";
        public static string XmlFileName
        {
            get { return XMLFamilyAssemblySearchContolFileName._xmlFileName; }
            set { XMLFamilyAssemblySearchContolFileName._xmlFileName = value; }
        }
    }
}
