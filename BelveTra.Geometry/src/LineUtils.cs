/*
 * Static helpers for Revit Line objects: building bound and unbound lines, lengthening, moving,
 * reversing and reorienting them, testing vertical, parallel, perpendicular, equal and connected
 * relations, merging or overlapping pairs, trimming or extending against curves and planes, and
 * pulling lines out of element geometry. Most methods that produce a line go through NewLine,
 * which returns null instead of throwing when inputs are null, when a bound line would be shorter
 * than the static ShortCurveTolerance field, or when Revit rejects the points, so callers must
 * expect null results. That field is shared by every call and is zero until something assigns it,
 * and MinimalCurveLength reads Revit's own limit separately. Point distances are mostly compared
 * with a fixed 0.001 tolerance or with DoubleUtilities.IsDoublesEqual. Many methods swallow
 * exceptions and return null, false or their input unchanged.
 */
using System.Collections.Generic;
using System.Linq;

using BelveTra.Geometry.Comparers;

using BelveTra.Utilities;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using System;

namespace BelveTra.Geometry
{
	public static class LineUtils
	{
		/// <summary>
		/// Minimum length NewLine accepts for a bound line. It is static, shared by every caller,
		/// and zero until assigned, in which case only bound lines of zero length (per
		/// DoubleUtilities) are refused. Nothing in this class copies the application's tolerance
		/// into it.
		/// </summary>
		static public double ShortCurveTolerance;

        #region Hashing
        /// <summary>
        /// Hash built from the text of both end points in start-to-end order, so two lines with the
        /// same end points in the same order hash alike, while a reversed copy generally gives a
        /// different string. If reading an end point throws, the object's own hash is used instead.
        /// </summary>
        public static int GetHashCode(Line obj)
        {
            int toReturn;
            try
            {
                toReturn = (GetEndPoint(obj, 0).ToString() + GetEndPoint(obj, 1).ToString()).GetHashCode();
            }
            catch
            {
                toReturn = obj.GetHashCode();
            }
            return toReturn;
        }
        #endregion

        #region Basic

        /// <summary>
        /// Pass-through to CurveUtils.GetEndPoint, where index 0 is the start and 1 the end; every
        /// helper that calls it shares its behaviour on unbound or null lines.
        /// </summary>
        public static XYZ GetEndPoint(Line line, int index)
        {
            return CurveUtils.GetEndPoint(line, index);
        }

        /// <summary>
        /// Central factory. With bound set, endOrDirection is the end point, and the line is made
        /// only when the points are apart by more than zero and by at least ShortCurveTolerance,
        /// with equality within DoubleUtilities counting. Otherwise endOrDirection is the direction
        /// of an unbound line. Null comes back for null inputs, for points too close, or when Revit
        /// throws. Example: with ShortCurveTolerance 0.01, points 0.005 apart give null and points
        /// exactly 0.01 apart give a line.
        /// </summary>
        public static Line NewLine(XYZ point, XYZ endOrDirection, bool bound = true)
        {
            Line oLine = null;
            try
            {
                if (point != null && endOrDirection != null)
                {
                    if (bound)
                    {
                        double dist = point.DistanceTo(endOrDirection);
                        // The first test refuses coincident points even while ShortCurveTolerance
                        // is zero, since the second test alone would then accept a distance of
                        // zero.
                        if (!DoubleUtilities.IsDoublesEqual(dist, 0) && (dist > ShortCurveTolerance || DoubleUtilities.IsDoublesEqual(dist, ShortCurveTolerance)))
                        {
                            oLine = Line.CreateBound(point, endOrDirection);
                        }
                    }
                    else
                    {
                        // No length check on this branch: the second argument is taken as a
                        // direction, and only Revit can reject it.
                        oLine = Line.CreateUnbound(point, endOrDirection);
                    }
                }
            }
            catch
            {
            }
            return oLine;
        }

        /// <summary>
        /// Extension form of NewLine for an origin and a direction. The direction is passed on
        /// without being normalized.
        /// </summary>
        public static Line NewLineUnbound(this XYZ point, XYZ direction)
        {
            return NewLine(point, direction, false);
        }

        /// <summary>
        /// Extension form of NewLine for two end points, with the same null results, so a too-short
        /// pair yields null.
        /// </summary>
        public static Line NewLineBound(this XYZ point, XYZ endPoint)
        {
            return NewLine(point, endPoint, true);
        }

        public static XYZ GetLineMiddle(this Line line)
        {
            return PointUtils.GetLineMiddle(LineUtils.GetEndPoint(line, 0), LineUtils.GetEndPoint(line, 1));
        }

        /// <summary>
        /// Keeps X and Y of both ends and gives both ends the given Z, so a sloped line becomes its
        /// plan projection at that height. A vertical line collapses to a single point, and NewLine
        /// then returns null.
        /// </summary>
        public static Line MoveLineToSameLevel(Line line, double elevetion)
        {
            XYZ startPoint = new XYZ(LineUtils.GetEndPoint(line, 0).X, LineUtils.GetEndPoint(line, 0).Y, elevetion);
            XYZ endPoint = new XYZ(LineUtils.GetEndPoint(line, 1).X, LineUtils.GetEndPoint(line, 1).Y, elevetion);
            return NewLine(startPoint, endPoint, true);
        }

        /// <summary>
        /// Moves each end outward along the line by its own amount, in place through the ref
        /// parameters; a negative amount pulls that end inward. Example: start (0,0,0), end
        /// (10,0,0) and amounts 2 and 3 give vStart (-1,0,0) times 2 and vEnd (1,0,0) times 3, so
        /// the new ends are (-2,0,0) and (13,0,0).
        /// </summary>
        public static void LengthenLine(ref XYZ pStart, ref XYZ pEnd, double lengthenStart, double lengthenEnd)
        {
            // Vectors pointing outwards from each end
            XYZ vStart = pStart - pEnd;
            XYZ vEnd = pEnd - pStart;

            // normalize the vectors
            vStart = vStart.Normalize();
            vEnd = vEnd.Normalize();

            // multiple vectors by same multiplier
            vStart = lengthenStart * vStart;
            vEnd = lengthenEnd * vEnd;

            // get new vectors
            XYZ new_start = pStart + vStart;
            XYZ new_end = pEnd + vEnd;

            // The ref parameters are written only after both new points exist, so the second
            // vector is never taken from an already moved point.
            pStart = new_start;
            pEnd = new_end;
        }

        /// <summary>
        /// Line form of the ref overload: it reads both ends, shifts them and rebuilds through
        /// NewLineBound. The result is null if shortening leaves the line below
        /// ShortCurveTolerance, and amounts of 0 and 0 still return a new line rather than the same
        /// object.
        /// </summary>
        public static Line LengthenLine(this Line sourceLine, double lengthenStart, double lengthenEnd)
        {
            // First save the start and end point
            XYZ pStart = LineUtils.GetEndPoint(sourceLine, 0);
            XYZ pEnd = LineUtils.GetEndPoint(sourceLine, 1);

            // Calculate new vectors
            LineUtils.LengthenLine(ref pStart, ref pEnd, lengthenStart, lengthenEnd);

            // Set new vectors as a lenthoned line
            Line l = LineUtils.NewLineBound(pStart, pEnd);

            // Return the lengthoned line
            return l;
        }

        /// <summary>
        /// Replaces whichever end is nearer to oPoint with oPoint itself, and on a tie the end
        /// point is the one replaced. The point need not lie on the line, so the result can change
        /// direction. Example: line (0,0,0)-(10,0,0) and point (12,0,0) give distances 12 and 2, so
        /// the end moves and the result runs from (0,0,0) to (12,0,0).
        /// </summary>
        public static Line LengthenLineToPoint(this Line oLine, XYZ oPoint)
        {
            XYZ start = LineUtils.GetEndPoint(oLine, 0);
            XYZ end = LineUtils.GetEndPoint(oLine, 1);

            double oDista = start.DistanceTo(oPoint);
            double oDistb = end.DistanceTo(oPoint);

            if (oDista < oDistb)
            {
                start = oPoint; ;
            }
            else
            {
                end = oPoint;
            }
            return LineUtils.NewLineBound(start, end);
        }

        /// <summary>
        /// Translates both ends by dv and rebuilds a bound line through NewLine. The length is
        /// unchanged, so the short-line check gives the same answer as it would for the source.
        /// </summary>
        public static Line MoveLine(this Line sourceline, XYZ dv)
        {
            XYZ pStart = CurveUtils.GetEndPoint(sourceline, 0) + dv;
            XYZ pEnd = CurveUtils.GetEndPoint(sourceline, 1) + dv;
            return NewLine(pStart, pEnd, true);
        }

        public static Line MoveLine(Line sourceline, double dx, double dy, double dz)
        {
            XYZ dv = new XYZ(dx, dy, dz);
            return MoveLine(sourceline, dv);
        }

        /// <summary>
        /// Turns a bound line into an unbound one through its start, along the normalized
        /// start-to-end direction. Null and already unbound lines are returned as they are.
        /// </summary>
        public static Line MakeLineUnbound(this Line line)
        {
            if (line?.IsBound ?? false)
            {
                var start = CurveUtils.GetEndPoint(line, 0);
                var end = CurveUtils.GetEndPoint(line, 1);
                var direction = (end - start).Normalize();
                return NewLine(start, direction, false);
            }
            return line;
        }

        /// <summary>
        /// Rounds every coordinate of both ends to roudTo decimals with Math.Round's default
        /// round-half-to-even rule, then rebuilds the line. Example: with roudTo 1, ends (0.04,0,0)
        /// and (0.02,0,0) both round to (0,0,0), and NewLine refuses the zero length, giving null.
        /// An exception also gives null.
        /// </summary>
        public static Line GetLineWithRoundedEndPointCordinates(Line line, int roudTo)
        {
            Line toReturn = null;
            try
            {
                var ep1 = LineUtils.GetEndPoint(line, 0);
                var ep2 = LineUtils.GetEndPoint(line, 1);

                if (ep1 != null && ep2 != null)
                {
                    XYZ ep1Round = new XYZ(Math.Round(ep1.X, roudTo), Math.Round(ep1.Y, roudTo), Math.Round(ep1.Z, roudTo));
                    XYZ ep2Round = new XYZ(Math.Round(ep2.X, roudTo), Math.Round(ep2.Y, roudTo), Math.Round(ep2.Z, roudTo));

                    toReturn = LineUtils.NewLine(ep1Round, ep2Round, true);
                }
            }
            catch
            {

            }
            return toReturn;
        }

        /// <summary>
        /// Keeps the start and moves the end to the start's height, giving the line's plan
        /// direction at the start's Z. A vertical line makes both points equal, so NewLineBound
        /// returns null.
        /// </summary>
        public static Line GetHorizontalLineFromStartPoint(this Line line)
        {
            var ep1 = LineUtils.GetEndPoint(line, 0);
            var ep2 = LineUtils.GetEndPoint(line, 1);

            var p1 = new XYZ(ep1.X, ep1.Y, ep1.Z);
            var p2 = new XYZ(ep2.X, ep2.Y, ep1.Z);

            return LineUtils.NewLineBound(p1, p2);
        }
        #endregion

        #region Vertical
        /// <summary>
        /// Three-way vertical test. It gives True when both the X and the Y differences of the ends
        /// are under 0.001 and False otherwise. It gives UseDefault when reading the ends throws,
        /// so callers can tell an unusable line from a non-vertical one. The tolerance is absolute,
        /// so any line whose ends differ in plan by less than 0.001 counts as vertical, whatever
        /// its length.
        /// </summary>
        public static TriState IsLineVertical(Line line)
        {
            try
            {
                var point1 = LineUtils.GetEndPoint(line, 0);
                var point2 = LineUtils.GetEndPoint(line, 1);
                if (Math.Abs(point2.X - point1.X) < 0.001 && Math.Abs(point2.Y - point1.Y) < 0.001)
                {
                    // Vertical Line
                    return TriState.True;
                }
                else
                {
                    // Non Vertical Line
                    return TriState.False;
                }
            }
            catch (Exception)
            {
            }

            return TriState.UseDefault;
        }

        /// <summary>
        /// Same test as IsLineVertical collapsed to a bool, so a failure to read the ends reads as
        /// not vertical.
        /// </summary>
        public static bool IsVertical(Line line)
        {
            try
            {
                var point1 = LineUtils.GetEndPoint(line, 0);
                var point2 = LineUtils.GetEndPoint(line, 1);
                if (Math.Abs(point2.X - point1.X) < 0.001 && Math.Abs(point2.Y - point1.Y) < 0.001)
                {
                    // Vertical Line
                    return true;
                }
                else
                {
                    // Non Vertical Line
                    return false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        #endregion

        #region Perpendicular
        /// <summary>
        /// True only when the dot product of the two vectors from VectorUtils.GetVectorOfCurve
        /// equals zero within DoubleUtilities tolerance; any exception gives false.
        /// </summary>
        public static bool IsLinesPerpendicular(Line line, Curve wallLc)
        {
            try
            {
                var vec1 = VectorUtils.GetVectorOfCurve(line);
                var vec2 = VectorUtils.GetVectorOfCurve(wallLc);
                var dotProduct = vec1.DotProduct(vec2);
                if (DoubleUtilities.IsDoublesEqual(dotProduct, 0))
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Extension overload with the same dot-product test for two general curves.
        /// </summary>
        public static bool IsLinesPerpendicular(this Curve curve1, Curve curve2)
        {
            try
            {
                var vec1 = VectorUtils.GetVectorOfCurve(curve1);
                var vec2 = VectorUtils.GetVectorOfCurve(curve2);
                var dotProduct = vec1.DotProduct(vec2);
                if (DoubleUtilities.IsDoublesEqual(dotProduct, 0))
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }
        #endregion

        #region Parallel
        /// <summary>
        /// Builds a unit direction for each line, from the ends when bound and from parameters 0
        /// and 1 when unbound. The lines count as parallel when the squared length of their cross
        /// product, which is the square of the sine of the angle between them, is under 0.001. That
        /// allows about 1.8 degrees, since the square root of 0.001 is about 0.0316. Opposite
        /// directions also count as parallel, and exceptions give false.
        /// </summary>
        public static bool IsLinesParallel(this Line line1, Line line2)
        {
            try
            {
                XYZ xyz1 = null;
                if (line1.IsBound)
                {
                    xyz1 = CurveUtils.GetEndPoint(line1, 1) - CurveUtils.GetEndPoint(line1, 0);
                }
                else
                {
                    // For an unbound line the two evaluated points lie one parameter unit apart
                    // along it, and the difference is normalized below in either case.
                    xyz1 = line1.Evaluate(1.0, false) - line1.Evaluate(0.0, false);
                }
                xyz1 = xyz1.Normalize();

                XYZ xyz2 = null;
                if (line2.IsBound)
                {
                    xyz2 = CurveUtils.GetEndPoint(line2, 1) - CurveUtils.GetEndPoint(line2, 0);
                }
                else
                {
                    xyz2 = line2.Evaluate(1.0, false) - line2.Evaluate(0.0, false);
                }
                xyz2 = xyz2.Normalize();

                var noraml = xyz1.CrossProduct(xyz2).GetLength();
                var den = Math.Pow(xyz1.CrossProduct(xyz2).GetLength(), 2);

                if (Math.Abs(den) < 0.001)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
        #endregion

        #region Comparers
        /// <summary>
        /// The lines count as equal when both ends of line1 lie within 0.001 of their projections
        /// on line2 and each end of line2 is within 0.001 of one of those projections. The pairing
        /// does not depend on order, so a line and its reverse compare equal. Any exception,
        /// including one from a null line, gives false.
        /// </summary>
        public static bool AreLinesEqual(Line line1, Line line2)
        {
            try
            {
                var start1 = LineUtils.GetEndPoint(line1, 0);
                var end1 = LineUtils.GetEndPoint(line1, 1);

                var projectedStart = ProjectionUtils.GetPointProjected(line2, start1);
                var projectedEnd = ProjectionUtils.GetPointProjected(line2, end1);
                if (start1.DistanceTo(projectedStart) < 0.001 && end1.DistanceTo(projectedEnd) < 0.001)
                {
                    if ((LineUtils.GetEndPoint(line2, 0).DistanceTo(projectedStart) < 0.001 || LineUtils.GetEndPoint(line2, 0).DistanceTo(projectedEnd) < 0.001) &&
                        (LineUtils.GetEndPoint(line2, 1).DistanceTo(projectedStart) < 0.001 || LineUtils.GetEndPoint(line2, 1).DistanceTo(projectedEnd) < 0.001))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }
        #endregion

        #region Line to line conversions

        /// <summary>
        /// Merges two lines that share an end point and run along one direction into one line
        /// spanning both, or returns null. It finds a shared end within 0.001, requires the angle
        /// between the curve vectors to be under 0.001 radians or within 0.001 of pi, orders all
        /// four ends along line1's vector from the shared point, and spans the first to the last.
        /// Example: (0,0,0)-(5,0,0) and (5,0,0)-(8,0,0) share (5,0,0), have angle 0, and give
        /// (0,0,0)-(8,0,0).
        /// </summary>
        public static Line GetLineConsolidated(Line line1, Line line2)
        {
            try
            {
                var commonPoint = GetCommonPoint(line1, line2);
                if (commonPoint == null)
                {
                    return null;
                }

                var vec1 = VectorUtils.GetVectorOfCurve(line1);
                var vec2 = VectorUtils.GetVectorOfCurve(line2);
                var angleBetween = vec1.AngleTo(vec2);
                if (angleBetween > 0.001)
                {
                    // An angle near pi is accepted, so a second line drawn back toward the shared
                    // point still merges.
                    if (Math.Abs(Math.PI - angleBetween) > 0.001)
                    {
                        return null;
                    }
                }

                var l1Start = GetEndPoint(line1, 0);
                var l1End = GetEndPoint(line1, 1);
                var l2Start = GetEndPoint(line2, 0);
                var l2End = GetEndPoint(line2, 1);

                var allPoints = new List<XYZ>() { l1Start, l1End, l2Start, l2End };

                // Each end is keyed by VectorUtils.GetDistanceByVector from the shared point along
                // vec1, and sorting by that key puts the two outer ends first and last.
                var allProjected = allPoints.Select(point => new { point, dist = VectorUtils.GetDistanceByVector(commonPoint, point, vec1, 0) }).OrderBy(a => a.dist).Select(a => new { a.point, a.dist }).ToList();

                var minPoint = allProjected[0].point;
                var maxPoint = allProjected[allProjected.Count - 1].point;

                var newLine = LineUtils.NewLineBound(minPoint, maxPoint);

                // Final check: every original end must lie within 0.001 of the merged line, or
                // null is returned instead of a line that misses one of the inputs.
                foreach (var point in allPoints)
                {
                    var projected = ProjectionUtils.GetPointProjected(newLine, point);
                    var distance = projected.DistanceTo(point);
                    if (distance > 0.001)
                    {
                        return null;
                    }
                }

                return newLine;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the first pair of ends closer than 0.001, checked in the order start-start,
        /// start-end, end-start, end-end, and always returns line1's copy of the point. If several
        /// pairs touch, the earliest in that order wins. Null means no ends touch or an exception
        /// occurred.
        /// </summary>
        public static XYZ GetCommonPoint(Line line1, Line line2)
        {
            try
            {
                var l1Start = GetEndPoint(line1, 0);
                var l1End = GetEndPoint(line1, 1);
                var l2Start = GetEndPoint(line2, 0);
                var l2End = GetEndPoint(line2, 1);

                if (l1Start.DistanceTo(l2Start) < 0.001)
                {
                    return l1Start;
                }

                if (l1Start.DistanceTo(l2End) < 0.001)
                {
                    return l1Start;
                }

                if (l1End.DistanceTo(l2Start) < 0.001)
                {
                    return l1End;
                }

                if (l1End.DistanceTo(l2End) < 0.001)
                {
                    return l1End;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Uses Revit's Curve.Project and returns its XYZPoint, or null when the projection or its
        /// point is missing. Unlike many helpers here, it does not catch exceptions from Project.
        /// </summary>
        public static XYZ GetPointOnLine(Line line, XYZ point)
        {
            XYZ pOnLine = null;
            var projection = line.Project(point);
            if (projection != null)
            {
                if (projection.XYZPoint != null)
                {
                    pOnLine = projection.XYZPoint;
                }
            }
            return pOnLine;
        }

        /// <summary>
        /// Convenience overload that discards the transform reported by the full version.
        /// </summary>
        public static List<Line> GetLinesAll(this Element oElement, bool includeNotVisible = false)
        {
            Transform t;
            return GetLinesAll(oElement, out t, includeNotVisible);
        }

        /// <summary>
        /// Collects Line objects from the element's fine-detail geometry at two levels: lines
        /// directly in the geometry, and lines directly in the symbol geometry of each
        /// GeometryInstance. Other geometry kinds and deeper nesting are skipped. Lines from
        /// instances are added as the helper returns them. Afterwards t holds whatever the helper
        /// set for the last instance visited, so with several instances it describes only that one.
        /// An exception stops the walk and returns what was gathered so far.
        /// </summary>
        public static List<Line> GetLinesAll(this Element oElement, out Transform t, bool includeNotVisible = false)
        {
            t = null;
            List<Line> oLinesAll = new List<Line>();
            try
            {
                var oGeometry = GeometryObjectUtils.GetGeometryElement(oElement, null, true, includeNotVisible, ViewDetailLevel.Fine);

                if (oGeometry != null)
                {
                    foreach (var geoItem in oGeometry)
                    {
                        if (geoItem is Line)
                        {
                            Line oLine = (Line)geoItem;
                            if (oLine != null)
                            {
                                oLinesAll.Add(oLine);
                            }
                        }
                        if (geoItem is GeometryInstance)
                        {
                            // t is cleared before each instance, so a value left by an earlier
                            // instance is not kept when the helper sets none.
                            t = null;
                            var symbolGeometry = GeometryObjectUtils.GetSymbolGeometryElementFromGeometryInstance(geoItem, ref t);
                            if (symbolGeometry != null)
                            {
                                foreach (var instItem in symbolGeometry)
                                {
                                    if (instItem is Line)
                                    {
                                        Line oLine = (Line)instItem;
                                        if (oLine != null)
                                        {
                                            oLinesAll.Add(oLine);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return oLinesAll;
        }

        /// <summary>
        /// Extension overload that reads the element's geometry, optionally for a given view, and
        /// pairs each line with its transform through the private overload below.
        /// </summary>
        public static List<Tuple<Line, Transform>> GetLinesAntTransformsAll(this Element oElement, out Transform t, bool includeNotVisible = false, View view = null)
        {
            var oGeometry = GeometryObjectUtils.GetGeometryElement(oElement, null, true, includeNotVisible, ViewDetailLevel.Fine, view);
            return LineUtils.GetLinesAntTransformsAll(oGeometry, out t);
        }

        /// <summary>
        /// Same as the extension overload with the view argument placed before the out parameter.
        /// Neither public overload catches exceptions from reading geometry.
        /// </summary>
        public static List<Tuple<Line, Transform>> GetLinesAntTransformsAll(Element oElement, View view, out Transform t, bool includeNotVisible = false)
        {
            var oGeometry = GeometryObjectUtils.GetGeometryElement(oElement, null, true, includeNotVisible, ViewDetailLevel.Fine, view);
            return LineUtils.GetLinesAntTransformsAll(oGeometry, out t);
        }

        /// <summary>
        /// Pairs each line with the transform that places it: Transform.Identity for lines directly
        /// in the geometry, and the transform the helper reported for lines inside an instance. A
        /// null geometry element gives an empty list.
        /// </summary>
        private static List<Tuple<Line, Transform>> GetLinesAntTransformsAll(GeometryElement oGeometry, out Transform t)
        {
            t = null;
            List<Tuple<Line, Transform>> oLinesAll = new List<Tuple<Line, Transform>>();
            if (oGeometry != null)
            {
                foreach (var geoItem in oGeometry)
                {
                    if (geoItem is Line)
                    {
                        Line oLine = (Line)geoItem;
                        if (oLine != null)
                        {
                            oLinesAll.Add(new Tuple<Line, Transform>(oLine, Transform.Identity));
                        }
                    }
                    if (geoItem is GeometryInstance)
                    {
                        t = null;
                        var symbolGeometry = GeometryObjectUtils.GetSymbolGeometryElementFromGeometryInstance(geoItem, ref t);
                        if (symbolGeometry != null)
                        {
                            foreach (var instItem in symbolGeometry)
                            {
                                if (instItem is Line)
                                {
                                    Line oLine = (Line)instItem;
                                    if (oLine != null)
                                    {
                                        // When the helper reports no transform, the pair gets
                                        // Identity, and t keeps that value until the next instance
                                        // resets it.
                                        if (t == null)
                                        {
                                            t = Transform.Identity;
                                        }
                                        oLinesAll.Add(new Tuple<Line, Transform>(oLine, t));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return oLinesAll;
        }

        /// <summary>
        /// Orders the ends so the result rises from start to end. When both Z values are equal, the
        /// ends are swapped, so a horizontal line comes back reversed. Too-short input gives null
        /// through NewLineBound.
        /// </summary>
        public static Line MakeLineUpward(Line line)
        {
            var start = GetEndPoint(line, 0);
            var end = GetEndPoint(line, 1);

            Line toRet = null;

            if (start.Z < end.Z)
            {
                toRet = LineUtils.NewLineBound(start, end);
            }
            else
            {
                toRet = LineUtils.NewLineBound(end, start);
            }

            return toRet;
        }

        /// <summary>
        /// Bound lines swap their ends, and unbound lines keep their point at parameter 0 and
        /// negate the direction. Null input or an exception gives null.
        /// </summary>
        public static Line ReverseLine(this Line line)
        {
            try
            {
                if (line != null)
                {
                    if (line.IsBound)
                    {
                        XYZ point1 = GetEndPoint(line, 0);
                        XYZ point2 = GetEndPoint(line, 1);
                        return NewLineBound(point2, point1);
                    }
                    else
                    {
                        return NewLineUnbound(line.Evaluate(0, false), line.Direction.Negate());
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Smallest of the four end-to-end distances, not the gap between the segments, so two
        /// lines crossing at their middles get a positive result. Example: (0,0,0)-(2,0,0) and
        /// (1,-1,0)-(1,1,0) give the square root of 2, about 1.414, though they touch.
        /// </summary>
        public static double Distance(Curve oLine1, Curve oLine2)
        {
            XYZ l1p1 = CurveUtils.GetEndPoint(oLine1, 0);
            XYZ l1p2 = CurveUtils.GetEndPoint(oLine1, 1);
            XYZ l2p1 = CurveUtils.GetEndPoint(oLine2, 0);
            XYZ l2p2 = CurveUtils.GetEndPoint(oLine2, 1);

            double distance = l1p1.DistanceTo(l2p1);
            distance = Math.Min(distance, l1p1.DistanceTo(l2p2));
            distance = Math.Min(distance, l1p2.DistanceTo(l2p1));
            distance = Math.Min(distance, l1p2.DistanceTo(l2p2));

            return distance;
        }

        /// <summary>
        /// Distance between the two infinite lines through each start along its Direction. The
        /// common perpendicular n is the cross product of the directions, and the result is the
        /// start-to-start offset projected onto n. Example: line1 along +X from the origin and
        /// line2 along +Y from (0,0,5) give n (0,0,1) and offset (0,0,5), so the result is 5.
        /// Segment bounds do not limit the result.
        /// </summary>
        public static double Distance3D(this Line line1, Line line2)
        {
            XYZ q0 = line1.GetEndPoint(0);
            XYZ q1 = line2.GetEndPoint(0);
            XYZ v0 = line1.Direction;
            XYZ v1 = line2.Direction;
            XYZ n = v0.CrossProduct(v1); // Direction of the shortest distance

            double denom = n.GetLength();

            // Directions parallel within the DoubleUtilities tolerance count as parallel. In that case the
            // distance is measured from line2's start to line1 taken as infinite.
            if (DoubleUtilities.IsDoublesEqual(denom, 0))
            {
                // collinear line distance
                Line lineInfinate = Line.CreateUnbound(line1.GetEndPoint(0), line1.Direction);
                return lineInfinate.Distance(line2.GetEndPoint(0));
            }
            else
            {
                return Math.Abs(n.DotProduct(q1 - q0) / denom);
            }
        }

        /// <summary>
        /// Two-dimensional cross product of A→B with A→point, using only X and Y. A positive value
        /// puts the point to the left of the line seen from +Z, a negative one to the right, and
        /// zero on it; the size is twice the triangle's area. Example: A (0,0), B (1,0) and point
        /// (0,1) give 1*1 - 0*0 = 1.
        /// </summary>
        public static double PointSide(this Line line, XYZ point2D)
        {
            var Ax = line.GetEndPoint(0);
            var Bx = line.GetEndPoint(1);
            return (Bx.X - Ax.X) * (point2D.Y - Ax.Y) - (Bx.Y - Ax.Y) * (point2D.X - Ax.X);
        }

        /// <summary>
        /// Reports which end of mainLine touches either end of oLine2, where a touch is a distance
        /// under 0.0001 or equal to zero within DoubleUtilities. The start is checked first, so if
        /// both ends of mainLine touch, the result is Start. Undefined is returned for null inputs,
        /// for no touch, and on an exception.
        /// </summary>
        public static LineConection IsConectedOnEnd(this Curve mainLine, Curve oLine2)
        {
            LineConection oLineConection = LineConection.Undefined;
            if (mainLine != null && oLine2 != null)
            {
                try
                {
                    XYZ oWall1LocationLinePoint1 = CurveUtils.GetEndPoint(mainLine, 0);

                    XYZ oWall1LocationLinePoint2 = CurveUtils.GetEndPoint(mainLine, 1);

                    XYZ oWall2LocationLinePoint1 = CurveUtils.GetEndPoint(oLine2, 0);
                    XYZ oWall2LocationLinePoint2 = CurveUtils.GetEndPoint(oLine2, 1);

                    // The doubly negated first part reduces to "distance under 0.0001 or equal to
                    // zero", the same test used for the second pair.
                    if (!(!(oWall1LocationLinePoint1.DistanceTo(oWall2LocationLinePoint1) < 0.0001) && !DoubleUtilities.IsDoublesEqual(oWall1LocationLinePoint1.DistanceTo(oWall2LocationLinePoint1), 0)) || (oWall1LocationLinePoint1.DistanceTo(oWall2LocationLinePoint2) < 0.0001 || DoubleUtilities.IsDoublesEqual(oWall1LocationLinePoint1.DistanceTo(oWall2LocationLinePoint2), 0)))
                    {
                        oLineConection = LineConection.Start;
                    }
                    else if (!(!(oWall1LocationLinePoint2.DistanceTo(oWall2LocationLinePoint1) < 0.0001) && !DoubleUtilities.IsDoublesEqual(oWall1LocationLinePoint2.DistanceTo(oWall2LocationLinePoint1), 0)) || (oWall1LocationLinePoint2.DistanceTo(oWall2LocationLinePoint2) < 0.0001 || DoubleUtilities.IsDoublesEqual(oWall1LocationLinePoint2.DistanceTo(oWall2LocationLinePoint2), 0)))
                    {
                        oLineConection = LineConection.End;
                    }
                }
                catch { }
            }
            return oLineConection;
        }

        /// <summary>
        /// Crosses the line's unit direction with the given normal and reports whether that vector
        /// points down. Example: direction (1,0,0) with normal (0,1,0) gives (0,0,1) and false,
        /// while normal (0,-1,0) gives (0,0,-1) and true.
        /// </summary>
        public static bool RightOfLineIsDownward(Line line, XYZ normal)
        {
            XYZ lineDir = (LineUtils.GetEndPoint(line, 1) - LineUtils.GetEndPoint(line, 0)).Normalize();
            XYZ point = (LineUtils.GetEndPoint(line, 0) + LineUtils.GetEndPoint(line, 1)) / 2;
            var vec = lineDir.CrossProduct(normal).Normalize();
            return vec.Z < 0;
        }

        /// <summary>
        /// Extends or trims both lines to their intersection. Unbound copies are intersected, so
        /// the meeting point may lie outside either segment, and each line then has its nearer end
        /// moved there through LengthenLineToPoint. When Revit reports anything other than Overlap,
        /// as for parallel lines, both references stay unchanged. A line that would end up too
        /// short is written back as null by NewLine.
        /// </summary>
        public static void ConnectLines(ref Line oLine1, ref Line oLine2)
        {
            Line l1 = LineUtils.MakeLineUnbound(oLine1);
            Line l2 = LineUtils.MakeLineUnbound(oLine2);
            var res = l1.Intersect(l2, out IntersectionResultArray oResults);
            if (res == SetComparisonResult.Overlap)
            {
                // Only the first result is read; two distinct unbound lines meet in at most one
                // point.
                XYZ commonPoint = oResults[0].XYZPoint;
                oLine1 = LineUtils.LengthenLineToPoint(oLine1, commonPoint);
                oLine2 = LineUtils.LengthenLineToPoint(oLine2, commonPoint);
            }
        }

        public static double MinimalCurveLength(UIApplication uiApp)
        {
            return MinimalCurveLength(uiApp.Application);
        }

        /// <summary>
        /// Revit's own short-curve limit read from the application, independent of the static
        /// ShortCurveTolerance field.
        /// </summary>
        public static double MinimalCurveLength(Application application)
        {
            return application.ShortCurveTolerance;
        }

        public static bool IsLineLengthValid(UIApplication uiApp, double length)
        {
            return IsLineLengthValid(uiApp.Application, length);
        }

        /// <summary>
        /// True when length is at least the application's short-curve tolerance, with equality
        /// within DoubleUtilities counting. Example: with a tolerance of 0.01, a length of 0.01
        /// passes.
        /// </summary>
        public static bool IsLineLengthValid(Application application, double length)
        {
            return (DoubleUtilities.IsDoublesEqual(application.ShortCurveTolerance, length) || length > application.ShortCurveTolerance);
        }

        /// <summary>
        /// Reverses the line when its vector points against directionForCurve, that is, when the
        /// dot product is negative. A perpendicular direction gives zero and leaves the line as is,
        /// and null stays null.
        /// </summary>
        public static Line MakeLineGoDirection(this Line line, XYZ directionForCurve)
        {
            if (line != null)
            {
                var lineVec = VectorUtils.GetVectorOfCurve(line);
                var dot = lineVec.DotProduct(directionForCurve);
                if (dot < 0)
                {
                    // make it so it happens too wall slant line can appear to left side
                    line = LineUtils.NewLineBound(CurveUtils.GetEndPoint(line, 1), CurveUtils.GetEndPoint(line, 0));
                }
            }
            return line;
        }

        /// <summary>
        /// Gathers lines with Revit's own geometry API. Top-level lines get Transform.Identity, and
        /// lines in an instance's symbol geometry get that instance's Transform, which places them
        /// in the model because GetSymbolGeometry returns symbol coordinates. When no options are
        /// passed, fine-detail options with references and non-visible objects are created; passed
        /// options are used unchanged. Nothing here catches exceptions.
        /// </summary>
        public static List<Tuple<Transform, Line>> GetLinesFromElementGeometry(Element oElement, Autodesk.Revit.DB.Options opt = null)
        {
            List<Tuple<Transform, Line>> toRet = new List<Tuple<Transform, Line>>();
            if (opt == null)
            {
                opt = oElement.Document.Application.Create.NewGeometryOptions();
                opt.ComputeReferences = true;
                opt.IncludeNonVisibleObjects = true;
                opt.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
            }
            var oGeometry = oElement.get_Geometry(opt);
            if (oGeometry != null)
            {
                foreach (var geoItem in oGeometry)
                {
                    if (geoItem is Line)
                    {
                        toRet.Add(new Tuple<Transform, Line>(Transform.Identity, geoItem as Line));
                    }
                    if (geoItem is GeometryInstance)
                    {
                        var gInst = (GeometryInstance)geoItem;
                        var symbolGeometry = gInst.GetSymbolGeometry();
                        if (symbolGeometry != null)
                        {
                            foreach (var instItem in symbolGeometry)
                            {
                                if (instItem is Line)
                                {
                                    Line oLine = (Line)instItem;
                                    toRet.Add(new Tuple<Transform, Line>(gInst.Transform, oLine));
                                }
                            }
                        }
                    }
                }
            }
            return toRet;
        }
        #endregion

        /// <summary>
        /// Spans the outer ends of two lines along line1. line2's ends are projected onto the plane
        /// through line1's start with the given normal, all four points are sorted along line1's
        /// vector by XYZ_ByDirectionComparer, and the first and last are joined. The lines are not
        /// checked for being collinear or touching. Example: (0,0,0)-(2,0,0) and (5,0,0)-(7,0,0)
        /// with normal (0,0,1) give (0,0,0)-(7,0,0). Null or unbound lines, or an exception, give
        /// null.
        /// </summary>
        public static Line JoinLines(this Line line1, Line line2, XYZ planeNormalLinesLiesOn)
        {
            try
            {
                if (line1 != null && line2 != null && line1.IsBound && line2.IsBound)
                {
                    Plane plane = PlaneUtils.NewPlane(planeNormalLinesLiesOn, LineUtils.GetEndPoint(line1, 0));
                    var points = new List<XYZ>() { LineUtils.GetEndPoint(line1, 0), LineUtils.GetEndPoint(line1, 1), ProjectionUtils.PointProjectionOnPlane(plane, LineUtils.GetEndPoint(line2, 0)), ProjectionUtils.PointProjectionOnPlane(plane, LineUtils.GetEndPoint(line2, 1)) };
                    var cmp = new XYZ_ByDirectionComparer(VectorUtils.GetVectorOfCurve(line1));
                    points.Sort(cmp);
                    return LineUtils.NewLineBound(points.First(), points.Last());
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// True when either of right's ends, projected onto left by
        /// ProjectionUtils.GetPointProjected, lands somewhere other than left's own ends, judged by
        /// PointUtils.IsTwoPointsEqual. Example: left (0,0,0)-(10,0,0) and right starting at
        /// (5,2,0) give, for a perpendicular projection, (5,0,0), which is neither end, so the
        /// result is true. Null lines give false.
        /// </summary>
        public static bool IsLinesOverlappingVirtually(Line left, Line right)
        {
            if (left != null && right != null)
            {
                var leftStart = CurveUtils.GetEndPoint(left, 0);
                var leftEnd = CurveUtils.GetEndPoint(left, 1);
                var rightStart = CurveUtils.GetEndPoint(right, 0);
                var rightEnd = CurveUtils.GetEndPoint(right, 1);

                var proj1 = ProjectionUtils.GetPointProjected(left, rightStart);
                if (proj1 != null && !PointUtils.IsTwoPointsEqual(proj1, leftStart) && !PointUtils.IsTwoPointsEqual(proj1, leftEnd))
                {
                    return true;
                }
                var proj2 = ProjectionUtils.GetPointProjected(left, rightEnd);
                if (proj2 != null && !PointUtils.IsTwoPointsEqual(proj2, leftStart) && !PointUtils.IsTwoPointsEqual(proj2, leftEnd))
                {
                    return true;
                }
            }
            return false;
        }

        #region Common Lines
        /// <summary>
        /// Returns the part shared by both lines along left's direction. Right is projected onto
        /// left's plane and turned to run along left, and the later start and the earlier end are
        /// kept. When the ordering does not match left's direction there is no overlap, and the
        /// result is null.
        /// </summary>
        public static Line GetCommonLine(Line left, Line right, XYZ linesLiesOnPlaneNormal, XYZ resultLiesOnPlaneNormal, bool getCommonLineOnLeftOneNotInMiddle = false)
        {
            try
            {
                if (left != null && right != null)
                {
                    var point1 = CurveUtils.GetEndPoint(left, 0);
                    // right is projected onto the plane through left's start with the first normal
                    // before comparing, so offsets along that normal do not affect the comparison.
                    var plane = PlaneUtils.NewPlane(linesLiesOnPlaneNormal, point1);

                    var leftVector = VectorUtils.GetVectorOfCurve(left);

                    // After projection, right is turned to run along leftVector, so its index 0
                    // and 1 line up with left's start and end in the comparisons below.
                    right = (Line)CurveUtils.MakeCurveGoDirection(ProjectionUtils.LineProjectationOnPlane(plane, right), leftVector);

                    var point2 = CurveUtils.GetEndPoint(left, 1);
                    var point3 = CurveUtils.GetEndPoint(right, 0);
                    var point4 = CurveUtils.GetEndPoint(right, 1);

                    var newPoint1Compare = new XYZ_ByDirectionComparer(leftVector);
                    // The later of the two starts along leftVector: when point1 comes first
                    // (Compare gives -1), right's start is taken. Example along +X: left 0..10 and
                    // right 4..15 give start 4 and, on the next step, end 10.
                    var newPoint1 = newPoint1Compare.Compare(point1, point3) == -1 ? point3 : point1;

                    // Possible that point2 is also the common point
                    var newPoint2 = newPoint1Compare.Compare(point2, point4) == -1 ? point2 : point4;

                    // Both result points are moved onto the plane through left's start with the
                    // result normal, so the overlap is measured in that plane.
                    var planeRes = PlaneUtils.NewPlane(resultLiesOnPlaneNormal, point1);
                    newPoint1 = ProjectionUtils.PointProjectionOnPlane(planeRes, newPoint1);
                    newPoint2 = ProjectionUtils.PointProjectionOnPlane(planeRes, newPoint2);

                    var angleBetween = VectorUtils.GetVector(newPoint1, newPoint2);
                    // The overlap is kept only when the vector from newPoint1 to newPoint2 is
                    // almost equal to leftVector. Disjoint lines put the later start after the
                    // earlier end, which reverses that vector and gives null. Example: left 0..3
                    // and right 5..9 give start 5 and end 3.
                    if (angleBetween.IsAlmostEqualTo(leftVector))
                    {
                        if (getCommonLineOnLeftOneNotInMiddle)
                        {
                            // This option returns the overlap in the plane through left's start
                            // with the first normal.
                            return NewLineBound(ProjectionUtils.PointProjectionOnPlane(plane, newPoint1), ProjectionUtils.PointProjectionOnPlane(plane, newPoint2));
                        }
                        else
                        {
                            var p3 = point1 + (resultLiesOnPlaneNormal * (PointUtils.GetDistance(point1, point3, resultLiesOnPlaneNormal) / 2));
                            var plane2 = PlaneUtils.NewPlane(resultLiesOnPlaneNormal, p3);
                            return NewLineBound(ProjectionUtils.PointProjectionOnPlane(plane2, newPoint1), ProjectionUtils.PointProjectionOnPlane(plane2, newPoint2));
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Variant of GetCommonLine that takes the reference direction from the caller instead of
        /// from left. It has no null check, so a null line ends in the catch and gives null. Result
        /// points reach planeRes by intersecting a long line along resultLiesOnPlaneNormal with it.
        /// Acceptance uses VectorUtils.IsVectorPointingToSide instead of near equality, so the
        /// overlap only has to pass that side test against leftVector.
        /// </summary>
        public static Line GetCommonLine2(Line left, Line right, XYZ linesLiesOnPlaneNormal, XYZ resultLiesOnPlaneNormal, XYZ leftVector, bool getCommonLineOnLeftOneNotInMiddle = false)
        {
            try
            {
                var point1 = CurveUtils.GetEndPoint(left, 0);
                var plane = PlaneUtils.NewPlane(linesLiesOnPlaneNormal, point1);

                right = (Line)CurveUtils.MakeCurveGoDirection(ProjectionUtils.LineProjectationOnPlane(plane, right), leftVector);

                var point2 = CurveUtils.GetEndPoint(left, 1);
                var point3 = CurveUtils.GetEndPoint(right, 0);
                var point4 = CurveUtils.GetEndPoint(right, 1);

                var leftVector2 = leftVector;

                var newPoint1Compare = new XYZ_ByDirectionComparer(leftVector2);
                var newPoint1 = newPoint1Compare.Compare(point1, point3) == -1 ? point3 : point1;

                // Possible that point2 is also the common point
                var newPoint2 = newPoint1Compare.Compare(point2, point4) == -1 ? point2 : point4;

                var planeRes = PlaneUtils.NewPlane(resultLiesOnPlaneNormal, point1);
                // Each point gets a segment running five normal lengths along the normal,
                // lengthened by 999 at both ends so that it reaches the plane on either side of
                // the point; LinePlaneIntersection then gives the point on planeRes.
                newPoint1 = IntersectionUtils.LinePlaneIntersection(planeRes, LineUtils.LengthenLine(NewLineBound(newPoint1, newPoint1 + (resultLiesOnPlaneNormal * 5)), 999, 999));
                newPoint2 = IntersectionUtils.LinePlaneIntersection(planeRes, LineUtils.LengthenLine(NewLineBound(newPoint2, newPoint2 + (resultLiesOnPlaneNormal * 5)), 999, 999));

                var angleBetween = VectorUtils.GetVector(newPoint1, newPoint2);
                if (VectorUtils.IsVectorPointingToSide(angleBetween, leftVector2))
                {
                    if (getCommonLineOnLeftOneNotInMiddle)
                    {
                        return NewLineBound(ProjectionUtils.PointProjectionOnPlane(plane, newPoint1), ProjectionUtils.PointProjectionOnPlane(plane, newPoint2));
                    }
                    else
                    {
                        // Same midway placement as in GetCommonLine.
                        var p3 = point1 + (resultLiesOnPlaneNormal * (PointUtils.GetDistance(point1, point3, resultLiesOnPlaneNormal) / 2));
                        var plane2 = PlaneUtils.NewPlane(resultLiesOnPlaneNormal, p3);
                        return NewLineBound(ProjectionUtils.PointProjectionOnPlane(plane2, newPoint1), ProjectionUtils.PointProjectionOnPlane(plane2, newPoint2));
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        #endregion

        #region Intersections
        /// <summary>
        /// True when either line is unbound. For two bound lines, an unbound line along testVector
        /// is cast through each of the four ends against the other line, and any hit means the
        /// lines share a stretch when seen along testVector. Example: first (0,0,0)-(10,0,0),
        /// second (5,3,0)-(15,3,0) and testVector (0,1,0): the cast through (5,3,0) meets first at
        /// (5,0,0), so the result is true. Null inputs give false.
        /// </summary>
        public static bool LinesHasCommonPoints(Line first, Line second, XYZ testVector)
        {
            if (first != null && second != null)
            {
                if (!first.IsBound || !second.IsBound)
                {
                    return true;
                }
                return IntersectionUtils.GetCurvesIntersectionPoint(first, NewLineUnbound(second.GetEndPoint(0), testVector)) != null ||
                       IntersectionUtils.GetCurvesIntersectionPoint(first, NewLineUnbound(second.GetEndPoint(1), testVector)) != null ||
                       IntersectionUtils.GetCurvesIntersectionPoint(second, NewLineUnbound(first.GetEndPoint(0), testVector)) != null ||
                       IntersectionUtils.GetCurvesIntersectionPoint(second, NewLineUnbound(first.GetEndPoint(1), testVector)) != null;
            }
            return false;
        }
        #endregion Intersections

        /// <summary>
        /// Compares the line's vector with the one from
        /// VectorUtils.GetVectorOfCurveByToPositiveDirection and reverses the line when they
        /// differ, so the result follows that helper's choice of direction. Null input or an
        /// exception gives null.
        /// </summary>
        public static Line MakeLineToPositiveDirection(this Line curve)
        {
            try
            {
                if (curve != null)
                {
                    var line1Vec = VectorUtils.GetVectorOfCurve(curve);
                    var line2Vec = VectorUtils.GetVectorOfCurveByToPositiveDirection(curve);
                    if (!line1Vec.IsAlmostEqualTo(line2Vec))
                    {
                        return ReverseLine(curve);
                    }
                    return curve;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Casts an unbound line through point along perpendicularVector, intersects it with both
        /// lines, and returns the segment between the two hits, turned to run along
        /// perpendicularVector. Null comes back when either hit is missing, when the hits are too
        /// close for NewLine, or when a step throws. The vector is used as given and is not checked
        /// against either line.
        /// </summary>
        public static Line GetPerpendicularLine(Line line1, Line line2, XYZ point, XYZ perpendicularVector)
        {
            try
            {
                var perpendicularUnboundLine = LineUtils.NewLineUnbound(point, perpendicularVector);
                var point1 = IntersectionUtils.GetCurvesIntersectionPoint(line1, perpendicularUnboundLine);
                var point2 = IntersectionUtils.GetCurvesIntersectionPoint(line2, perpendicularUnboundLine);
                if (point1 != null && point2 != null)
                {
                    return LineUtils.MakeLineGoDirection(NewLineBound(point1, point2), perpendicularVector);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Flattens the lines into their end points, start then end for each, skipping null
        /// entries; a null or empty list gives an empty list. Example: two lines give four points
        /// in the order s1, e1, s2, e2.
        /// </summary>
        public static List<XYZ> GetPointsOfLines(List<Line> lines)
        {
            List<XYZ> points = new List<XYZ>();
            if (!CollectionUtils.IsNullOrEmptyIList(lines))
            {
                foreach (Curve line in lines)
                {
                    if (line != null)
                    {
                        points.Add(CurveUtils.GetEndPoint(line, 0));
                        points.Add(CurveUtils.GetEndPoint(line, 1));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Start and end of one line; null gives an empty list.
        /// </summary>
        public static List<XYZ> GetPointsOfLine(this Line line)
        {
            List<XYZ> points = new List<XYZ>();
            if (line != null)
            {
                points.Add(CurveUtils.GetEndPoint(line, 0));
                points.Add(CurveUtils.GetEndPoint(line, 1));
            }
            return points;
        }

        /// <summary>
        /// Same output as GetPointsOfLines for the same list.
        /// </summary>
        public static List<XYZ> GetPointsOfCurves(List<Line> lines)
        {
            List<XYZ> points = new List<XYZ>();
            if (!CollectionUtils.IsNullOrEmptyIList(lines))
            {
                foreach (Curve line in lines)
                {
                    if (line != null)
                    {
                        points.Add(CurveUtils.GetEndPoint(line, 0));
                        points.Add(CurveUtils.GetEndPoint(line, 1));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Curve version: for arcs and other curves, only the two end points are taken, not points
        /// along the curve.
        /// </summary>
        public static List<XYZ> GetPointsOfCurves(List<Curve> curves)
        {
            List<XYZ> points = new List<XYZ>();
            if (!CollectionUtils.IsNullOrEmptyIList(curves))
            {
                foreach (Curve line in curves)
                {
                    if (line != null)
                    {
                        points.Add(CurveUtils.GetEndPoint(line, 0));
                        points.Add(CurveUtils.GetEndPoint(line, 1));
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Bound line from startPoint along direction, with length equal to the document's
        /// short-curve tolerance plus 0.000001, which keeps it just above that tolerance rather
        /// than exactly on it. Without a document a fixed fallback length is used. The length is
        /// multiplied by the direction's size, so a non-unit direction scales it.
        /// </summary>
        public static Line GetLineOfMinimalLength(Document document, XYZ startPoint, XYZ direction)
        {
            try
            {
                if (document != null)
                {
                    return NewLineBound(startPoint, startPoint + (direction * (document.Application.ShortCurveTolerance + 0.000001)));
                }
                else
                {
                    return NewLineBound(startPoint, startPoint + (direction * 0.0027010000000000003d));
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Centres a minimal-length line on midPoint. The start is moved back along direction by
        /// half of the tolerance plus 0.000001, and GetLineOfMinimalLength then adds the full
        /// length forward. A null document makes the first step throw and return null, so the fixed
        /// fallback of GetLineOfMinimalLength is not reached from here.
        /// </summary>
        public static Line GetLineOfMinimalLengthFromMidPoint(Document document, XYZ midPoint, XYZ direction)
        {
            XYZ startPoint;
            Line line;
            try
            {
                startPoint = midPoint + ((document.Application.ShortCurveTolerance + 0.000001) * direction.Negate() / 2);
                line = GetLineOfMinimalLength(document, startPoint, direction);
            }
            catch
            {
                return null;
            }

            return line;
        }

        /// <summary>
        /// Average of the two end points; for a curved input this is the middle of the chord, not a
        /// point on the curve.
        /// </summary>
        public static XYZ GetCenter(this Curve line)
        {
            XYZ p1 = line.GetEndPoint(0);
            XYZ p2 = line.GetEndPoint(1);

            return (p1 + p2) / 2;
        }

        /// <summary>
        /// Lowest end by Z; equal heights return the end point.
        /// </summary>
        public static XYZ GetLowestPoint(Line line)
        {
            XYZ p1 = line.GetEndPoint(0);
            XYZ p2 = line.GetEndPoint(1);
            return p1.Z < p2.Z ? p1 : p2;
        }

        /// <summary>
        /// Highest end by Z; equal heights return the start point, so for a horizontal line this
        /// and GetLowestPoint return different ends.
        /// </summary>
        public static XYZ GetHighestPoint(Line line)
        {
            XYZ p1 = line.GetEndPoint(0);
            XYZ p2 = line.GetEndPoint(1);
            return p1.Z >= p2.Z ? p1 : p2;
        }

        /// <summary>
        /// Returns the line in otherLines with the largest Distance3D to mainLine, which measures
        /// the infinite lines rather than the segments. The -1 sentinel makes the first line win
        /// the first step, later ties keep the earlier line, and an empty sequence returns mainLine
        /// itself.
        /// </summary>
        public static Line GetFarestLine(this Line mainLine, IEnumerable<Line> otherLines)
        {
            double maxDistance = -1;
            double distance;
            Line maxLine = mainLine;
            foreach (var otherLine in otherLines)
            {
                distance = LineUtils.Distance3D(mainLine, otherLine);
                if (maxDistance < distance || maxDistance == -1)
                {
                    maxLine = otherLine;
                    maxDistance = distance;
                }
            }
            return maxLine;
        }

        /// <summary>
        /// Uses Revit's Line.Distance, so for a bound line a point on the extension beyond an end
        /// is not on the line. The distance must be zero within DoubleUtilities.
        /// </summary>
        public static bool IsPointInLine(this Line line, XYZ point)
        {
            return DoubleUtilities.IsDoublesEqual(line.Distance(point), 0);
        }

        /// <summary>
        /// Every point must pass the same test as IsPointInLine. An empty list gives true, and an
        /// exception, such as from a null list or point, gives false.
        /// </summary>
        public static bool IsAllPointsInLine(this Line line, List<XYZ> points)
        {
            try
            {
                foreach (XYZ point in points)
                {
                    if (!DoubleUtilities.IsDoublesEqual(line.Distance(point), 0))
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Distance from the point to the nearer end only, ignoring the line's interior.
        /// </summary>
        public static double MinDistanceToEnds(Line line, XYZ point)
        {
            return Math.Min(line.GetEndPoint(0).DistanceTo(point), line.GetEndPoint(1).DistanceTo(point));
        }

        /// <summary>
        /// True when either end of connectedLine lies anywhere on mainLine, so a T-junction counts,
        /// while mainLine ending on the middle of connectedLine does not; swapping the arguments
        /// can change the answer.
        /// </summary>
        public static bool IsLinesConnected(Line mainLine, Line connectedLine)
        {
            XYZ p1 = connectedLine.GetEndPoint(0);
            XYZ p2 = connectedLine.GetEndPoint(1);

            return IsPointInLine(mainLine, p1) || IsPointInLine(mainLine, p2);
        }

        /// <summary>
        /// Checks all four end pairs with PointUtils.IsTwoPointsEqual, so the order of the
        /// arguments does not matter and touching only in the middle does not count.
        /// </summary>
        public static bool IsLinesConnectedByEndPoints(Line line1, Line line2)
        {
            return PointUtils.IsTwoPointsEqual(line1.GetEndPoint(0), line2.GetEndPoint(0)) ||
                   PointUtils.IsTwoPointsEqual(line1.GetEndPoint(0), line2.GetEndPoint(1)) ||
                   PointUtils.IsTwoPointsEqual(line1.GetEndPoint(1), line2.GetEndPoint(0)) ||
                   PointUtils.IsTwoPointsEqual(line1.GetEndPoint(1), line2.GetEndPoint(1));
        }

        /// <summary>
        /// Trimm or extend line to have intersections with all lines in list
        /// Only looks for intersections in direction to and from line.Direction vector
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="line"></param>
        /// <param name="curves"></param>
        /// <returns></returns>
        public static Line TrimmLineToCurves<T>(Line line, List<T> curves) where T : Curve
        {
            // ret is the running result, and each curve's hit is compared with ret's current ends,
            // so each extension builds on the earlier ones.
            Line ret = line;
            try
            {
                // The unbound copy lets hits beyond either end be found.
                Curve curve = CurveUtils.MakeUnbound(line);
                XYZ oDirection = line.Direction;
                foreach (var otherLine in curves)
                {
                    XYZ intersection = (IntersectionUtils.GetCurvesIntersectionPoint(curve, otherLine));
                    if (intersection != null)
                    {
                        XYZ st = ret.GetEndPoint(0);
                        XYZ ed = ret.GetEndPoint(1);
                        // A hit past the end, where the vector from end to hit runs along the
                        // original direction, becomes the new end. A hit between the ends matches
                        // neither this test nor the next one and leaves ret as it is. Example: ret
                        // 0..10 along +X with a hit at 12 gives 0..12, while a hit at 4 changes
                        // nothing.
                        if (VectorUtils.IsVectorsEqual(oDirection, VectorUtils.GetVector(ed, intersection)))
                        {
                            ret = NewLineBound(st, intersection);
                        }
                        // A hit before the start, reached from the start against the direction,
                        // becomes the new start.
                        if (VectorUtils.IsVectorsEqual(oDirection.Negate(), VectorUtils.GetVector(st, intersection)))
                        {
                            ret = NewLineBound(intersection, ed);
                        }
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        public static Line TrimmLineToCurvesV2<T>(Line line, List<T> curves, XYZ curvesOnPlaneNormal) where T : Curve
        {
            Line ret = line;
            try
            {
                // The plane passes through the line's start, so projecting the line keeps that
                // start point in place.
                var plane = Plane.CreateByNormalAndOrigin(curvesOnPlaneNormal, line.GetEndPoint(0));
                line = ProjectionUtils.CurveProjectionOnPlane(line, plane) as Line;
                var projectedLine = CurveUtils.LenthenCurve(line, 0.5, 0.5) as Line;

                XYZ oDirection = line.Direction;
                List<XYZ> intersections = new List<XYZ>();
                foreach (var cur in curves)
                {
                    var projectedCurve = ProjectionUtils.CurveProjectionOnPlane(cur, plane);
                    projectedCurve = CurveUtils.LenthenCurve(projectedCurve, 0.5, 0.5);
                    XYZ intersection = (IntersectionUtils.GetCurvesIntersectionPoint(projectedLine, projectedCurve));
                    if (intersection != null)
                    {
                        intersections.Add(intersection);
                    }
                }

                if (intersections.Any())
                {
                    XYZ pointOfStart = CurveUtils.GetMiddlePointOfCurve(line);

                    var cmp = new XYZ_ByDirectionComparer(oDirection);
                    intersections.Sort(cmp);
                    var pointAtLeast = intersections.First();
                    var pointAtMost = intersections.Last();

                    // A single hit, say at 8, is both first and last; it lies ahead of 5, so only
                    // the end moves.
                    if (VectorUtils.IsVectorsEqual(oDirection, VectorUtils.GetVector(pointOfStart, pointAtMost)))
                    {
                        // The kept start comes from ret, the unprojected input, while the new end
                        // is a point in the projection plane.
                        XYZ st = ret.GetEndPoint(0);
                        ret = NewLineBound(st, pointAtMost);
                    }
                    if (VectorUtils.IsVectorsEqual(oDirection.Negate(), VectorUtils.GetVector(pointOfStart, pointAtLeast)))
                    {
                        ret = NewLineBound(pointAtLeast, ret.GetEndPoint(1));
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Cuts a bound line at its intersection with the plane and keeps one side. An end is a
        /// candidate when the vector from the intersection to it passes
        /// VectorUtils.IsVectorPointingToSide against plane.Normal. When both ends pass, end 1 is
        /// kept if line.Direction passes that test and end 0 otherwise. When only end 0 passes, it
        /// is kept; in every other case end 1 is kept. A missing intersection, a too-short result
        /// or an exception returns the line unchanged.
        /// </summary>
        public static Line TrimLineToPlane(this Line line, Plane plane, bool useRealIntersectionNotProjection = false)
        {
            try
            {
                if (line != null && line.IsBound && plane != null)
                {
                    XYZ intersection;
                    if (useRealIntersectionNotProjection)
                    {
                        intersection = IntersectionUtils.LinePlaneIntersectionRealNotProjection(plane, line);
                    }
                    else
                    {
                        intersection = IntersectionUtils.LinePlaneIntersection(plane, line);
                    }

                    if (intersection != null)
                    {
                        bool firstPointIsCloseToIntersection = VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(intersection, line.GetEndPoint(0)), plane.Normal);
                        bool secondPointIsCloseToIntersection = VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(intersection, line.GetEndPoint(1)), plane.Normal);
                        XYZ pointToKeep;
                        if (firstPointIsCloseToIntersection & secondPointIsCloseToIntersection)
                        {
                            if (VectorUtils.IsVectorPointingToSide(line.Direction, plane.Normal))
                            {
                                pointToKeep = line.GetEndPoint(1);
                            }
                            else
                            {
                                pointToKeep = line.GetEndPoint(0);
                            }
                        }
                        else if (firstPointIsCloseToIntersection)
                        {
                            pointToKeep = line.GetEndPoint(0);
                        }
                        else
                        {
                            pointToKeep = line.GetEndPoint(1);
                        }

                        // NewLineBound here starts at the intersection, so MakeLineGoDirection
                        // restores the original orientation.
                        var newLine = MakeLineGoDirection(NewLineBound(intersection, pointToKeep), line.Direction);
                        if (newLine != null)
                        {
                            line = newLine;
                        }
                    }
                }
            }
            catch
            {
            }
            return line;
        }

        /// <summary>
        /// Moves only the chosen end onto the plane: the other end, index (endPointToTrimmExtend +
        /// 1) % 2, is kept, and the intersection replaces the chosen one, so the line may grow or
        /// shrink. Example: index 0 keeps end 1 and puts the start on the plane. The result is
        /// turned to the original direction, and any failure returns the line unchanged.
        /// </summary>
        public static Line TrimExtendLineEndPointToPlane(this Line line, Plane plane, int endPointToTrimmExtend, bool useRealIntersectionNotProjection = false)
        {
            try
            {
                if (line != null && line.IsBound && plane != null)
                {
                    XYZ intersection;
                    if (useRealIntersectionNotProjection)
                    {
                        intersection = IntersectionUtils.LinePlaneIntersectionRealNotProjection(plane, line);
                    }
                    else
                    {
                        intersection = IntersectionUtils.LinePlaneIntersection(plane, line);
                    }

                    if (intersection != null)
                    {
                        var pointToKeep = line.GetEndPoint((endPointToTrimmExtend + 1) % 2);
                        var newLine = MakeLineGoDirection(NewLineBound(intersection, pointToKeep), line.Direction);
                        if (newLine != null)
                        {
                            line = newLine;
                        }
                    }
                }
            }
            catch
            {
            }
            return line;
        }

        /// <summary>
        /// Extends line to have it on passed point
        /// </summary>
        /// <param name="line"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Line ExtendLineToPoint(Line line, XYZ point)
        {
            int endPointIndexToExtend = 0;
            return ExtendLineToPoint(line, point, out endPointIndexToExtend);
        }

        /// <summary>
        /// Extends line to have it on passed point
        /// </summary>
        /// <param name="line"></param>
        /// <param name="point"></param>
        /// <param name="endPointIndexToExtend">Index of end point that was extended to pass through point</param>
        /// <returns></returns>
        public static Line ExtendLineToPoint(Line line, XYZ point, out int endPointIndexToExtend)
        {
            // -1 reports that no end was moved; it comes together with a null result for null,
            // unbound or missing input.
            endPointIndexToExtend = -1;
            if (line != null && line.IsBound && point != null)
            {
                // The end nearer to point, as chosen by PointUtils.GetCurveEndIndexCloserToPoint,
                // is replaced by point, which need not lie on the line. Example: line
                // (0,0,0)-(10,0,0) and point (13,0,0) replace end 1 and give (0,0,0)-(13,0,0).
                endPointIndexToExtend = PointUtils.GetCurveEndIndexCloserToPoint(line, point);

                if (endPointIndexToExtend == 0)
                {
                    return NewLineBound(point, line.GetEndPoint(1));
                }
                else
                {
                    return NewLineBound(line.GetEndPoint(0), point);
                }
            }
            return null;
        }

        /// <summary>
        /// Extends line to have it on passed point and ensure that body of line (set by pointThatMustRemeinInExtendedLine) stay in it after extending
        /// </summary>
        /// <param name="line"></param>
        /// <param name="point"></param>
        /// <param name="pointThatMustRemeinInExtendedLine"></param>
        /// <param name="endPointIndexToExtend"></param>
        /// <returns></returns>
        public static Line ExtendLineToPoint(Line line, XYZ point, XYZ pointThatMustRemeinInExtendedLine, out int endPointIndexToExtend)
        {
            endPointIndexToExtend = -1;
            if (line != null && line.IsBound && point != null)
            {
                // Line that should remein in extended line
                var vecWhereBodyOfLineMustBe = VectorUtils.GetVector(point, pointThatMustRemeinInExtendedLine);
                // When point and pointThatMustRemeinInExtendedLine coincide, there is no side to
                // protect, so the nearer-end rule of the other overload applies.
                if (VectorUtils.IsVectorsEqual(vecWhereBodyOfLineMustBe, XYZ.Zero))
                {
                    endPointIndexToExtend = PointUtils.GetCurveEndIndexCloserToPoint(line, point);
                    if (endPointIndexToExtend == 0)
                    {
                        return NewLineBound(point, line.GetEndPoint(1));
                    }
                    else
                    {
                        return NewLineBound(line.GetEndPoint(0), point);
                    }
                }
                else
                {
                    // point is not on line
                    // find end point most distant in vector
                    // choose line end index
                    // choose index of end point that we must extend and extend to point
                    var mostDistantEndPointIndex = GetEndPointMostDistantInVector(line, vecWhereBodyOfLineMustBe); // body of line must be in this side
                    // Example: line (0,0,0)-(10,0,0), point (-3,0,0) and body point (5,0,0) give a
                    // +X vector. The direction also points +X, so end 1 is kept, index 0 is
                    // reported as extended, and the result is (-3,0,0)-(10,0,0).
                    endPointIndexToExtend = (mostDistantEndPointIndex + 1) % 2;
                    // create line from extension point and end of line that we will not extend
                    var extendedLine = NewLineBound(point, line.GetEndPoint(mostDistantEndPointIndex));
                    // make line go direction of original line if it need
                    extendedLine = MakeLineGoDirection(extendedLine, line.Direction);
                    return extendedLine;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 1 when the line's direction passes VectorUtils.IsVectorPointingToSide against
        /// the given vector, so the end lying further that way is chosen, and 0 otherwise.
        /// </summary>
        private static int GetEndPointMostDistantInVector(Line line, XYZ lineBodyMustBeInThisSideFromPoint)
        {
            if (VectorUtils.IsVectorPointingToSide(line.Direction, lineBodyMustBeInThisSideFromPoint))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Makes a segment from an unbound line, starting at its point for raw parameter 0.5 and
        /// running length times Direction. Bound and null lines come back unchanged, and a length
        /// below ShortCurveTolerance gives null.
        /// </summary>
        public static Line MakeBoundLineFromUnbound(this Line line, double length = 1.0)
        {
            if (line != null && !line.IsBound)
            {
                var p = line.Evaluate(0.5, false);
                return NewLineBound(p, p + (line.Direction * length));
            }
            return line;
        }
    }
}
