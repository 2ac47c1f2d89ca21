// Stand-in for the Revit host (RevitAPI): the area and volume computation settings of a document,
// one settings element per document (made on first request), holding the boundary location per
// spatial element type (Finish until set).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementType { Room = 0, Space = 1 }

    public class AreaVolumeSettings : Element
    {
        private readonly Dictionary<SpatialElementType, SpatialElementBoundaryLocation> _locations = new Dictionary<SpatialElementType, SpatialElementBoundaryLocation>();
        private AreaVolumeSettings(Document document) : base(document) { }

        public static AreaVolumeSettings GetAreaVolumeSettings(Document document) =>
            document.Elements.OfType<AreaVolumeSettings>().FirstOrDefault() ?? new AreaVolumeSettings(document);

        public SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(SpatialElementType type) =>
            _locations.TryGetValue(type, out var l) ? l : SpatialElementBoundaryLocation.Finish;

        public void SetSpatialElementBoundaryLocation(SpatialElementBoundaryLocation location, SpatialElementType type) => _locations[type] = location;
    }
}
