/*
 * Compares elements by the family name of their FamilySymbol type, cached per element id.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    public class ElementEqualityComparerByFamilyName : CachedByValueEqualityComparer<Element, Object>
    {
        protected override object GetId(Element item)
        {
            return item.Id.IntegerValue;
        }

        protected override object GetValue(Element item)
        {
            FamilySymbol element = item.Document.GetElement(item.GetTypeId()) as FamilySymbol;
            // Elements whose type isn't a FamilySymbol all get an empty string and so compare
            // equal to each other.
            return element == null ? string.Empty : element.FamilyName;
        }
    }
}
