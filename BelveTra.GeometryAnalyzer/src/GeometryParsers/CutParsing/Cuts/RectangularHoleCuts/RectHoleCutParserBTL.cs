/*
 * Turns a rectangular or round opening on one of four beam positions into a cut object carrying
 * its measurements: insertion point, distance from the start plane, cross distances, depth, width,
 * length and angle. GeneralRectHoleCutParser does the shared rectangular geometry work and returns
 * at most one RectHoleCut. RectHoleCutParserBTL and RectHoleCutParserHundeggerWithAngle call it,
 * then overwrite or add the fields they measure differently. RectHoleCutParserBTL1 works on its
 * own and builds a MachineOperation, also for round openings. Each Calculate swallows exceptions
 * and then returns an empty list, so a failed parse looks the same as no match.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;

using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts
{
	/// <summary>
	/// Re-measures the general parser's hole from the start of its length curve. The first endpoint
	/// of LengthCurve becomes the insertion point, and the start distance, the distance to the
	/// right side plane and the angle are recomputed from it. Results that are not RectHoleCut are
	/// dropped.
	/// </summary>
	public class RectHoleCutParserBTL : ICutParser
	{
		public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
		{
			try
			{
				GeneralRectHoleCutParser parserRectHole = new GeneralRectHoleCutParser();
				var result = parserRectHole.Calculate(beamM, cut);

				if (!CollectionUtils.IsNullOrEmptyIList(result))
				{
					List<ICut> cuts = new List<ICut>();

					foreach (ICut rawHole in result)
					{
						RectHoleCut hole = rawHole as RectHoleCut;
						if (hole != null)
						{
							// LengthCurve was rebuilt in GeneralRectHoleCutParser with its
							// endpoints sorted by the left side normal and then the beam's right
							// normal. Endpoint 0 is therefore a corner fixed by the beam's sides,
							// not whichever end the face edge happened to start at.
							hole.InsertionPoint = CurveUtils.GetEndPoint(hole.LengthCurve, 0);
							hole.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(hole.InsertionPoint, beamM.BP.StartPlaneForDistance);
							hole.DistanceFromReferenceSide = hole.InsertionPoint.DistanceTo(hole.RightSidePlane.PointProjectionOnPlane(hole.InsertionPoint));
							// The angle is measured between the length edge and the beam's
							// location line direction, about the cut position plane's normal, and
							// then passed through RecalculateAngle.
							hole.Angle = hole.LengthCurve.GetVectorOfCurve().AngleOnPlaneTo(beamM.LoctionLineDirection(), hole.CutPositionPlane.Normal).RecalculateAngle();

							cuts.Add(hole);
						}
					}

					return cuts;
				}
			}
			catch { }

			return new List<ICut>();
		}
	}

	/// <summary>
	/// Parses openings directly from the cut faces into one MachineOperation. It handles
	/// rectangular openings and holes, and round openings, which use the arc centre as insertion
	/// point when the loop on the main face is not closed.
	/// </summary>
	public class RectHoleCutParserBTL1 : ICutParser
   {
		public List<ICut> Calculate(IParsedElement BeamData, CutInfo cut)
      {
			try
			{
				// Only these four positions are handled; any other position yields an empty list.
				if (cut.Position == CutPosition.FenceOpSide ||
					cut.Position == CutPosition.FenceSide ||
					cut.Position == CutPosition.TableSide ||
					cut.Position == CutPosition.TopSide)
				{
					var doc = BeamData.E.Document;

					CutType type = CutInfo.DefinePosibleOpeningCutTypeByFaces(cut);
					if (type != CutType.None)
					{
						var cutFaceExpanded = FaceInfo.ExtractEagesOnFace(cut.MainFace, cut.CutFaces);
						var posPlane = BeamData.BP.GetBoundingPlaneByPosition(cut.Position);

						if (CutParsingHelperUtils.CheckIfFacesOfEdgesArePerpendicularToPositionPlane(cutFaceExpanded, cut.CutFaces, posPlane))
						{
							var list_C = cutFaceExpanded.GetEdgesAsCurves();

							List<Curve> list_C_for_Cut = null;

							if (!CollectionUtils.IsNullOrEmptyIList(list_C))
							{
								if (type == CutType.RectangularOpening)
								{
									list_C_for_Cut = list_C.GetContiguosCurves(false);
									// Unlike the other failure paths, a non-contiguous or
									// non-rectangular loop returns null rather than an empty list,
									// so callers must check for both.
									if (CollectionUtils.IsNullOrEmptyIList(list_C_for_Cut) || !list_C_for_Cut.IsRectangular())
									{
										return null;
									}
								}

								CutPosition cutPossitionOposide = CutPosition.None;
								var oppositePlane = CutParsingHelperUtils.GetOpositePlane(BeamData, cut.Position, ref cutPossitionOposide);
								if (oppositePlane != null)
								{
									Plane measPlane1 = null;
									// measPlane2 is the return value and measPlane1 comes back
									// through ref. They are stored as crossMeasPlane1 and
									// crossMeasPlane2 respectively, so the numbering swaps on
									// assignment.
									Plane measPlane2 = CutParsingHelperUtils.GetPlaneForOpeningCenterDistanceFromSide(BeamData, cut.Position, ref measPlane1);
									if (measPlane2 != null)
									{
										XYZ insertionPoint = null;

										// A closed loop gives the mean of all its edge points as
										// the insertion point. Otherwise only a round opening gets
										// one, from the centre of the first arc found. In any
										// other case the point stays null and the method ends with
										// an empty list.
										if (FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces))
										{
											var cutEdgePoints = cutFaceExpanded.GetPoints();
											insertionPoint = cutEdgePoints.ToList().GetMeanPoint();
										}
										else if (type == CutType.RoundOpening)
										{
											var arc = cutFaceExpanded.Find(c => c.AsCurve() is Arc).AsCurve() as Arc;
											if (arc != null)
											{
												insertionPoint = arc.Center;
											}
										}

										if (insertionPoint != null)
										{
											var insertionPointProjected = measPlane2.PointProjectionOnPlane(insertionPoint);
											var insertionPointProjected_OpSide = measPlane1.PointProjectionOnPlane(insertionPoint);

											if (insertionPointProjected != null)
											{
												// lineDir is the unbound beam axis built from the
												// solid-based location curve. Points are dropped
												// perpendicular onto it to get the insertion point
												// used for DistanceFromStart1.
												var mcToBottom = BeamData.LC_by_Solids as Line;
												var lineDir = mcToBottom.MakeLineUnbound();

												var insertionPerpPoint = lineDir.GetPointProjectedWith90Deg(insertionPoint);
												if (insertionPerpPoint != null)
												{
													// The probe runs 1000 units from the insertion point
													// against the position plane's normal. It is used to
													// look for a cut face behind the opening.
													var bottomPointOnL = insertionPoint + posPlane.Normal.Negate() * 1000;
													var perpendicularCutLine = LineUtils.NewLine(insertionPoint, bottomPointOnL, true);

													var oppositePlaneProjection = oppositePlane.PointProjectionOnPlane(insertionPoint);
													// Depth defaults to the distance to the opposite
													// plane. It is replaced by the distance to the first
													// cut face the probe crosses exactly once, and
													// noinresect then records that such a face was hit.
													var cutDepth = insertionPoint.DistanceTo(oppositePlaneProjection);
													bool noinresect = true;
													foreach (var f in cut.CutFaces)
													{
														try
														{
															var intersections = perpendicularCutLine.FindIntersectionMethod(f.F);
															if (!CollectionUtils.IsNullOrEmptyIList(intersections) && intersections.Count == 1)
															{
																oppositePlaneProjection = intersections[0];
																cutDepth = insertionPoint.DistanceTo(intersections[0]);
																noinresect = false;
																break;
															}
														}
														catch { }
													}

													var machiningOp = new MachineOperation(cut);
													machiningOp.CutEdgesOnCutPositionFace = list_C_for_Cut;

													machiningOp.Type = type;

													machiningOp.InsertionPoint = insertionPerpPoint;
													machiningOp.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionPerpPoint, BeamData.BP.StartPlaneForDistance);
													machiningOp.CutPositionPlane = posPlane;

													machiningOp.crossMeasPlane1 = measPlane2;
													machiningOp.crossMeasPlane2 = measPlane1;

													machiningOp.CrossMeas1 = insertionPoint.DistanceTo(insertionPointProjected);
													machiningOp.CrossMeas2 = insertionPoint.DistanceTo(insertionPointProjected_OpSide);
													machiningOp.CutDepth = cutDepth;

													// This overwrites the perpendicular point set above.
													// A round opening therefore keeps the raw centre or
													// mean point as InsertionPoint, while a rectangular
													// one has it replaced again below.
													machiningOp.InsertionPoint = insertionPoint;
													machiningOp.DepthPoint = oppositePlaneProjection;

													if (type == CutType.RectangularOpening)
													{
														// A probe hit on a cut face turns the rectangular
														// opening into a RectangularHole.
														if (!noinresect)
														{
															machiningOp.Type = CutType.RectangularHole;
														}

														// side_W is the shortest edge. For a 40 by 100
														// rectangle the order is 40, 40, 100, 100; the
														// second 40 is the opposite side and is not
														// connected, so side_L stays as it is. Only when the
														// second edge touches side_W, as in a square, does
														// the loop replace it with a later edge not
														// connected to side_W. Either way the two midpoints
														// lie on opposite sides, 100 apart in the example,
														// and that distance becomes CutLenght.
														list_C_for_Cut = list_C_for_Cut.OrderBy(x => x.ApproximateLength).ToList();

														Curve side_W = list_C_for_Cut[0];
														Curve side_L = list_C_for_Cut[1];
														if (CurveUtils.AreConnected(side_W, side_L, 0.0001))
														{
															for (int i = 2; i < list_C_for_Cut.Count; i++)
															{
																if (!CurveUtils.AreConnected(list_C_for_Cut[i], side_W, 0.0001))
																{
																	side_L = list_C_for_Cut[i];
																}
															}
														}

														List<XYZ> mpss = new List<XYZ>() { side_W.GetMiddlePointOfCurve(), side_L.GetMiddlePointOfCurve() };
														if (!CollectionUtils.IsNullOrEmptyIList(mpss))
														{
															// Sorting the two midpoints along the negated normal
															// of measPlane2 fixes which one is point0. The
															// angle, the insertion point and both cross measures
															// are then taken from that midpoint.
															XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(measPlane2.Normal.Negate());
															mpss.Sort(comparer);

															var point0 = mpss.First();
															var point1 = mpss.Last();

															machiningOp.CutWidth = side_W.ApproximateLength;
															machiningOp.CutLenght = point0.DistanceTo(point1);

															var vec = point0.GetVector(point1);

															machiningOp.Angle = vec.AngleOnPlaneTo(BeamData.LoctionLineDirection(), posPlane.Normal).RecalculateAngle();

															insertionPerpPoint = lineDir.GetPointProjectedWith90Deg(point0);

															machiningOp.InsertionPoint = insertionPerpPoint;
															machiningOp.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionPerpPoint, BeamData.BP.StartPlaneForDistance);

															var pp1 = measPlane2.PointProjectionOnPlane(point0);
															machiningOp.CrossMeas1 = pp1.DistanceTo(point0);

															var pp2 = measPlane1.PointProjectionOnPlane(point0);
															machiningOp.CrossMeas2 = pp2.DistanceTo(point0);

															// Round openings are returned in the branch that
															// follows this block.
															return new List<ICut>() { machiningOp };
														}
													}
													else if (type == CutType.RoundOpening)
													{
														return new List<ICut>() { machiningOp };
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}

			return new List<ICut>();
		}
	}


	/// <summary>
	/// Shared rectangular parser. It builds the rectangular loop on the position plane and picks
	/// its length and width edges at a corner found by sorting. It then measures the insertion
	/// point, depth and side distance from a mean of the loop's points. Returns a list with one
	/// RectHoleCut, or an empty list.
	/// </summary>
	public class GeneralRectHoleCutParser : ICutParser
	{
		public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
		{
			try
			{
				if (cut.Position == CutPosition.FenceOpSide ||
					cut.Position == CutPosition.FenceSide ||
					cut.Position == CutPosition.TableSide ||
					cut.Position == CutPosition.TopSide)
				{
					var doc = beamM.E.Document;

					CutType type = CutInfo.DefinePosibleOpeningCutTypeByFaces(cut);
					// Round openings and other types are not handled here.
					if (type == CutType.RectangularHole || type == CutType.RectangularOpening)
					{
						// extract edges of outer face
						var loop_edges = FaceInfo.ExtractEagesOnFace(cut.MainFace, cut.CutFaces).AsCurves();

						if (CollectionUtils.IsNullOrEmptyIList(loop_edges))
						{
							// When no edges can be extracted from the main face, curves lying on
							// the face's plane are used instead.
							loop_edges = FaceInfo.ExtractCurvesOnFacePlane(cut.MainFace, cut.CutFaces);
						}

						var posPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);

						if (CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(cut.CutFaces, posPlane))
						{
							// project outer curves to outer faces
							var loopEdgesOnPositionPlane = GetEdgesAsCurvesOnCutPositionPlane(loop_edges, posPlane);

							if (!CollectionUtils.IsNullOrEmptyIList(loopEdgesOnPositionPlane))
							{
								Plane leftSide = null;
								Plane rightSide = null;

								beamM.BP.FindLeftRightSidePlanesForCutPossition(posPlane, ref leftSide, ref rightSide);

								if (leftSide != null && rightSide != null)
								{
									var allPointsOfEdges = loopEdgesOnPositionPlane.GetAllPointsOfCurves(true);
									// Points are sorted by the beam's right normal and then the
									// left side normal, and the first point is taken as the
									// starting corner. The curves meeting there, within a
									// tolerance of 0.0001, are split into length and width by
									// GetWHCurves.
									allPointsOfEdges = allPointsOfEdges.SortPointsByMultipleDirections(beamM.BP.Right.Normal, leftSide.Normal);

									var curvesWithStartPoint = loopEdgesOnPositionPlane.GetCurvesWithEndPoint(allPointsOfEdges.FirstOrDefault(), 0.0001);

									Curve curveL = null;
									Curve curveW = null;
									CutParsingHelperUtils.GetWHCurves(curvesWithStartPoint, loopEdgesOnPositionPlane, ref curveL, ref curveW);

									if (curveL != null && curveW != null)
									{
										var edgeLCoordinates = curveL.GetEndPoints();
										edgeLCoordinates = edgeLCoordinates.SortPointsByMultipleDirections(leftSide.Normal, beamM.BP.Right.Normal);
										// Rebuilding curveL from its sorted endpoints gives it a
										// direction fixed by the beam's sides. The wrapping
										// parsers rely on this when they take its vector or first
										// endpoint.
										curveL = LineUtils.NewLineBound(edgeLCoordinates[0], edgeLCoordinates[1]);

										var oppositePlane = beamM.BP.FindPlaneByNormal(posPlane.Normal.Negate(), false);

										if (oppositePlane != null)
										{
											var middlePointOfTopCurve = loopEdgesOnPositionPlane.GetPointsOfCurves(false, true, false, false).GetMeanPoint();

											if (middlePointOfTopCurve != null)
											{
												// The side projection is taken before the point is
												// projected onto the position plane below.
												// DistanceFromReferenceSide is then measured from
												// the projected point to it.
												var cutSidePlaneProjection = rightSide.PointProjectionOnPlane(middlePointOfTopCurve);
												if (cutSidePlaneProjection != null)
												{
													middlePointOfTopCurve = posPlane.PointProjectionOnPlane(middlePointOfTopCurve);

													bool resIntersect = false;
													// resIntersect comes back from CalculateDepthPoint;
													// when it is false the type is forced to
													// RectangularHole, whatever the face classification
													// said.
													var depthPoint = CutParsingHelperUtils.CalculateDepthPoint(middlePointOfTopCurve, posPlane, oppositePlane, cut.CutFaces, ref resIntersect);

													var hole = new RectHoleCut(cut);

													hole.OpeningLoopOnPositionPlane = loopEdgesOnPositionPlane;

													hole.Type = type;
													if (!resIntersect)
													{
														hole.Type = CutType.RectangularHole;
													}
													hole.InsertionPoint = middlePointOfTopCurve;

													hole.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(middlePointOfTopCurve, beamM.BP.StartPlaneForDistance);

													hole.CutPositionPlane = posPlane;

													hole.LeftSidePlane = leftSide;
													hole.RightSidePlane = rightSide;

													hole.DistanceFromReferenceSide = middlePointOfTopCurve.DistanceTo(cutSidePlaneProjection);

													hole.CutDepth = middlePointOfTopCurve.DistanceTo(depthPoint);

													hole.DepthPoint = depthPoint;

													hole.InsertionPoint = middlePointOfTopCurve;

													// W L of hole in CutPositionPlane into consideration
													hole.CutWidth = curveW.ApproximateLength;
													hole.CutLenght = curveL.ApproximateLength;

													hole.WidthCurve = curveW;
													hole.LengthCurve = curveL;

													return new List<ICut>() { hole };
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}

			return new List<ICut>();
		}

		/// <summary>
		/// Normalises the loop. A three-edge list gets one attempt to close it with the missing
		/// edge, and the curves are then ordered contiguously. Only a rectangular result is
		/// projected onto the cut position plane; anything else, including empty input, returns
		/// null.
		/// </summary>
		public static List<Curve> GetEdgesAsCurvesOnCutPositionPlane(List<Curve> loopEdges, Plane cutPositionPlane)
		{
			// The copy means that reassigning the list below leaves the caller's list untouched.
			var loopEdges_C = loopEdges.Select(x => x).ToList();

			List<Curve> loopEdges_C_Contigious = null;
			if (!CollectionUtils.IsNullOrEmptyIList(loopEdges_C))
			{
				if (loopEdges_C.Count == 3)
				{
					loopEdges_C = loopEdges_C.TryToCloseLoopByOneMissing();
				}

				loopEdges_C_Contigious = loopEdges_C.GetContiguosCurves(false);

				if (!CollectionUtils.IsNullOrEmptyIList(loopEdges_C_Contigious) && loopEdges_C_Contigious.IsRectangular())
				{
					loopEdges_C_Contigious = ProjectionUtils.CurvesProjectionOnPlane(cutPositionPlane, loopEdges_C_Contigious);
					return loopEdges_C_Contigious;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Uses the general parser's hole unchanged except for Angle. Angle is measured from the length
	/// edge's direction against the left side plane's normal, about the cut position plane's
	/// normal.
	/// </summary>
	public class RectHoleCutParserHundeggerWithAngle : ICutParser
	{
		public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
		{
			try
			{
				GeneralRectHoleCutParser parserRectHole = new GeneralRectHoleCutParser();
				var result = parserRectHole.Calculate(beamM, cut);

				if (!CollectionUtils.IsNullOrEmptyIList(result))
				{
					List<ICut> cuts = new List<ICut>();

					foreach (ICut rawHole in result)
					{
						RectHoleCut hole = rawHole as RectHoleCut;
						if (hole != null)
						{
							var vec = hole.LengthCurve.GetVectorOfCurve();
							hole.Angle = vec.GetAngleOnPlane(hole.LeftSidePlane.Normal, hole.CutPositionPlane.Normal, false, false, false);
							cuts.Add(hole);
						}
					}

					return cuts;
				}
			}
			catch { }

			return new List<ICut>();
		}
	}
}
