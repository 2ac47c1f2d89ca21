/*
 * Builds four planes that enclose a set of points or elements in a frame given by an up vector and
 * a right vector, and can draw them for inspection. Element input is first turned into a flat list
 * of geometry points, and the points found along each vector then fix the plane origins.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.WorkshopDrawings.Model
{
	public class FourBoundingPlanes
	{
		public Plane Top { get; set; }
		public Plane Bottom { get; set; }
		public Plane Left { get; set; }
		public Plane Right { get; set; }

		public FourBoundingPlanes(Plane top, Plane bottom, Plane left, Plane right)
		{
			Top = top;
			Bottom = bottom;
			Left = left;
			Right = right;
		}

		public void Draw(Document doc)
		{
			DrawUtils.DrawPlane(doc, Top, null, null);
			DrawUtils.DrawPlane(doc, Bottom, null, null);
			DrawUtils.DrawPlane(doc, Left, null, null);
			DrawUtils.DrawPlane(doc, Right, null, null);
		}

		/// <summary>
		/// The vectors are not checked here, and the four planes only enclose a rectangle when
		/// upVector and rightVector are perpendicular.
		/// </summary>
		public static FourBoundingPlanes GetBoundingPlanesOfElements(List<Element> elements, XYZ upVector, XYZ rightVector)
		{
			List<XYZ> allGeometryPoints = ElementUtils.GeometryUtils.ElementGeometryBoundaryUtils.GetAllPointsInGeometry(elements);
			return GetFourBoundingPlanes(upVector, rightVector, allGeometryPoints);
		}

		public static FourBoundingPlanes GetFourBoundingPlanes(XYZ upVector, XYZ rightVector, List<XYZ> allGeometryPoints)
		{
			// Two searches run over the same point list: the one along upVector gives the bottom
			// and top origins, and the one along rightVector gives the left and right origins.
			SixBoundingPlanes.GetMostDistinctPoints(allGeometryPoints, upVector, out XYZ lowest, out XYZ highest);
			SixBoundingPlanes.GetMostDistinctPoints(allGeometryPoints, rightVector, out XYZ leftmost, out XYZ rightmost);

			// Normal signs come only from the given vectors. Bottom faces -upVector, Left faces
			// -rightVector, and Top and Right face along the vectors.
			return new FourBoundingPlanes(
				Plane.CreateByNormalAndOrigin(upVector, highest),
				Plane.CreateByNormalAndOrigin(upVector.Negate(), lowest),
				Plane.CreateByNormalAndOrigin(rightVector.Negate(), leftmost),
				Plane.CreateByNormalAndOrigin(rightVector, rightmost));
		}
	}
}
