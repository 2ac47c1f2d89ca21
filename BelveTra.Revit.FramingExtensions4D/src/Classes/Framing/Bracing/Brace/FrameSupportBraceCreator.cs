using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace
{
    /// <summary>
    /// Geometry of a frame support (knee) brace, which lies in the plane of the beam it supports
    /// and the post under it rather than in the frame's plane.
    /// </summary>
    public static class FrameSupportBraceCreator
    {
        /// <summary>
        /// The plane through the supported beam and the post. frameVectors is replaced by vectors
        /// of that plane: left-to-right along the beam (on the side of the frame's own), bottom-to-top
        /// along the post (upwards) and their normal. When beam and post are parallel the frame's
        /// vectors stay and their plane through the beam is returned.
        /// </summary>
        public static Plane GetSupportPlaneAndFakeLeftDirection(Curve beam, Curve post, ref FrameVectors frameVectors)
        {
            XYZ origin = beam.GetEndPoint(0);
            XYZ beamDirection = (beam.GetEndPoint(1) - beam.GetEndPoint(0)).Normalize();
            XYZ postDirection = (post.GetEndPoint(1) - post.GetEndPoint(0)).Normalize();
            XYZ normal = beamDirection.CrossProduct(postDirection);
            if (normal.GetLength() < 1e-9)
            {
                return Plane.CreateByNormalAndOrigin(frameVectors.Normal, origin);
            }

            if (postDirection.DotProduct(frameVectors.BottomToTop) < 0)
            {
                postDirection = postDirection.Negate();
            }
            // Left-to-right is made square to the post within the plane.
            XYZ leftToRight = postDirection.CrossProduct(beamDirection.CrossProduct(postDirection)).Normalize();
            if (leftToRight.DotProduct(frameVectors.LeftToRight) < 0)
            {
                leftToRight = leftToRight.Negate();
            }
            normal = leftToRight.CrossProduct(postDirection).Normalize();

            FrameVectors supportVectors = FrameVectors.Create(normal, leftToRight, postDirection);
            if (supportVectors != null)
            {
                frameVectors = supportVectors;
            }
            return Plane.CreateByNormalAndOrigin(normal, origin);
        }
    }
}
