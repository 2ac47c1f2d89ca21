/*
 * Builds six bounding planes around a group of family instances, aligned with a frame. For each of
 * the Normal, BottomToTop and LeftToRight axes, it finds the elements' first point in each
 * direction and sets a plane through it whose normal is opposite to the direction searched. Any
 * exception returns null.
 */
namespace BelveTra.GeometryAnalyzer.Utils
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.ElementUtils.GeometryUtils;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public class ElementsBoundaryByFrameVectorsUtils
    {
        public static BoundingPlanes DefineBoundingPlanesByMainFrame(List<FamilyInstance> elements, FrameVectorBase frameVectors)
        {
            BoundingPlanes bp = null;
            try
            {
                var stPoint = ElementGeometryBoundaryUtils.GetFirstPointByDirection(elements, frameVectors.Normal.Negate());
                var edPoint = ElementGeometryBoundaryUtils.GetFirstPointByDirection(elements, frameVectors.Normal);
                var start = PlaneUtils.NewPlane(frameVectors.Normal, stPoint);
                var end = PlaneUtils.NewPlane(frameVectors.Normal.Negate(), edPoint);

                var btmPoint = ElementGeometryBoundaryUtils.GetFirstPointByDirection(elements, frameVectors.BottomToTop.Negate());
                var topPoint = ElementGeometryBoundaryUtils.GetFirstPointByDirection(elements, frameVectors.BottomToTop);
                var top = PlaneUtils.NewPlane(frameVectors.BottomToTop.Negate(), topPoint);
                var btm = PlaneUtils.NewPlane(frameVectors.BottomToTop, btmPoint);

                // Left is placed at the point found along LeftToRight, and Right at the point
                // found along its negation. The planes go to the BoundingPlanes constructor in the
                // order left, right, bottom, top, start, end.
                var lfPoint = ElementGeometryBoundaryUtils.GetFirstPointByDirection(elements, frameVectors.LeftToRight);
                var left = PlaneUtils.NewPlane(frameVectors.LeftToRight.Negate(), lfPoint);

                var rtPoint = ElementGeometryBoundaryUtils.GetFirstPointByDirection(elements, frameVectors.LeftToRight.Negate());
                var right = PlaneUtils.NewPlane(frameVectors.LeftToRight, rtPoint);

                bp = new BoundingPlanes(left, right, btm, top, start, end);
            }
            catch
            { }

            return bp;
        }
    }
}
