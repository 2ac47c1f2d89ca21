/*
 * Returns a document's elements in the category chosen at construction, delegating the search to
 * the GetElementsOfCategory extension.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Common.ValueProviders.Implementations.ElementValues
{
    public class ElementsProviderOfCategory : IValueProvider<Document, List<Element>>
    {
        /// <summary>
        /// The INVALID default is replaced in the constructor, so each instance is bound to the one
        /// category it was given.
        /// </summary>
        BuiltInCategory _bic = BuiltInCategory.INVALID;
        public ElementsProviderOfCategory(BuiltInCategory bic)
        {
            _bic = bic;
        }

        public List<Element> Provide(Document doc)
        {
            return doc.GetElementsOfCategory(_bic);
        }
    }
}
