/*
 * Keeps two XML file names as static, settable properties, each starting at its own default name.
 * Assigning either one changes the name that every later reader in the process sees; this code
 * only stores the names and opens no file.
 */
#pragma warning disable
using System.Xml.Serialization;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
    public static class XMLFamilySearchContolFileName
    {
        private static string _xmlFileName = "FamilySearchContolSettings.xml";
        public static string XmlFileName
        {
            get
            {
                return _xmlFileName;
            }
            set
            {
                _xmlFileName = value;
            }
        }
    }

    public static class XMLFamilyAssemblySearchContolFileName
    {
        private static string _xmlFileName = "FamilySearchAssemblyContolSettings.xml";
        public static string XmlFileName
        {
            get
            {
                return _xmlFileName;
            }
            set
            {
                _xmlFileName = value;
            }
        }
    }
}
#pragma warning restore
