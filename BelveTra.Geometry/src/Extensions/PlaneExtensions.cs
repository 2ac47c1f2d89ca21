/*
 * Wraps Revit planes with helpers for comparing, measuring, projecting, intersecting, converting,
 * transforming and drawing them. Most methods delegate to the shared PlaneUtils, ProjectionUtils,
 * IntersectionUtils, AngleUtils and DrawUtils helpers, and several build on this class's own
 * members or on PointExtensions. Many methods catch every exception and return a neutral value
 * (false, 0 or null), so callers must treat these results as "unknown" as well as "no". Plane
 * identity is rebuilt from origin and normal only.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.Extensions
{
	public static class PlaneExtensions
	{
		#region order planes

		/// <summary>
		/// Sorts by each plane's origin, using the comparer built for dir, and returns a new list.
		/// </summary>
		public static List<Plane> OrderPlanes(this List<Plane> planes, XYZ dir)
		{
			return planes.OrderBy(
				x => x.Origin,
				new XYZ_ByDirectionComparer(dir))
			.ToList();
		}

		#endregion

		#region are equal, closest, distance, is on plane

		public static bool ArePlanesEqual(this Plane plane, Plane other)
		{
			return PlaneUtils.IsTheSamePlane(
				plane,
				other);
		}

		/// <summary>
		/// Throws on an empty sequence because of First(). Ties keep the earliest point because the
		/// test is strict: with distances 2, 1, 1 the second point wins.
		/// </summary>
		public static XYZ ClosestPoint(this Plane plane, IEnumerable<XYZ> points)
		{
			double distance = plane.DistanceTo(points.First());
			XYZ point = points.First();

			foreach (XYZ p in points.Skip(1))
			{
				double d = plane.DistanceTo(p);

				if (d < distance)
				{
					distance = d;
					point = p;
				}
			}

			return point;
		}

		/// <summary>
		/// Ranks faces only by the distance from the plane to each face's point at UV (0,0). No
		/// parallel check is made, and an empty sequence throws.
		/// </summary>
		public static Face ClosestParallelFace(this Plane plane, IEnumerable<Face> faces)
		{
			double distance = plane.DistanceTo(faces.First().Evaluate(UV.Zero));
			Face face = faces.First();

			foreach (var of in faces.Skip(1))
			{
				XYZ p = of.Evaluate(UV.Zero);
				double newDistance = plane.DistanceTo(p);

				if (newDistance < distance)
				{
					distance = newDistance;
					face = of;
				}
			}

			return face;
		}

		public static double DistanceTo(this Plane plane, XYZ point)
		{
			return ProjectionUtils.PointProjectionOnPlane(plane, point).DistanceTo(
				point);
		}

		public static double DistanceToPlaneWithRegardOfPlaneNormal(this Plane plane, XYZ point, int signInBack = 1, int signIfInFront = -1)
		{
			return PlaneUtils.GetDistanceToPlaneWithRegardOfPlaneNormal(
				point,
				plane,
				signInBack,
				signIfInFront);
		}

		/// <summary>
		/// Measures from other's origin to that origin's projection on this plane.
		/// </summary>
		public static double DistanceTo(this Plane plane, Plane other)
		{
			return ProjectionUtils.PointProjectionOnPlane(plane, other.Origin).DistanceTo(
				other.Origin);
		}

		public static Line Project(this Plane plane, Line line)
		{
			return ProjectionUtils.LineProjectationOnPlane(
				plane,
				line);
		}

		/// <summary>
		/// A line along the normal would collapse to a point when projected, so it is returned
		/// unchanged.
		/// </summary>
		public static Line Project(this Plane plane, Line line, bool checkIfParallel)
		{
			if (checkIfParallel && line.Direction.IsParallel(plane.Normal))
				return line;

			return ProjectionUtils.LineProjectationOnPlane(
				plane,
				line);
		}

		public static XYZ Project(this Plane plane, XYZ point)
		{
			return ProjectionUtils.PointProjectionOnPlane(
				plane,
				point);
		}

		public static List<XYZ> Project(this Plane plane, IEnumerable<XYZ> points)
		{
			return ProjectionUtils.PointsProjectionOnPlane(
				plane,
				points);
		}

		/// <summary>
		/// Each curve goes through the Project(Plane, Curve) overload; the curve order is kept.
		/// </summary>
		public static List<Curve> Project(this Plane plane, IEnumerable<Curve> curves)
		{
			List<Curve> projectedCurves = new List<Curve>();
			foreach (Curve c in curves)
				projectedCurves.Add(plane.Project(c));

			return projectedCurves;
		}

		public static bool IsOnPlane(this Plane plane, XYZ point, double treshold = 0.0001)
		{
			return PlaneUtils.IsPointOnPlane(point, plane, treshold);
		}

		/// <summary>
		/// The curve lies on the plane only if every sampled point is within treshold of its
		/// projection; null curves, no points or any exception give false.
		/// </summary>
		public static bool IsOnPlane(this Plane plane, Curve c, double treshold = 0.0001)
		{
			try
			{
				if (c != null)
				{
					var points = c.GetCurvePoints(true, false);

					if (!points.IsNullOrEmptyIList())
						return points.All(x => plane.Project(x).DistanceTo(x) < treshold);
				}
			}
			catch
			{
				/* ignore */
			}

			return false;
		}

		public static bool IsOnPlane(this Plane plane, Face f, double treshold = 0.0001)
		{
			try
			{
				return PlaneUtils.IsFaceOnPlane(f, plane, false, treshold);
			}
			catch
			{
				return false;
			}
		}

		#endregion

		#region distance to planes

		/// <summary>
		/// Casts an unbound line from this plane's origin along direction and measures between its
		/// hits on both planes. If either hit is null or an exception occurs, the result is 0, the
		/// same as for coincident planes.
		/// </summary>
		public static double DistanceTo(this Plane plane, Plane planeTo, XYZ direction)
		{
			double distance = 0;

			try
			{
				var zLine = LineUtils.NewLineUnbound(plane.Origin, direction);
				var zPt = IntersectionUtils.CurvePlaneIntersection(zLine, plane, true);
				var zptOnNewPlane = IntersectionUtils.CurvePlaneIntersection(zLine, planeTo, true);

				if (zPt != null && zptOnNewPlane != null)
				{
					distance = zPt.DistanceTo(zptOnNewPlane);
				}

			}
			catch (Exception)
			{
				/* ignore */
			}

			return distance;
		}

		#endregion

		#region get angle

		public static double GetAngleOnPlane(this Plane dir, Plane to, Plane planeNormal, bool returnMinAngle = false)
		{
			return AngleUtils.GetAngleOnPlane(
				dir.Normal,
				to.Normal,
				planeNormal.Normal,
				returnMinAngle,
				false,
				false);
		}

		#endregion

		#region draw

		/// <summary>
		/// Draws the normal as a vector at the origin; regeneration is optional here, unlike
		/// PointExtensions.DrawVector.
		/// </summary>
		public static void DrawPlane(this Plane plane, Document doc, bool regenerateDoc = false)
		{
			DrawUtils.DrawVector(
				doc,
				plane.Origin,
				plane.Normal);

			if (regenerateDoc)
				doc.Regenerate();
		}

		#endregion

		#region intersect

		public static Line Intersect(this Plane plane, Plane planeWith)
		{
			return IntersectionUtils.PlanePlaneIntersection(
				plane,
				planeWith);
		}

		public static XYZ Intersect(this Plane plane, Curve c, bool projection = true)
		{
			return IntersectionUtils.CurvePlaneIntersection(
				c,
				plane,
				projection);
		}

		#endregion

		#region project

		public static Curve Project(this Plane plane, Curve c)
		{
			return ProjectionUtils.CurveProjectionOnPlane(
				c,
				plane);
		}

		#endregion

		#region convert to planar face

		/// <summary>
		/// Builds a w by h rectangle centred on the origin along XVec/YVec. With the default 10000,
		/// pt0 is origin - 5000·YVec - 5000·XVec, and the loop runs +YVec, +XVec, -YVec back to
		/// pt0.
		/// </summary>
		public static PlanarFace ConvertToPlanarFace(this Plane p, double w = 10000, double h = 10000)
		{
			PlanarFace f = null;

			try
			{
				//create lines
				XYZ pt0 = p.Origin + (p.YVec.Negate() * h / 2) + (p.XVec.Negate() * w / 2);
				XYZ pt1 = pt0 + (p.YVec * h);
				XYZ pt2 = pt1 + (p.XVec * w);
				XYZ pt3 = pt2 + (p.YVec.Negate() * h);

				//create face
				var curveLoop = CurveLoop.Create(new List<Curve>()
				{
					pt0.NewLine(pt1),
					pt1.NewLine(pt2),
					pt2.NewLine(pt3),
					pt3.NewLine(pt0),
				});

				var l = new List<CurveLoop>() { curveLoop };
				// Extrudes the rectangle by 1 along the normal; both caps have normals parallel to
				// it.
				var s = GeometryCreationUtilities.CreateExtrusionGeometry(l, p.Normal, 1);
				var faces = s.GetSolidFaces();

				if (faces != null)
				{
					var planarFaces = faces.FindAll(x =>
						x is PlanarFace
						&& x.GetNormal().AreEqualInAnyDirection(p.Normal, 0.0001));

					if (planarFaces != null)
						f = planarFaces.Find(x => p.Origin.IsOnFace(x, 0.0001)) as PlanarFace;
				}
			}
			catch
			{
				/* ignore */
			}

			return f;
		}

		#endregion

		#region transform

		/// <summary>
		/// Rebuilds the plane from the transformed normal and origin, so the original XVec/YVec are
		/// not carried over; returns null on failure.
		/// </summary>
		public static Plane ApplyTransform(this Plane p, Transform t)
		{
			try
			{
				var planeVec = t.OfVector(p.Normal);
				var planeLo = t.OfPoint(p.Origin);

				return planeLo.NewPlane(planeVec);
			}
			catch
			{
				/* ignore */
			}

			return null;
		}

		public static Plane Copy(this Plane p)
		{
			try
			{
				var v0 = new XYZ(p.Origin.X, p.Origin.Y, p.Origin.Z);
				var v1 = new XYZ(p.Normal.X, p.Normal.Y, p.Normal.Z);

				return v0.NewPlane(v1);
			}
			catch
			{
				/* ignore */
			}

			return null;
		}

		#endregion

		#region is in front

		/// <summary>
		/// True if any sampled point of the curve is in front; exceptions give false.
		/// </summary>
		public static bool IsInFront(this Plane p, Curve c, double treshold = 0.0001, bool checkIfPointIsOnPlane = false)
		{
			bool isInFront = false;
			try
			{
				//get points
				var pts = new List<Curve> { c }.GetPointsOfCurves(false, true, false, true);
				isInFront = pts.Any(x => x.IsPointInFrontOfPlane(p, checkIfPointIsOnPlane));
			}
			catch
			{
				/* ignore */
			}

			return isInFront;
		}

		#endregion
	}
}
