/*
 * Pairs the two groups of side beams that a girder runs between.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models {
	public class GirderSideBeams {
		public GirderSideBeam FromBeam { get; set; }
		public GirderSideBeam ToBeam { get; set; }
	}
}
