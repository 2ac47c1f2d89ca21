using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    /// <summary>Integer ids of built-in categories, for comparing with Category.Id.IntegerValue.</summary>
    public static class GlobalConstantsCategories
    {
        public const int StructuralFraming = (int)BuiltInCategory.OST_StructuralFraming;
    }
}
