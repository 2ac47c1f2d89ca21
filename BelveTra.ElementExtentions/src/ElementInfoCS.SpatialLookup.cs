using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// The geometric room and space lookups of ElementInfoCS: in the element's own document first,
    /// then at the element's location in the linked documents.
    /// </summary>
    public partial class ElementInfoCS
    {
        public static Room GetRoom(Element element, List<Document> linkedDocuments, bool skipIfPhaseNull)
        {
            Room room = SpatialElementUtils.GetRoom(element, true, skipIfPhaseNull);
            if (room == null && linkedDocuments != null)
            {
                XYZ point = LocationUtils.GetLocationPointPoint(element);
                room = linkedDocuments.Select(d => d.GetRoomAtPoint(point)).FirstOrDefault(r => r != null);
            }
            return room;
        }

        /// <summary>With skipIfPhaseNull an element without a phase gets no space.</summary>
        public static Autodesk.Revit.DB.Mechanical.Space GetSpace(Element element, List<DocumentInfo> linkedDocumentsInformation, bool skipIfPhaseNull)
        {
            Phase phase = PhaseUtils.GetPhase(element);
            if (phase == null && skipIfPhaseNull)
                return null;
            Autodesk.Revit.DB.Mechanical.Space space = element.GetSpace(phase);
            if (space == null && linkedDocumentsInformation != null)
            {
                XYZ point = LocationUtils.GetLocationPointPoint(element);
                space = linkedDocumentsInformation.Where(x => x.LinkDocInst != null)
                    .Select(x => x.Doc.GetSpaceAtPoint(x.OfPointInInstance(point))).FirstOrDefault(s => s != null);
            }
            return space;
        }
    }
}
