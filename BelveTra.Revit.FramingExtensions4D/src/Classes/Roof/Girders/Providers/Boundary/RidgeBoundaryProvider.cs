/*
 * Computes the ridge boundary for a girder from the end points of both side beam curves and the
 * girder's frame. The highest point fixes the ridge line, which runs along LeftToRight, and the
 * top plane. The lowest point fixes the bottom plane. The horizontal reach is measured between the
 * start and end planes. Any failure returns null.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Boundary {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementExtentions;
	using BelveTra.Geometry;
	using BelveTra.GeometryAnalyzer.ValueObjects;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
	using Autodesk.Revit.DB;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class RidgeBoundaryProvider : IValueProvider<Tuple<GirderSideBeams, PlaneDatum>, RidgeBoundary> {
		private DocumentContainer _docH;

		public RidgeBoundaryProvider(DocumentContainer docH) {
			_docH = docH;
		}

		public RidgeBoundary Provide(Tuple<GirderSideBeams, PlaneDatum> item) {
			try {
				GirderSideBeams gdr = item.Item1;
				PlaneDatum girderPlaneDatum = item.Item2;
				List<XYZ> pts = CurveUtils.GetPointsOfCurves(
					new List<Curve>() { gdr.FromBeam.LC, gdr.ToBeam.LC }, false, false, false, false);
				// After sorting by Z, the last point is the top and the first is the bottom. For
				// example, end points at z 2, 5, 3 and 8 give a top at z 8, a bottom at z 2 and a
				// MaxVerticalDistFromTop of 6.
				pts = PointUtils.SortPointsInDirection(pts, XYZ.BasisZ);

				XYZ topP = pts.LastOrDefault();
				XYZ bottomP = pts.FirstOrDefault();

				//Construct ridge line
				Curve ridgeL = LineUtils.NewLineUnbound(topP, girderPlaneDatum.FV.LeftToRight);
				// Rotating LeftToRight a quarter turn about the vertical axis gives the horizontal
				// direction across the ridge. That direction, negated for the start plane, is the
				// normal of the start and end planes.
				Transform rotation = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2, topP);
				XYZ leftHorizontal = rotation.OfVector(girderPlaneDatum.FV.LeftToRight);

				RidgeBoundary ridgeBoundary = new RidgeBoundary() {
					L = ridgeL,
					StartPlane = PlaneUtils.NewPlane(leftHorizontal.Negate(), bottomP),
					EndPlane = PlaneUtils.NewPlane(leftHorizontal, topP),
					BottomPlane = PlaneUtils.NewPlane(XYZ.BasisZ.Negate(), bottomP),
					TopPlane = PlaneUtils.NewPlane(XYZ.BasisZ, topP),
					Elevation = topP.Z,
					MaxVerticalDistFromTop = topP.Z - bottomP.Z
				};
				// The distance from the bottom point to its projection on the end plane is the
				// horizontal span from the bottom point to the plane through the top point.
				ridgeBoundary.MaxHorizontalDistFromEnd =
					ridgeBoundary.StartPlane.Origin.DistanceTo(
						ProjectionUtils.PointProjectionOnPlane(ridgeBoundary.EndPlane, ridgeBoundary.StartPlane.Origin));

				return ridgeBoundary;
			} catch { }

			return null;
		}
	}
}
