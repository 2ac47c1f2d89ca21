using System;
using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.Model
{
	/// <summary>
	/// A band between two parallel planes. Distances are measured along Plane1's normal, so the
	/// planes may face the same way or opposite ways.
	/// </summary>
	public class TwoBoundingPlanes
	{
		private const double Tolerance = 1.0e-9;

		public Plane Plane1 { get; set; }
		public Plane Plane2 { get; set; }

		/// <summary>
		/// Position of this band in the list it was cut from.
		/// </summary>
		public int IndexOfThisElementInOriginal { get; set; }

		/// <summary>
		/// Whether Plane1 is the bottom (start) and Plane2 the top (end) of the element the band was cut from.
		/// </summary>
		public bool Plane1IsBottomOfOriginal { get; set; }
		public bool Plane2IsTopOfOriginal { get; set; }

		/// <summary>
		/// The plane halfway between the two, parallel to the first.
		/// </summary>
		public Plane GetMidPlane()
		{
			double distance = Plane1.Normal.DotProduct(Plane2.Origin - Plane1.Origin);
			return Plane.CreateByNormalAndOrigin(Plane1.Normal, Plane1.Origin + Plane1.Normal * (distance / 2));
		}

		public TwoBoundingPlanes()
		{
		}

		public TwoBoundingPlanes(Plane plane1, Plane plane2)
		{
			Plane1 = plane1;
			Plane2 = plane2;
		}

		private double Position(XYZ point) => (point - Plane1.Origin).DotProduct(Plane1.Normal.Normalize());

		private void GetRange(out double min, out double max)
		{
			double p2 = Position(Plane2.Origin);
			min = Math.Min(0.0, p2);
			max = Math.Max(0.0, p2);
		}

		public bool IsPointBetweenBounds(XYZ point, bool pointOnBoundPlaneShouldBeConsideredAsInsideBounds)
		{
			return IsPointBetweenBoundsWithTolerance(point, 0.0, pointOnBoundPlaneShouldBeConsideredAsInsideBounds);
		}

		/// <summary>
		/// The band is widened by tolerance on both sides; a negative tolerance narrows it.
		/// </summary>
		public bool IsPointBetweenBoundsWithTolerance(XYZ point, double tolerance, bool pointOnBoundPlaneShouldBeConsideredAsInsideBounds)
		{
			GetRange(out double min, out double max);
			double p = Position(point);
			min -= tolerance;
			max += tolerance;
			return pointOnBoundPlaneShouldBeConsideredAsInsideBounds
				? p > min - Tolerance && p < max + Tolerance
				: p > min + Tolerance && p < max - Tolerance;
		}

		public double GetDistanceBetweenPlanes()
		{
			GetRange(out double min, out double max);
			return max - min;
		}

		public bool IsBoundingDirection(XYZ direction)
		{
			return direction.Normalize().CrossProduct(Plane1.Normal.Normalize()).IsZeroLength();
		}

		/// <summary>
		/// Where the line crosses the two planes, within its ends.
		/// </summary>
		public System.Collections.Generic.List<XYZ> GetIntersections(Line line)
		{
			var points = new System.Collections.Generic.List<XYZ>();
			XYZ p0 = line.GetEndPoint(0);
			XYZ direction = line.GetEndPoint(1) - p0;
			foreach (Plane plane in new[] { Plane1, Plane2 })
			{
				double along = direction.DotProduct(plane.Normal);
				if (Math.Abs(along) < Tolerance)
					continue;
				double t = (plane.Origin - p0).DotProduct(plane.Normal) / along;
				if (t > -Tolerance && t < 1 + Tolerance)
					points.Add(p0 + direction * t);
			}
			return points;
		}

		public XYZ ProjectOnCloserPlane(XYZ point)
		{
			Plane plane = Math.Abs(Position(point)) <= Math.Abs((point - Plane2.Origin).DotProduct(Plane1.Normal.Normalize())) ? Plane1 : Plane2;
			XYZ normal = Plane1.Normal.Normalize();
			return point - normal * (point - plane.Origin).DotProduct(normal);
		}

		/// <summary>
		/// Moves the chosen end point along the bounds' normal onto the bound plane that lies on its
		/// side, away from the other end point.
		/// </summary>
		public Curve LengthenCurveEndPointToBound(Curve curve, int endPoint)
		{
			GetRange(out double min, out double max);
			XYZ end = curve.GetEndPoint(endPoint);
			double position = Position(end);
			double target = position >= Position(curve.GetEndPoint(1 - endPoint)) ? max : min;
			XYZ moved = end + Plane1.Normal.Normalize() * (target - position);
			return endPoint == 0 ? Line.CreateBound(moved, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), moved);
		}

		/// <summary>
		/// The line through point that runs from Plane1 to Plane2 along the normal. Null when the
		/// point must lie between the bounds and does not.
		/// </summary>
		public Line GetLineBetweenBounds(XYZ point, bool onlyIfPointBetweenBounds = true)
		{
			if (onlyIfPointBetweenBounds && !IsPointBetweenBounds(point, true))
				return null;
			XYZ normal = Plane1.Normal.Normalize();
			double p = Position(point);
			XYZ onPlane1 = point - normal * p;
			return Line.CreateBound(onPlane1, onPlane1 + normal * Position(Plane2.Origin));
		}

		/// <summary>
		/// True when part of the line lies between the bounds; intersects tells whether the line
		/// also reaches past a bound plane.
		/// </summary>
		public bool IsLineBetweenBounds(Line line, ref bool intersects, bool pointOnBoundPlaneShouldBeConsideredAsInsideBounds)
		{
			bool start = IsPointBetweenBounds(line.GetEndPoint(0), pointOnBoundPlaneShouldBeConsideredAsInsideBounds);
			bool end = IsPointBetweenBounds(line.GetEndPoint(1), pointOnBoundPlaneShouldBeConsideredAsInsideBounds);
			intersects = !(start && end);
			if (start || end)
				return true;
			GetRange(out double min, out double max);
			double a = Position(line.GetEndPoint(0));
			double b = Position(line.GetEndPoint(1));
			return Math.Min(a, b) < min && Math.Max(a, b) > max;
		}

		/// <summary>
		/// True when the line's span along the normal overlaps the band, or equals it.
		/// </summary>
		public bool IsLineIntersectingBoundsOrIsEqualToBounds(Line line)
		{
			GetRange(out double min, out double max);
			double a = Position(line.GetEndPoint(0));
			double b = Position(line.GetEndPoint(1));
			double lo = Math.Min(a, b), hi = Math.Max(a, b);
			bool equal = Math.Abs(lo - min) < Tolerance && Math.Abs(hi - max) < Tolerance;
			return equal || (lo < max - Tolerance && hi > min + Tolerance);
		}

		public bool IsLyingOnAnyOfPlanes(Line line)
		{
			return IsLyingOnPlane(line, Plane1) || IsLyingOnPlane(line, Plane2);
		}

		private bool IsLyingOnPlane(Line line, Plane plane)
		{
			XYZ normal = plane.Normal.Normalize();
			return Math.Abs((line.GetEndPoint(0) - plane.Origin).DotProduct(normal)) < Tolerance
				&& Math.Abs((line.GetEndPoint(1) - plane.Origin).DotProduct(normal)) < Tolerance;
		}

		/// <summary>
		/// True when a bound plane of other lies strictly inside this band. Callers test both ways.
		/// </summary>
		public bool Overlaps(TwoBoundingPlanes other)
		{
			return IsPointBetweenBounds(other.Plane1.Origin, false) || IsPointBetweenBounds(other.Plane2.Origin, false);
		}

		public bool IsBoundsIntersectingOrEqual(TwoBoundingPlanes other)
		{
			GetRange(out double min, out double max);
			double a = Position(other.Plane1.Origin);
			double b = Position(other.Plane2.Origin);
			bool equal = Math.Abs(Math.Min(a, b) - min) < Tolerance && Math.Abs(Math.Max(a, b) - max) < Tolerance;
			return equal || Overlaps(other);
		}
	}
}
