/*
 * Compares elements by the name of their type element, cached per element id; an element whose
 * type can't be found gets an empty string.
 */
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    internal class ElementEqualityComparerByTypeName : CachedByValueEqualityComparer<Element, Object>
    {
        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override object GetValue(Element item)
        {
            Element element = item.Document.GetElement(item.GetTypeId());
            return element == null ? string.Empty : element.Name;
        }
    }
}
