/*
 * Describes where a girder may sit along a ridge: the ridge line, its top elevation, the largest
 * vertical and horizontal offsets, and four bounding planes.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models {
	using Autodesk.Revit.DB;

	public class RidgeBoundary {
		public Curve L { get; set; }
		public double Elevation { get; set; }
		public double MaxVerticalDistFromTop { get; set; }
		public double MaxHorizontalDistFromEnd { get; set; }
		public Plane TopPlane { get; set; }
		public Plane BottomPlane { get; set; }
		public Plane StartPlane { get; set; }
		public Plane EndPlane { get; set; }
	}
}
