/*
 * Lazily yields a family's symbols by looking up each symbol Id in the family's document. A null
 * family yields nothing.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.FamilySymbolProviders {
    public class FamilySymbolsProviderLazy: IValueProvider<Family, IEnumerable<FamilySymbol>> {
        public IEnumerable<FamilySymbol> Provide(Family f) {
            var ids = f?.GetFamilySymbolIds();
            if (ids != null) {
                // An Id whose element is not a FamilySymbol yields null.
                foreach (ElementId id in ids) yield return f.Document.GetElement(id) as FamilySymbol;
            }
        }
    }
}
