/*
 * Returns the document's Roofs elements through GetElementsOfCategory, with OST_Roofs fixed in
 * code rather than passed in by the caller.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Common.ValueProviders.Implementations.ElementValues
{
    public class RoofProvider : IValueProvider<Document, List<Element>>
    {
        public List<Element> Provide(Document doc)
        {
            return doc.GetElementsOfCategory(BuiltInCategory.OST_Roofs);
        }
    }
}
