/*
 * Finds framing members touching a beam's ends and applies copings or cuts between beams. The
 * finders build a small vertical cylinder around an end point with GetProximityCylinder, wrap it
 * in ElementIntersectsSolidFilter, and test either a supplied list or every Structural Framing
 * instance in the document. MakeCoping4SelectedAutomatic walks a list of other beams, using
 * Core.Core.isBeam and Core.Core.Tangent. It either trims the touching end through
 * SortCopeUtilities and adds a coping, or adds void and solid cuts. Each finder swallows
 * exceptions and then returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Utilities = BelveTra.Utilities;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.SortAndCope.Utilities {
    public class NewCopingUtilities {

		/// <summary>
		/// Get lists of beams those intersect beams' ends.
		/// </summary>
		/// <param name="beam"></param>
		/// <param name="allBeams"></param>
		/// <param name="b"></param>
		public static List<FamilyInstance> GetBeamsIntersectingBemsEnds(Document doc, Element beam, List<FamilyInstance> allBeams, double b, double h) {
			var retVal = new List<FamilyInstance>();
			try {
				if (beam != null) {
					// The clamp keeps the cylinder radius from shrinking below 0.1 for small, zero
					// or negative h.
					if (h < 0.1) {
						h = 0.1;
					}

					var line = Geometry.LocationUtils.GetLocationCurveCurve(beam);
					Solid cylinderSolid1 = GetProximityCylinder(doc, Geometry.CurveUtils.GetEndPoint(line, 0), h, b * 2);
					Solid cylinderSolid2 = GetProximityCylinder(doc, Geometry.CurveUtils.GetEndPoint(line, 1), h, b * 2);

					ElementIntersectsSolidFilter filter1 = new ElementIntersectsSolidFilter(cylinderSolid1);
					ElementIntersectsSolidFilter filter2 = new ElementIntersectsSolidFilter(cylinderSolid2);
					LogicalOrFilter filter = new LogicalOrFilter(filter1, filter2);

					retVal = allBeams.FindAll(x => filter.PassesFilter(x));
				}
			}
			catch {}

			return retVal;
		}

		/// <summary>
		/// Get lists of beams those intersect beams' ends.
		/// </summary>
		/// <param name="beam"></param>
		/// <param name="b"></param>
		public static List<FamilyInstance> GetBeamsIntersectingBemsEnds(Document doc, FamilyInstance beam, double b) {
			var retVal = new List<FamilyInstance>();
			try {
				if (beam != null) {
					var line = Geometry.LocationUtils.GetLocationCurveCurve(beam);
					Solid cylinderSolid1 = GetProximityCylinder(doc, Geometry.CurveUtils.GetEndPoint(line, 0), 0.1,b * 2);
					Solid cylinderSolid2 = GetProximityCylinder(doc, Geometry.CurveUtils.GetEndPoint(line, 1), 0.1, b * 2);

					ElementIntersectsSolidFilter filter1 = new ElementIntersectsSolidFilter(cylinderSolid1);
					ElementIntersectsSolidFilter filter2 = new ElementIntersectsSolidFilter(cylinderSolid2);
					LogicalOrFilter filter = new LogicalOrFilter(filter1,filter2);

					var beamsCollector = new FilteredElementCollector(doc);
					retVal = beamsCollector
						.OfCategory(BuiltInCategory.OST_StructuralFraming)
						.WhereElementIsNotElementType()
						.WherePasses(filter)
						.Cast<FamilyInstance>()
						.ToList();
				}
			}
			catch {}

			return retVal;
		}

		/// <summary>
		/// Tests one end only, where endPoint is the index given to GetEndPoint (0 start, 1 end). b
		/// comes from GetBeamB, and beam is excluded by Id so only other framing members are
		/// returned.
		/// </summary>
		public static List<FamilyInstance> GetBeamsIntersectingBemsEnd(Element beam, int endPoint) {
			var retVal = new List<FamilyInstance>();
			try {
				if (beam != null) {
					var b = BeamUtils.GetBeamB(beam);
					var doc = beam.Document;
					var line = Geometry.LocationUtils.GetLocationCurveCurve(beam);
					Solid cylinderSolid1 = GetProximityCylinder(doc, Geometry.CurveUtils.GetEndPoint(line, endPoint), 0.1, b * 2);

					ElementIntersectsSolidFilter filter1 = new ElementIntersectsSolidFilter(cylinderSolid1);

					var beamsCollector = new FilteredElementCollector(doc);
					retVal = beamsCollector
						.OfCategory(BuiltInCategory.OST_StructuralFraming)
						.WhereElementIsNotElementType()
						.Excluding(new List<ElementId>() { beam.Id })
						.WherePasses(filter1)
						.Cast<FamilyInstance>()
						.ToList();
				}
			} catch {
			}

			return retVal;
		}

		/// <summary>
		/// Works like the end-index overload but centres the cylinder on the given point, which
		/// need not lie on beam; beam is still excluded by Id.
		/// </summary>
		public static List<FamilyInstance> GetBeamsIntersectingBemsEnd(Element beam, XYZ point) {
			var retVal = new List<FamilyInstance>();
			try {
				if (beam != null) {
					var b = BeamUtils.GetBeamB(beam);
					var doc = beam.Document;
					var line = Geometry.LocationUtils.GetLocationCurveCurve(beam);
					Solid cylinderSolid1 = GetProximityCylinder(doc, point, 0.1, b * 2);

					ElementIntersectsSolidFilter filter1 = new ElementIntersectsSolidFilter(cylinderSolid1);

					var beamsCollector = new FilteredElementCollector(doc);
					retVal = beamsCollector
						.OfCategory(BuiltInCategory.OST_StructuralFraming)
						.WhereElementIsNotElementType()
						.Excluding(new List<ElementId>() { beam.Id })
						.WherePasses(filter1)
						.Cast<FamilyInstance>()
						.ToList();
				}
			}
			catch {
			}

			return retVal;
		}

		/// <summary>
		/// Returns a cylinder with center point coinciding with a point, horisontal planes are at z + height/2 and z - height/2.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="point"></param>
		/// <param name="radius"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static Solid GetProximityCylinder(Document doc, XYZ point,double radius=0.1, double height=0.2) {
			CurveLoop loop = new CurveLoop();


			var bottomCenter = point + XYZ.BasisZ.Negate() * height/2;

			// Two half-circle arcs joined end to end form the closed circular loop that is
			// extruded.
			var arc1 = Geometry.CurveUtils.NewArc(bottomCenter, radius, startAngle: 0, endAngle: Math.PI,
				xDirection: XYZ.BasisX, yDirection: XYZ.BasisY);

			var arc2 = Geometry.CurveUtils.NewArc(bottomCenter, radius, startAngle: Math.PI, endAngle: 2 * Math.PI,
				xDirection: XYZ.BasisX, yDirection: XYZ.BasisY);

			loop.Append(arc1);
			loop.Append(arc2);

			List<CurveLoop> loops = new List<CurveLoop>();
			loops.Add(loop);
			return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, height);
		}

		/// <summary>
		/// Returns a cylinder whose bottom center coincides with a point, extruded upwards by height.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="point"></param>
		/// <param name="radius"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static Solid GetProximityCylinderPointOnBottom(Document doc, XYZ point, double radius = 0.1, double height = 0.2) {
			CurveLoop loop = new CurveLoop();

			var arc1 = Geometry.CurveUtils.NewArc(point, radius, startAngle: 0, endAngle: Math.PI,
				xDirection: XYZ.BasisX, yDirection: XYZ.BasisY);

			var arc2 = Geometry.CurveUtils.NewArc(point, radius, startAngle: Math.PI, endAngle: 2 * Math.PI,
				xDirection: XYZ.BasisX, yDirection: XYZ.BasisY);

			loop.Append(arc1);
			loop.Append(arc2);

			List<CurveLoop> loops = new List<CurveLoop>();
			loops.Add(loop);
			return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, height);
		}

		/// <summary>
		/// Edits the document, so Revit requires an open transaction around the call. Without
		/// useCut it trims the end of oBeam that touches each other beam and adds a coping. With
		/// useCut it adds cuts instead, with oBeam as the element cut unless inverseCut swaps the
		/// roles.
		/// </summary>
		public static void MakeCoping4SelectedAutomatic(Document doc, FamilyInstance oBeam,
			bool cutWithVoidOnly, double copingDistance, ref List<FamilyInstance> lstBeams,
			bool useCut = false, bool doubleExtensions = false,
			bool checkIntersections = false, bool inverseCut = false) {
			if (!Core.Core.isBeam(oBeam)) {
				return;
			}

			var mainLine = Geometry.LocationUtils.GetLocationCurveLine(oBeam);
			// The try inside the loop means a failure on one beam only skips that beam.
			foreach (var oOtherBeam in lstBeams) {
				try {
					if (!Core.Core.isBeam(oOtherBeam)) {
						continue;
					}

					var curveProjectTo = ((oOtherBeam.Location as LocationCurve).Curve);
					if (curveProjectTo is Line) {
						var lineProjectTo = (curveProjectTo as Line);

						var make = false;
						// With checkIntersections the two lines must intersect (Intersect returns
						// Overlap); without it every valid straight beam is processed.
						if (!checkIntersections) {
								make = true;
						}
						else {
							var res = lineProjectTo.Intersect(mainLine);
							if (res == SetComparisonResult.Overlap) {
								make = true;
							}
						}

						if (make) {
							if (!useCut) {
								var deltaBeam = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(oOtherBeam)/2;
								deltaBeam = BelveTra.ElementUtils.BeamUtils.GetBeamB(oOtherBeam)/2;

								var delta1 = 0.0;
								var angle = ElementUtils.BeamUtils.Angle(oOtherBeam, oBeam);
								// deltaBeam is half the other beam's GetBeamB width and H is
								// oBeam's GetBeamB width. Example: widths 0.4 and 0.3 at 60° give
								// 0.2/0.866 + 0.15/1.732 ≈ 0.318. Within 0.001 rad of a right
								// angle the value is just 0.2, and doubleExtensions doubles it.
								if (Math.Abs(angle - Math.PI / 2) > 0.001) {
									if (angle > Math.PI / 2) {
										angle = Math.PI - angle;
									}

									var H = ElementUtils.BeamUtils.GetBeamBTransformed(oBeam);
									H = ElementUtils.BeamUtils.GetBeamB(oBeam);
									delta1 = deltaBeam / Math.Sin(angle) + H / 2 / Core.Core.Tangent(angle);
								}
								else {
									delta1 = deltaBeam;
								}

								if (doubleExtensions) {
									delta1 = delta1 * 2;
								}

								// Only the end of oBeam lying within 0.001 of the other beam's
								// line is trimmed, with the start checked first. If neither end
								// touches, the beam is skipped and no coping is added. The setters
								// store -delta1, so a positive value shortens that end.
								if (Math.Abs(lineProjectTo.Project(Geometry.CurveUtils.GetEndPoint(mainLine, 0)).Distance) < 0.001) {
									Utilities.SortCopeUtilities.SetStartExtension(oBeam, delta1);
								}
								else if (Math.Abs(lineProjectTo.Project(Geometry.CurveUtils.GetEndPoint(mainLine, 1)).Distance) < 0.001) {
									Utilities.SortCopeUtilities.SetEndExtension(oBeam, delta1);
								}
								else {
									continue;
								}

								// The coping distance is written only if oBeam has
								// STRUCTURAL_COPING_DISTANCE, as a raw double in Revit internal
								// units.
								oBeam.AddCoping(oOtherBeam);
								var parAdditionalOffsetAtEnd = ElementUtils.ParameterUtilsAc.GetParameter(oBeam, BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
								if (parAdditionalOffsetAtEnd != null) {
									parAdditionalOffsetAtEnd.Set(copingDistance);
								}
							}
							else {
								// Here oBeam is cut by oOtherBeam; the else branch swaps them.
								// cutWithVoidOnly adds just the instance void cut; otherwise a
								// solid-solid cut with split faces is also tried. Each cut has its
								// own CanCut check and try, so one failing does not stop the
								// other.
								if (!inverseCut) {
									if (cutWithVoidOnly) {
										if (ElementUtils.BeamUtils.CanCutVoids(oBeam, oOtherBeam)) {
											try {
												InstanceVoidCutUtils.AddInstanceVoidCut(doc, oBeam, oOtherBeam);
											}
											catch { }
										}
									}
									else {
										if (ElementUtils.BeamUtils.CanCutVoids(oBeam, oOtherBeam)) {
											try {
												InstanceVoidCutUtils.AddInstanceVoidCut(doc, oBeam, oOtherBeam);
											}
											catch { }
										}

										if (ElementUtils.BeamUtils.CanCutSolids(oBeam, oOtherBeam)) {
											try {
												SolidSolidCutUtils.AddCutBetweenSolids(doc, oBeam, oOtherBeam, ElementUtils.CutUtils.CutUtils.CUT_SPLIT_FACES);
											}
											catch { }
										}
									}
								}
								else {
									if (cutWithVoidOnly) {
										if (ElementUtils.BeamUtils.CanCutVoids(oOtherBeam, oBeam)) {
											try {
												InstanceVoidCutUtils.AddInstanceVoidCut(doc, oOtherBeam, oBeam);
											}
											catch { }
										}
									}
									else {
										if (ElementUtils.BeamUtils.CanCutVoids(oOtherBeam, oBeam)) {
											try {
												InstanceVoidCutUtils.AddInstanceVoidCut(doc, oOtherBeam, oBeam);
											}
											catch { }
										}

										if (ElementUtils.BeamUtils.CanCutSolids(oOtherBeam, oBeam)) {
											try {
												SolidSolidCutUtils.AddCutBetweenSolids(doc, oOtherBeam, oBeam, ElementUtils.CutUtils.CutUtils.CUT_SPLIT_FACES);
											}
											catch { }
										}
									}
								}
							}
						}
					}
				}
				catch (Exception) {
				}
			}
		}
        }
}
