/*
 * Wraps a family symbol so that it is shown by its family and type name, and converts whole symbol
 * lists into wrapper lists.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;

    public class FamilySymbolExt
    {
        public FamilySymbol Symbol { get; set; }

        public FamilySymbolExt() { }

        public FamilySymbolExt(FamilySymbol symbol)
        {
            this.Symbol = symbol;
        }

        public override string ToString()
        {
            return ElementInfoUtils.GetFamilyAndTypeName(this.Symbol);
        }

        public static List<FamilySymbolExt> ConvertFromList(List<FamilySymbol> familySymbols)
        {
            List<FamilySymbolExt> familySymbolsExt = new List<FamilySymbolExt>();

            try
            {
                // Each symbol gets one wrapper, in the same order; a null list throws inside the
                // try, so an empty list is returned instead.
                familySymbols.ForEach(x => familySymbolsExt.Add(new FamilySymbolExt(x)));
            }
            catch { }

            return familySymbolsExt;
        }
    }
}
