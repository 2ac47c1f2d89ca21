using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.Model
{
	/// <summary>
	/// The band (TwoBoundingPlanes) a face or an element takes along a direction: the two planes
	/// with that normal through its lowest and highest point along it.
	/// </summary>
	public static class TwoBoundingPlanesExtensions
	{
		/// <summary>
		/// The band of the face's edges along the direction; null for no face, no edges or a
		/// zero direction.
		/// </summary>
		public static TwoBoundingPlanes GetFromElementByDirection(this Face face, XYZ direction)
		{
			if (face == null)
			{
				return null;
			}
			return FromPoints(GetPoints(face), direction);
		}

		/// <summary>
		/// The band of the element's solid geometry along the direction (its bounding box when it
		/// has no solid); null when it has neither.
		/// </summary>
		public static TwoBoundingPlanes GetFromElementByDirection(Element element, XYZ direction)
		{
			if (element == null)
			{
				return null;
			}

			var points = new List<XYZ>();
			try
			{
				var geometry = element.get_Geometry(new Options { ComputeReferences = false });
				if (geometry != null)
				{
					CollectPoints(geometry, points);
				}
			}
			catch
			{
				// no geometry: the bounding box below is used
			}

			if (points.Count == 0)
			{
				BoundingBoxXYZ box = element.get_BoundingBox(null);
				if (box != null)
				{
					points.AddRange(Corners(box));
				}
			}
			return FromPoints(points, direction);
		}

		/// <summary>
		/// One band per part, in the list's order (IndexOfThisElementInOriginal is the index);
		/// parts without geometry are left out.
		/// </summary>
		public static List<TwoBoundingPlanes> GetManyFromElementsByDirection(this List<Part> parts, XYZ direction)
		{
			var result = new List<TwoBoundingPlanes>();
			if (parts == null)
			{
				return result;
			}
			for (int i = 0; i < parts.Count; i++)
			{
				var band = GetFromElementByDirection(parts[i], direction);
				if (band != null)
				{
					band.IndexOfThisElementInOriginal = i;
					result.Add(band);
				}
			}
			return result;
		}

		private static TwoBoundingPlanes FromPoints(List<XYZ> points, XYZ direction)
		{
			if (points == null || points.Count == 0 || direction == null || direction.IsZeroLength())
			{
				return null;
			}
			XYZ normal = direction.Normalize();
			XYZ lowest = points.OrderBy(p => p.DotProduct(normal)).First();
			XYZ highest = points.OrderBy(p => p.DotProduct(normal)).Last();
			return new TwoBoundingPlanes(Plane.CreateByNormalAndOrigin(normal, lowest), Plane.CreateByNormalAndOrigin(normal, highest));
		}

		private static List<XYZ> GetPoints(Face face)
		{
			var points = new List<XYZ>();
			try
			{
				foreach (CurveLoop loop in face.GetEdgesAsCurveLoops())
				{
					foreach (Curve curve in loop)
					{
						points.AddRange(curve.Tessellate());
					}
				}
			}
			catch
			{
			}
			return points;
		}

		private static void CollectPoints(GeometryElement geometry, List<XYZ> points)
		{
			foreach (GeometryObject item in geometry)
			{
				if (item is Solid solid && solid.Faces.Size > 0)
				{
					foreach (Face face in solid.Faces)
					{
						points.AddRange(GetPoints(face));
					}
				}
				else if (item is GeometryInstance instance)
				{
					var instanceGeometry = instance.GetInstanceGeometry();
					if (instanceGeometry != null)
					{
						CollectPoints(instanceGeometry, points);
					}
				}
			}
		}

		private static IEnumerable<XYZ> Corners(BoundingBoxXYZ box)
		{
			Transform t = box.Transform ?? Transform.Identity;
			foreach (double x in new[] { box.Min.X, box.Max.X })
			foreach (double y in new[] { box.Min.Y, box.Max.Y })
			foreach (double z in new[] { box.Min.Z, box.Max.Z })
			{
				yield return t.OfPoint(new XYZ(x, y, z));
			}
		}
	}
}
