using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Arc = Autodesk.Revit.DB.Arc;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Holds the polygon's vertices twice, as given in the model and rotated into the XY plane, so
    /// the ray test only has to compare X and Y.
    /// </summary>
    public class GeometryPolygon
    {
        List<XYZ> PointsInModel = new List<XYZ>();
        List<XYZ> PointsInXYPlane = new List<XYZ>();
        Transform transformToXYPlane = Transform.Identity;
        
        private Document _doc = null;

        // Полигон из кривых находящихся в плоскости XY
        public GeometryPolygon(List<Autodesk.Revit.DB.Curve> polygonCurves, XYZ xVector, XYZ yVector)
        {
            if (polygonCurves != null)
            {
                // Выбираем точки кривых
                foreach (var c in polygonCurves)
                {
                    // Only end points are taken, plus a midpoint for arcs, so each arc becomes two
                    // straight segments in the test.
                    PointsInModel.Add(CurveUtils.GetEndPoint(c, 0));
                    if (c is Arc)
                    {
                        PointsInModel.Add(CurveUtils.GetMiddlePointOfCurve(c));
                    }
                    PointsInModel.Add(CurveUtils.GetEndPoint(c, 1));
                }

                if (xVector != null && yVector != null)
                {
                    // Создаем матрицу поворота для работы в плоскости XY
                    transformToXYPlane = GetTransformToXYPlane(xVector, yVector);
                    // Создаем точки в плоскости XY
                    PointsInModel.ForEach(pointInModel => PointsInXYPlane.Add(transformToXYPlane.OfPoint(pointInModel)));
                }
                else
                {
                    // Without both vectors the two lists become the same object, and the transform
                    // stays the identity.
                    PointsInXYPlane = PointsInModel;
                }
            }
        }

        // Полигон из ребер находящихся в плоскости грани
        public GeometryPolygon(List<Edge> polygonCurves, XYZ xVector, XYZ yVector, Document doc)
        {
            _doc = doc;
            if (polygonCurves != null)
            {
                // Выбираем точки кривых
                foreach (var c in polygonCurves)
                {
                    var p0 = CurveUtils.GetEndPoint(c.AsCurve(), 0);
                    // Edges of a loop share end points, so a point is added only if no
                    // almost-equal one is already stored, leaving each vertex once.
                    if (!PointsInModel.Any(x => x.IsAlmostEqualTo(p0)))
                    {
                        PointsInModel.Add(p0);
                    }

                    if (c.AsCurve() is Arc)
                    {
                        var midP = CurveUtils.GetMiddlePointOfCurve(c.AsCurve());
                        if (!PointsInModel.Any(x => x.IsAlmostEqualTo(midP)))
                        {
                            PointsInModel.Add(midP);
                        }
                    }

                    var p1 = CurveUtils.GetEndPoint(c.AsCurve(), 1);
                    if (!PointsInModel.Any(x => x.IsAlmostEqualTo(p1)))
                    {
                        PointsInModel.Add(p1);
                    }
                }

                if (xVector != null && yVector != null)
                {
                    // Создаем матрицу поворота для работы в плоскости XY
                    transformToXYPlane = GetTransformToXYPlane(xVector, yVector);
                    // Создаем точки в плоскости XY
                    PointsInModel.ForEach(pointInModel => PointsInXYPlane.Add(transformToXYPlane.OfPoint(pointInModel)));
                }
                else
                {
                    PointsInXYPlane = PointsInModel;
                }
            }
        }


        /// <summary>
        /// Builds two rotations about the origin. The first turns xVector onto BasisX, and the
        /// second turns the rotated yVector onto BasisY.
        /// </summary>
        public Transform GetTransformToXYPlane(XYZ xVector, XYZ yVector)
        {

            XYZ axis = XYZ.BasisX.CrossProduct(xVector).Normalize();
            // A zero cross product means xVector already lies along the X axis. BasisZ is then
            // used as the rotation axis so the rotation has a valid axis.
            if (VectorUtils.IsVectorsEqual(axis, XYZ.Zero)) axis = XYZ.BasisZ; // В случае если дан нормаль в том же направлении
            double tempAngle = xVector.AngleOnPlaneTo(XYZ.BasisX, axis);
            Transform transformFirst = Transform.CreateRotationAtPoint(axis, tempAngle, XYZ.Zero);

            xVector = transformFirst.OfVector(xVector);
            yVector = transformFirst.OfVector(yVector);


            XYZ axis2 = XYZ.BasisY.CrossProduct(yVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis2, XYZ.Zero)) axis2 = XYZ.BasisY; // В случае если дан нормаль в том же направлении
            tempAngle = yVector.AngleOnPlaneTo(XYZ.BasisY, axis2);

            Transform transformSecond = Transform.CreateRotationAtPoint(axis2, tempAngle, XYZ.Zero);

            // The order matters: transformFirst is applied to a point before transformSecond.
            return transformSecond * transformFirst;
        }


        // Проверка находится ли точка в границах полигона
        // Алгоритм луча: https://en.wikipedia.org/wiki/Point_in_polygon#Example
        public bool IsPointInPolygon(XYZ point)
        {
            if (point != null)
            {
                // The test point is rotated the same way as the vertices, so both are compared in
                // the same plane.
                point = transformToXYPlane.OfPoint(point);

                return IsPointInXYPlanePolygon(point);
            }

            // A null point is reported as outside.
            return false;
        }

        private bool IsPointInXYPlanePolygon(XYZ testPoint)
        {
            bool result = false;

            // j always trails i by one vertex, starting at the last one, so the pair (j, i) walks
            // every edge including the closing edge.
            int j = PointsInXYPlane.Count - 1;

            for (int i = 0; i < PointsInXYPlane.Count; i++)
            {
                // An edge counts when testPoint.Y lies between its two end Y values, with the
                // lower bound strict and the upper bound inclusive.
                if (PointsInXYPlane[i].Y < testPoint.Y && PointsInXYPlane[j].Y >= testPoint.Y ||
                    PointsInXYPlane[j].Y < testPoint.Y && PointsInXYPlane[i].Y >= testPoint.Y)
                {
                    // X where the edge crosses the horizontal line through the test point. For
                    // example, the edge (0,0)-(2,4) at Y=1 gives cx = 0 + 1/4*2 = 0.5.
                    double cx = PointsInXYPlane[i].X + (testPoint.Y - PointsInXYPlane[i].Y) / (PointsInXYPlane[j].Y - PointsInXYPlane[i].Y) *
                                (PointsInXYPlane[j].X - PointsInXYPlane[i].X);

                    if (cx < testPoint.X)
                    {
                        // Each crossing to the left of the point flips the result, so an odd count
                        // means inside.
                        result = !result; // Нашли инвертор по координате X
                    }
                }

                j = i;
            }

            return result;
        }
    }
}
