using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Geometry
{


	public static class PointUtils
	{
		// Tolerance for comparing directions of planar faces; the class's shared 0.0001.
		public const double defaultPlanarTolerance = 0.0001;

		public static bool IsTwoPointsEqual(this XYZ p1, XYZ p2)
		{
			// 0.0001 is the shared tolerance for point equality in this class.
			return IsTwoPointsEqualByDoubleComparison(p1, p2, 0.0001);
		}

		public static bool IsTwoPointsEqualByDoubleComparison(this XYZ p1, XYZ p2, double treshold = 0.0001)
		{
			// Two nulls count as equal, and a single null never does.
			if (p1 == null && p2 == null) return true;
			if (p1 == null || p2 == null) return false;
			if (DoubleUtilities.IsDoublesEqual(p1.X, p2.X, treshold)
			    && DoubleUtilities.IsDoublesEqual(p1.Y, p2.Y, treshold)
			    && DoubleUtilities.IsDoublesEqual(p1.Z, p2.Z, treshold))
				return true;
			return false;
		}

		/// <summary>
		/// Gets XYZ with min values from both XYZs
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <returns></returns>
		public static XYZ GetXYZMin(XYZ p1, XYZ p2)
		{
			try
			{
				return new XYZ(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Min(p1.Z, p2.Z));
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets XYZ with max values from both XYZs
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <returns></returns>
		public static XYZ GetXYZMax(this XYZ p1, XYZ p2)
		{
			try
			{
				return new XYZ(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), Math.Max(p1.Z, p2.Z));
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Creates new XYZ from another XYZ
		/// </summary>
		/// <param name="xYZ"></param>
		/// <returns></returns>
		public static XYZ CloneXYZ(XYZ xYZ)
		{
			return new XYZ(xYZ.X, xYZ.Y, xYZ.Z);
		}

		/// <summary>
		/// Gets middle point of start and end point
		/// </summary>
		/// <param name="startPoint"></param>
		/// <param name="endPoint"></param>
		/// <returns></returns>
		public static XYZ GetLineMiddle(XYZ startPoint, XYZ endPoint)
		{
			// Returns the origin, not null, when either point is missing.
			var retValue = new XYZ(0, 0, 0);

			if (startPoint != null && endPoint != null)
			{
				retValue = (startPoint + endPoint) / 2;
			}

			return retValue;
		}

		/// <summary>
		/// Get middle point from two points
		/// </summary>
		/// <param name="point1"></param>
		/// <param name="point2"></param>
		/// <returns></returns>
		public static XYZ GetMiddlePoint(XYZ point1, XYZ point2)
		{
			try
			{
				double dist = point1.DistanceTo(point2);
				// When the points coincide, Normalize has no direction to give; the catch then
				// returns null.
				var dir = (point2 - point1).Normalize();
				return point1 + dir * dist / 2;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Check if all points are part of single line, lie on one line
		/// </summary>
		/// <param name="document"></param>
		/// <param name="points"></param>
		/// <returns></returns>
		public static bool ArePointsOnOneLine(Document document, XYZ[] points)
		{
			try
			{
				if (points.Length < 2)
					return false;

				// The two farthest points give the line direction; using the farthest pair keeps
				// the direction stable when some points are very close together.
				var mostDistant = points.GetMostDistantTwoPoints();

				// A zero span means all points coincide, and then no direction exists, so the
				// method returns false.
				if (mostDistant != null && mostDistant.Count == 2 && !DoubleUtilities.IsDoublesEqual(mostDistant[0].DistanceTo(mostDistant[1]), 0))
				{
					var vector = VectorUtils.GetVector(mostDistant[0], mostDistant[1]);
					// The line passes through the first point, not through the farthest pair, so
					// every point, including both ends, is tested against it.
					var line = LineUtils.NewLineUnbound(points[0], vector);
						
					foreach (var point in points)
					{
						if (!CurveUtils.IsPointOnCurve(line, point))
							return false;
					}

					return true;
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Remove from points non distinct
		/// </summary>
		/// <param name="allPoints"></param>
		/// <returns></returns>
		public static List<XYZ> GetDistinctPoints(this List<XYZ> allPoints)
		{
			var retValue = new List<XYZ>();

			try
			{
				if (allPoints != null)
				{
					retValue = allPoints.Distinct(new XYZEqualityComparer()).ToList();
				}
			}
			catch
			{
			}

			return retValue;
		}

		/// <summary>
		/// Entends XYZ.IsEqualTo
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <returns></returns>
		public static bool EqualsXYZ(XYZ p1, XYZ p2)
		{
			try
			{
				if (p1 != null && p2 != null)
				{
					return IsTwoPointsEqualByDoubleComparison(p1, p2, 0.0001);
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Get distant point from common point.
		/// </summary>
		/// <param name="c1"></param>
		/// <param name="commonPoint"></param>
		/// <returns></returns>
		public static XYZ GetMostDistantPoint(Curve c1, XYZ commonPoint)
		{
			try
			{
				// When both ends are equally far, end 0 is returned.
				var retValue = CurveUtils.GetEndPoint(c1, 0);
				var d1 = commonPoint.DistanceTo(CurveUtils.GetEndPoint(c1, 0));
				var d2 = commonPoint.DistanceTo(CurveUtils.GetEndPoint(c1, 1));
				if (d2 > d1) retValue = CurveUtils.GetEndPoint(c1, 1);
				return retValue;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Get nearest point from common point
		/// </summary>
		/// <param name="c1"></param>
		/// <param name="commonPoint"></param>
		/// <returns></returns>
		public static XYZ GetNearestPoint(Curve c1, XYZ commonPoint)
		{
			try
			{
				// When both ends are equally far, end 0 is returned.
				var retValue = CurveUtils.GetEndPoint(c1, 0);
				var d1 = commonPoint.DistanceTo(CurveUtils.GetEndPoint(c1, 0));
				var d2 = commonPoint.DistanceTo(CurveUtils.GetEndPoint(c1, 1));
				if (d1 > d2) retValue = CurveUtils.GetEndPoint(c1, 1);
				return retValue;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Get nearest point from common point
		/// </summary>
		/// <param name="point"></param>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetNearestPoint(this XYZ point, IEnumerable<XYZ> points)
		{
			try
			{
				var q = from item in points select new {item, dist = point.DistanceTo(item)};
				var retValue = q.OrderBy(a => a.dist).Select(a => a.item);

				return retValue.FirstOrDefault();
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static XYZ GetCommonPoint(Element element1, Element element2)
		{
			try
			{
				//get common point using lines logic
				var line1 = LocationUtils.GetLocationCurveCurve(element1) as Line;
				var line2 = LocationUtils.GetLocationCurveCurve(element2) as Line;
				return LineUtils.GetCommonPoint(line1, line2);
			}
			catch (Exception)
			{
			}

			return null;
		}
	
		/// <summary>
		/// Gets the point which is the most distant between given and currnt point
		/// </summary>
		/// <param name="points"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		public static XYZ GetMostDistantPoint(this List<XYZ> points, XYZ point)
		{
			try
			{
				var q = from item in points select new { item, dist = point.DistanceTo(item) };
				var retValue = q.OrderByDescending(a => a.dist).Select(a => a.item);

				return retValue.FirstOrDefault();
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Sort points in defines direction and gets most distant value
		/// </summary>
		/// <param name="points"></param>
		/// <param name="vector"></param>
		/// <returns></returns>
		public static XYZ GetMostDistantPointInVector(List<XYZ> points, XYZ vector)
		{
			try
			{
				// The caller's list is sorted in place, and the last item is the farthest along
				// the vector.
				points.Sort(new XYZ_ByDirectionComparer(vector));
				return points.LastOrDefault();
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Create XYZ with UnitZ = double z
		/// </summary>
		/// <param name="p"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public static XYZ GetXYZWithZ(this XYZ p, double z = 0)
		{
			if (p != null)
			{
				try
				{
					return new XYZ(p.X, p.Y, z);
				}
				catch
				{
				}
			}

			// A null input comes back as null.
			return p;
		}

		/// <summary>
		/// Create XYZ with given Z value
		/// </summary>
		/// <param name="p"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public static XYZ GetPointWithZ(XYZ p, double z = 0)
		{
			return GetXYZWithZ(p, z);
		}

		/// <summary>
		/// Check if point is in bounds limit defined by bond lines 
		/// </summary>
		/// <param name="point"></param>
		/// <param name="boundLine"></param>
		/// <returns></returns>
		public static bool IsPointInBoundLimits(XYZ point, Line boundLine)
		{
			// An unbound line has no ends to limit against, so it always gives false.
			if (!boundLine.IsBound) return false;

			// The same line is built as unbound, so the point is inside the limits only when its
			// distance to the bound line is no greater than its distance to the unbound one.
			// Beyond an end, projecting onto the bound line clamps to that end and makes the
			// distance larger; 1e-06 absorbs rounding when the two are equal.
			var boundVector = (LineUtils.GetEndPoint(boundLine, 1) - LineUtils.GetEndPoint(boundLine, 0)).Normalize();
			var boundVectorLine = LineUtils.NewLineUnbound(LineUtils.GetEndPoint(boundLine, 0), boundVector);

			var boundProjMainLine =
				ProjectionUtils.GetPointProjected(boundLine, point);

			if (boundProjMainLine != null)
			{
				var boundProjPrimLine =
					ProjectionUtils.GetPointProjected(boundVectorLine, point);

				if (boundProjPrimLine != null)
				{
					var distFromBoundLine = boundProjMainLine.DistanceTo(point);
					var distFromBoundPrimLine = boundProjPrimLine.DistanceTo(point);

					// For example, a point 2 units off the line and past an end by 3 gives 2
					// against √13 ≈ 3.61, so it is outside.
					if ((distFromBoundPrimLine - distFromBoundLine) + 1e-06 > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Get point with lowest Z value
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetLowestPoint(List<XYZ> points)
		{
			try
			{
				var q = from item in points select new { item, z = item.Z };
				var retValue = q.OrderBy(a => a.z).Select(a => a.item);

				return retValue.FirstOrDefault();
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Get distance between 2 given points
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static double GetDistance(this XYZ p1, XYZ p2, double defaultValue = 0)
		{
			try
			{
				if (p1 != null && p2 != null)
				{
					return p1.DistanceTo(p2);
				}
			}
			catch (Exception)
			{
			}

			return defaultValue;
		}

		/// <summary>
		/// Gets signed distance between 2 given points
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="positiveVec"></param>
		/// <returns></returns>
		public static double GetDistanceWithSign(this XYZ p1, XYZ p2, XYZ positiveVec)
		{
			try
			{
				var retDist = p1.DistanceTo(p2);
				var dir = VectorUtils.GetVector(p1, p2);

				// Only the sign changes here; the full distance is kept even when the offset is
				// not along positiveVec.
				if (!VectorUtils.IsVectorPointingToSide(dir, positiveVec, 0))
					retDist = -retDist;

				return retDist;
			}
			catch (Exception)
			{
			}

			return 0;
		}

		/// <summary>
		/// Gets signed distance between 2 given points
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="positiveVec"></param>
		/// <returns></returns>
		public static double GetDistanceInVerctorWithSign(this XYZ p1, XYZ p2, XYZ positiveVec)
		{
			try
			{
				var retDist = p1.DistanceTo(p2);
				var dir = VectorUtils.GetVector(p1, p2);
				// The result is the distance scaled by the cosine of the angle between positiveVec
				// and p1→p2 when positiveVec is a unit vector, i.e. the signed length of the
				// offset along it. For instance p1→p2 of length 5 at 60° gives 2.5.
				var dot = positiveVec.DotProduct(dir);
				retDist *= dot;

				return retDist;
			}
			catch (Exception)
			{
			}

			return 0;
		}

		/// <summary>
		/// Check if point is equal (True) or not (False)
		/// </summary>
		/// <returns></returns>
		public static bool IsPointsEqualInVector(this XYZ point, XYZ point2, XYZ vector)
		{
			// This calls the overload that takes a vector, so only the separation along vector is
			// tested and points that differ across it still count as equal.
			return GetDistance(point, point2, vector).IsZero();
		}

		/// <summary>
		/// Calculates a distance between plane and given point using offset
		/// </summary>
		/// <param name="plane"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		public static double GetDistanceToPlaneWithSign(this Plane plane, XYZ point)
		{
			try
			{
				// The projection lies on the plane, so its vector to the point is parallel to the
				// normal, and the dot product gives +1 or −1 and thus the side of the plane.
				var projPointLoc = ProjectionUtils.PointProjectionOnPlane(plane, point);
				var sloP1 = point;
				var normal = plane.Normal;
				var distD = projPointLoc.DistanceTo(sloP1);
				var direction = VectorUtils.GetVector(projPointLoc, sloP1);
				var dot = normal.DotProduct(direction);
				distD *= dot;
				return distD;
			}
			catch (Exception)
			{
			}

			return 0;
		}

		/// <summary>
		/// Gets distance between points in terms of given vector
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="vec"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static double GetDistance(this XYZ p1, XYZ p2, XYZ vec, double defaultValue = 0)
		{
			try
			{
				if (p1 != null && p2 != null)
				{
					// Both points are projected onto a line through the origin along vec, so only
					// their separation along vec counts; the result is never negative.
					var line = LineUtils.NewLineUnbound(XYZ.Zero, vec);
					return ProjectionUtils.GetPointProjected(line, p1).DistanceTo(ProjectionUtils.GetPointProjected(line, p2));
				}
			}
			catch (Exception)
			{
			}

			return defaultValue;
		}

		/// <summary>
		/// Converts distance in source vector to destination distance
		/// distance is calculated using source and destination vector, equal to cos angle
		/// </summary>
		/// <param name="distance"></param>
		/// <param name="srcVector"></param>
		/// <param name="destVector"></param>
		/// <returns></returns>
		public static double ConvertDistanceInSrcVectorToDistanceInDestVector(this double distance, XYZ srcVector,
			XYZ destVector)
		{
			var angle = AngleUtils.GetMinAngle(srcVector, destVector);
			// Dividing by cos θ lengthens the distance, e.g. 1 at 60° becomes 2. Near 90° the
			// cosine approaches zero; SafeCos handles that case.
			return distance / angle.SafeCos();
		}

		/// <summary>
		/// Converts distance in source vector to destination distance when dest is smaller
		/// distance is calculated using source and destination vector
		/// </summary>
		/// <param name="distance"></param>
		/// <param name="srcVector"></param>
		/// <param name="destVector"></param>
		/// <returns></returns>
		public static double ConvertDistanceInSrcVectorToDistanceInDestVectorDestIsSmaller(this double distance,
			XYZ srcVector, XYZ destVector)
		{
			var angle = AngleUtils.GetMinAngle(srcVector, destVector);
			// Multiplying by cos θ shortens it, e.g. 2 at 60° becomes 1.
			return distance * angle.SafeCos();
		}

		/// <summary>
		/// Converts distance in source vector to destination distance
		/// distance is calculated using source and slope between points (arctan)
		/// </summary>
		/// <param name="distance"></param>
		/// <param name="srcVector"></param>
		/// <param name="slopeBetween"></param>
		/// <returns></returns>
		public static double ConvertDistanceInSrcVectorToDistanceInDestVectorWhenBothArePerpendicular(
			this double distance,
			XYZ srcVector, XYZ slopeBetween)
		{
			var angle = AngleUtils.GetMinAngle(srcVector, slopeBetween);
			// The distance is scaled by tan θ, e.g. 1 at 45° stays 1.
			return distance * angle.SafeTan();
		}

		/// <summary>
		/// Calculates distance between given points in 2D (x,y) in terms of Z = 0
		/// </summary>
		/// <param name="p0"></param>
		/// <param name="p1"></param>
		/// <returns></returns>
		public static double Get2DDistance(this XYZ p0, XYZ p1)
		{
			try
			{
				if (p0 != null && p1 != null)
				{
					return GetXYZWithZ(p0, 0).DistanceTo(GetXYZWithZ(p1, 0));
				}
			}
			catch (Exception)
			{
			}

			return 0;
		}

		/// <summary>
		/// Check if point is where face is (lies on face)
		/// </summary>
		/// <param name="face"></param>
		/// <param name="point"></param>
		/// <param name="treshold"></param>
		/// <returns></returns>
		public static bool IsPointOnFace(this Face face, XYZ point, double treshold = 0.0001)
		{
			var projPoint = ProjectionUtils.GetPointProjected(face, point);

			if (projPoint != null)
			{
				if (projPoint.ArePointsEqual(point, treshold))
					return true;
			}

			return false;
		}

		public static bool IsPointOnFaceByPointDoubleCompare(Face face, XYZ point, double treshold = 0.0001)
		{
			var projPoint = ProjectionUtils.GetPointProjected(face, point);

			if (projPoint != null)
			{
				if (IsTwoPointsEqualByDoubleComparison(projPoint, point, treshold))
					return true;
			}

			return false;
		}

		public static XYZ GetCommonPointFirst(Curve curveMain, Curve curveSecond, int pointCount)
		{
			try
			{
				// Sampling stops at t = 1 − step, so the end of curveMain at t = 1 is never
				// checked. A pointCount of zero makes step infinite and the loop does not run.
				var step = 1d / pointCount;
				for (var i = 0; i < pointCount; i++)
				{
					var t = step * i;
					// With normalized set to true, t runs from 0 at the start to 1 at the end of
					// the curve.
					var p = curveMain.Evaluate(t, true);
					var projected = ProjectionUtils.GetPointProjected(curveSecond, p);

					// Only the first sample within 0.001 of curveSecond is returned, so the result
					// depends on the sampling density and the curve direction.
					if (p.DistanceTo(projected) < 0.001)
					{
						return p;
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static XYZ GetTopPoint(List<XYZ> oPoints)
		{
			XYZ topPoints = null;

			try
			{
				foreach (var point in oPoints)
				{
					if (topPoints != null)
					{
						// Strict comparison keeps the first of several points sharing the highest
						// Z.
						if (topPoints.Z < point.Z)
						{
							topPoints = point;
						}
					}
					else
					{
						topPoints = point;
					}
				}
			}
			catch (Exception)
			{
			}

			return topPoints;
		}

		public static XYZ GetTopPoint(Curve curve)
		{
			try
			{
				var p0 = CurveUtils.GetEndPoint(curve, 0);
				var p1 = CurveUtils.GetEndPoint(curve, 1);
				// If both ends have the same Z, end 1 is returned.
				if (p0.Z > p1.Z) return p0;
				return p1;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Gets point with min X, Y and Z from many points
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetXYZMinFromMany(params XYZ[] points)
		{
			try
			{
				return new XYZ(points.Min(x => x.X), points.Min(x => x.Y), points.Min(x => x.Z));
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets point with max X, Y and Z from many points
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetXYZMaxFromMany(params XYZ[] points)
		{
			try
			{
				return new XYZ(points.Max(x => x.X), points.Max(x => x.Y), points.Max(x => x.Z));
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets point with min X, Y and Z from many points
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetXYZMinFromMany(List<XYZ> points)
		{
			try
			{
				return new XYZ(points.Min(x => x.X), points.Min(x => x.Y), points.Min(x => x.Z));
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets point with max X, Y and Z from many points
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetXYZMaxFromMany(List<XYZ> points)
		{
			try
			{
				return new XYZ(points.Max(x => x.X), points.Max(x => x.Y), points.Max(x => x.Z));
			}
			catch
			{
			}

			return null;
		}


		/// <summary>
		/// Offsets point in Vector direction
		/// </summary>
		/// <param name="point"></param>
		/// <param name="dist"></param>
		/// <param name="vec"></param>
		/// <returns></returns>
		public static XYZ OffsetPoint(XYZ point, double dist, XYZ vec)
		{
			var retval = (XYZ) null;

			try
			{
				if (point != null && vec != null)
				{
                    retval = (dist * vec) + point;
				}
			}
			catch
			{
			}

			return retval;
		}

		/// <summary>
		/// Remove points from list 
		/// </summary>
		/// <param name="points"></param>
		/// <param name="pointsToRemove"></param>
		public static void RemoveFromList(ref List<XYZ> points, List<XYZ> pointsToRemove)
		{
			foreach (var pToRemove in pointsToRemove)
			{
				// IsAlmostEqualTo uses the tolerance of the Revit API, not the 0.0001 used
				// elsewhere here.
				points.RemoveAll(x => x.IsAlmostEqualTo(pToRemove));
			}
		}

		/// <summary>
		/// Gets mean point from all points
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetMeanPoint(this List<XYZ> points)
		{
			XYZ p = null;

			try
			{
				// Null or empty input gives null.
				if (!points.IsNullOrEmptyIList())
				{
					var count = 0;
					p = new XYZ();

					foreach (var point in points)
					{
						if (point != null)
						{
							count++;
							p += point;
						}
					}

					// The sum includes only non-null points; if all are null, count is zero and
					// the division gives a non-finite point, not null.
					p /= Convert.ToDouble(count);
				}
			}
			catch
			{
				p = null;
			}

			return p;
		}

		/// <summary>
		/// Gets closest point to given point
		/// </summary>
		/// <param name="point"></param>
		/// <param name="getClossestFrom"></param>
		/// <returns></returns>
		public static XYZ GetClossetPointTo(XYZ point, params XYZ[] getClossestFrom)
		{
			try
			{
				if (point != null && getClossestFrom != null)
				{
                    // Nulls are removed from a copy so the caller's array is not changed; when
                    // none remain First throws and the method returns null.
                    var checkedGetClosestFrom = getClossestFrom.ToList();
					checkedGetClosestFrom.RemoveAll(x => x == null);
					return checkedGetClosestFrom.OrderBy(x => x.DistanceTo(point)).First();
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets nearest point of the bound based on other objects
		/// </summary>
		/// <param name="curve"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		public static int GetCurveEndIndexCloserToPoint(this Curve curve, XYZ point)
		{
			try
			{
				if (curve != null && point != null && curve.IsBound)
				{
					var idx = 0;

					// Equal distances give index 0; −1 means the curve is null, unbound or the
					// lookup failed.
					if (GetDistance(CurveUtils.GetEndPoint(curve, 0), point, 0) >
						GetDistance(CurveUtils.GetEndPoint(curve, 1), point, 0))
					{
						idx = 1;
					}

					return idx;
				}
			}
			catch
			{
			}

			return -1;
		}

		/// <summary>
		/// Gets certain point basing on 3 directions
		/// </summary>
		/// <param name="points"></param>
		/// <param name="primaryDir"></param>
		/// <param name="secondaryDir"></param>
		/// <param name="thirdDir"></param>
		/// <returns></returns>
		public static XYZ FindPoint(this List<XYZ> points, XYZ primaryDir, XYZ secondaryDir = null, XYZ thirdDir = null)
		{
			// Halving narrows the candidates: after sorting by primaryDir only the first
			// floor(n/2) points are kept, then the first half again after sorting by secondaryDir,
			// and thirdDir only picks the first of what remains. With 5 points, 2 survive the
			// first cut and 1 the second.
			XYZ point = null;
			
			if (!points.IsNullOrEmptyIList())
			{
				if (points.Count == 1)
				{
					point = points[0];
				}
				else
				{
					var pointsResults = points.Select(x => x).ToList();

					var comparer = new XYZ_ByDirectionComparer(primaryDir);
					pointsResults.Sort(comparer);

					if (secondaryDir != null)
					{
						// With 2 or more points floor(n/2) is at least 1, so the list is never
						// emptied here.
						var idx = (int) Math.Floor(pointsResults.Count / 2d);
						var countToRemove = pointsResults.Count - idx;
						pointsResults.RemoveRange(idx, countToRemove);

						// A single survivor skips the secondary and third sorts, so thirdDir is
						// ignored in that case.
						if (pointsResults.Count == 1)
						{
							point = pointsResults[0];
						}
						else
						{
							comparer = new XYZ_ByDirectionComparer(secondaryDir);
							pointsResults.Sort(comparer);

							idx = (int) Math.Floor(pointsResults.Count / 2d);
							countToRemove = pointsResults.Count - idx;
							pointsResults.RemoveRange(idx, countToRemove);

							if (thirdDir != null)
							{
								comparer = new XYZ_ByDirectionComparer(thirdDir);
								pointsResults.Sort(comparer);

								return pointsResults.FirstOrDefault();
							}

							point = pointsResults.FirstOrDefault();
						}
					}
					else
					{
						point = pointsResults.FirstOrDefault();
					}
				}
			}

			return point;
		}

		/// <summary>
		/// Sorts points depending on vector direction
		/// </summary>
		/// <param name="points"></param>
		/// <param name="dir"></param>
		/// <returns></returns>
		public static List<XYZ> SortPointsInDirection(this List<XYZ> points, XYZ dir)
		{
			var comparer = new XYZ_ByDirectionComparer(dir);
			// Sorts the given list in place and returns the same instance.
			points.Sort(comparer);
			return points;
		}

		/// <summary>
		/// Sorts points depending on two vector directions
		/// </summary>
		/// <param name="points"></param>
		/// <param name="primaryDir"></param>
		/// <param name="secondaryDir"></param>
		/// <returns></returns>
		public static List<XYZ> SortPointsByMultipleDirections(this List<XYZ> points, XYZ primaryDir, XYZ secondaryDir)
		{
			var comparer = new XYZ_ByMultipleDirectionComparer(primaryDir, secondaryDir, null);
			points.Sort(comparer);
			return points;
		}

		/// <summary>
		/// Ignore elements that may be not in 1 plane, points are aranged in new list according to closing line
		/// </summary>
		/// <param name="points"></param>
		/// <param name="normal"></param>
		/// <param name="dir"></param>
		/// <returns></returns>
		public static List<XYZ> OrderPointsByCentroid(List<XYZ> points, XYZ normal, XYZ dir)
		{
			// Angles are kept in degrees alongside each point, so two points at the same angle
			// around the mean point (same direction from it) are both kept.
			var meanPoint = GetMeanPoint(points);
			var retValue = new List<KeyValuePair<double, XYZ>>();
			var dirNormalized = dir;

			foreach (var point in points)
			{
				var pointToMean = (point - meanPoint).Normalize();
				// AngleOnPlaneTo gives radians in [0, 2π) measured about the normal; the factor
				// converts to degrees, e.g. π/2 becomes 90. Sorting by this angle orders the
				// points around their mean point starting from dir.
				var cAngle = pointToMean.AngleOnPlaneTo(dirNormalized, normal) * 57.29577951308232;
				retValue.Add(new KeyValuePair<double, XYZ>(cAngle, point));
			}

			// Ordering happens on the key-value sequence before it is copied into a new
			// list; the result list is taken from the values of that copy.
			retValue = retValue.OrderBy(kv => kv.Key).ToList();
			return retValue.Select(kv => kv.Value).ToList();
		}

		/// <summary>
		/// Moves points in certain direction
		/// </summary>
		/// <param name="points"></param>
		/// <param name="moveVector"></param>
		/// <returns></returns>
		public static IEnumerable<XYZ> MovePoints(IEnumerable<XYZ> points, XYZ moveVector)
		{
			var retPoints = new List<XYZ>();

			foreach (var point in points)
			{
				retPoints.Add(point + moveVector);
			}

			return retPoints;
		}

		/// <summary>
		/// Gets middle point from list of points
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetMiddlePoint(List<XYZ> points)
		{
			XYZ retValue = null;

			try
			{
				XYZ middlePoint = null;
				var count = 0;

				foreach (var point in points)
				{
					if (point != null)
					{
						count++;

						// The first non-null point starts the sum, so when the list has no
						// non-null points the result stays null.
						if (middlePoint == null)
						{
							middlePoint = point;
							continue;
						}

						middlePoint += point;
					}
				}

				if (middlePoint != null)
				{
					return middlePoint / count;
				}
			}
			catch
			{
			}

			return retValue;
		}

		public static XYZ GetMiddlePoint(params XYZ[] points)
		{
			XYZ retValue = null;

			try
			{
				XYZ middlePoint = null;
				var count = 0;

				foreach (var point in points)
				{
					if (point != null)
					{
						count++;

						if (middlePoint == null)
						{
							middlePoint = point;
						}
						else middlePoint += point;
					}
				}

				if (middlePoint != null)
				{
					return middlePoint / count;
				}
			}
			catch
			{
			}

			return retValue;
		}

		/// <summary>
		/// Swaps points value
		/// </summary>
		/// <param name="s"></param>
		/// <param name="e"></param>
		public static void SwapPoints(ref XYZ s, ref XYZ e)
		{
			// A copy of s is taken before s is overwritten, so e receives a new XYZ with the old
			// values of s.
			var p = new XYZ(s.X, s.Y, s.Z);
			s = e;
			e = p;
		}

		/// <summary>
		/// Gets two most distant points from list
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static List<XYZ> GetMostDistantTwoPoints(List<XYZ> points)
		{
			// Every ordered pair is compared, including each pair in both orders, so this is
			// O(n²); IsMoreOrEqual lets a later pair of equal length replace an earlier one.
			try
			{
				var dist = double.MinValue;
				XYZ p0 = null,
					p1 = null;

				foreach (var point1 in points)
				{
					foreach (var point2 in points)
					{
						// Pairs that coincide within 0.0001 are skipped, so a list whose points
						// all coincide returns null rather than a zero-length pair.
						if (!IsTwoPointsEqualByDoubleComparison(point1, point2, 0.0001))
						{
							var distBetw = point1.DistanceTo(point2);

							if (DoubleUtilities.IsMoreOrEqual(distBetw, dist))
							{
								dist = distBetw;
								p0 = point1;
								p1 = point2;
							}
						}
					}
				}

				if (p0 != null && p1 != null)
				{
					return new List<XYZ> { p0, p1 };
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets 2 points which are most near each other from given list
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public static List<XYZ> GetNearestTwoPoints(List<XYZ> points)
		{
			try
			{
				var dist = double.MaxValue;
				XYZ p0 = null,
					p1 = null;

				for (var i = 0; i < points.Count; i++)
				{
					for (var j = 0; j < points.Count; j++)
					{
						// Coinciding points are excluded so the result is never a zero-distance
						// pair; if every point coincides the method returns null.
						if (i != j && !points[i].ArePointsEqual(points[j], 0.0001))
						{
							var distBetw = points[i].DistanceTo(points[j]);

							if (DoubleUtilities.IsLessOrEqual(distBetw, dist))
							{
								dist = distBetw;
								p0 = points[i];
								p1 = points[j];
							}
						}
					}
				}

				if (p0 != null && p1 != null)
				{
					return new List<XYZ> { p0, p1 };
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets 2 points from 2 given lists 
		/// one point is from list1 and one from list2
		/// </summary>
		/// <param name="points1"></param>
		/// <param name="points2"></param>
		/// <returns></returns>
		public static List<XYZ> GetNearestTwoPoints(List<XYZ> points1, List<XYZ> points2)
		{
			try
			{
				var dist = double.MaxValue;
				XYZ pList1 = null,
					pList2 = null;

				for (var i = 0; i < points1.Count; i++)
				{
					for (var j = 0; j < points2.Count; j++)
					{
						// Unlike the single-list overload, coinciding points are not excluded
						// here, so a shared point gives a pair at distance zero.
						var distBetw = points1[i].DistanceTo(points2[j]);

						if (DoubleUtilities.IsLessOrEqual(distBetw, dist))
						{
							dist = distBetw;
							pList1 = points1[i];
							pList2 = points2[j];
						}
					}
				}

				if (pList1 != null && pList2 != null)
				{
					return new List<XYZ> { pList1, pList2 };
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Gets dimension between 2 most distant points in given vector
		/// </summary>
		/// <param name="allGeometryPoints"></param>
		/// <param name="measureVector"></param>
		/// <returns></returns>
		public static double GetDimensionInVector(this List<XYZ> allGeometryPoints, XYZ measureVector)
		{
			try
			{
				if (allGeometryPoints.Count > 1)
				{
					// Sorting changes the caller's list; the first and last along measureVector
					// give the overall extent.
					allGeometryPoints.Sort(new XYZ_ByDirectionComparer(measureVector));

					return GetDistance(allGeometryPoints.FirstOrDefault(), allGeometryPoints.LastOrDefault(), measureVector);
				}
			}
			catch
			{
			}

			return 0;
		}

		/// <summary>
		/// Gets middle point on bottom on sorted points on height vector direction 
		/// </summary>
		/// <param name="points"></param>
		/// <param name="heightVec"></param>
		/// <param name="widthVec"></param>
		/// <returns></returns>
		public static XYZ GetLocationPointMiddlePointOnBottom(List<XYZ> points, XYZ heightVec, XYZ widthVec)
		{
			XYZ p = null;

			try
			{
				var comparer = new XYZ_ByDirectionComparer(heightVec);
				// Sorting reorders the caller's list twice; the lowest point along heightVec fixes
				// the line onto which the two extremes along widthVec are projected.
				points.Sort(comparer);
				var lowestPoint = points.First();
				var widthLine = LineUtils.NewLineUnbound(lowestPoint, widthVec);

				comparer = new XYZ_ByDirectionComparer(widthVec);
				points.Sort(comparer);

				p = GetMiddlePoint(ProjectionUtils.GetPointProjected(widthLine, points.FirstOrDefault()),
					ProjectionUtils.GetPointProjected(widthLine, points.LastOrDefault()));
			}
			catch
			{
			}

			return p;
		}

		/// <summary>
		/// Gets closest point to given from unsorted points
		/// </summary>
		/// <param name="point"></param>
		/// <param name="dir"></param>
		/// <param name="points"></param>
		/// <returns></returns>
		public static XYZ GetClosestPointAnyDirection(XYZ point, XYZ dir, IEnumerable<XYZ> points)
		{
			if (points != null)
			{
				var q = from x in points
					select new {Point = x, Distance = GetDistance(x, point, dir)};
				var closest = q.OrderBy(x => x.Distance).FirstOrDefault();

				// Distances are measured only along dir, so points offset across it still count as
				// close.
				return closest?.Point;
			}

			return null;
		}
	}
}
