/*
 * Measures a solid in the frame's front view. The front face is chosen among the solid's faces by
 * the frame normal or its negation, and its points are reduced to the extreme left, right, bottom
 * and top points. Length and width are the distances between those points along LeftToRight and
 * BottomToTop. A solid with no faces yields zero for both.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public class SolidAreaUtils
    {
        public static void GetSolidLengthAndWidth(Solid solid, FrameVectors frameVectors, out double length, out double width,
          bool isFrontFaceNegate = false)
        {
            //front view
            width = 0;
            length = 0;
            if (solid.Faces.Size != 0)
            {
                var frontFace = GetSolidFrontFace(solid, frameVectors, isFrontFaceNegate);

                List<XYZ> points = frontFace.GetAllPointsInGeometry();
                MostDistantPointsInView most = ElementGeometryBoundaryUtils.GetMostDistantPoints(
                  points, frameVectors.LeftToRight, frameVectors.BottomToTop);

                width = PointUtils.GetDistance(
              most.Bottom, most.Top, frameVectors.BottomToTop, 0);

                length = PointUtils.GetDistance(
                  most.Left, most.Right, frameVectors.LeftToRight, 0);

            }
        }

        /// <summary>
        /// Same measurement as GetSolidLengthAndWidth, but it also returns the chosen front face,
        /// which stays null when the solid has no faces.
        /// </summary>
        public static void GetSolidFrontFaceAndLengthAndWidth(Solid solid, FrameVectors frameVectors,
            out PlanarFace frontFace, out double length, out double width,
          bool isFrontFaceNegate = false)
        {
            //front view
            width = 0;
            length = 0;
            frontFace = null;
            if (solid.Faces.Size != 0)
            {
                frontFace = GetSolidFrontFace(solid, frameVectors, isFrontFaceNegate);

                List<XYZ> points = frontFace.GetAllPointsInGeometry();
                MostDistantPointsInView most = ElementGeometryBoundaryUtils.GetMostDistantPoints(
                  points, frameVectors.LeftToRight, frameVectors.BottomToTop);

                width = PointUtils.GetDistance(
              most.Bottom, most.Top, frameVectors.BottomToTop, 0);

                length = PointUtils.GetDistance(
                  most.Left, most.Right, frameVectors.LeftToRight, 0);

            }
        }

        public static PlanarFace GetSolidFrontFace(Solid solid, FrameVectors frameVectors, bool isFrontFaceNegate = false)
        {
            List<Face> faces = new List<Face>();
            faces.AddRange(solid.Faces.Cast<Face>());

            // With isFrontFaceNegate set, the search uses the negated normal and so picks the face
            // seen from the opposite side of the frame.
            var frontFace = isFrontFaceNegate ?
              BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartFrontFace(faces, frameVectors.Normal.Negate()) :
              BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartFrontFace(faces, frameVectors.Normal);
            return frontFace;
        }
    }
}
