using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.Extentions.Common.StorageClasses
{
	/// <summary>
	/// A line of an element's geometry, with the transform from its geometry to the model.
	/// </summary>
	public class LineAndTransform
	{
		public Line L { get; set; }
		public Transform T { get; set; }

		public LineAndTransform(Line line, Transform transform)
		{
			L = line;
			T = transform;
		}

		/// <summary>
		/// Direction of the line in model coordinates.
		/// </summary>
		public XYZ GetDirection()
		{
			return T.OfVector(L.Direction);
		}

		/// <summary>
		/// The lines with references of the instance's symbol geometry that run along direction.
		/// </summary>
		public static IEnumerable<LineAndTransform> GetCenterLine(FamilyInstance familyInstance, XYZ direction)
		{
			var options = new Options { ComputeReferences = true, IncludeNonVisibleObjects = true };
			foreach (GeometryObject geometryObject in familyInstance.get_Geometry(options))
			{
				Transform transform = Transform.Identity;
				GeometryElement symbolGeometry = GeometryObjectUtils.GetSymbolGeometryElementFromGeometryInstance(geometryObject, ref transform);
				if (symbolGeometry == null)
					continue;
				foreach (Line line in symbolGeometry.OfType<Line>().Where(l => l.Reference != null))
					if (transform.OfVector(line.Direction).CrossProduct(direction).IsZeroLength())
						yield return new LineAndTransform(line, transform);
			}
		}
	}
}
