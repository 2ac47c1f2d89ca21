using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.StorageClasses
{
    /// <summary>
    /// The family types an insert form offers: a type is offered when no item rejects it.
    /// </summary>
    public class FamilySymbolsData
    {
        public List<FamilySymbolsDataItem> Items = new List<FamilySymbolsDataItem>();
    }

    /// <summary>
    /// Limits the types of one category to one family; types of other categories pass.
    /// </summary>
    public class FamilySymbolsDataItem
    {
        public int CategoryId;
        public string FamilyName;

        public bool AllowFamilySymbol(FamilySymbol familySymbol)
        {
            if (familySymbol?.Category == null || familySymbol.Category.Id.IntegerValue != CategoryId)
                return true;
            return string.IsNullOrEmpty(FamilyName) || familySymbol.FamilyName == FamilyName;
        }
    }
}
