/*
 * Ignores the document and returns a fresh empty element list, for places that need a provider but
 * no elements.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Common.ValueProviders.Implementations.Elements
{
    public class ElementsProviderEmpty : IValueProvider<Document, List<Element>>
    {
        public List<Element> Provide(Document doc)
        {
            return new List<Element>();
        }
    }
}
