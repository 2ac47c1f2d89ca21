/*
 * Groups the beams on one side of a girder and derives one location curve that spans all of them.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models {
	using BelveTra.Geometry;
	using BelveTra.Utilities;
	using Autodesk.Revit.DB;
	using System.Collections.Generic;

	public class GirderSideBeam {
		public List<Element> Beams { get; set; } = new List<Element>();
		private Curve _lc = null;

		public Curve LC {
			get {
				// The curve is built on the first read and then cached. Each beam's location curve
				// is joined into one line through the most distant points. A null or empty Beams
				// list leaves it null, and assigning LC replaces the cached curve.
				if (_lc == null && !CollectionUtils.IsNullOrEmptyIList(Beams)) {
					List<Curve> lcs = new List<Curve>();
					Beams.ForEach(b => lcs.Add(LocationUtils.GetLocationCurveCurve(b)));
					_lc = CurveUtils.ConnectToOneLineByMostDistantPoints(lcs);
				}
				return _lc;
			}
			set { _lc = value; }
		}
	}
}
