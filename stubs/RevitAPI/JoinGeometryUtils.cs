// Stand-in for the Revit host (RevitAPI): joined geometry between elements, kept per document.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class JoinGeometryUtils
    {
        private static readonly Dictionary<Document, List<(ElementId, ElementId)>> Joins = new Dictionary<Document, List<(ElementId, ElementId)>>();

        public static void JoinGeometry(Document document, Element first, Element second)
        {
            if (!Joins.TryGetValue(document, out var joins)) Joins[document] = joins = new List<(ElementId, ElementId)>();
            // An already joined pair is silently skipped and no geometry is cut here; Revit throws
            // an ArgumentException when the elements are already joined.
            if (!AreElementsJoined(document, first, second)) joins.Add((first.Id, second.Id));
        }

        public static bool AreElementsJoined(Document document, Element first, Element second) =>
            GetJoinedElements(document, first).Contains(second.Id);

        public static ICollection<ElementId> GetJoinedElements(Document document, Element element) =>
            Joins.TryGetValue(document, out var joins)
                ? joins.Where(j => j.Item1 == element.Id || j.Item2 == element.Id).Select(j => j.Item1 == element.Id ? j.Item2 : j.Item1).ToList()
                : new List<ElementId>();
    }
}
