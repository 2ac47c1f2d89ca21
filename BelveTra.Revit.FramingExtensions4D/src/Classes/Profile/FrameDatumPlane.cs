/*
 * Models the reference surface that framing on a host is placed against. This surface is either a
 * flat Plane or a cylindrical face built around an arc. The static factories send arcs to
 * GetArcFrameDatumPlane, and every other curve becomes a plane through the curve's start point
 * with normal frameHost.Fv.Normal. After construction, the projection, intersection, offset and
 * distance methods check FramePlane first, then the cylindrical faces, and fall back to
 * straight-line math. Most methods swallow exceptions and return null or their unchanged input, so
 * callers must check results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry.Extensions;

#pragma warning disable ParameterHidesMember, OptionalParameterHierarchyMismatch

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
	/// <summary>
	/// Only one of the two geometries is filled, depending on the constructor: FramePlane for
	/// straight hosts, or FrameFace, FrameFaceUnbound and CurrentArc for curved hosts.
	/// </summary>
	public class FrameDatumPlane : FrameVectors
	{
		public FramingHost FrameHost { get; private set; }
		public Plane FramePlane { get; internal set; }
		public CylindricalFace FrameFace { get; private set; }
		/// <summary>
		/// Face built from the arc extended almost to a full circle. It is null when building it
		/// failed, and when set it is preferred over FrameFace for projection and intersection.
		/// </summary>
		public CylindricalFace FrameFaceUnbound { get; private set; }
		/// <summary>
		/// After construction this points the same way as the inherited LeftToRight vector, unless
		/// reversing the arc failed.
		/// </summary>
		public Arc CurrentArc { get; private set; }
		public XYZ ArcVector { get; private set; }

		public FrameDatumPlane(FramingHost frameHost, Plane framePlane)
			: base(frameHost)
		{
			this.FrameHost = frameHost;
			this.FramePlane = framePlane;
		}

		/// <summary>
		/// When the arc's direction differs from LeftToRight, the arc is reversed so later
		/// parameter and tangent math runs left to right. A failed reversal keeps the arc as given.
		/// </summary>
		public FrameDatumPlane(FramingHost frameHost, CylindricalFace cylindricalOnLayer, CylindricalFace cylindricalOnLayerUnbound, Arc arc)
			: base(frameHost)
		{
			this.FrameHost = frameHost;
			this.FrameFace = cylindricalOnLayer;
			this.FrameFaceUnbound = cylindricalOnLayerUnbound;
			this.ArcVector = arc.GetVectorOfCurve();
			if (!LeftToRight.IsVectorsEqual(this.ArcVector))
			{
				try { arc = arc.ReverseCurve() as Arc; }
				catch { }
			}
			this.CurrentArc = arc;
			// Recomputed because the arc may have been reversed above.
			this.ArcVector = arc.GetVectorOfCurve();
		}

		public static FrameDatumPlane GetArcFrameDatumPlane(Arc currentLayerArc, FramingHost frameHost)
		{
			FrameDatumPlane layerWallDatumPlane = null;
			var cylindricalOnLayer = HostObjectUtilities.GetCylindricalFaceOnArc(currentLayerArc);
			CylindricalFace cylindricalOnLayerUnbound = null;

			try
			{
				// An unbound clone of an arc is a full circle, so its length is the circumference.
				var lineInsertCurveUnbound = currentLayerArc.Clone() as Arc;
				lineInsertCurveUnbound.MakeUnbound();

				var insertCurveUnboundLength = lineInsertCurveUnbound.ApproximateLength;
				// The extra length is the circumference minus the arc minus 0.002, split evenly
				// between both ends, so the arc stops just short of closing. Example:
				// circumference 6.2832 and arc 1.5708 give 4.7104, which is 2.3552 per end, for a
				// total of 6.2812.
				var lengthenDistance = (insertCurveUnboundLength) - currentLayerArc.ApproximateLength - (0.002);
				var lineInsertCurveLengthenOnUnbind = CurveUtils.LenthenCurveArc(currentLayerArc.Clone(), lengthenDistance / 2, lengthenDistance / 2) as Arc;

				cylindricalOnLayerUnbound = HostObjectUtilities.GetCylindricalFaceOnArc(lineInsertCurveLengthenOnUnbind);
			}
			catch { }

			layerWallDatumPlane = new FrameDatumPlane(frameHost, cylindricalOnLayer, cylindricalOnLayerUnbound, currentLayerArc);
			return layerWallDatumPlane;
		}

		public static FrameDatumPlane GetLocationCurveDatumnPlane(HostObject frameHost)
		{
			return GetLocationCurveDatumnPlane(new FramingHost(frameHost));
		}

		public static FrameDatumPlane GetCoreLayerDatumnPlane(HostObject frameHost, Curve coreLayerCurve)
		{
			return GetCurveDatumnPlane(new FramingHost(frameHost), coreLayerCurve);
		}

		/// <summary>
		/// Works on a copy of the host's location curve. Returns null if reading the curve or
		/// building the datum fails.
		/// </summary>
		public static FrameDatumPlane GetLocationCurveDatumnPlane(FramingHost frameHost)
		{
			try
			{
				var curve = frameHost.ParentHost.GetLocationCurveCurve();
				curve = curve.Clone();
				return GetCurveDatumnPlane(frameHost, curve);
			}
			catch { }
			return null;
		}

		public static FrameDatumPlane GetCurveDatumnPlane(FramingHost frameHost, Curve curve)
		{
			try
			{
				if (curve is Arc)
					return GetArcFrameDatumPlane(curve as Arc, frameHost);
				// The plane passes through the curve's start point with normal
				// frameHost.Fv.Normal.
				var plane = PlaneUtils.NewPlane(frameHost.Fv.Normal, CurveUtils.GetEndPoint(curve, 0));
				return new FrameDatumPlane(frameHost, plane);
			}
			catch { }
			return null;
		}

		// pushing points on plane

		public Curve PushCurveOnPlane(Curve curve, bool isHorizontal = false)
		{
			try
			{
				if (curve != null)
				{
					XYZ p1 = null;
					XYZ p2 = null;
					if (curve.IsBound)
					{
						p1 = CurveUtils.GetEndPoint(curve, 0);
						p2 = CurveUtils.GetEndPoint(curve, 1);
					}
					else
					{
						p1 = curve.Evaluate(0, false);
						p2 = curve.Evaluate(1, false);
					}
					var pushedP1 = PointProjectionOnPlane(p1);
					var pushedP2 = PointProjectionOnPlane(p2);
					if (curve is Arc)
					{
						var pushVec = p1.GetVector(pushedP1);
						// Signed distance from the projected point back to the original along the
						// push direction; zero means the arc already lies on the surface.
						var l = PointUtils.GetDistanceInVerctorWithSign(pushedP1, p1, pushVec);
						if (!l.IsDoublesEqual(0))
						{
							// The offset is positive when the tangent crossed with the arc normal
							// points the same way as the push, and negative otherwise.
							var basisXCrossDir = curve.ComputeDerivatives(0, true).BasisX.Normalize().CrossProduct((curve as Arc).Normal);
							if (basisXCrossDir.IsVectorsEqual(pushVec))
								l = Math.Abs(l);
							else l = -Math.Abs(l);
							return curve.CreateOffset(l, (curve as Arc).Normal);
						}
						else return curve;
					}

					// The single | binds tighter than &&, so this reads as FrameFace set and
					// (curve runs along LeftToRight either way, or isHorizontal). Such curves
					// become arcs that follow the cylinder.
					if (FrameFace != null && curve.GetVectorOfCurve().IsVectorsEqualAnySide(LeftToRight) | isHorizontal)
					{
						XYZ normalMid = null;
						Arc arcPushed = null;
						try
						{
							var nodeParamP1 = CurrentArc.GetRawParameterByPoint(CurrentArc.GetPointProjected(pushedP1));
							var nodeParamP2 = CurrentArc.GetRawParameterByPoint(CurrentArc.GetPointProjected(pushedP2));

							nodeParamP1 = CurrentArc.GetArcStartEndDegree(nodeParamP1, ref nodeParamP2);

							double midParam = 0;
							// Both branches give the average of the two parameters. For example,
							// 0.2 and 1.0 give 0.6 in either order.
							if (nodeParamP1 < nodeParamP2)
							{
								var paramLength = (nodeParamP2 - nodeParamP1) / 2;
								midParam = nodeParamP1 + paramLength;
							}
							else
							{
								var paramLength = (nodeParamP1 - nodeParamP2) / 2;
								midParam = nodeParamP1 - paramLength;
							}

							normalMid = CurrentArc.Evaluate(midParam, false);
							// The arc's midpoint is moved to the height of the first end before
							// projecting, so the new arc's middle point sits at that level.
							normalMid = normalMid.GetXYZWithZ(pushedP1.Z);
							normalMid = PushPointsOnPlane(normalMid);
						}
						catch { }
						// If the arc-based midpoint failed, the projected chord midpoint is used
						// instead.
						if (normalMid == null)
							normalMid = PushPointsOnPlane(PointUtils.GetMiddlePoint(pushedP1, pushedP2));
						arcPushed = Arc.Create(pushedP1, pushedP2, normalMid);
						if (!curve.IsBound)
							arcPushed.MakeUnbound();
						return arcPushed;
					}
					else
					{
						// Straight curves, and every curve when no face exists, become a line
						// between the projected ends.
						if (curve.IsBound)
							return LineUtils.NewLineBound(pushedP1, pushedP2);
						return LineUtils.NewLineUnbound(pushedP1, pushedP1.GetVector(pushedP2));
					}
				}
			}
			catch { }
			return curve;
		}

		/// <summary>
		/// Moves the curve so its start point lands on FramePlane along a vertical line. The probe
		/// line spans 100 units above and below the point; with no crossing in that range, or for
		/// face-based datums, the curve is returned unchanged.
		/// </summary>
		public Curve PushCurveOnPlaneShaftLike(Curve curve)
		{
			if (curve != null && this.FramePlane != null)
			{
				XYZ p1;
				if (curve.IsBound)
					p1 = CurveUtils.GetEndPoint(curve, 0);
				else p1 = curve.Evaluate(0, false);

				var intPoint = this.FramePlane.LinePlaneIntersectionRealNotProjection(LineUtils.NewLineBound(p1 + XYZ.BasisZ.Negate() * 100, p1 + XYZ.BasisZ * 100));
				if (intPoint == null)
					return curve;

				var vec = p1.GetVector(intPoint);
				var dist = PointUtils.GetDistanceInVerctorWithSign(p1, intPoint, vec);

				// Translation is vec scaled by the signed distance between the start point and the
				// crossing.
				return curve.CreateTransformed(Transform.CreateTranslation(vec * dist));
			}
			return curve;
		}

		public Curve GetCurrentArcUnbound()
		{
			var prof = CurrentArc.Clone() as Arc;
			prof.MakeUnbound();
			return prof;
		}

		public XYZ GetLinesIntersectionPointOnPlane(Line sillLcUnbound, Line line)
		{
			return IntersectionUtils.GetLinesIntersectionPointOnPlane(this.FramePlane, sillLcUnbound, line);
		}

		public XYZ PushPointsOnPlane(XYZ p)
		{
			try { return PointProjectionOnPlane(p); }
			catch { }
			return null;
		}

		/// <summary>
		/// Points whose projection throws are skipped, so the result can be shorter than the input.
		/// A null projection is still added.
		/// </summary>
		public List<XYZ> PushPointsOnPlane(List<XYZ> intersect)
		{
			var ret = new List<XYZ>();
			try
			{
				foreach (var ix in intersect)
				{
					try { ret.Add(PointProjectionOnPlane(ix)); }
					catch { }
				}
			}
			catch { }
			return ret;
		}

		/// <summary>
		/// Priority is FramePlane, then FrameFaceUnbound, then FrameFace. Returns null when none is
		/// set or projection fails.
		/// </summary>
		public XYZ PointProjectionOnPlane(XYZ point)
		{
			try
			{
				if (FramePlane != null)
					return this.FramePlane.PointProjectionOnPlane(point);
				else if (FrameFace != null)
				{
					if (FrameFaceUnbound != null)
						return this.FrameFaceUnbound.GetPointProjected(point);
					else return this.FrameFace.GetPointProjected(point);
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// With projectionIsIntended the curve is made unbound first, so crossings beyond its ends
		/// count. On a plane the crossing nearest the original curve wins.
		/// </summary>
		public XYZ CurvePlaneIntersection(Curve curve, bool projectionIsIntended = true)
		{
			try
			{
				var curveToIntersect = curve.Clone();
				if (projectionIsIntended)
					curveToIntersect = CurveUtils.MakeUnbound(curveToIntersect);

				if (this.FramePlane != null)
					return IntersectionUtils.CurvePlaneIntersections(curveToIntersect, this.FramePlane).OrderBy(p => curve.Distance(p)).FirstOrDefault();
				else if (FrameFace != null)
				{
					var intersections = new List<XYZ>();
					if (this.FrameFaceUnbound != null)
						intersections = curveToIntersect.GetIntersections(FrameFaceUnbound);
					else intersections = curveToIntersect.GetIntersections(FrameFace);

					// if there are more than one intersections, get the closes one
					if (intersections.Count > 1 && curve.IsBound)
					{
						try
						{
							var start = CurveUtils.GetEndPoint(curve, 0);
							var end = CurveUtils.GetEndPoint(curve, 1);

							var t1 = (from x in intersections
									  select new { Distance = start.DistanceTo(x), Intersection = x })
									 .OrderBy(x => x.Distance)
									 .FirstOrDefault();

							var t2 = (from x in intersections
									  select new { Distance = end.DistanceTo(x), Intersection = x })
									 .OrderBy(x => x.Distance)
									 .FirstOrDefault();

							if (t1.Distance < t2.Distance)
								return t1.Intersection;
							return t2.Intersection;
						}
						catch { }
					}
					return intersections.FirstOrDefault();
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Only acts on plane datums; for face datums or on failure the line comes back unchanged.
		/// Unbound lines are rebuilt from raw parameters 0 and 1, then made unbound again.
		/// </summary>
		public Line LineProjectationOnPlane(Line line)
		{
			try
			{
				if (FramePlane != null && line != null)
				{
					if (line.IsBound)
						return LineUtils.NewLineBound(PointProjectionOnPlane(LineUtils.GetEndPoint(line, 0)), PointProjectionOnPlane(LineUtils.GetEndPoint(line, 1)));
					else
					{
						var newLine = LineUtils.NewLineBound(PointProjectionOnPlane(line.Evaluate(0, false)), PointProjectionOnPlane(line.Evaluate(1, false)));
						return newLine.MakeLineUnbound();
					}
				}
			}
			catch { }
			return line;
		}

		/// <summary>
		/// Requires FramePlane. A null FramePlane or no crossing ends in null. The crossing is
		/// dropped when the vectors from both line ends toward it are almost equal.
		/// </summary>
		public XYZ LinePlaneIntersectionRealNotProjection(Line line)
		{
			try
			{
				var cross = this.FramePlane.LinePlaneIntersection(line);
				if (cross != null)
				{
					if (CurveUtils.GetEndPoint(line, 0).GetVector(cross).IsAlmostEqualTo(CurveUtils.GetEndPoint(line, 1).GetVector(cross)) == false)
						return cross;
				}
			}
			catch { }
			return null;
		}

		// get Middle Xyz

		internal XYZ GetMiddlePoint(XYZ leftP, XYZ rightP, XYZ frameNormal)
		{
			var p1 = leftP; var p2 = rightP;
			var mid = PointUtils.GetMiddlePoint(p1, p2);
			return RecalculateMiddlePointIfArc(mid, frameNormal);
		}

		/// <summary>
		/// Only on curved datums: the chord midpoint is replaced by where a line through it along
		/// frameNormal meets the surface. If that fails, the chord midpoint is kept.
		/// </summary>
		public XYZ RecalculateMiddlePointIfArc(XYZ mid, XYZ frameNormal)
		{
			if (FrameFace != null)
			{
				var secondTry = CurvePlaneIntersection(LineUtils.NewLineUnbound(mid, frameNormal));
				if (secondTry != null)
				{
					mid = secondTry;
				}
			}
			return mid;
		}

		// general distance and push/rotate functions

		public XYZ OffsetPointOnLayerSurfaceLineary(XYZ point, XYZ direction, double offset)
		{
			if (CurrentArc != null)
			{
				return CurveUtils.PushOnCurveLineary(this.CurrentArc, point, direction, offset);
			}

			return point + (direction * offset);
		}

		/// <summary>
		/// The arc-following push is skipped when isVertical is true or no face exists. It is then
		/// optionally projected back onto the surface. Any failure falls back to a straight move.
		/// </summary>
		public XYZ OffsetPointOnLayerSurface(XYZ point, XYZ direction, double offset, bool isVertical = false, bool pushOnPlane = true)
		{
			try
			{
				if (FrameFace != null && !isVertical)
				{
					var pushed = CurveUtils.PushOnCurveByCurve(this.CurrentArc, point, direction, offset);
					if (pushOnPlane)
						return PushPointsOnPlane(pushed);
					return pushed;
				}
			}
			catch { }
			return point + (direction * offset);
		}

		/// <summary>
		/// On curved datums the distance is measured along CurrentArc. Otherwise it is measured
		/// between the points along measureVec.
		/// </summary>
		public double GetDistanceOnSurface(XYZ leftP, XYZ rightP, XYZ measureVec)
		{
			try
			{
				if (FrameFace != null && CurrentArc != null)
				{
					return CurveUtils.GetDistanceOnArc(CurrentArc, leftP, rightP);
				}
			}
			catch { }
			return leftP.GetDistance(rightP, measureVec, 0);
		}

		public double GetDistanceOnSurface(double linearLength)
		{
			try
			{
				if (FrameFace != null && CurrentArc != null)
				{
					return CurveUtils.GetLengthOnArc(CurrentArc, linearLength);
				}
			}
			catch { }
			return linearLength;
		}

		public Curve GetUnboundCurveOnSurface(XYZ startPoint, XYZ direction)
		{
			try
			{
				if (FrameFace != null && CurrentArc != null)
					return GetCurrentArcUnbound();
			}
			catch { }
			return LineUtils.NewLineUnbound(startPoint, direction);
		}

		/// <summary>
		/// Returns the arc tangent at the start point's projection, negated when ArcVector does not
		/// match LeftToRight, so it faces left to right. Flat datums and failures give LeftToRight
		/// itself.
		/// </summary>
		public XYZ GetRotateVector(XYZ elementStartPoint)
		{
			try
			{
				if (FrameFace != null && CurrentArc != null)
				{
					var arcDir = this.ArcVector;
					var isArcVectorEqualLeftToRight = arcDir.IsVectorsEqual(this.LeftToRight);

					var t = (this.CurrentArc as Curve).ComputeDerivatives(this.CurrentArc.GetRawParameterByPoint(this.CurrentArc.GetPointProjected(elementStartPoint)), false);
					if (t != null)
					{
						var arcTangentNode = t.BasisX.Normalize();
						if (isArcVectorEqualLeftToRight)
						{
							return arcTangentNode;
						}

						return arcTangentNode.Negate();
					}
				}
			}
			catch { }
			return this.LeftToRight;
		}

		/// <summary>
		/// Lines on a curved datum are moved by the arc's rotate transform. Other curves, or a null
		/// transform, are translated by pushVector times offset. Returns the input on failure.
		/// </summary>
		public Curve GetCurvePushedAlongsideCurve(Curve curve, XYZ pushVector, double offset)
		{
			try
			{
				if (this.CurrentArc != null && curve is Line)
				{
					var tr = this.CurrentArc.GetArcRotateTransform(pushVector, offset);
					if (tr != null)
					{
						return curve.CreateTransformed(tr);
					}
				}
				return curve.CreateTransformed(Transform.CreateTranslation(pushVector * offset));
			}
			catch { }
			return curve;
		}

		/// <summary>
		/// Returns the input point when CurrentArc is null or projection fails.
		/// </summary>
		public XYZ PointProjectionOnUnboundArc(XYZ point)
		{
			try
			{
				var prof = GetCurrentArcUnbound();
				return prof.GetPointProjected(point);
			}
			catch { }
			return point;
		}

		/// <summary>
		/// All three curves are first pushed onto the surface. When both intersections exist, the
		/// result is a bound line between them. Otherwise the pushed curve, not the original, is
		/// returned.
		/// </summary>
		internal Curve ClipCurveToCurveIntersections(Curve curve, Curve curveToClipTo1, Curve curveToClipTo2)
		{
			try
			{
				if (curve != null && curveToClipTo1 != null && curveToClipTo2 != null)
				{
					curve = PushCurveOnPlane(curve, false);
					curveToClipTo1 = PushCurveOnPlane(curveToClipTo1, false);
					curveToClipTo2 = PushCurveOnPlane(curveToClipTo2, false);

					if (curve != null && curveToClipTo1 != null && curveToClipTo2 != null)
					{
						var int1 = IntersectionUtils.GetCurvesIntersectionPoint(curve, curveToClipTo1, null);
						var int2 = IntersectionUtils.GetCurvesIntersectionPoint(curve, curveToClipTo2, null);

						if (int1 != null && int2 != null)
						{
							Curve line = LineUtils.NewLineBound(int1, int2);
							curve = line;
						}
					}
				}
			}
			catch { }
			return curve;
		}
	}
}
