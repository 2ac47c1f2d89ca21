/*
 * Produces a key for a BIM element by handing its Revit element to an
 * ElementCategoryFamilyAssemblyGroupKeyProvider. DirectShape elements are the exception and all
 * get one fixed key.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.ValueProviders.Implementations.ElementUniqueIds;

namespace BelveTra.BimCore.Services.ElementIdProviders {
    public class CategoryFamilyAssemblyGroupGuidProvider: IIBimElementUniqueGuidProvider {
        IElementUniqueGuidProvider _keyProvider;
        public CategoryFamilyAssemblyGroupGuidProvider() {
            _keyProvider = new ElementCategoryFamilyAssemblyGroupKeyProvider();
        }

        public string Provide(IBimElement item) {
            // Every DirectShape gets this same string, so a distinct on this key keeps only one of
            // them.
            if (item?.E is DirectShape) return "DirectShape-KeepOnlyOneAfterDistinct";
            return _keyProvider.Provide(item?.E);
        }
    }
}
