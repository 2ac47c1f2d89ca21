/*
 * Builds an axis-aligned outline around a beam's body. The outline spans the end points of the
 * location curve, each shifted by half the beam's width and height along the beam's position
 * vectors. Null is returned when the position vectors are null or when any step throws.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Boundary {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementExtentions;
	using BelveTra.ElementUtils;
	using BelveTra.Geometry;
	using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
	using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
	using BelveTra.GeometryAnalyzer.ValueObjects;
	using Autodesk.Revit.DB;

	public class SearchBoundigBoxOutlineProvider : IValueProvider<Element, Outline> {
		private DocumentContainer _docH;
		private IPositionVectorsCalculator _pvCalculator;

		public SearchBoundigBoxOutlineProvider(DocumentContainer docH) {
			_docH = docH;

			//Calculators
			_pvCalculator = new BeamPositionVectorsCalculator();
		}

		public Outline Provide(Element item) {
			try {
				PositionVectors beamPositionVectors = _pvCalculator.Calculate(item, Transform.Identity);
				if (beamPositionVectors != null) {
					Curve lcCurve = LocationUtils.GetLocationCurveCurveAsCopy(item);
					XYZ p1 = CurveUtils.GetEndPoint(lcCurve, 0);
					XYZ p2 = CurveUtils.GetEndPoint(lcCurve, 1);

					double halfB = BeamUtils.GetB(item) / 2.0;
					double halfH = BeamUtils.GetH(item) / 2.0;
					// The start and end points take different side offsets: table and fence for
					// the start, top and opposite fence for the end. FixBBoxMinMax then sorts the
					// coordinates so that Outline gets a valid min and max.
					p1 = p1 + beamPositionVectors.TableSide * halfB + beamPositionVectors.FenceSide * halfH;
					p2 = p2 + beamPositionVectors.TopSide * halfB + beamPositionVectors.FenceSideOp * halfH;
					BoundingBoxUtils.FixBBoxMinMax(ref p1, ref p2);

					return new Outline(p1, p2);
				}
			} catch { }

			return null;
		}
	}
}
