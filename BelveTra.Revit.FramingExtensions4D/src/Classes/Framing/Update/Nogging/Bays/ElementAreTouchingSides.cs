/*
 * Tests whether two framing members touch or overlap. It builds a four-point box around each
 * member from its location curve, face offsets and height, then asks whether the boxes intersect
 * or lie within a small distance. Any failure while building or comparing the boxes is swallowed
 * and reported as not touching.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Wpf.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays
{
	public class ElementAreTouchingSides
	{
		/// <summary>
		/// Only its Normal is used, as the normal of each element's box frame.
		/// </summary>
		private readonly FrameVectorBase _fv;
		private static readonly bool DrawDebugBoxes = false;

		public ElementAreTouchingSides(FrameVectorBase fv)
		{
			_fv = fv;
		}

		public bool IsElementsTouchingBySides(FamilyInstance nogging, FamilyInstance otherNogging)
		{
			try
			{
				var noggingBox = GetElementBox(nogging);
				var otherNoggingBox = GetElementBox(otherNogging);

				// When DrawDebugBoxes is set, both boxes are drawn into the document and the active view is regenerated.
				// Both are drawn in the first box's transform.
				if (DrawDebugBoxes)
				{
					Draw(noggingBox, noggingBox.T, nogging.Document);
					Draw(otherNoggingBox, noggingBox.T, nogging.Document);
				}

				// The distance out-value is used below only when the boxes don't intersect; at or
				// under 0.0001 they still count as touching.
				if (otherNoggingBox.IsIntersecting(noggingBox, out double distance))
				{
					return true;
				}

				var minDistance = 0.0001;
				if (DoubleUtilities.IsLessOrEqual(distance, minDistance))
				{
					return true;
				}
			}
			catch
			{
				// ignored
			}

			return false;
		}

		/// <summary>
		/// Debug helper that transforms the box points by t and wraps them in an axis-aligned box
		/// from their minimum and maximum. It then draws that box and regenerates the active view.
		/// </summary>
		private void Draw(PointsAndTransform plateBox, Transform t, Document doc)
		{
			try
			{
				var points = plateBox.GetTransformedPoints(t);
				var xyzMin = PointUtils.GetXYZMinFromMany(points.ToArray());
				var xyzMax = PointUtils.GetXYZMaxFromMany(points.ToArray());
				var outline = new Outline(xyzMin, xyzMax);
				var box = new BoundingBoxXYZ { Min = outline.MinimumPoint, Max = outline.MaximumPoint };
				DrawUtils.DrawBoundingBox(doc, box);
				DocumentRefreshUtils.RegenerateWithRefreshActiveView(doc);
			}
			catch
			{
				// ignored
			}
		}

		private PointsAndTransform GetElementBox(FamilyInstance beam)
		{
			try
			{
				var curve = LocationUtils.GetLocationCurveCurve(beam);
				var vector = VectorUtils.GetVectorOfCurve(curve);
				var startPoint = CurveUtils.GetEndPoint(curve, 0);
				var endPoint = CurveUtils.GetEndPoint(curve, 1);

				var p = 0.0;
				var e = 0.0;
				var h = 0.0;
				XYZ f = XYZ.Zero;
				XYZ normal = XYZ.Zero;

				// The start points are shifted p along the facing orientation and e against it.
				// The end points are shifted half the height either way along the normal, so H =
				// 0.2 gives offsets of 0.1.
				BeamOpenClosedFaceUtils.GetFaseSideOffset(beam, out p, out e);
				h = FramingBeamUtils.GetH(beam);
				f = beam.FacingOrientation;
				normal = vector.CrossProduct(f);
				return new PointsAndTransform(new List<XYZ>
												{
													startPoint + f * p,
													startPoint + f.Negate() * e,
													endPoint + normal* h /2,
													endPoint + normal.Negate() * h /2
												}, curve, new FrameVectorBase
												{
													LeftToRight = vector,
													BottomToTop = f,
													Normal = _fv.Normal
												});
			}
			catch
			{
				// ignored
			}

			return null;
		}
	}
}
