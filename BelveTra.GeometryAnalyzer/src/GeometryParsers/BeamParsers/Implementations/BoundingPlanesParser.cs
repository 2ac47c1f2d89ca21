/*
 * Builds the six bounding planes of an element from the points of its cut faces. Extreme points
 * are found along pv.Right, pv.Top and pv.Back. Each plane takes the pv direction named for its
 * side and passes through that side's extreme point. Null comes back when there are no points or a
 * step throws.
 */
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BoundingPlanesParser : IBoundingPlanesParser
    {
        public BoundingPlanes Parse(PositionVectors pv, List<FaceInfo> referenceData, Transform t)
        {
            

            try
            {
                var allCutPoints = FaceInfo.CollectAllCutFacesPoints(referenceData);
                if (!allCutPoints.IsNullOrEmptyIList())
                {
                    XYZ mostLeft, mostRight;
                    mostLeft = mostRight = null;
                    // Of each pair of results, the first builds the plane with the opposite
                    // direction (Left, Bottom, Front) and the second the plane with the scanned
                    // direction.
                    ElementGeometryBoundaryUtils.GetMostDistantPointsInDirection(allCutPoints, pv.Right, ref mostLeft, ref mostRight);

                    XYZ bottom, top;
                    bottom = top = null;
                    ElementGeometryBoundaryUtils.GetMostDistantPointsInDirection(allCutPoints, pv.Top, ref bottom, ref top);

                    XYZ front, back;
                    front = back = null;
                    ElementGeometryBoundaryUtils.GetMostDistantPointsInDirection(allCutPoints, pv.Back, ref front, ref back);

                    var pLeft = PlaneUtils.NewPlane(pv.Left, mostLeft);
                    var pRight = PlaneUtils.NewPlane(pv.Right, mostRight);
                    var pFront = PlaneUtils.NewPlane(pv.Front, front);
                    var pBack = PlaneUtils.NewPlane(pv.Back, back);
                    var pBottom = PlaneUtils.NewPlane(pv.Bottom, bottom);
                    var pTop = PlaneUtils.NewPlane(pv.Top, top);

                    // The constructor takes left, right, top, bottom, front, back, which differs
                    // from the order the planes are built above.
                    return new BoundingPlanes(pLeft, pRight, pTop, pBottom, pFront, pBack);
                }
            }
            catch
            {

            }

            // Reached when no cut-face points exist or any step above throws.
            return null;

        }
    }
}
