/*
 * Returns the document's structural connection elements through GetElementsOfCategory, with
 * OST_StructConnections fixed in code rather than supplied by the caller.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;

namespace BelveTra.Common.ValueProviders.Implementations.ElementValues
{
    public class StructuralConnectionsProvider : IValueProvider<Document, List<Element>>
    {

        public List<Element> Provide(Document doc)
        {
            return doc.GetElementsOfCategory(BuiltInCategory.OST_StructConnections);
        }
    }
}
