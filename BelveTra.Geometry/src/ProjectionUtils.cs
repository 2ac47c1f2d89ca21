/*
 * Projects points, vectors, lines, arcs, splines and curve collections onto Revit planes, faces,
 * curves and arcs. Point-on-plane work runs through PointProjectionOnPlane, which builds a line
 * along the plane normal and hands it to IntersectionUtils. Line and arc overloads reduce each
 * curve to a few key points (ends, middle or centre), project those points and rebuild a curve
 * through the results. The methods keep no state. Most of them catch exceptions and return null
 * instead, though some plane overloads hand back the input curve unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Geometry;

public static class ProjectionUtils
{
    public static XYZ? PointProjectionOnPlane(XYZ n, XYZ? p, XYZ? tp)
    {
        // The second point sits one normal length past tp, so tp and centerPoint define a line
        // through tp along n. For example, tp (1,2,5) with n (0,0,1) gives (1,2,6), and the
        // intersection is then taken against the plane through p with normal n.
        var centerPoint = new XYZ(tp.X + n.X, tp.Y + n.Y, tp.Z + n.Z);

        return IntersectionUtils.LinePlaneIntersection(n, p, tp, centerPoint);
    }

    /// <summary>
    /// Returns the projected point only when the foot of the perpendicular lies within a bound
    /// curve; otherwise the result is null. Curve.Project clamps to the ends, so its distance grows
    /// past the ends. For a line from (0,0,0) to (10,0,0) and the point (12,3,0), the bound
    /// distance is about 3.606 and the unbound distance is 3, so the result is null. For (5,3,0),
    /// both distances are 3 and (5,0,0) is returned.
    /// </summary>
    public static XYZ? GetPointProjectedPerpendicular(this Curve line, XYZ point)
    {
        try
        {
            var projected = GetPointProjected(line, point);
            if (line.IsBound == false) return projected;

            // The curve is cloned so that MakeUnbound does not change the caller's curve.
            var clone = line.Clone();
            clone.MakeUnbound();
            var unboundProjected = GetPointProjected(clone, point);

            var boundDistance = point.DistanceTo(projected);
            var unboundDistance = point.DistanceTo(unboundProjected);
            // The 0.001 tolerance is in the document's internal length units.
            if (Math.Abs(boundDistance - unboundDistance) < 0.001) return projected;
        }
        catch (Exception) { }
        return null;
    }

    public static XYZ? GetPointProjected(this Curve curve, XYZ? point)
    {
        try
        {
            if (curve != null && point != null)
            {
                var res = curve.Project(point);
                if (res != null && res.XYZPoint != null) return res.XYZPoint;
            }
        }
        catch (Exception) { }
        return null;
    }

    public static Line? LineProjectationOnLine(this Curve line, Curve? projectToLine)
    {
        try
        {
            if (line != null && projectToLine != null)
            {
                // Both ends of the source curve are projected to their closest points on the
                // target curve, and a bound line is built between them; any null point or
                // exception yields null.
                var op = GetPointProjected(projectToLine, CurveUtils.GetEndPoint(line, 0));
                var tp = GetPointProjected(projectToLine, CurveUtils.GetEndPoint(line, 1));
                if (op != null && tp != null)
                {
                    return LineUtils.NewLineBound(op, tp);
                }
            }
        }
        catch { }
        return null;
    }

    public static XYZ? GetPointProjected(this Face face, XYZ? point)
    {
        if (face != null && point != null)
        {
            var res = face.Project(point);
            if (res != null)
            {
                if (res.XYZPoint != null) return res.XYZPoint;
            }
        }
        return null;
    }

    /// <summary>
    /// Points that are null or have no projection on the face are skipped, so the result can be
    /// shorter than the input and its indices need not match it.
    /// </summary>
    public static List<XYZ>? GetPointsProjected(Face face, List<XYZ?> points)
    {
        var pjs = new List<XYZ>();
        foreach (var p in points)
        {
            var pj = GetPointProjected(face, p);
            if (pj != null) pjs.Add(pj);
        }
        return pjs;
    }

    [Obsolete("Verilen noktı bir düzlemden dik geçen bir düzlemin verilen çizgi ile kesişimi olarak alınır")]
    public static XYZ? GetPointProjectedWith90Deg(this Line line, XYZ point)
    {
        return GetPointProjected(line, point);
    }

    public static XYZ? PointProjectionOnPlane(this Plane p, XYZ? tp)
    {
        // Any exception, for example from a null plane, becomes a null result.
        try { return PointProjectionOnPlane(p.Normal, p.Origin, tp); }
        catch { return null; }
    }

    /// <summary>
    /// Points with no projection are dropped, but an exception anywhere returns null for the whole
    /// list, not a partial one.
    /// </summary>
    public static List<XYZ?>? PointsProjectionOnPlane(this Plane p, IEnumerable<XYZ?> points)
    {
        try
        {
            var list = new List<XYZ?>();
            foreach (var point in points)
            {
                var re = PointProjectionOnPlane(p.Normal, p.Origin, point);
                if (re != null) list.Add(re);
            }

            return list;
        }
        catch { return null; }
    }

    /// <summary>
    /// Returns the input line unchanged when the plane or line is null, or when building the
    /// projected line throws.
    /// </summary>
    public static Line? LineProjectationOnPlane(Document doc, Plane? plane, Line? line)
    {
        try
        {
            if (plane != null && line != null) return LineUtils.NewLineBound
                (PointProjectionOnPlane(plane, LineUtils.GetEndPoint(line, 0)),
                PointProjectionOnPlane(plane, LineUtils.GetEndPoint(line, 1)));
        }
        catch { }
        return line;
    }

    public static Line? LineProjectationOnPlane(this Plane plane, Line line)
    {
        try
        {
            if (plane != null && line != null)
            {
                // A line's projection onto a plane is fixed by two of its points, so projecting
                // both ends is enough.
                if (line.IsBound) return LineUtils.NewLineBound
                            (PointProjectionOnPlane(plane, LineUtils.GetEndPoint(line, 0)),
                            PointProjectionOnPlane(plane, LineUtils.GetEndPoint(line, 1)));
                else
                {
                    // An unbound line has no end points, so the points at raw parameters 0 and 1
                    // are projected instead; the bound result is then made unbound again.
                    Line projectedLine = LineUtils.NewLineBound
                            (PointProjectionOnPlane(plane, line.Evaluate(0, false)),
                            PointProjectionOnPlane(plane, line.Evaluate(1, false)));
                    projectedLine.MakeUnbound();
                    return projectedLine;
                }
            }
        }
        catch { }
        // On null input or any exception, the original line is returned rather than null.
        return line;
    }

    /// <summary>
    /// Each curve, arcs included, is replaced by a straight line between its projected end points.
    /// The result is null when the plane or array is null or empty, and an exception partway
    /// through returns the curves appended so far.
    /// </summary>
    public static CurveArray? CurveArrayProjectionOnPlane(Plane plane, CurveArray curveArray)
    {
        CurveArray? projectedCurveArray = null;
        try
        {
            if (plane != null && curveArray != null && curveArray.Size > 0)
            {
                projectedCurveArray = new CurveArray();
                foreach (Curve curve in curveArray)
                {
                    projectedCurveArray.Append(LineUtils.NewLineBound
                            (PointProjectionOnPlane(plane, CurveUtils.GetEndPoint(curve, 0)),
                            PointProjectionOnPlane(plane, CurveUtils.GetEndPoint(curve, 1))));
                }
            }
        }
        catch { }
        return projectedCurveArray;
    }

    /// <summary>
    /// Each curve goes through CurveProjectionOnPlane, which keeps arcs as arcs. Null results are
    /// left out, and null or empty input gives null.
    /// </summary>
    public static List<Curve>? CurvesProjectionOnPlane(Plane plane, List<Curve> curves)
    {
        List<Curve>? projectedCurveList = null;
        try
        {
            if (plane != null && !curves.IsNullOrEmptyIList())
            {
                projectedCurveList = new List<Curve>();
                foreach (Curve curve in curves)
                {
                    var pc = CurveProjectionOnPlane(curve, plane);
                    if (pc != null) projectedCurveList.Add(pc);
                }
            }
        }
        catch { }
        return projectedCurveList;
    }

    /// <summary>
    /// A bound arc is rebuilt through its projected start, end and middle points, and an unbound
    /// arc becomes a full circle around the projected centre with the same radius. Any other curve
    /// is cast to Line, so a curve that is neither arc nor line reaches the line overload as null
    /// and comes back null. An exception returns the input curve.
    /// </summary>
    public static Curve? CurveProjectionOnPlane(Curve curve, Plane plane)
    {
        XYZ? p1, p2, mp;
        try
        {
            if (curve is Arc)
            {
                if (curve.IsBound == true)
                {
                    p1 = PointProjectionOnPlane(plane, CurveUtils.GetEndPoint(curve, 0));
                    p2 = PointProjectionOnPlane(plane, CurveUtils.GetEndPoint(curve, 1));
                    mp = PointProjectionOnPlane(plane, CurveUtils.GetMiddlePointOfCurve(curve));

                    return Arc.Create(p1, p2, mp);
                }
                else
                {
                    Arc arc = (curve as Arc)!;
                    XYZ? cp = PointProjectionOnPlane(plane, arc.Center);

                    // The arc's X and Y directions are turned into plane vectors by VectorUtils so
                    // that the new circle lies in the plane.
                    return Arc.Create(cp, arc.Radius, 0, Math.PI * 2, VectorUtils.GetVectorOnPlane(arc.XDirection, plane)!, VectorUtils.GetVectorOnPlane(arc.YDirection, plane));
                }
            }
            return LineProjectationOnPlane(plane, curve as Line);
        }
        catch { }
        return curve;
    }

    /// <summary>
    /// Unlike CurveProjectionOnPlane, points travel along the given normal rather than along the
    /// plane's own normal: each one becomes a line from that point in the normal direction, which
    /// is intersected with the plane. Curve types other than arc, line and Hermite spline, a failed
    /// intersection, or any exception give null.
    /// </summary>
    public static Curve? ProjectOnPlaneByNormal(Curve curve, Plane plane, XYZ normal)
    {
        try
        {
            XYZ? p1 = CurveUtils.GetEndPoint(curve, 0);
            XYZ? p2 = CurveUtils.GetEndPoint(curve, 1);
            if (curve is Arc)
            {
                if (curve.IsBound == true)
                {
                    XYZ? mp = CurveUtils.GetMiddlePointOfCurve(curve);
                    XYZ? np1 = IntersectionUtils.CurvePlaneIntersection(p1.NewLine(normal, false), plane, true);
                    XYZ? np2 = IntersectionUtils.CurvePlaneIntersection(p2.NewLine(normal, false), plane, true);
                    XYZ? nmp = IntersectionUtils.CurvePlaneIntersection(mp.NewLine(normal, false), plane, true);

                    if (np1 != null && np2 != null && nmp != null)
                    {
                        return Arc.Create(np1, np2, nmp);
                    }
                }
                else
                {
                    Arc arc = (curve as Arc)!;
                    // An unbound arc keeps its radius; only its centre is carried along the
                    // normal.
                    XYZ? np1 = IntersectionUtils.CurvePlaneIntersection(arc.Center.NewLine(normal, false), plane, true);
                    if (np1 != null)
                    {
                        return Arc.Create(np1, arc.Radius, 0, Math.PI * 2, VectorUtils.GetVectorOnPlane(arc.XDirection, plane)!, VectorUtils.GetVectorOnPlane(arc.YDirection, plane));
                    }
                }
            }
            else if (curve is Line)
            {
                XYZ? np1 = IntersectionUtils.CurvePlaneIntersection(p1.NewLine(normal, false), plane, true);
                XYZ? np2 = IntersectionUtils.CurvePlaneIntersection(p2.NewLine(normal, false), plane, true);
                return np1.NewLine(np2, true);
            }
            else if (curve is HermiteSpline)
            {
                // Control points whose line misses the plane are dropped, and the spline is
                // rebuilt from those that remain as a non-periodic spline.
                List<XYZ> npoints = new();
                foreach (var item in (curve as HermiteSpline)!.ControlPoints)
                {
                    XYZ? np = IntersectionUtils.CurvePlaneIntersection(item.NewLine(normal, false), plane, true);
                    if (np != null) npoints.Add(np);
                }

                if (!npoints.IsNullOrEmptyIList()) return HermiteSpline.Create(npoints, false);
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Unlike GetPointsProjected, points whose foot lies outside the curve's bounds still take a
    /// slot in the list as null, so output indices match input indices. A null curve or an empty
    /// point list returns null.
    /// </summary>
    public static List<XYZ>? GetPointsProjectedPerpendicular(this Curve line, List<XYZ> points)
    {
        List<XYZ>? projected = null;
        try
        {
            if (line != null && !points.IsNullOrEmptyIList())
            {
                projected = new();
                points.ForEach(p => projected.Add(GetPointProjectedPerpendicular(line, p)!));
            }
        }
        catch { }
        return projected;
    }

    public static Line? LineProjectationOnPlane(this Plane plane, Line line, XYZ projectionDirection)
    {
        // A direction parallel to the plane normal is a plain orthogonal projection, so that case
        // goes to the simpler overload.
        if (plane.Normal.AreParallel(projectionDirection.Normalize()))
            return LineProjectationOnPlane(plane, line);

        // Each end is given a helper segment as long as projectionDirection, and the plane hit of
        // that segment becomes the new end.
        XYZ? a = IntersectionUtils.LinePlaneIntersection(plane, Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(0) + projectionDirection));
        XYZ? b = IntersectionUtils.LinePlaneIntersection(plane, Line.CreateBound(line.GetEndPoint(1), line.GetEndPoint(1) + projectionDirection));

        if (a == null || b == null) return null;

        // The result runs from the first end's image to the second's, like the input line.
        return Line.CreateBound(a, b);
    }

    /// <summary>
    /// Method moves the line vertically onto the plane and creates projection line of this line
    /// </summary>
    public static Line? LineProjectationOnPlaneVertically(Plane plane, Line line)
    {
        // Only the middle point is traced vertically, through a segment from 100 below to 100
        // above it. The whole line is then moved by ip - mp, so its middle lies on the plane, and
        // projected orthogonally. For a middle point at (0,0,3) and the horizontal plane z = 0,
        // the move is (0,0,-3).
        if (plane != null && line != null)
        {
            XYZ mp = CurveUtils.GetMiddlePointOfCurve(line)!;
            XYZ? ip = IntersectionUtils.LinePlaneIntersection(plane, LineUtils.NewLineBound(
                mp + XYZ.BasisZ.Negate() * 100,
                mp + XYZ.BasisZ * 100));
            if (ip != null)
            {
                var newLine = line.CreateTransformed(Transform.CreateTranslation(ip - mp)) as Line;
                if (newLine != null)
                {
                    return LineProjectationOnPlane(plane, newLine);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Method return vertical vector projected (by vertical vector defined by end points of curve) from line on plane, if line is bound.
    /// </summary>
    public static XYZ? LineVectorProjectationOnPlaneVerticallyByEndPoints(Plane plane, Line line)
    {
        return LineVectorProjectionOnPlaneVerticallyByEndPoints(plane, line, XYZ.BasisZ);
    }

    /// <summary>
    /// Method return vertical vector projected (by defined vertical vector) from line on plane, if line is bound.
    /// </summary>
    public static XYZ? LineVectorProjectionOnPlaneVerticallyByEndPoints(Plane plane, Line line, XYZ verticalVector)
    {
        // Unbound lines return null, since they have no end points. Each end is carried through a
        // segment running 100 times verticalVector to either side, so that segment's length
        // depends on the vector's magnitude. The result is the vector between the two plane hits.
        if (plane != null && line != null && line.IsBound)
        {
            XYZ p1 = CurveUtils.GetEndPoint(line, 0)!;
            XYZ p2 = CurveUtils.GetEndPoint(line, 1)!;

            XYZ? ip1 = IntersectionUtils.LinePlaneIntersection(plane, LineUtils.NewLineBound(
                p1 + verticalVector.Negate() * 100,
                p1 + verticalVector * 100));
            XYZ? ip2 = IntersectionUtils.LinePlaneIntersection(plane, LineUtils.NewLineBound(
                p2 + verticalVector.Negate() * 100,
                p2 + verticalVector * 100));

            if (ip1 != null && ip2 != null)
            {
                return ip1.GetVector(ip2);
            }
        }
        return null;
    }

    /// <summary>
    /// Method projects vector on plane with defined normal.
    /// </summary>
    public static XYZ? VectorProjectionOnPlane(this XYZ vector, XYZ planeNormal)
    {
        try
        {
            // The vector is scaled by 10 and placed at the origin. The helper then carries its
            // ends along planeNormal onto the plane through the origin.
            Line line = LineUtils.NewLineBound(XYZ.Zero, XYZ.Zero + vector * 10);
            return ProjectionUtils.LineVectorProjectionOnPlaneVerticallyByEndPoints(
                Plane.CreateByNormalAndOrigin(planeNormal, XYZ.Zero), line, planeNormal);
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Method projects curve to arc by planes perpendicular to the arc, returns arc. Works with bounded curves.
    /// </summary>
    /// <param name="c">Curve for projection</param>
    /// <param name="projectionArc">Arc to project on</param>
    /// <param name="makeProjectedToGoByArc">If true - projection ends will be sorted along the projection arc.</param>
    public static Arc? ProjectLineToArcByArcCenter(this Curve c, Arc projectionArc, bool makeProjectedToGoByArc = false)
    {
        // Each end of c is moved to where the arc meets a plane perpendicular to the arc at that
        // end; if that intersection fails, the original end is kept. The middle point goes to its
        // closest point on the arc. A new arc is built through the three points, and any exception
        // yields null.
        try
        {
            XYZ sp = c.GetEndPoint(0);
            XYZ? mp = c.MiddlePoint();
            XYZ ep = c.GetEndPoint(1);

            Plane pstart = PlaneUtils.GetPerpendicularPlaneOnArcInPoint(projectionArc, sp, false);
            Plane pend = PlaneUtils.GetPerpendicularPlaneOnArcInPoint(projectionArc, ep, false);

            var pspsp = IntersectionUtils.CurvePlaneIntersection(projectionArc, pstart, true);
            if (pspsp != null) sp = pspsp;

            var pspep = IntersectionUtils.CurvePlaneIntersection(projectionArc, pend, true);
            if (pspep != null) ep = pspep;

            mp = GetPointProjected(projectionArc, mp);

            // The ends are swapped, if needed, so that the start lies nearer the projection arc's
            // own start, which makes the result run the same way as that arc.
            if (makeProjectedToGoByArc)
            {
                var listOfPoints = new List<XYZ> { sp, ep };
                // Ordering uses the distance along the projection arc measured from the arc's
                // start point.
                listOfPoints = listOfPoints.OrderBy(x => projectionArc.GetDistanceOnArc(projectionArc.GetEndPoint(0), x)).ToList();
                sp = listOfPoints[0]; ep = listOfPoints[1];
            }

            return CurveUtils.NewArc(sp, ep, mp);
        }
        catch { }
        return null;
    }
}
