namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// How new window and door types are named: Name + Separator + Suffix (the suffix is the
    /// size text), or the default naming when Name is TypeNamingXML.DefaultString.
    /// </summary>
    public class NewTypeNaming
    {
        public string Name = TypeNamingXML.DefaultString;
        public string Separator = "_";
        public string Suffix = string.Empty;

        public NewTypeNaming()
        {
        }

        public NewTypeNaming(string name, string separator, string suffix)
        {
            Name = name;
            Separator = separator;
            Suffix = suffix;
        }
    }

    /// <summary>The files the window and door naming is stored in, and the name of the default naming.</summary>
    public static class TypeNamingXML
    {
        public const string DefaultString = "default";
        public const string WindowsTypeNamingFile = "WindowsTypeNaming.xml";
        public const string DoorsTypeNamingFile = "DoorsTypeNaming.xml";
    }

    /// <summary>Asks the user how a new type made from a family type is named.</summary>
    public interface ITypeNamingController
    {
        NewTypeNaming ShowForm(Autodesk.Revit.DB.FamilySymbol fs);
    }
}
