/*
 * Adds XYZ helpers for distinct and extreme points, centroids, plane and curve projection,
 * front/behind tests, angular ordering and drawing. Most members hand a list to PointUtils,
 * PlaneUtils, ProjectionUtils, CurveUtils or DrawUtils, and several call PlaneExtensions or each
 * other. Sequences are materialised with ToList before being passed on. The drawing helpers differ
 * in whether they regenerate the document.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.Extensions
{
	public static class PointExtensions
	{
		public static IEnumerable<XYZ> GetDistinctPoints(
			this IEnumerable<XYZ> points)
		{
			return PointUtils.GetDistinctPoints(points.ToList());
		}

		public static List<XYZ> GetMostDistantTwoPoints(
			this IEnumerable<XYZ> points)
		{
			return PointUtils.GetMostDistantTwoPoints(points.ToList());
		}

		public static List<XYZ> GetNearestTwoPoints(
			this IEnumerable<XYZ> points)
		{
			return PointUtils.GetNearestTwoPoints(points.ToList());
		}

		public static List<XYZ> GetNearestTwoPoints(this List<XYZ> points1, List<XYZ> points2)
		{
			return PointUtils.GetNearestTwoPoints(
				points1,
				points2);
		}

		/// <summary>
		/// Takes the centroid of the pair through the list overload; equal points still yield that
		/// point.
		/// </summary>
		public static XYZ GetMiddlePoint(this XYZ p1, XYZ p2)
		{
			return new List<XYZ>()
			{
				p1,
				p2
			}.GetMiddlePoint();
		}

		/// <summary>
		/// Averages distinct points only, so duplicates carry no extra weight: (0,0,0), (0,0,0),
		/// (2,0,0) gives (1,0,0). A null or empty input gives null.
		/// </summary>
		public static XYZ GetMiddlePoint(this IEnumerable<XYZ> points)
		{
			if (points != null && points.Any())
			{
				var ptsDistinct = points.GetDistinctPoints();
				int ctr = 0;
				XYZ sum = XYZ.Zero;

				foreach (XYZ p in ptsDistinct)
				{
					ctr++;
					sum += p;
				}

				return sum / Convert.ToDouble(ctr);
			}

			return null;
		}

		/// <summary>
		/// Without a sign, this is the length to the projection; with a sign, the PlaneUtils helper
		/// applies signInBack or signIfInFront.
		/// </summary>
		public static double DistanceTo(
			this XYZ point,
			Plane plane,
			bool withSign = false,
			int signInBack = 1,
			int signIfInFront = -1)
		{
			if (!withSign)
			{
				var ptOnPlane = ProjectionUtils.PointProjectionOnPlane(
					plane,
					point);

				return point.DistanceTo(ptOnPlane);
			}

			return PlaneUtils.GetDistanceToPlaneWithRegardOfPlaneNormal(
				point,
				plane,
				signInBack,
				signIfInFront);
		}

		/// <summary>
		/// Measures along dir rather than perpendicular. If there is no intersection or an
		/// exception occurs, the result is 0, which cannot be told apart from a point on the plane.
		/// </summary>
		public static double DistanceTo(this XYZ point, Plane plane, XYZ dir)
		{
			double dist = 0.0;

			try
			{
				XYZ ptDir = point.GetOnPlane(
					plane,
					dir);

				if (ptDir != null)
				{
					return point.DistanceTo(ptDir);
				}
			}
			catch
			{
				/* ignore */
			}

			return dist;
		}

		public static XYZ GetOnPlane(this XYZ point, Plane plane)
		{
			return ProjectionUtils.PointProjectionOnPlane(
				plane,
				point);
		}

		public static XYZ GetOnPlane(this XYZ point, Plane plane, XYZ dir)
		{
			return IntersectionUtils.CurvePlaneIntersection(
				LineUtils.NewLineUnbound(point, dir),
				plane,
				true);
		}

		public static Curve NewLine(this XYZ sp, XYZ ep, bool bound = true)
		{
			if (bound)
				return LineUtils.NewLineBound(
					sp,
					ep);

			else
				return LineUtils.NewLineUnbound(
					sp,
					ep);
		}

		public static void DrawPoint(this XYZ p, Document doc, bool regenerateDoc = false)
		{
			DrawUtils.DrawPoint(
				doc,
				p);

			if (regenerateDoc)
				doc.Regenerate();
		}

		/// <summary>
		/// Each point is drawn without regenerating, so at most one regeneration happens after all
		/// of them.
		/// </summary>
		public static void DrawPoints(this List<XYZ> points, Document doc, bool regenerateDoc = false)
		{
			if (!points.IsNullOrEmptyIList())
			{
				points.ForEach(p => p.DrawPoint(doc));
			}

			if (regenerateDoc)
				doc.Regenerate();
		}

		/// <summary>
		/// regenerateDoc does not stop DrawVector from regenerating whenever drawVector is set.
		/// </summary>
		public static ModelCurve DrawCurve(
			this XYZ sp,
			Document doc,
			XYZ ep,
			bool drawVector = false,
			bool regenerateDoc = false)
		{
			if (drawVector)
				sp.DrawVector(doc, sp.GetVector(ep));

			var line = DrawUtils.DrawLine(doc, sp, ep);

			if (regenerateDoc)
				doc.Regenerate();

			return line;
		}

		public static ModelCurve DrawVector(
			this XYZ sp,
			Document doc,
			XYZ dir)
		{
			var mc = DrawUtils.DrawVector(
				doc,
				sp,
				dir);

			// Regenerates on every call, whatever the caller needs.
			doc.Regenerate();

			return mc;
		}

		public static XYZ OffsetPoint(this XYZ p, XYZ dir, double offset)
		{
			return p + dir * offset;
		}

		public static XYZ FindNearestPoint(this XYZ p, IEnumerable<XYZ> points)
		{
			return PointUtils.GetNearestPoint(p, points);
		}

		public static XYZ FindFurthestPoint(this XYZ p, IEnumerable<XYZ> points)
		{
			return PointUtils.GetMostDistantPoint(points.ToList(), p);
		}

		public static List<XYZ> Project(this IEnumerable<XYZ> points, Plane plane)
		{
			return plane.Project(points);
		}

		public static List<XYZ> OrderPoints(this IEnumerable<XYZ> points, XYZ dir)
		{
			return PointUtils.SortPointsInDirection(
				points.ToList(),
				dir);
		}

		public static XYZ GetOnCurve(this XYZ p, Curve c)
		{
			return ProjectionUtils.GetPointProjected(c, p);
		}

		/// <summary>
		/// With the check on, a result more than 0.001 off the curve gives null.
		/// </summary>
		public static XYZ GetOnCurvePerpendicular(this XYZ p, Curve c, bool checkIsOnCurve = false)
		{
			var pt = ProjectionUtils.GetPointProjectedPerpendicular(c, p);

			if (checkIsOnCurve && !c.IsOnCurve(pt, 0.001))
				return null;

			return pt;
		}

		/// <summary>
		/// Calls the check-free perpendicular variant; only null results from it are dropped.
		/// </summary>
		public static List<XYZ> GetOnCurve(this List<XYZ> points, Curve c)
		{
			List<XYZ> newPoints = new List<XYZ>();
			foreach (XYZ p in points)
			{
				var pt = p.GetOnCurvePerpendicular(c);
				if (pt != null)
					newPoints.Add(pt);
			}

			return newPoints;
		}

		public static XYZ GetMostDistantPoint(
			this IEnumerable<XYZ> points,
			Curve c)
		{
			return CurveUtils.GetMostDistantPoint(c, points);
		}

		public static Plane GetPlane(this XYZ origin, XYZ n)
		{
			return PlaneUtils.NewPlane(n, origin);
		}

		/// <summary>
		/// Uses a fixed tolerance of 0.017 that the caller cannot change.
		/// </summary>
		public static bool IsPointInFrontOfPlane(this XYZ p, Plane plane, bool checkIfPointIsOnPlane = false)
		{
			return PlaneUtils.IsPointInFrontOfPlaneByNormal(
				p,
				plane,
				checkIfPointIsOnPlane,
				0.017);
		}

		public static bool IsOnFace(this XYZ p, Face f, double treshold = 0.0001)
		{
			return PointUtils.IsPointOnFaceByPointDoubleCompare(
				f,
				p,
				treshold);
		}

		public static bool ArePointsEqual(this XYZ p, XYZ other, double treshold = 0.0001)
		{
			return PointUtils.IsTwoPointsEqualByDoubleComparison(
				p,
				other,
				treshold);
		}

		public static Plane NewPlane(this XYZ p, XYZ normal)
		{
			return PlaneUtils.NewPlane(
				normal,
				p);
		}

		public static XYZ AddVector(this XYZ p, XYZ v) => p + v;

		/// <summary>
		/// The same treshold serves both the on-plane distance test and the in-front test.
		/// </summary>
		public static bool IsPointOnPlaneOrInFront(this XYZ p, Plane plane, double treshold = 0.017)
		{
			return plane.IsOnPlane(p, treshold)
				|| PlaneUtils.IsPointInFrontOfPlaneByNormal(p, plane, false, treshold);
		}

		/// <summary>
		/// Counts every point that is not in front, so points behind the plane pass even when they
		/// are far away.
		/// </summary>
		public static bool IsPointOnPlaneOrBelow(this XYZ p, Plane plane, double treshold = 0.017)
		{
			return plane.IsOnPlane(p, treshold)
				|| !PlaneUtils.IsPointInFrontOfPlaneByNormal(p, plane, false, treshold);
		}

		/// <summary>
		/// Orders points by their angle around centroid, measured in degrees from dir on the plane
		/// with the given normal, ascending. With dir = X, a point straight along X from the
		/// centroid gets angle 0 and comes first.
		/// </summary>
		public static List<XYZ> OrderPointsByArcCentroid(
			this List<XYZ> points,
			XYZ centroid,
			XYZ normal,
			XYZ dir)
		{
			Dictionary<double, XYZ> angles = new Dictionary<double, XYZ>();
			XYZ refVec = dir;

			foreach (XYZ p in points)
			{
				XYZ curVec = (p - centroid).Normalize();
				double angle = curVec.GetAngleOnPlane(refVec, normal, false, false, false) * (180 / Math.PI);

				angles.Add(angle, p);
			}

			angles = angles
				.OrderBy(kv => kv.Key)
				.ToDictionary(k => k.Key, k => k.Value);

			return angles.Values.ToList();
		}
	}
}
