/*
 * Gives each left and right top-plate segment a face plane through its start point, with the
 * normal chosen by GetNormal. A stored sloped-face normal, reversed, takes priority; otherwise the
 * normal depends on whether the frame rotates that top segment by slope.
 */
using BelveTra.Geometry;
using BelveTra.Utilities;

using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class TopProfileSegmentsFacePlaneFiller : ProfileSegmentsFacePlaneFillerBase
    {
        public TopProfileSegmentsFacePlaneFiller(TotalFrame frame) : base(frame)
        {
        }

        public void Fill(TopProfileModel model)
        {
            // Each group is filled on its own, so a failure in the left group does not leave the
            // right group unfilled.
            try
            {
                Fill(model?.LeftSegmentGroup?.Segments);
            }
            catch
            {
            }
            try
            {
                Fill(model?.RightSegmentGroup?.Segments);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the bottom filler, the computed normals are not reversed: an unrotated segment
        /// gets BeamCreator's ground-perpendicular vector, and a rotated one gets its curve
        /// direction crossed with the frame normal, so swapping those operands would flip it.
        /// </summary>
        public override XYZ GetNormal(ProfileSegment segment)
        {
            bool c = segment.GetSetting("ThisProfileCurveJoinsToSlopedFaceWithNormal",
                out SerializableXYZ serNorm);
            if (c)
            {
                return serNorm.GetXYZ().Negate();
            }
            else
            {
                bool isRotatedBySlope = TotalFrameExtensionMethods.IsTopRotateBySlope(_frame, segment);
                if (!isRotatedBySlope)
                {
                    return BeamCreator.GetVectorPerpendicularWithGround(_frame.CommonWallFrameInfo.FrameV, segment.ProfileCurve.GetVector());
                }
                else
                {
                    XYZ result = segment.ProfileCurve.GetVector()
                        .CrossProduct(_frame.CommonWallFrameInfo.FrameV.Normal);
                    return result;
                }
            }
        }
    }
}
