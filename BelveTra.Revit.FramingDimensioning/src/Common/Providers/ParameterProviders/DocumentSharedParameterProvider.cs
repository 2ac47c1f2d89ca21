/*
 * Lists the shared parameters found on elements of the categories that the document's shared
 * parameter bindings cover, each with the categories it was found in. Categories come from the
 * bindings first, then an optional predicate filters them; for each remaining category one
 * non-type element is inspected. Results are merged by parameter id so a parameter appears once
 * however many categories carry it.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.Common.Providers.ParameterProviders
{
    public partial class DocumentSharedParameterProvider : ISharedParameterProvider
    {
        private BelveTra.Common.ValueProviders.Interfaces.IProvider<Document> _documentProvider;

        public DocumentSharedParameterProvider(BelveTra.Common.ValueProviders.Interfaces.IProvider<Document> documentProvider)
        {
            _documentProvider = documentProvider;
        }

        public IEnumerable<ParameterWithCategories> Provide()
        {
            // Allows every category.
            return Provide((int i) => true);
        }

        /// <summary>
        /// Virtual; the parameterless Provide also routes through it.
        /// </summary>
        public virtual IEnumerable<ParameterWithCategories> Provide(Func<int, bool> categoryAllower)
        {
            return GetSharedParameters(categoryAllower);
        }

        public IEnumerable<ParameterWithCategories> GetSharedParameters(Func<int, bool> categoryAllower)
        {
            Dictionary<int, ParameterWithCategories> parameterWithCategories = new Dictionary<int, ParameterWithCategories>();
            HashSet<int> categories = GetCategoriesForSharedParameters();
            List<string> parameterNames = new List<string>();
            // Example: if a shared parameter with id 42 is on the inspected element of categories
            // A and B, one entry results with Categories {A, B}.
            foreach (int category in categories)
            {
                if (!categoryAllower(category))
                {
                    continue;
                }
                IEnumerable<Tuple<Parameter, bool>> parameters = GetParmetersFromCategory(_documentProvider.Provide(), category);

                foreach (Tuple<Parameter, bool> item in parameters)
                {
                    Parameter parameter = item.Item1;
                    bool isTypeParameter = item.Item2;
                    parameterNames.Add(parameter.Definition.Name);
                    // The first occurrence fixes the Parameter object and its type flag; later
                    // categories only add to its set.
                    if (!parameterWithCategories.ContainsKey(parameter.Id.IntegerValue))
                    {
                        parameterWithCategories.Add(parameter.Id.IntegerValue, new ParameterWithCategories(new HashSet<int>(), parameter, isTypeParameter));
                    }
                    parameterWithCategories[parameter.Id.IntegerValue].Categories.Add(category);
                }
            }
            return parameterWithCategories.Values;

        }

        private IEnumerable<Tuple<Parameter, bool>> GetParmetersFromCategory(Document document, int category)
        {
            ElementId categoryId = new ElementId(category);
            Element elementAsType = new FilteredElementCollector(document).OfCategoryId(categoryId).WhereElementIsElementType().FirstOrDefault();
            Element element = new FilteredElementCollector(document).OfCategoryId(categoryId).WhereElementIsNotElementType().FirstOrDefault();

            // Parameters come from that one instance element alone; a category with none in the
            // document contributes nothing, and each parameter is paired with false as its type
            // flag.
            return 
                GetSharedParametersFromElement(element)
                .Select(par => new Tuple<Parameter, bool>(par, false));
        }

        private IEnumerable<Parameter> GetSharedParametersFromElement(Element element)
        {
            // A null element gives an empty sequence instead of throwing.
            return element?.GetOrderedParameters().Where(p => p.IsShared) ?? Enumerable.Empty<Parameter>();
        }

        private HashSet<int> GetCategoriesForSharedParameters()
        {
            HashSet<int> categories = new HashSet<int>();
            List<BelveTra.ElementUtils.StorageClasses.ParameterBindingInformation> bindings = SharedParameterUtils.CollectExistingSharedParameterBindigs(_documentProvider.Provide());
            foreach (var item in bindings)
            {
                // Each binding's categories are unioned, so a category bound by several parameters
                // is visited once.
                IEnumerable<int> itemCategories = GetCategoriesOfParameterBinding(item.BindingType);
                categories.UnionWith(itemCategories);
            }
            return categories;
        }
    }
}
