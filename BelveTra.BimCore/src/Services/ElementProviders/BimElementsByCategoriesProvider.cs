/*
 * Binds a fixed category list to a by-categories elements provider, so it can serve as a
 * parameterless elements provider. Each Provide call passes the same list through.
 */
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.ElementProviders {
    public class BimElementsByCategoriesProvider: IIBimElementsProvider {
        List<BuiltInCategory> Categories;
        IIBimElementsByCategoriesProvider _elementsProviderByCategories;

        public BimElementsByCategoriesProvider(List<BuiltInCategory> categories, IIBimElementsByCategoriesProvider elementsProviderByCategories) {
            // The list is stored by reference, so if the caller changes it after construction,
            // later Provide calls see the change.
            Categories = categories;
            _elementsProviderByCategories = elementsProviderByCategories;
        }

        public IEnumerable<IBimElement> Provide() {
            return _elementsProviderByCategories.Provide(Categories);
        }
    }
}
