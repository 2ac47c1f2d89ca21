/*
 * Extension methods over Revit curves, curve lists, curve arrays and curve loops. Most of them
 * forward to the CurveUtils, CurveArrayUtils, VectorUtils, DrawUtils and IntersectionUtils helpers
 * and add default tolerances and null checks. Several build on each other: EndPoints feeds
 * IndexOfEndPoint, which in turn serves OppositeEndPoint and the contour walk, while AreEqual and
 * IsOnCurve drive the duplicate and overlap filters. Many methods catch every exception and return
 * an empty or partly filled list, null, -1 or false instead, so a failure looks the same as an
 * empty result.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BelveTra.Geometry.Extensions
{
    public static class CurveExtensions
    {
        /// <summary>
        /// Picks a direction-sensitive or direction-insensitive comparison. The default threshold
        /// of 0.0001 is in the model's internal length units.
        /// </summary>
        public static bool AreEqual(this Curve c, Curve other, bool inAnyDirection = false, double treshold = 0.0001)
        {
            if (inAnyDirection)
            {
                return CurveUtils.IsCurvesEqualAnyDirection(c, other, treshold);
            }

            return CurveUtils.IsCurvesEqual(c, other, treshold);
        }

        public static bool AreEqual(this List<Curve> c, List<Curve> other) => CurveArrayUtils.AreEqual(c, other);

        public static XYZ Direction(this Curve curve) => VectorUtils.GetVectorOfCurve(curve);

        /// <summary>
        /// Index 0 is the start of the curve and 1 is its end.
        /// </summary>
        public static XYZ EndPoint(this Curve curve, int index) => CurveUtils.GetEndPoint(curve, index);

        /// <summary>
        /// Returns the endpoint other than p. Because any index except 0 maps to 0, a p that
        /// matches neither endpoint (index -1) yields the start point, not null. Null comes back
        /// only when reading the endpoint throws.
        /// </summary>
        public static XYZ OppositeEndPoint(this Curve curve, XYZ p)
        {
            int index;
            try
            {
                index = curve.IndexOfEndPoint(p) == 0 ? 1 : 0;
                return curve.EndPoint(index);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static XYZ MiddlePoint(this Curve curve) => CurveUtils.GetMiddlePointOfCurve(curve);

        public static ModelCurve DrawCurve(this Curve curve, Document doc, bool drawCurveVector = false, bool regenerateDoc = false)
        {
            ModelCurve modelCurve = null;
            if (drawCurveVector)
            {
                modelCurve = curve.DrawCurveAndDir(doc);
            }
            else
            {
                modelCurve = DrawUtils.DrawCurve(doc, curve);
            }

            if (regenerateDoc)
            {
                doc.Regenerate();
            }

            return modelCurve;
        }

        /// <summary>
        /// The input is copied to a list and no second curve collection is passed to the check.
        /// </summary>
        public static bool IsClosedLoop(this IEnumerable<Curve> curves, double tolerance = 0.0001)
            => CurveUtils.CheckIfLoopIsClosed(curves.ToList(), null, tolerance);

        /// <summary>
        /// Computes the middle of all tessellated points of the curves. A null or empty sequence
        /// returns null.
        /// </summary>
        public static XYZ GetCenter(this IEnumerable<Curve> curves)
        {
            if ((curves?.Any() ?? false))
            {
                var listPoints = new List<XYZ>();
                foreach (var c in curves)
                {
                    var tess = CurveUtils.GetCurvePoints(c, true, false);
                    if (!tess.IsNullOrEmptyIList())
                    {
                        listPoints.AddRange(tess);
                    }
                }
                // Neighbouring curves share endpoints, and removing equal points first keeps each
                // shared corner from counting twice in the middle-point calculation.
                return listPoints.Distinct(new XYZEqualityComparer()).ToList().GetMiddlePoint();
            }
            return null;
        }

        /// <summary>
        /// Draws a direction vector starting at the curve's start point, then the curve itself.
        /// Only the model curve of the curve is returned.
        /// </summary>
        public static ModelCurve DrawCurveAndDir(this Curve curve, Document doc)
        {
            DrawUtils.DrawVector(doc, curve.EndPoint(0), curve.Direction());
            return DrawUtils.DrawCurve(doc, curve);
        }

        /// <summary>
        /// Regeneration, when requested, runs once after all curves are drawn rather than after
        /// each one.
        /// </summary>
        public static void DrawCurves(this IEnumerable<Curve> curves, Document doc, bool drawDir = false, bool regenerateDoc = false)
        {
            foreach (Curve c in curves)
            {
                if (drawDir)
                {
                    c.DrawCurveAndDir(doc);
                }
                else
                {
                    DrawUtils.DrawCurve(doc, c);
                }
            }
            if (regenerateDoc)
            {
                doc.Regenerate();
            }
        }

        /// <summary>
        /// Draws a new model curve from the geometry of each given model curve. Unlike the Curve
        /// overload, this one regenerates by default.
        /// </summary>
        public static void DrawCurves(this IEnumerable<ModelCurve> curves, Document doc, bool regenerateDoc = true)
        {
            foreach (var mCurve in curves)
            {
                DrawUtils.DrawCurve(doc, mCurve.GeometryCurve);
            }
            if (regenerateDoc)
            {
                doc.Regenerate();
            }
        }

        /// <summary>
        /// A null point returns false without calling the helper. The default tolerance of 0.001 is
        /// coarser than the 0.0001 used elsewhere in this class.
        /// </summary>
        public static bool IsOnCurve(this Curve c, XYZ p, double tolerance = 0.001)
        {
            if (p != null)
            {
                return CurveUtils.IsOnCurve(c, p, tolerance);
            }
            return false;
        }

        public static bool IsOnCurve(this Curve c, Curve testCurve, double tolerance = 0.001)
            => CurveUtils.IsOnCurve(c, testCurve, tolerance);

        /// <summary>
        /// Sorts curves by how far their middle point lies from endPoint. When the direction curve
        /// is an Arc, that distance is measured along the arc; otherwise it is a straight-line
        /// distance. OrderBy is lazy, so the sort runs each time the result is enumerated. A null
        /// or empty input comes back unchanged.
        /// </summary>
        public static IEnumerable<Curve> OrderCurves(this IEnumerable<Curve> curves, Curve directionCurve, XYZ endPoint)
        {
            if (!curves.IsNullOrEmptyList())
            {
                if (directionCurve is Arc)
                {
                    curves = curves.OrderBy((c) => CurveUtils.GetDistanceOnArc(directionCurve as Arc, endPoint, c.MiddlePoint()));
                }
                else
                {
                    curves = curves.OrderBy((c) => endPoint.DistanceTo(c.MiddlePoint()));
                }
            }
            return curves;
        }

        public static Curve LenthenCurve(this Curve c, double start, double end = 0)
            => CurveUtils.LenthenCurve(c, start, end);

        /// <summary>
        /// Pure pass-through. The short-curve tolerance defaults to
        /// Constants.DefaultShortCurveTolerance.
        /// </summary>
        public static List<Curve> SplitCurve(this Curve c, XYZ p, double shortCurveTolerance = Constants.DefaultShortCurveTolerance, bool preserveDirection = true, bool returnSameCurveIfPointIsOnAnyEnd = false)
            => CurveUtils.SplitCurve(c, p, shortCurveTolerance, preserveDirection, returnSameCurveIfPointIsOnAnyEnd);

        /// <summary>
        /// Uses a fixed tolerance of 0.0001. AreConnected relies on this overload.
        /// </summary>
        public static XYZ GetConnectionPoint(this Curve c, Curve connectedCurve)
            => CurveUtils.GetConnectionPoint(c, connectedCurve, 0.0001);

        /// <summary>
        /// Replaces each curve by its reversed copy and can also reverse the list order, so a chain
        /// can be walked from its other end. Example: A→B, B→C with reverseOrder becomes C→B, B→A.
        /// On an exception the curves reversed so far are returned.
        /// </summary>
        public static List<Curve> RevereseCurves(this List<Curve> curves, bool reverseOrder = false)
        {
            List<Curve> reversedCurves = new List<Curve>();
            try
            {
                if (!curves.IsNullOrEmptyIList())
                {
                    curves.ForEach((c) => reversedCurves.Add(c.CreateReversed()));
                }
                if (reverseOrder)
                {
                    reversedCurves.Reverse();
                }
            }
            catch
            {
            }
            return reversedCurves;
        }

        public static XYZ Intersect(this Curve c, Plane p, bool useProjection = true)
            => IntersectionUtils.CurvePlaneIntersection(c, p, useProjection);

        /// <summary>
        /// The start point comes first, then the end point.
        /// </summary>
        public static List<XYZ> EndPoints(this Curve c) => new List<XYZ>() { c.EndPoint(0), c.EndPoint(1) };

        /// <summary>
        /// If a curve throws, for example an unbound one, the points gathered so far are returned.
        /// </summary>
        public static List<XYZ> EndPoints(this IEnumerable<Curve> ca)
        {
            List<XYZ> points = new List<XYZ>();
            try
            {
                foreach (Curve c in ca)
                {
                    points.AddRange(c.EndPoints());
                }
            }
            catch
            {
            }
            return points;
        }

        public static List<XYZ> EndPoints(this CurveArray ca)
        {
            List<XYZ> points = new List<XYZ>();
            try
            {
                foreach (Curve c in ca)
                {
                    points.AddRange(c.EndPoints());
                }
            }
            catch
            {
            }
            return points;
        }

        /// <summary>
        /// Returns 0 if p matches the start, 1 if it matches only the end, and -1 if it matches
        /// neither, c or p is null, or reading the endpoints throws. When both endpoints coincide,
        /// the start wins and 0 is returned.
        /// </summary>
        public static int IndexOfEndPoint(this Curve c, XYZ p, double tolerance = 0.0001)
        {
            var result = -1;
            try
            {
                if (c != null && p != null && c.EndPoints().Any((x) => x.ArePointsEqual(p, tolerance)))
                {
                    result = p.ArePointsEqual(c.GetEndPoint(0), tolerance) ? 0 : 1;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Walks a head-to-tail chain starting from a clone of firstCurve. Each curve added is
        /// cloned and, if needed, reversed so that it starts where the previous one ends. Curves
        /// that cannot be reached from the chain's open end are left out. The scan restarts after
        /// every addition, so the walk ends only when a full pass adds nothing.
        /// </summary>
        public static List<Curve> FindContourLoopAndMakeCurvesDirectionalByStartPoints(this Curve firstCurve, List<Curve> curves, double curvesTolerance = 0.001)
        {
            List<Curve> curvesLine = new List<Curve>();

            //Устанавливаем первую кривую
            Curve curve = firstCurve;

            //Устанавливаем стартовую точку цикла
            XYZ currentPoint = CurveUtils.GetEndPoint(curve, 1);
            // These are the curves touching the end of firstCurve. If none of them differs from
            // firstCurve, the chain cannot continue from that end.
            List<Curve> curvesOfPoint = CurveUtils.GetCurvesWithEndPoint(curves, currentPoint, curvesTolerance);

            //Убираем кривые, которые равны первой кривой
            if (!curvesOfPoint.IsNullOrEmptyIList())
            {
                curvesOfPoint.RemoveAll((x) => CurveUtils.IsCurvesEqual(x, firstCurve, curvesTolerance));
            }

            // The clone keeps the caller's curve untouched; the chain only ever holds copies.
            var firstCurveClone = firstCurve.Clone();

            //Если переданные кривые не не соответствуют условию, меняем направление первой кривой
            if (curvesOfPoint.IsNullOrEmptyIList())
            {
                firstCurveClone = firstCurveClone.CreateReversed();
                // The walk now continues from the other end of firstCurve, which is the end of the
                // reversed clone.
                currentPoint = CurveUtils.GetEndPoint(firstCurveClone, 1);
            }

            curvesLine.Add(firstCurveClone);

            //Собираем кривые
            for (int i = 0; i < curves.Count; i++)
            {
                // Skips curves already in the chain in either direction, which also keeps
                // firstCurve itself from being added again.
                if (!curvesLine.Any((x) => CurveUtils.IsCurvesEqualAnyDirection(curves[i], x, curvesTolerance)))
                {
                    //Получаем точку соединения текущей кривой и кривой цикла
                    XYZ connectionPoint = CurveUtils.GetConnectionPoint(curve, curves[i], curvesTolerance);
                    if (connectionPoint != null)
                    {
                        Curve curveClone = curves[i].Clone();

                        //Если вторая точка кривой является точкой соединения, меняем направление кривой
                        int numberOfConnectionPoint = curveClone.IndexOfEndPoint(connectionPoint, curvesTolerance);
                        // Index 1 means the curve ends at the connection point. Reversing it makes
                        // the curve start there, so the chain stays head-to-tail.
                        if (numberOfConnectionPoint == 1)
                        {
                            curveClone = curveClone.CreateReversed();
                        }

                        //Если получен круг, выходим из цикла
                        if (curve is Arc && curveClone is Arc && CurveUtils.CheckIfLoopIsClosed(new List<Curve>() { curve, curveClone }, null, curvesTolerance))
                        {
                            curvesLine.Add(curveClone);
                            break;
                        }
                        else if (PointUtils.IsTwoPointsEqualByDoubleComparison(currentPoint, connectionPoint, curvesTolerance))
                        {
                            //Добавляем кривую в цикл и меняем направление ее вывода
                            var points = CurveUtils.GetPointsOfCurves(new List<Curve>() { curveClone });
                            // The chain's new open end is the point of the added curve that
                            // differs from the previous open end.
                            currentPoint = points.Find((x) => !PointUtils.IsTwoPointsEqualByDoubleComparison(x, currentPoint, curvesTolerance));

                            curvesLine.Add(curveClone);
                            curve = curveClone;

                            //Обнуляем счетчик и идем по кругу снова
                            i = -1;
                        }
                    }
                }
            }

            return curvesLine;
        }

        public static XYZ GetIntersectionPoint(this Curve c, Curve other) => IntersectionUtils.GetIntersectPointFirst(c, other);

        public static List<XYZ> GetIntersectionPoint(this Curve c, Face f) => IntersectionUtils.GetIntersections(c, f);

        /// <summary>
        /// If the helper throws, the input comes back as a plain list, or null when the input was
        /// null.
        /// </summary>
        public static List<Curve> ConnectConnectedParallelCurves(this IEnumerable<Curve> curves)
        {
            var curvesList = curves?.ToList();

            List<Curve> resultCurves;

            try
            {
                // No extra arguments are given to the helper for its last two parameters.
                resultCurves = CurveArrayUtils.ConnectecConnectedParallelCurves(curvesList, null, null);
            }
            catch
            {
                resultCurves = curvesList;
            }
            return resultCurves;
        }

        public static Curve MakeCurveGoDirection(this Curve c, XYZ dir) => CurveUtils.MakeCurveGoDirection(c, dir);

        public static double DistanceToParallelCurve(this Curve c, Curve otherCurve) => CurveUtils.GetDistanceBetweenParallelLines(c, otherCurve);

        /// <summary>
        /// If enumerating the loop throws, the curves read so far are returned.
        /// </summary>
        public static List<Curve> ConvertToList(this CurveLoop loop)
        {
            var list = new List<Curve>();
            try
            {
                foreach (Curve curve in loop)
                {
                    list.Add(curve);
                }
            }
            catch
            {
            }
            return list;
        }

        public static List<Curve> ToList(this CurveArray curveArray)
        {
            var listOfCurves = new List<Curve>();
            foreach (Curve c in curveArray)
            {
                listOfCurves.Add(c);
            }
            return listOfCurves;
        }

        /// <summary>
        /// Always yields exactly one loop built from all curves of the array. Exceptions from
        /// CurveLoop.Create are not caught here.
        /// </summary>
        public static List<CurveLoop> ToCurveLoopList(this CurveArray curveArray)
            => new List<CurveLoop>() { CurveLoop.Create(curveArray.ToList()) };

        public static XYZ GetVectorFromPoint(this Curve c, XYZ p, bool normalized = true)
            => VectorUtils.GetVectorFromPoint(c, p, normalized);

        /// <summary>
        /// Keeps only curves that have no equal twin in either direction, so both copies of a
        /// duplicate are dropped, not just one. The count is compared with 1 because each curve
        /// matches itself. Example: [A, B, reversed A] gives [B]. On an exception the curves kept
        /// so far are returned.
        /// </summary>
        public static List<Curve> RemoveCurvesWithDuplicates(this IEnumerable<Curve> curves, double tolerance = 0.0001)
        {
            List<Curve> resultCurves = new List<Curve>();

            try
            {
                foreach (var c in curves)
                {
                    if (curves.FindAllExt(x => x.AreEqual(c, true, tolerance)).Count() == 1)
                    {
                        resultCurves.Add(c);
                    }
                }
            }
            catch
            {
            }
            return resultCurves;
        }

        /// <summary>
        /// Keeps a curve only if no other curve lies on it and it lies on no other curve, both with
        /// the same tolerance. Positions rather than references rule out the self-match, so two
        /// identical curves at different positions remove each other.
        /// </summary>
        public static List<Curve> RemoveCurvesIfAnyCurveTwoCurvesLieOneOnAnother(this IEnumerable<Curve> curves, double tolerance = 0.0001)
        {
            List<Curve> resultCurves = new List<Curve>();
            try
            {
                int i = 0;
                foreach (var c in curves)
                {
                    List<Curve> connectedCurves = new List<Curve>();
                    int j = 0;

                    /*Узнаем, есть ли кривые, лежащие на других кривых. 
                     * Если их нет, добавляем кривую в массив, если есть - не добавляем*/
                    foreach (var item in curves)
                    {
                        if (i != j && (c.IsOnCurve(item, tolerance) || item.IsOnCurve(c, tolerance)))
                        {
                            connectedCurves.Add(item);
                        }
                        j++;
                    }
                    if (connectedCurves.Count == 0)
                    {
                        resultCurves.Add(c);
                    }
                    i++;
                }
            }
            catch
            {
            }
            return resultCurves;
        }

        /// <summary>
        /// Unbound arcs such as full circles have no endpoints and are always kept. Any other curve
        /// is kept only when the helper finds none of its endpoints left unconnected among all the
        /// input curves. The input is re-listed for each curve.
        /// </summary>
        public static List<Curve> RemoveAllNotConnectedCurves(this IEnumerable<Curve> curves, double tolerance = 0.0001)
        {
            var resultCurves = new List<Curve>();
            try
            {
                foreach (var curve in curves)
                {
                    if (curve is Arc && !curve.IsBound)
                    {
                        resultCurves.Add(curve);
                    }
                    else
                    {
                        if (CurveUtils.GetNotConnectedEndPointOfCurve(curves.ToList(), curve) == null)
                        {
                            resultCurves.Add(curve);
                        }
                    }
                }
            }
            catch
            {
            }
            return resultCurves;
        }

        /// <summary>
        /// Projects clones of both curves onto the plane and compares the results with the
        /// direction-sensitive AreEqual and its default threshold. Returns false if either
        /// projection is null or anything throws.
        /// </summary>
        public static bool AreEqualOnPlane(this Curve c, Curve other, Plane onPlane)
        {
            var result = false;
            try
            {
                var pc1 = onPlane.Project(c.Clone());
                var pc2 = onPlane.Project(other.Clone());
                if (pc1 != null && pc2 != null)
                {
                    result = pc1.AreEqual(pc2);
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Extrudes the loops by 1 along the normal and keeps the planar faces whose normal is
        /// parallel to it in either direction, which are the two caps. It then returns the first
        /// cap on which a loop curve's endpoint or middle point lies, so the result is the cap at
        /// the loops' original position. Null on failure.
        /// </summary>
        public static PlanarFace GetPlanarFace(this List<CurveLoop> curvesLoops, XYZ normal)
        {
            PlanarFace face = null;
            try
            {
                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(curvesLoops, normal, 1);
                var solidFaceList = SolidUtilities.GetSolidFaces(solid);
                if (solidFaceList != null)
                {
                    var solidPlanarFaceList = solidFaceList.FindAll((x) => x is PlanarFace && FaceUtils.GetNormal(x).AreEqualInAnyDirection(normal));
                    if (solidPlanarFaceList != null)
                    {
                        face = solidPlanarFaceList.Find((f) => curvesLoops.Any((loop) => loop.Any((c) => f.IsOnFace(c.GetEndPoint(0)) || f.IsOnFace(c.GetEndPoint(1)) || f.IsOnFace(c.MiddlePoint())))) as PlanarFace;
                    }
                }
            }
            catch (Exception)
            {
            }
            return face;
        }

        /// <summary>
        /// Returns null if the extrusion throws, for example when the loops are not valid for
        /// extrusion.
        /// </summary>
        public static Solid GetSolid(this List<CurveLoop> curvesLoops, double extrusionDist, XYZ normal)
        {
            Solid solid = null;
            try
            {
                solid = GeometryCreationUtilities.CreateExtrusionGeometry(curvesLoops, normal, extrusionDist);
            }
            catch (Exception)
            {
            }
            return solid;
        }

        public static CurveArray ToCurveArray(this List<Curve> curves) => CurveArrayUtils.ConvertToArray(curves);

        public static List<XYZ> GetAllPoints(this List<Curve> curves) => CurveUtils.GetAllPointsOfCurves(curves, true);

        /// <summary>
        /// True when every pair of curves is at 0 or 90 degrees to each other. Any Arc gives false,
        /// while an empty or single-curve list gives true. Each pair is checked in both orders. An
        /// exception is written to debug output and gives false.
        /// </summary>
        public static bool AreCurvesPerpendicular(this List<Curve> curves)
        {
            var result = true;
            try
            {
                if (curves.Any((x) => x is Arc))
                {
                    return false;
                }

                for (int i = 0; i < curves.Count; i++)
                {
                    for (int j = 0; j < curves.Count; j++)
                    {
                        if (i != j)
                        {
                            double angle = curves[i].Direction().GetSmallestAngle(curves[j].Direction());
                            if (!angle.IsAngle0or90())
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = false;
                Debug.WriteLine(e);
            }
            return result;
        }

        /// <summary>
        /// Only two Lines can be perpendicular here; any other curve type returns false.
        /// </summary>
        public static bool IsPerpendicularTo(this Curve c, Curve to)
        {
            var result = false;
            try
            {
                if (c is Line && to is Line)
                {

                    double angle = c.Direction().GetSmallestAngle(to.Direction());
                    result = angle.IsAngle90();
                }
            }
            catch (Exception e)
            {
                result = false;
                Debug.WriteLine(e);
            }
            return result;
        }

        public static List<Curve> OrderCurvesByDirection(this List<Curve> curves, XYZ dir, bool possibleUnboundCurves = false)
            => CurveArrayUtils.OrderCurvesByDirection(curves, dir, possibleUnboundCurves);

        /// <summary>
        /// Projects both endpoints of c onto other and returns the index of the closer one.
        /// Example: distances 2 for the start and 5 for the end give 0. On a tie the end is
        /// preferred because only a strictly greater end distance picks 0. Returns -1 on failure.
        /// </summary>
        public static int ClosestEndPoint(this Curve c, Curve other)
        {
            var result = -1;
            try
            {
                var ep0 = c.EndPoint(0);
                var ep1 = c.EndPoint(1);
                var pep0 = ProjectionUtils.GetPointProjected(other, ep0);
                var pep1 = ProjectionUtils.GetPointProjected(other, ep1);
                result = ep1.DistanceTo(pep1).IsMoreAndNotEqual(ep0.DistanceTo(pep0)) ? 0 : 1;
            }
            catch (Exception)
            {
            }
            return result;
        }

        public static List<XYZ> GetNumberOfPointsFromCurve(this Curve c, double numberOfPoints)
        {
            return CurveUtils.GetNumberOfPointsFromCurve(c, numberOfPoints);
        }

        /// <summary>
        /// Takes the directions from the centre to the first and second tessellation points,
        /// measures the angle between them on the plane of normal, and returns true when it is
        /// below π. The variable named for the end actually holds the second tessellation point,
        /// not the arc's end.
        /// </summary>
        public static bool IsArcClocwise(this Arc arc, XYZ normal, Document doc = null)
        {
            var points = arc.Tessellate();
            var dirToStart = (points[0] - arc.Center).Normalize();
            var dirToEnd = (points[1] - arc.Center).Normalize();

            double angle = dirToEnd.GetAngleOnPlane(dirToStart, normal, false, false, false);

            return angle.IsLessAndNotEqual(Math.PI);
        }

        /// <summary>
        /// Returns a reversed copy when newStartPoint matches the end. Otherwise it returns a plain
        /// clone, even if the point matches neither end.
        /// </summary>
        public static Curve StartCurvePromPoint(this Curve c, XYZ newStartPoint, double treshold = 0.0001)
        {
            if (c.EndPoint(1).ArePointsEqual(newStartPoint, treshold))
            {
                return c.CreateReversed();
            }
            else return c.Clone();
        }

        /// <summary>
        /// Wraps the curves in one CurveLoop and reuses the loop-list overload. Returns null if the
        /// loop cannot be created or the extrusion fails.
        /// </summary>
        public static Solid GetSolid(this List<Curve> curvesLoop, double extrusionDist, XYZ normal)
        {
            Solid solid = null;
            try
            {
                var curveLoop = CurveLoop.Create(curvesLoop);
                solid = new List<CurveLoop>() { curveLoop }.GetSolid(extrusionDist, normal);
            }
            catch (Exception)
            {
            }
            return solid;
        }

        /// <summary>
        /// Проверяет, соединены ли все объекты пересекающимися кривыми
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        public static bool AreConnected(this List<Curve> curves)
        {
            // The flood fill starts from curves[0]. An empty list throws there, the exception is
            // caught, and the result stays true.
            var result = true;
            try
            {
                List<int> indexes = new List<int>() { 0 };   //Сохраняем индексы кривых, которые уже были перебраны

                var curveVariable = curves[0];   //Текущая кривая

                //Все элементы кривых, с которыми будем сравнивать текущую кривую
                var allCurvesInvolved = new List<Curve>() { curveVariable };

                // Each pass tries every reached curve. Passes repeat while the previous one added
                // at least one curve. Example: with A-B, B-C and an isolated D, pass 1 adds B,
                // pass 2 adds C, pass 3 adds nothing, and 3 of 4 indexes give false.
                while (curveVariable != null)
                {
                    // The reset lets the while condition tell whether this pass found anything
                    // new.
                    curveVariable = null;

                    //Перебираем все кривые
                    foreach (var curveInvolved in allCurvesInvolved.ToList())
                    {
                        for (int i = 0; i < curves.Count; i++)
                        {
                            if (indexes.All(x => x != i))
                            {
                                //Проверяем, соедены ли кривые между собой
                                if (curveInvolved.GetConnectionPoint(curves[i]) != null)
                                {
                                    curveVariable = curves[i];
                                    indexes.Add(i);
                                    allCurvesInvolved.Add(curveVariable);
                                    // At most one new curve is taken per reached curve in each
                                    // pass; the rest are found in later passes.
                                    break;  //Если соединены, переходим к проверке следующей кривой
                                }
                            }
                        }
                    }
                }

                //Проверяем, все ли кривые соединены
                result = indexes.Count == curves.Count;
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
