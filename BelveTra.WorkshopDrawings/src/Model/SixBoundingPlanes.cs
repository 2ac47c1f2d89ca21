using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.Model
{
	/// <summary>
	/// Six planes around a set of elements, with normals pointing outward from the region: Top and
	/// Bottom along the up direction, Left and Right along the right direction, Start and End along
	/// the third direction.
	/// </summary>
	public class SixBoundingPlanes
	{
		public Plane Top { get; set; }
		public Plane Bottom { get; set; }
		public Plane Left { get; set; }
		public Plane Right { get; set; }
		public Plane Start { get; set; }
		public Plane End { get; set; }

		public SixBoundingPlanes(Plane top, Plane bottom, Plane left, Plane right, Plane start, Plane end)
		{
			Top = top;
			Bottom = bottom;
			Left = left;
			Right = right;
			Start = start;
			End = end;
		}

		public IEnumerable<Plane> GetAllPlanes()
		{
			return new List<Plane> { Top, Bottom, Left, Right, Start, End };
		}

		public IEnumerable<TwoBoundingPlanes> GetPlanePairs()
		{
			return new List<TwoBoundingPlanes>
			{
				new TwoBoundingPlanes(Bottom, Top),
				new TwoBoundingPlanes(Left, Right),
				new TwoBoundingPlanes(Start, End)
			};
		}

		public static SixBoundingPlanes GetBoundingPlanesOfElements(List<Element> elements, XYZ upVector, XYZ rightVector, XYZ depthVector)
		{
			List<XYZ> points = ElementUtils.GeometryUtils.ElementGeometryBoundaryUtils.GetAllPointsInGeometry(elements);
			GetMostDistinctPoints(points, upVector, out XYZ lowest, out XYZ highest);
			GetMostDistinctPoints(points, rightVector, out XYZ leftmost, out XYZ rightmost);
			GetMostDistinctPoints(points, depthVector, out XYZ first, out XYZ last);
			return new SixBoundingPlanes(
				Plane.CreateByNormalAndOrigin(upVector, highest),
				Plane.CreateByNormalAndOrigin(upVector.Negate(), lowest),
				Plane.CreateByNormalAndOrigin(rightVector.Negate(), leftmost),
				Plane.CreateByNormalAndOrigin(rightVector, rightmost),
				Plane.CreateByNormalAndOrigin(depthVector.Negate(), first),
				Plane.CreateByNormalAndOrigin(depthVector, last));
		}

		/// <summary>
		/// The points lying least and most far along direction; both null for no points.
		/// </summary>
		public static void GetMostDistinctPoints(List<XYZ> points, XYZ direction, out XYZ min, out XYZ max)
		{
			min = null;
			max = null;
			double minValue = double.MaxValue, maxValue = double.MinValue;
			foreach (XYZ point in points)
			{
				double value = point.DotProduct(direction);
				if (value < minValue) { minValue = value; min = point; }
				if (value > maxValue) { maxValue = value; max = point; }
			}
		}
	}
}
