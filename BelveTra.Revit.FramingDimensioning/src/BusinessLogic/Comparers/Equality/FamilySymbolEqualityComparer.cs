/*
 * Treats two family symbols as equal when their element ids have the same integer value and hashes
 * by that value, so it matches the same type rather than types with alike properties.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class FamilySymbolEqualityComparer : IEqualityComparer<FamilySymbol>
    {
        public bool Equals(FamilySymbol symbol1, FamilySymbol symbol2)
        {
            return symbol1.Id.IntegerValue == symbol2.Id.IntegerValue;
        }

        public int GetHashCode(FamilySymbol symbol)
        {
            return symbol.Id.IntegerValue.GetHashCode();
        }
    }
}
