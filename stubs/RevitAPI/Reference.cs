// Stand-in for the Revit host (RevitAPI): Reference to an element (or one of its geometry objects).
namespace Autodesk.Revit.DB
{
    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        /// <summary>A reference to one geometry object of the element.</summary>
        public Reference(Element element, GeometryObject geometryObject) : this(element) { GeometryObject = geometryObject; }
        internal GeometryObject GeometryObject { get; }
        public ElementId ElementId { get; }
        public ElementId LinkedElementId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The picked point, for a reference the user picked.</summary>
        public XYZ GlobalPoint { get; set; }
        /// <summary>The element's unique id, and the index of the geometry object among the element's when there is one.</summary>
        public string ConvertToStableRepresentation(Document document)
        {
            var element = document.GetElement(ElementId);
            return GeometryObject == null ? element.UniqueId : element.UniqueId + ":" + GeometryObject.Id;
        }

        /// <summary>The reference of the element whose unique id leads the representation; null when none has it.</summary>
        public static Reference ParseFromStableRepresentation(Document document, string representation)
        {
            string uniqueId = representation?.Split(':')[0];
            foreach (Element element in document.Elements)
                if (element.UniqueId == uniqueId) return new Reference(element);
            return null;
        }

        /// <summary>The same reference, seen through the link instance.</summary>
        public Reference CreateLinkReference(RevitLinkInstance linkInstance) =>
            new Reference(ElementId, GeometryObject) { LinkedElementId = ElementId, GlobalPoint = GlobalPoint };

        /// <summary>Same element and same geometry object.</summary>
        public bool EqualTo(Reference other) => other != null && other.ElementId == ElementId && ReferenceEquals(other.GeometryObject, GeometryObject);

        private Reference(ElementId elementId, GeometryObject geometryObject) { ElementId = elementId; GeometryObject = geometryObject; }

        /// <summary>A reference to one end of an edge.</summary>
        internal Reference(ElementId elementId, Edge edge, int endIndex) : this(elementId, edge) { EndIndex = endIndex; }
        /// <summary>The end of the edge this reference is to; -1 for the whole object.</summary>
        internal int EndIndex { get; } = -1;
    }
}
