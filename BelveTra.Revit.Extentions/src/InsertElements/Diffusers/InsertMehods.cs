using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.InsertElements.Diffusers
{
    public class InsertMehods
    {
        /// <summary>
        /// A temporary floor over the space's outline at the given height above its level, to host
        /// face-based instances; null when the space has no boundary or no level.
        /// </summary>
        public static Floor CreteTmpFloor(SpatialElement spatialElement, double elevation)
        {
            Level level = spatialElement.GetLevel();
            var segments = spatialElement.GetBoundarySegments(new SpatialElementBoundaryOptions());
            if (level == null || segments == null || segments.Count == 0) return null;
            var profile = new CurveArray();
            Transform up = Transform.CreateTranslation(new XYZ(0, 0, level.Elevation + elevation - segments[0][0].GetCurve().GetEndPoint(0).Z));
            foreach (BoundarySegment segment in segments[0])
                profile.Append(segment.GetCurve().CreateTransformed(up));
            return spatialElement.Document.Create.NewFloor(profile, false);
        }
    }
}
