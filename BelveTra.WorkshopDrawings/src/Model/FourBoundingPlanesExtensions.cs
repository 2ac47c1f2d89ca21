/*
 * Holds bounds as two plane pairs, one across a height direction and one across a width direction,
 * and uses them to extend curves and to pull a FourBoundingPlanes set inward. The extension method
 * builds such a pair set from a point list, and the class then sends each curve or plane to the
 * pair that matches its direction. Failures inside these helpers are caught, so callers get the
 * input curve back or a null result instead of an exception.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.WorkshopDrawings.Model
{
	public class HeightAndWidthBoundingPlanes
	{
		public TwoBoundingPlanes Height;
		public TwoBoundingPlanes Width;

		public HeightAndWidthBoundingPlanes(TwoBoundingPlanes height, TwoBoundingPlanes width)
		{
			Height = height;
			Width = width;
		}

		public Curve LengthenCurveEndPointToBound(Curve curve, int endPoint)
		{
			try
			{
				var vector = VectorUtils.GetVectorOfCurve(curve);
				// A curve goes to a pair when its direction matches that pair's first normal in
				// either sense, so a diagonal curve matches neither pair and comes back unchanged.
				if (vector.IsVectorsEqualAnySide(Height.Plane1.Normal))
				{
					return Height.LengthenCurveEndPointToBound(curve, endPoint);
				}
				else if (vector.IsVectorsEqualAnySide(Width.Plane1.Normal))
				{
					return Width.LengthenCurveEndPointToBound(curve, endPoint);
				}
			}
			catch
			{ }
			return curve;
		}

		/// <summary>
		/// Changes the given object in place: left and right are checked against the width pair,
		/// and bottom and top against the height pair.
		/// </summary>
		public void Crop(FourBoundingPlanes bounds)
		{
			if (bounds != null)
			{
				bounds.Left = TakeCropBoundIfPlaneNotInsideCrop(Width, bounds.Left);
				bounds.Right = TakeCropBoundIfPlaneNotInsideCrop(Width, bounds.Right);
				bounds.Bottom = TakeCropBoundIfPlaneNotInsideCrop(Height, bounds.Bottom);
				bounds.Top = TakeCropBoundIfPlaneNotInsideCrop(Height, bounds.Top);
			}
		}

		private Plane TakeCropBoundIfPlaneNotInsideCrop(TwoBoundingPlanes cropPlanes, Plane plane)
		{
			// A plane whose origin is not between its pair is rebuilt on the nearer crop plane
			// with the same normal, so the bound no longer reaches past that crop plane.
			if (!cropPlanes.IsPointBetweenBounds(plane?.Origin, true))
			{
				XYZ newOrigin = cropPlanes.ProjectOnCloserPlane(plane.Origin);
				return Plane.CreateByNormalAndOrigin(plane.Normal, newOrigin);
			}
			return plane;
		}
	}

	public static class FourBoundingPlanesExtensions
	{
		public static HeightAndWidthBoundingPlanes GetFromPointsByDirection(this List<XYZ> points, XYZ heightDirection, XYZ widthDirection)
		{
			try
			{
				SixBoundingPlanes.GetMostDistinctPoints(points, heightDirection, out XYZ lowest, out XYZ highest);
				// Unlike FourBoundingPlanes, both planes of a pair share the same normal
				// direction, with neither of them negated.
				var heightBounds = new TwoBoundingPlanes(
					Plane.CreateByNormalAndOrigin(heightDirection, lowest),
					Plane.CreateByNormalAndOrigin(heightDirection, highest));

				SixBoundingPlanes.GetMostDistinctPoints(points, widthDirection, out XYZ leftmost, out XYZ rightmost);
				var widthBounds = new TwoBoundingPlanes(
					Plane.CreateByNormalAndOrigin(widthDirection, leftmost),
					Plane.CreateByNormalAndOrigin(widthDirection, rightmost));

				return new HeightAndWidthBoundingPlanes(heightBounds, widthBounds);
			}
			catch { }
			// Any exception in building either pair makes the result null, so callers must check
			// for it.
			return null;
		}

	}
}
