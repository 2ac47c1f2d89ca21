/*
 * Runs a filtering element provider and casts its result list to T. A null or empty result becomes
 * a new empty list instead.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Common.ValueProviders.Implementations.Elements
{
    public class ElementProviderWithCast<T> : IValueProvider<Document, List<T>>
    {
        public ElementsProviderWithFiler Provider { get; set; }
        public ElementProviderWithCast(ElementsProviderWithFiler elementProvider)
        {
            Provider = elementProvider;
        }

        public List<T> Provide(Document doc)
        {
            var elements = Provider.Provide(doc);
            if (!elements.IsNullOrEmptyIList())
            {
                // Cast<T> throws InvalidCastException during ToList if any element is not a T, and
                // nothing here catches that exception.
                return elements.Cast<T>().ToList();
            }
            return new List<T>();
        }
    }
}
