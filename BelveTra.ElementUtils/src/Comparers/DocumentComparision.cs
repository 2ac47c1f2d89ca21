/*
 * Treats two Revit documents as equal when both are non-null and share title, family-document flag
 * and path name; hash codes come from each document's own GetHashCode.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.ElementUtils.Comparers
{
    public class DocumentComparision : IEqualityComparer<Document>
    {
        public bool Equals(Document x, Document y)
        {
            // Two nulls compare unequal.
            if (x != null && y != null)
            {
                if (x.Title ==  y.Title && x.IsFamilyDocument == y.IsFamilyDocument &&
                    x.PathName == y.PathName)
                {
                    return true;
                }
            }
            return false;
        }
        public int GetHashCode(Document doc)
        {
            return doc.GetHashCode();
        }
    }
}
