/*
 * Holds the inputs for placing one girder on a roof: the roof, the girder type and instance, the
 * side beams, the plane datum, the ridge boundary, the placement mode with its four distance
 * values, the level or element those distances refer to, the curve and the insertion config.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models {
	using BelveTra.GeometryAnalyzer.ValueObjects;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Enums;
	using Autodesk.Revit.DB;

	public class GirderInsertionData {
		public Element Roof { get; set; }
		public ElementType GirderSymbol { get; set; }
		public Element GirderInstance { get; set; }
		public GirderSideBeams SideBeams { get; set; }
		public PlaneDatum Datum { get; set; }
		public RidgeBoundary RidgeBoundary { get; set; }
		/// <summary>
		/// A new instance starts in VerticalDistanceFromTopRidge mode until another mode is
		/// assigned.
		/// </summary>
		public PositionBy Position { get; set; } = PositionBy.VerticalDistanceFromTopRidge;
		public double VerticalDistanceFromTopRidge { get; set; }
		public double HorizontalDistanceFromTopRidge { get; set; }
		public double VerticalDistanceFromLevel { get; set; }
		public double HorizontalDistanceFromElement { get; set; }
		public Level ReferenceLevel { get; set; }
		public Element ReferenceElement { get; set; }
		public Curve LC { get; set; }
		public RafterInsertionConfig Config { get; set; }

		public GirderInsertionData() {

		}
	}
}
