/*
 * Treats two Revit elements as equal when their integer ids match, regardless of which document
 * each came from.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.BimCore.Services.Parameters;

public class ElementEqualityComparer : IEqualityComparer<Element>
{
    public bool Equals(Element x, Element y)
        => x.Id.IntegerValue == y.Id.IntegerValue;

    public int GetHashCode(Element obj)
        => obj.Id.IntegerValue.GetHashCode();
}
