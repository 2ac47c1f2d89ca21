/*
 * Pairs a placed instance with its grid cell; the two static helpers flatten lists of such entries
 * into element ids or instances.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.InsertElements
{
    /// <summary>
    /// An instance placed in a grid cell: the instance, its insertion point and its 1-based X/Y cell.
    /// </summary>
    public class InsertedElement
    {
        public FamilyInstance Fi { get; set; }
        public XYZ Point { get; set; }
        public int XIndex { get; set; }
        public int YIndex { get; set; }

        public InsertedElement(FamilyInstance fi, XYZ point, int x, int y)
        {
            Fi = fi;
            Point = point;
            XIndex = x;
            YIndex = y;
        }

        public static List<ElementId> ToElementIds(IEnumerable<InsertedElement> elements)
        {
            // Entries with a null instance are dropped, so the list may be shorter than the input;
            // an empty input gives an empty list.
            return elements.Where(ie => ie.Fi != null).Select(ie => ie.Fi.Id).ToList();
        }

        public static List<FamilyInstance> ToFamilyInstances(IEnumerable<InsertedElement> elements)
        {
            // Uses the same null filter as ToElementIds and keeps the input order.
            return elements.Where(ie => ie.Fi != null).Select(ie => ie.Fi).ToList();
        }
    }
}
