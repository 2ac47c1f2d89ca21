/*
 * Chooses the length and normal directions of a frame's base plane at a point. When the host's
 * location curve is an arc, both come from the arc at that point; otherwise the vectors passed in
 * are returned unchanged.
 */
using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.ArcModel
{
    public class FrameVectorsAtPoint
    {

        internal static FrameBasePlaneVectors GetVectorsAtPointWhenConnectedToOtherFrame(FramingHost frameHost, XYZ point, XYZ directionInFrameLengthAnySide, XYZ frameNormalDirection)
        {
            // An arc's tangent and normal turn along the curve, so they must be taken at the given
            // point; any other curve keeps the caller's fixed directions.
            if (LocationUtils.GetLocationCurveCurve(frameHost.ParentHost) is Arc arc)
            {
                XYZ directionInFrameLength = arc.GetArcTangetVectorAtPoint(point);
                XYZ _frameNormalDirection = arc.GetArcNormalAtPoint(point);
                return new FrameBasePlaneVectors(directionInFrameLength, _frameNormalDirection);
            }
            return new FrameBasePlaneVectors(directionInFrameLengthAnySide, frameNormalDirection);
        }
    }
}
