/*
 * Finds the plane a girder lies in from the location curves of its two side beam groups. It
 * returns that plane together with a frame of normal, bottom-to-top and left-to-right vectors,
 * plus the slope angle. The plane passes through the point midway between the first curve's
 * midpoint and that point's projection onto the second curve's unbounded line. If the plane
 * matches neither beam's own plane by normal and does not contain both curves, a message is shown
 * and null is returned. Any exception also gives null.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Boundary {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementExtentions;
	using BelveTra.Geometry;
	using BelveTra.GeometryAnalyzer.ValueObjects;
	using BelveTra.Revit.Extentions.Utilities;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
	using Autodesk.Revit.DB;
	using System;
	using System.Windows.Forms;
	using Ac.Mui;

	public class GirderPlaneDatumProvider : IValueProvider<GirderSideBeams, PlaneDatum> {
		private DocumentContainer _docH;

		public GirderPlaneDatumProvider(DocumentContainer docH) {
			_docH = docH;
		}

		public PlaneDatum Provide(GirderSideBeams girderInsertionData) {
			try {
				Curve c1 = girderInsertionData.FromBeam.LC;
				Curve c2 = girderInsertionData.ToBeam.LC;

				XYZ middleOfC1 = CurveUtils.GetMiddlePointOfCurve(c1);

				// The second curve is cloned and made unbound, so the projection can land beyond
				// its end points without changing the beam's cached curve.
				Curve c3 = c2.Clone();
				c3.MakeUnbound();
				XYZ projectionOfMiddleOfC1OnC3 = ProjectionUtils.GetPointProjected(c3, middleOfC1);
				XYZ middlePointOfProjection = PointUtils.GetMiddlePoint(middleOfC1, projectionOfMiddleOfC1OnC3);

				// Both curves are intersected with a horizontal plane at z = -10000. Line l4 runs
				// through the two intersection points, across both beams.
				Plane p = PlaneUtils.NewPlane(XYZ.BasisZ, new XYZ(0, 0, -10000));
				XYZ pointA1 = IntersectionUtils.CurvePlaneIntersection(c1, p, true);
				XYZ pointA2 = IntersectionUtils.CurvePlaneIntersection(c2, p, true);
				Line l4 = LineUtils.NewLineBound(pointA1, pointA2);
				l4.MakeUnbound();

				// Dropping the plane origin perpendicularly onto l4 gives l5, whose direction
				// serves as the bottom-to-top slope vector.
				XYZ perpendicularProjection = ProjectionUtils.GetPointProjectedPerpendicular(l4, middlePointOfProjection);
				Line l5 = LineUtils.NewLineBound(perpendicularProjection, middlePointOfProjection);

				// LeftToRight is horizontal because it comes from a cross product with Z. The
				// normal is perpendicular to LeftToRight and the slope, and is flipped to point
				// upward. LeftToRight is reversed if its angle to the slope exceeds pi/2.
				XYZ g_LeftToRight = VectorUtils.GetCrossProduct(l5.Direction, XYZ.BasisZ).Normalize();
				XYZ g_Normal = VectorUtils.GetCrossProduct(g_LeftToRight, l5.Direction).Normalize();
				if (g_Normal.Z < 0) { g_Normal = g_Normal.Negate(); }

				double angleDeg = AngleUtils.GetAngleOnPlane(g_LeftToRight, l5.Direction, g_Normal, false, false, false);
				if (angleDeg > Math.PI / 2) { g_LeftToRight = g_LeftToRight.Negate(); }

				Plane p3 = PlaneUtils.NewPlane(g_Normal, middlePointOfProjection);
				if (AnyBeamPlaneIsSame(p3, c1, c2) ||
					AreOnePlane(p3, c1, c2)) {

					FrameVectorBase fv = new FrameVectorBase() { Normal = g_Normal, BottomToTop = l5.Direction, LeftToRight = g_LeftToRight };

					// The slope angle is measured about LeftToRight, between the slope direction
					// projected onto a horizontal plane and the slope direction itself.
					double g1SlopeAngle = AngleUtils.GetAngleOnPlane(
						VectorUtils.GetVectorOnPlane(fv.BottomToTop,
										  PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero)),
						fv.BottomToTop, fv.LeftToRight, false, false, false);

					return new PlaneDatum() { P = p3, FV = fv, SlopeAngle = g1SlopeAngle };
				} else {
					MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotComputeCommonPlane"), MessageBoxIcon.Exclamation, true, false);
				}
			} catch { }

			return null;
		}

		/// <summary>
		/// True when projecting each curve onto the girder plane leaves it unchanged within 0.0001,
		/// which means both curves lie in that plane.
		/// </summary>
		private bool AreOnePlane(Plane girderPlane, Curve c1, Curve c2) {
			return CurveUtils.IsCurvesEqualAnyDirection(c1, ProjectionUtils.CurveProjectionOnPlane(c1, girderPlane), 0.0001) &&
				CurveUtils.IsCurvesEqualAnyDirection(c2, ProjectionUtils.CurveProjectionOnPlane(c2, girderPlane), 0.0001);
		}

		/// <summary>
		/// Only normals are compared, so a beam plane with the same normal counts as a match even
		/// if it is offset from the girder plane.
		/// </summary>
		public bool AnyBeamPlaneIsSame(Plane girderPlane, Curve c1, Curve c2) {
			Plane beamPlane = this.GetBeamCurvePlane(c1);
			Plane beamOpPlane = this.GetBeamCurvePlane(c2);

			return VectorUtils.IsVectorsEqual(beamPlane.Normal, girderPlane.Normal) ||
				VectorUtils.IsVectorsEqual(beamOpPlane.Normal, girderPlane.Normal);
		}

		/// <summary>
		/// Makes a plane through the curve's midpoint that contains the curve and a horizontal line
		/// across it. The curve vector is first turned upward, so the normal has a non-negative Z
		/// whichever way the curve runs. Returns null if any step throws.
		/// </summary>
		public Plane GetBeamCurvePlane(Curve c) {
			try {
				XYZ beamVector = VectorUtils.GetVectorOfCurve(c);
				if (beamVector.Z < 0) { beamVector = beamVector.Negate(); }
				XYZ left = VectorUtils.GetCrossProduct(beamVector, XYZ.BasisZ).Normalize();
				XYZ normal = VectorUtils.GetCrossProduct(left, beamVector).Normalize();
				return PlaneUtils.NewPlane(normal, CurveUtils.GetMiddlePointOfCurve(c));
			} catch { }

			return null;
		}
	}
}
