/*
 * Builds planar profiles, each a contour loop with optional inner loops, from lists of Revit
 * curves, and reshapes existing profiles. GetProfileByVectors is the common entry point: it
 * derives BoundingPlanes from the curves and position vectors, uses FindLoops and the recursive
 * FindInnerLoops to chain curves into loops, and wraps the first closed loop as the contour. The
 * other methods work on finished profiles: they sort openings into inside or crossing, split a
 * profile by crossing openings or split curves, join two profiles, or extract profiles from solid
 * faces. Each split or join traces new closed loops and passes every loop back through
 * GetProfileByVectors. Most methods catch all exceptions and return null, an empty list or the
 * unchanged profile, and several change the lists and profiles they receive.
 */
using BelveTra.ElementExtentions;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public class ProfileByVectorsAnalyzer
    {
		/// <summary>
		/// Returns null when the bounding planes are empty, no loop is found, the first loop is not
		/// closed, the contour cannot be built from the bounding planes, or any exception is
		/// thrown. The first loop from FindLoops becomes the contour, and every later loop becomes
		/// an inner loop.
		/// </summary>
		public static ProfileByVectors GetProfileByVectors(List<Curve> curves, Plane curvesPlane, PositionVectors pv, bool joinConnectedCollinearCurves = true, Document doc = null, bool checkForOnlyOnSideBoundingPlanes = false, double curvesTolerance = Constants.DefaultShortCurveTolerance)
		{
			try
			{
				var bp = BoundingPlanes.Create(curves, pv);
				if (bp != null && bp.NotEmpty)
				{
					var notDefinedEdges = new List<Curve>();
					// The curve list is copied because FindLoops removes curves from the list it
					// works on.
					var loops = FindLoops(bp, curves.Select(x => x).ToList(), ref notDefinedEdges, joinConnectedCollinearCurves, doc, checkForOnlyOnSideBoundingPlanes, curvesTolerance);
					// Only the outer loop must be closed here; inner loops are kept exactly as
					// FindLoops returned them.
					if (!loops.IsNullOrEmptyIList() && loops[0].CheckIfLoopIsClosed(null, Constants.DefaultShortCurveTolerance))
					{
						var contour = ProfileCurveUtils.GetProfileCurveModelByBoundingPlanes(loops[0], bp, curvesTolerance);
						if (contour != null)
						{
							List<List<Curve>> innerLoops = null;
							// With three loops, GetRange(1, 2) takes loops 1 and 2 as inner loops.
							// With a single loop, InnerLoops stays null rather than empty.
							if (loops.Count > 1) innerLoops = loops.GetRange(1, loops.Count - 1);

							return new ProfileByVectors()
							{
								P = curvesPlane,
								BP = bp,
								PV = pv,
								Profile = contour,
								InnerLoops = innerLoops
							};
						}
					}
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// The steps run in this order: optionally merge collinear connected curves, set aside the
		/// not-defined curves, chain the outer loop from a priority edge, then search for inner
		/// loops in the outer loop and in the leftover curves, and last turn the set-aside curves
		/// into loops. If an exception is thrown, the loops gathered so far are returned.
		/// </summary>
		public static List<List<Curve>> FindLoops(BoundingPlanes bp, List<Curve> curves, ref List<Curve> notDefinedEdges, bool joinCollinearCurves = true, Document doc = null, bool checkForOnlyOnSideBoundingPlanes = false, double curvesTolerance = Constants.DefaultShortCurveTolerance)
		{
			var loops = new List<List<Curve>>();
			try
			{
				if (joinCollinearCurves)
				{
					curves = CurveArrayUtils.ConnectecConnectedParallelCurves(curves);
				}
				// A curve is not defined when it is an unbound arc such as a full circle, when no
				// curve touches its ends, or when exactly one curve does, as at a dangling end. A
				// line in a closed rectangle has two neighbours, so it stays in the list.
				var notDefined = curves.FindAll(x =>
				(
					!((!(x is Arc) || x.IsBound) && !CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, x, curvesTolerance).IsNullOrEmptyIList()) ||
					CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, x, curvesTolerance).Count == 1
				));
				if (notDefined.Count() > 0)
				{
					// These curves leave the working list before the outer loop search.
					curves.RemoveAll(notDefined.Contains);
					// The caller's notDefinedEdges reference is replaced with a new list, and
					// later steps remove entries from that list.
					notDefinedEdges = notDefined.ToList();
				}

				Curve outerEdge;

				// When the bounding planes give no starting edge, the first remaining curve starts
				// the loop.
				outerEdge = bp.FindOuterCurveByPriority(curves);

				if (outerEdge == null) outerEdge = curves.FirstOrDefault();

				// If every curve was set aside as not defined, for example a single full circle,
				// outerEdge is null. The not-defined handling further down is then skipped as
				// well, and an empty list is returned.
				if (outerEdge != null)
				{
					var loop = CurvesAnalyzer.FindContourLoop(outerEdge, curves, curvesTolerance);
					List<List<Curve>> listOfInnerLoops = null;
					if (!loop.IsNullOrEmptyIList())
					{
						//clean list of curves
						loop.ForEach(x => curves.RemoveAll(c => c.IsCurvesEqual(x, curvesTolerance)));

						// Merging runs after the removal above, so the loop's curves still match
						// the unmerged curves in the working list.
						if (joinCollinearCurves)
						{
							loop = CurveArrayUtils.ConnectecConnectedParallelCurves(loop);
						}
						loops.Add(loop);

						//Normal processing
						if (!checkForOnlyOnSideBoundingPlanes)
						{
							// Only loop curves that lie on none of the bounding planes, within
							// 0.001, are searched for inner loops. At least two such curves are
							// needed, and at least one of them must not lie completely on the
							// planes.
							var loopForInnerLoopProcessing = loop.FindAll(x => !bp.LiesOnAnyPlane(x, 0.001));
							if (loopForInnerLoopProcessing.Count >= 2 && loopForInnerLoopProcessing.Any(c => !bp.LiesCompletely(c, 0.001)))
							{
								listOfInnerLoops = new List<List<Curve>>();
								FindInnerLoops(bp, loopForInnerLoopProcessing, ref listOfInnerLoops, joinCollinearCurves, curvesTolerance);

								if (!listOfInnerLoops.IsNullOrEmptyIList() && listOfInnerLoops.Any(x => !x.IsNullOrEmptyIList()))
								{
									loops.AddRange(listOfInnerLoops);
								}
							}
						}

						//Check only one side planes of Bounding Planes
						else
						{
							// Same test as the normal branch, but it checks the side planes only.
							var loopForInnerLoopProcessing = loop.FindAll(x => !bp.LiesOnAnySidePlane(x));
							if (loopForInnerLoopProcessing.Count >= 2 && loopForInnerLoopProcessing.Any(c => !bp.LiesCompletelyOnSidePlane(c)))
							{
								listOfInnerLoops = new List<List<Curve>>();
								FindInnerLoops(bp, loopForInnerLoopProcessing, ref listOfInnerLoops, joinCollinearCurves, curvesTolerance);

								if (!listOfInnerLoops.IsNullOrEmptyIList() && listOfInnerLoops.Any(x => !x.IsNullOrEmptyIList()))
								{
									loops.AddRange(listOfInnerLoops);
								}
							}
						}
						// Curves left over after the outer loop's curves were removed are chained
						// into further loops, which are appended straight to the result.
						if (!curves.IsNullOrEmptyIList())
						{
							FindInnerLoops(bp, curves, ref loops, joinCollinearCurves, curvesTolerance);
						}

						//Find lines between Ellipses and Not Bound Arcs
						if (!notDefinedEdges.IsNullOrEmptyIList())
						{
							// Each unbound arc, which is a closed circle on its own, becomes a
							// one-curve loop and leaves the not-defined list.
							var notBoundArcs = notDefinedEdges.FindAll(x => x is Arc && !x.IsBound);
							if (!notBoundArcs.IsEmptyIList())
							{
								foreach (var nba in notBoundArcs)
								{
									notDefinedEdges.Remove(nba);
									loops.Add(new List<Curve>() { nba });
								}
							}

							// With more than one arc left, the remaining not-defined curves are
							// chained. Otherwise, two or more of them are accepted only as one
							// closed loop made entirely of Hermite splines.
							if (!notDefinedEdges.IsNullOrEmptyIList() && notDefinedEdges.FindAll(x => x is Arc).Count > 1)
							{
								var listOfInnerNDEs = new List<List<Curve>>();
								FindInnerLoops(bp, notDefinedEdges, ref listOfInnerNDEs, joinCollinearCurves, curvesTolerance);

								if (!listOfInnerNDEs.IsNullOrEmptyIList())
								{
									foreach (var il in listOfInnerNDEs)
									{
										// Only chained loops of exactly two arcs are kept. Both
										// angle branches below add the loop, so half-turn arcs and
										// arcs of any other angle are kept alike.
										if (il.Count == 2 && il.All(x => x is Arc))
										{
											if (!((il[0] as Arc).GetArcAngle()).IsDoublesEqual(Math.PI) &&
											!((il[1] as Arc).GetArcAngle()).IsDoublesEqual(Math.PI))
											{
												loops.Add(il);
											}
											else
											{
												loops.Add(il);
											}

										}
									}
								}
							}
							else if (!notDefinedEdges.IsNullOrEmptyIList() && notDefinedEdges.Count > 1)
							{
								if (notDefinedEdges.CheckIfLoopIsClosed(null, curvesTolerance) && notDefinedEdges.All(x => x is HermiteSpline))
								{
									loops.Add(notDefinedEdges);
								}
							}
						}
					}
				}
			}
			catch { }

			return loops;
		}

		/// <summary>
		/// Recursive: each call chains one loop, appends it to loops, removes its curves and
		/// recurses on what is left. The start curve is the first curve with exactly one neighbour
		/// at its ends. If there is none, it is the curve whose end point matches the point
		/// FindPoint picks along the Right and Top normals.
		/// </summary>
		public static void FindInnerLoops(BoundingPlanes bp, List<Curve> curves, ref List<List<Curve>> loops, bool joinCollinearCurves, double curvesTolerance = Constants.DefaultShortCurveTolerance)
		{
			if (joinCollinearCurves)
			{
				curves = CurveArrayUtils.ConnectecConnectedParallelCurves(curves);
			}

			// The point is computed on every call but is used only when no dangling curve exists.
			var point = PointUtils.FindPoint(CurveArrayUtils.GetAllPoints(curves), bp.Right.Normal, bp.Top.Normal);

			Curve edgeCurve = curves.FirstOrDefault(x => !CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, x, curvesTolerance).IsNullOrEmptyIList() && CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, x, curvesTolerance).Count == 1);

			if (edgeCurve == null)
			{
				edgeCurve = CurveUtils.GetCurveByEndPointEqualToPoint(curves, point, curvesTolerance);
			}

			// For example, two half-circle arcs that close on each other are appended as one loop
			// without chaining, and the recursion stops.
			if ((curves.Count == 2 && curves.Any(x => x is Arc))
				&& curves.CheckIfLoopIsClosed(null, curvesTolerance))
			{
				loops.Add(curves);
				return;
			}

			var loop = CurvesAnalyzer.FindContourLoop(edgeCurve, curves, curvesTolerance);

			// Because && binds tighter than ||, a loop containing any arc is accepted even with
			// one curve. Any other loop needs at least two curves.
			if (!loop.IsNullOrEmptyIList() && loop.Count >= 2 || loop.Any(x => x is Arc))
			{
				loops.Add(loop);
				//clean list of curves
				loop.ForEach(x => curves.RemoveAll(c => c.IsCurvesEqual(x, curvesTolerance)));

				if (!curves.IsNullOrEmptyIList())
				{
					FindInnerLoops(bp, curves, ref loops, joinCollinearCurves, curvesTolerance);
				}
			}
		}

		/// <summary>
		/// Replaces the profile's inner loops with the openings whose profile lies inside the
		/// contour. A null InnerLoops is created when an inside opening is found.
		/// </summary>
		public static void AddAnyInsideOpeningLoops(ProfileByVectors profile, List<HostOpening> openings)
		{
			// Clearing first discards the loops found by GetProfileByVectors, so a profile with no
			// inside opening keeps an empty InnerLoops list rather than its old loops.
			profile.InnerLoops?.Clear();
			var finedOpenings = FindInnerOpenings(profile, openings);

			if (!finedOpenings.IsNullOrEmptyIList())
			{
				if (profile.InnerLoops == null) profile.InnerLoops = new List<List<Curve>>();
				profile.InnerLoops.AddRange(finedOpenings.Select(x => x.ProfileCurves).ToList());
			}
		}

		public static List<HostOpening> FindInnerOpenings(ProfileByVectors profile, List<HostOpening> openings)
		{
			List<HostOpening> li;
			try
			{
				// An opening counts as inside when its curves lie inside the contour loop
				// completely or by an end point. Any exception drops every opening and returns an
				// empty list.
				li = openings.FindAll(x => x.ProfileCurves.IsLoopInsideLoopByCurveInsideCompletelyOrEndPoint(profile.ContourLoop));
			}
			catch
			{
				li = new List<HostOpening>();
			}
			return li;
		}

		/// <summary>
		/// Cuts the contour by the openings that cross it and returns one profile per closed
		/// region. It returns null when nothing was cut, when some divided curves cannot be placed
		/// in a closed loop, when any loop fails to become a profile, or when an exception is
		/// thrown.
		/// </summary>
		public static List<ProfileByVectors> AnalyzeProfileWithRespectToIntersectingOpenings(Document doc, ProfileByVectors profile, List<HostOpening> openings, bool joinConnectedCollinearCurves = false)
		{
			try
			{
				var intersectingHostOpenings = FindIntersectingHostOpenings(profile, openings);

				if (!intersectingHostOpenings.IsNullOrEmptyIList())
				{
					var allCurves = new List<Curve>();
					intersectingHostOpenings.ForEach(x => allCurves.AddRange(x.ProfileCurves));
					allCurves.AddRange(profile.ContourLoop.Select(x => x).ToList());

					// The division uses the document's short-curve tolerance, so doc must be
					// non-null. A null doc throws, and the catch turns that into a null result.
					var dividedCurves = CurveArrayUtils.DivideCurvesByIntersections(allCurves, doc.Application.ShortCurveTolerance, doc);
					if (!dividedCurves.IsNullOrEmptyIList())
					{
						//Remove duplicates
						dividedCurves = CurveArrayUtils.Distinct(dividedCurves);
						if (!dividedCurves.IsNullOrEmptyIList())
						{
							// For example, a four-line contour plus a four-line opening gives 8
							// curves. If division still yields 8, the opening cut nothing and the
							// method falls through to null.
							if (!(dividedCurves.Count == allCurves.Count))
							{
								//Remove curves that are in front of some BP
								dividedCurves.RemoveAll(c => profile.BP.AllPlanes.Any(p => p.IsCurveInFrontOfPlaneByAnyEndPoint(c)));

								//Remove curves that are inside other openings
								dividedCurves.RemoveAll(c => intersectingHostOpenings.Any(loop => c.IsCurveInsideLoopCompletelyOrEndPoint(loop.ProfileCurves, doc)));

								//add all curves from the contour loop and if the curve lies completely or partialyy on one of the openings curve and this curve is connected to him then delete it
								var curvesOnCurves = CurvesAnalyzer.FindCurvesOnCurves(profile.ContourLoop, intersectingHostOpenings.Select(x => x.ProfileCurves).ToList());
								dividedCurves = CurveArrayUtils.ConnectecConnectedParallelCurves(dividedCurves, curvesOnCurves);
								if (!curvesOnCurves.IsNullOrEmptyIList())
								{
									foreach (var io in intersectingHostOpenings)
									{
										var listCurves = CurvesAnalyzer.FindCurvesOnCurves(profile.ContourLoop, io.ProfileCurves);
										if (!listCurves.IsNullOrEmptyIList())
										{
											// Contour pieces lying on an opening's curves are
											// removed only when none of that opening's curves is
											// in front of a bounding plane.
											if (io.ProfileCurves.All(c => !profile.BP.AllPlanes.Any(p => p.IsCurveInFrontOfPlaneByAnyEndPoint(c))))
											{
												dividedCurves.RemoveAll(c => listCurves.Any(lc => c.IsCurvesEqualAnyDirection(lc)));
											}
										}
									}

								}
								//Get the new contour loop
								var newLoop = CurvesAnalyzer.FindContourLoop(dividedCurves[0], dividedCurves, 0.001);

								if (newLoop.CheckIfLoopIsClosed(null, Constants.DefaultShortCurveTolerance))
								{
									var curvesLoops = new List<List<Curve>>() { newLoop };
									//Clean up the curves with contour loop curves
									dividedCurves.RemoveAll(c => newLoop.Any(lc => c.IsCurvesEqualAnyDirection(lc)));
									// The remaining curves are chained into further closed loops
									// until one fails to close.
									ProcessRemainingCurvesForContours(ref dividedCurves, ref curvesLoops);
									//If remove all curves from divided curves
									if (dividedCurves.IsNullOrEmptyIList())
									{
										var pbvs = new List<ProfileByVectors>();
										foreach (var cl in curvesLoops)
										{
											var pbv = ProfileByVectorsAnalyzer.GetProfileByVectors(cl, profile.P, profile.PV, joinConnectedCollinearCurves);
											if (pbv != null)
											{
												pbvs.Add(pbv);
											}
											else
											{
												// A single loop that fails to become a profile
												// discards every profile built so far.
												return null;
											}
										}

										return pbvs;
									}
								}

							}
						}
					}
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// An opening is added once when it crosses any contour curve.
		/// </summary>
		public static List<HostOpening> FindIntersectingHostOpenings(ProfileByVectors profile, List<HostOpening> openings)
		{
			var res = new List<HostOpening>();
			try
			{
				foreach (var op in openings)
				{
					for (int i = 0; i < profile.ContourLoop.Count; i++)
					{
						// The break moves on to the next opening once one contour curve
						// intersects. An exception returns the openings collected up to that
						// point.
						var lst = IntersectionUtils.GetIntersectionPointsAndCurvesWithCurve(op.ProfileCurves, profile.ContourLoop[i]);
						if (!lst.IsNullOrEmptyIList())
						{
							res.Add(op);
							break;
						}
					}
				}
			}
			catch { }
			return res;
		}

		/// <summary>
		/// Recursion stops at the first chain that does not close, and the unchained curves stay in
		/// dividedLines for the caller to inspect.
		/// </summary>
		public static void ProcessRemainingCurvesForContours(ref List<Curve> dividedLines, ref List<List<Curve>> loops)
		{
			try
			{
				if (!dividedLines.IsNullOrEmptyIList())
				{
					var newLoop = CurvesAnalyzer.FindContourLoop(dividedLines[0], dividedLines, 0.001);
					if (newLoop.CheckIfLoopIsClosed(null, Constants.DefaultShortCurveTolerance))
					{
						loops.Add(newLoop);
						//Clean up the curves with contour loop curves
						dividedLines.RemoveAll(c => newLoop.Any(lc => c.IsCurvesEqualAnyDirection(lc)));
						if (!dividedLines.IsNullOrEmptyIList())
						{
							ProcessRemainingCurvesForContours(ref dividedLines, ref loops);
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// The sides are reordered one after another, and later calls see lists that were already
		/// reordered. Left uses the original bottom and right lists, right and bottom use the new
		/// left, and top uses the new left and new bottom.
		/// </summary>
		public static void MakeCurvesGoToRightAndTop(ProfileByVectors pbv)
		{
			if (!pbv.Profile.LeftSideCurves.IsNullOrEmptyIList())
			{
				pbv.Profile.LeftSideCurves = ProfileCurveUtils.OrderedAndReversedCurves(pbv.Profile.LeftSideCurves, pbv.Profile.BottomCurves, pbv.Profile.RightSideCurves);
			}
			if (!pbv.Profile.RightSideCurves.IsNullOrEmptyIList())
			{
				pbv.Profile.RightSideCurves = ProfileCurveUtils.OrderedAndReversedCurves(pbv.Profile.RightSideCurves, pbv.Profile.BottomCurves, pbv.Profile.LeftSideCurves);
			}
			if (!pbv.Profile.BottomCurves.IsNullOrEmptyIList())
			{
				pbv.Profile.BottomCurves = ProfileCurveUtils.OrderedAndReversedCurves(pbv.Profile.BottomCurves, pbv.Profile.LeftSideCurves, pbv.Profile.TopCurves);
			}
			if (!pbv.Profile.TopCurves.IsNullOrEmptyIList())
			{
				pbv.Profile.TopCurves = ProfileCurveUtils.OrderedAndReversedCurves(pbv.Profile.TopCurves, pbv.Profile.LeftSideCurves, pbv.Profile.BottomCurves);
			}
		}

		/// <summary>
		/// Return true if was straighten left to right and top to bottom
		/// </summary>
		public static bool MakeCurvesContiguous(ProfileByVectors pbv, bool includeInnerClosedLoop = true)
		{
			//Make left-right and top-bottom order
			MakeCurvesGoToRightAndTop(pbv);
			var contiguousCurves = pbv.ContourLoopStartingFromLeftSide.GetContiguosCurves(true);

			if (!contiguousCurves.IsNullOrEmptyIList())
			{
				pbv.LeftSide = ReplaceCurvesByContiguousCurves(pbv.LeftSide, contiguousCurves);
				pbv.RightSide = ReplaceCurvesByContiguousCurves(pbv.RightSide, contiguousCurves);
				pbv.BottomSide = ReplaceCurvesByContiguousCurves(pbv.BottomSide, contiguousCurves);
				pbv.TopSide = ReplaceCurvesByContiguousCurves(pbv.TopSide, contiguousCurves);
				return true;
			}
			else
			{
				if (!pbv.InnerLoops.IsNullOrEmptyIList())
				{
					for (int i = 0; i < pbv.InnerLoops.Count; i++)
					{
						if(pbv.InnerLoops[i].CheckIfLoopIsClosed(null, Constants.DefaultShortCurveTolerance))
						{
							var innerContiguousCurves = pbv.InnerLoops[i].GetContiguosCurves(true);
							if (!innerContiguousCurves.IsNullOrEmptyIList())
							{
								pbv.InnerLoops[i] = ReplaceCurvesByContiguousCurves(pbv.InnerLoops[i], innerContiguousCurves);
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The result follows the contiguous order but keeps the side's own curve objects, and it
		/// drops side curves with no equal contiguous curve. For example, side [a, b] with
		/// contiguous [b', x, a'] gives [b, a]. An empty or null side gives an empty list.
		/// </summary>
		private static List<Curve> ReplaceCurvesByContiguousCurves(List<Curve> sideCurves, List<Curve> contiguousCurves)
		{
			List<Curve> result = new List<Curve>();
			if (!sideCurves.IsNullOrEmptyIList())
			{
				foreach (Curve contCurve in contiguousCurves)
				{
					Curve curveForReplace = sideCurves.Find(x => CurveExtensions.AreEqual(x, contCurve));
					if (curveForReplace != null)
					{
						result.Add(curveForReplace);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Openings inside the contour become inner loops. The remaining openings are tested for
		/// crossing the contour, and if the split succeeds, its profiles are returned. Otherwise
		/// the original profile is returned alone, still carrying the inner loops set here.
		/// </summary>
		public static List<ProfileByVectors> EvaluateOpeningsToIncludeOrRemakeProfileToGoInsideByOpening(ProfileByVectors profile, Document doc, List<HostOpening> openings)
		{
			if (!openings.IsNullOrEmptyIList())
			{
				// A copy is made so the RemoveAll below leaves the caller's list unchanged.
				var copyOpenings = openings.Select(x => x).ToList();
				AddAnyInsideOpeningLoops(profile, copyOpenings);
				if (!profile.InnerClosedLoops.IsNullOrEmptyIList())
				{
					copyOpenings.RemoveAll(ho => profile.InnerClosedLoops.Any(il => ho.ProfileCurves.AreEqual(il)));
				}
				if (!copyOpenings.IsNullOrEmptyIList())
				{
					var pbvs = ProfileByVectorsAnalyzer.AnalyzeProfileWithRespectToIntersectingOpenings(doc, profile, copyOpenings);
					if (!pbvs.IsNullOrEmptyIList())
					{
						var curOpenings = openings.Select(x => x).ToList();
						foreach (var pbv in pbvs)
						{
							// The parent GUID is set only when the profile really split into more
							// than one piece.
							if (pbvs.Count > 1)
							{
								pbv.ParentGuid = profile.GUID;
							}
							if (!profile.InnerClosedLoops.IsNullOrEmptyIList())
							{
								AddAnyInsideOpeningLoops(pbv, curOpenings);
							}
						}
						return pbvs;
					}
				}
			}
			return new List<ProfileByVectors> { profile };
		}

		/// <summary>
		/// Only split curves that intersect the contour are used. Any failure or empty step returns
		/// the unsplit profile in a one-item list.
		/// </summary>
		public static List<ProfileByVectors> SplitProfileByCurves(ProfileByVectors profile, List<Curve> splitCurves, Document doc)
		{
			try
			{
				if (!splitCurves.IsNullOrEmptyIList())
				{
					var divLines = splitCurves.FindAll(spc => IntersectionUtils.GetAllIntersectionPointsAndCurvesWithCurve(profile.ContourLoop, spc).Count > 0);
					if (!divLines.IsNullOrEmptyIList())
					{
						var allCurvesForDivision = new List<Curve>();
						allCurvesForDivision.AddRange(divLines.Select(x => x).ToList());
						allCurvesForDivision.AddRange(profile.ContourLoop.Select(x => x).ToList());

						var dividedProfileLines = CurveArrayUtils.DivideCurvesByIntersections(allCurvesForDivision, doc.Application.ShortCurveTolerance, doc);
						if (!dividedProfileLines.IsNullOrEmptyIList())
						{
							//Remove duplicates
							dividedProfileLines = CurveArrayUtils.Distinct(dividedProfileLines);
							if (!dividedProfileLines.IsNullOrEmptyIList())
							{
								// Pieces lying on the contour are taken out here but kept in
								// dividedLinesToRemove, so they can be added back when the loops
								// are traced.
								var dividedLinesToRemove = dividedProfileLines.FindAll(l => profile.ContourLoop.Any(pc => l.IsOnCurve(pc, 0.001)));
								dividedProfileLines.RemoveAll(c => dividedLinesToRemove.Any(x => c.IsCurvesEqualAnyDirection(x)));
								if (!dividedProfileLines.IsNullOrEmptyIList())
								{
									//Remove curves that are in front of some BP
									var removedCount = dividedProfileLines.RemoveAll(c => profile.BP.AllPlanes.Any(p => p.IsCurveInFrontOfPlaneByAnyEndPoint(c)));

									//Remove from divided curves that is inside the profile loop by one end point (Works for vertical profiles like walls and shaftwall)

									var curvesByOnePoint = dividedProfileLines.FindAll(c => CurveArrayUtils.IsInsideLoopByOneEndPointOnLoop(c, profile.ContourLoop) && c is Line);

									if (!curvesByOnePoint.IsNullOrEmptyIList())
									{
										//Remove curvesByOnePoint from dividedProfileLines
										dividedProfileLines.RemoveAll(c => curvesByOnePoint.Any(x => c.IsCurvesEqualAnyDirection(x)));

										//Extend CurvesByOnePoint to the most nearest intersecting line
										foreach (var cbop in curvesByOnePoint)
										{
											XYZ outIntersectionPoint = null;
											XYZ pStart = CurveArrayUtils.GetNearestIntersectingPointForPointInsideLoopByCurveBeingInsideWithOneEndPointOnLoop(cbop, profile.ContourLoop, ref outIntersectionPoint);

											//New logic whith check if the extend point lies on the one of lines on the profile horizontal plane!

											if (outIntersectionPoint != null && pStart != null)
											{
												var projectedOut = ProjectionUtils.GetPointProjected(profile.LeftToRightLine, outIntersectionPoint);
												var projectedStart = ProjectionUtils.GetPointProjected(profile.LeftToRightLine, pStart);

												// The extension is accepted only when the two
												// projected points are at most half the
												// left-to-right length apart. For example, with a
												// 10-unit LeftToRightLine, a projected gap of 6 is
												// rejected.
												if (projectedOut != null && projectedStart != null && projectedOut.DistanceTo(projectedStart).IsLessOrEqual(profile.LeftToRightLine.ApproximateLength / 2))
												{
													var l = LineUtils.LengthenLineToPoint(cbop as Line, pStart);
													if (l != null)
													{
														dividedProfileLines.Add(l);
													}
												}
											}
										}

									}

									// Every split piece must now lie inside the contour by its end
									// points.
									removedCount = dividedProfileLines.RemoveAll(c => !CurveArrayUtils.IsCurveIsInsideLoopByEndPoints(c, profile.ContourLoop));

									if (!dividedProfileLines.IsNullOrEmptyIList())
									{
										//Clean up from doubled curves that was added on the Leftside or RightSide by trying to connect divided one and other lines
										var allCurvesForAnlyze = dividedProfileLines.Select(x => x).ToList();
										// Adding the contour pieces back lets the traced loops run
										// along the boundary as well as the split lines. The
										// curves are then merged, divided again and deduplicated.
										allCurvesForAnlyze.AddRange(dividedLinesToRemove);
										allCurvesForAnlyze = CurveArrayUtils.ConnectecConnectedParallelCurves(allCurvesForAnlyze);
										allCurvesForAnlyze = CurveArrayUtils.DivideCurvesByIntersections(allCurvesForAnlyze, doc.Application.ShortCurveTolerance, doc);
										allCurvesForAnlyze = CurveArrayUtils.Distinct(allCurvesForAnlyze);
										var newContours = new List<ProfileByVectors>();
										FindAllPosibleProfilesByGoingToMaxAngleInJunctions(ref allCurvesForAnlyze, dividedProfileLines, profile.P, profile.PV, ref newContours, doc);
										if(newContours.IsNullOrEmptyIList())
										{
											return new List<ProfileByVectors> { profile };
										}
										else
										{
											return newContours;
										}
									}
								}
							}
						}
					}
				}
			}
			catch { }

			return new List<ProfileByVectors> { profile };
		}

		/// <summary>
		/// Ends when the list is empty, when every curve left is an internal split line, or when a
		/// traced loop does not close. Curves are ordered by direction along pV.Top, and tracing
		/// runs from end 1 of the first curve back to its end 0. startCurve is not passed on, so it
		/// only affects the first call.
		/// </summary>
		public static void FindAllPosibleProfilesByGoingToMaxAngleInJunctions(ref List<Curve> allCurvesForAnlyze, List<Curve> internalSplitLines, Plane p, PositionVectors pV, ref List<ProfileByVectors> newContours, Document doc, Curve startCurve = null)
		{
			if (!allCurvesForAnlyze.IsNullOrEmptyIList() && !allCurvesForAnlyze.All(x => internalSplitLines.Any(sp => x.IsCurvesEqualAnyDirection(sp))))
			{
				allCurvesForAnlyze = CurveArrayUtils.OrderCurvesByDirection(allCurvesForAnlyze, pV.Top, false);
				
				Curve curve = allCurvesForAnlyze[0];
				if (startCurve != null)
				{
					curve = startCurve;
				}
				var newLoop = new List<Curve>() { curve };
				CollectLinesInLoopByGoingToMaxAngle(p, allCurvesForAnlyze, curve, CurveUtils.GetEndPoint(curve, 1), newLoop, CurveUtils.GetEndPoint(curve, 0), doc);

				if (newLoop.CheckIfLoopIsClosed(null, Constants.DefaultShortCurveTolerance))
				{
					var nProfileBVs = ProfileByVectorsAnalyzer.GetProfileByVectors(newLoop.ToList(), p, pV, false);
					if (nProfileBVs != null)
					{
						newContours.Add(nProfileBVs);
					}

					// Split lines stay in the list because each one borders two regions. For
					// example, a rectangle cut by one vertical line uses that line in both the
					// left loop and the right loop.
					allCurvesForAnlyze.RemoveAll(c => newLoop.Any(lc => c.IsCurvesEqualAnyDirection(lc)) && !internalSplitLines.Any(lc => c.IsCurvesEqualAnyDirection(lc)));
					if (!allCurvesForAnlyze.IsNullOrEmptyIList())
					{
						//Clean up from unused curves in the list that are everywhere
						var curvesBeforeCleanUp = allCurvesForAnlyze.Select(c => c).ToList();
						// Curves with no neighbour or only one are pruned in a single pass. Their
						// neighbours are counted against the snapshot taken before any removal.
						allCurvesForAnlyze.RemoveAll(x => CurveUtils.GetConnectedCurvesOnEndsOfCurve(curvesBeforeCleanUp, x, Constants.DefaultShortCurveTolerance).IsNullOrEmptyIList() || CurveUtils.GetConnectedCurvesOnEndsOfCurve(curvesBeforeCleanUp, x, Constants.DefaultShortCurveTolerance).Count == 1);
						FindAllPosibleProfilesByGoingToMaxAngleInJunctions(ref allCurvesForAnlyze, internalSplitLines, p, pV, ref newContours, doc);
					}

				}
			}
		}

		/// <summary>
		/// Walks from analyzePoint to a neighbouring curve, appends it to profileCurves and
		/// recurses from that curve's far end. It stops at finishOnPoint or when no unused curve
		/// touches the point.
		/// </summary>
		private static void CollectLinesInLoopByGoingToMaxAngle(Plane plane, List<Curve> allCurves, Curve currentCurve, XYZ analyzePoint, List<Curve> profileCurves, XYZ finishOnPoint, Document doc)
		{
			var curvesWithPoint = CurveUtils.GetCurvesWithEndPoint(allCurves, analyzePoint, Constants.DefaultShortCurveTolerance);
			if (!curvesWithPoint.IsNullOrEmptyIList())
			{
				curvesWithPoint.RemoveAll(x => x.IsCurvesEqual(currentCurve, Constants.DefaultShortCurveTolerance));
			}
			if (!curvesWithPoint.IsNullOrEmptyIList())
			{
				curvesWithPoint.RemoveAll(x => profileCurves.Any(c => c.IsCurvesEqual(x, Constants.DefaultShortCurveTolerance)));
			}
			if (!curvesWithPoint.IsNullOrEmptyIList())
			{
				var vectorForComparision = currentCurve.GetVectorFromPoint(analyzePoint);
				Curve curveForAngleComprasion = null;
				if (curvesWithPoint.Count > 1)
				{
					//Go out if new vetors go to the same vector direction
					curvesWithPoint.RemoveAll(x =>
							PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetVectorFromPoint(analyzePoint), vectorForComparision.Negate(), Constants.DefaultShortCurveTolerance)
							);
					if (curvesWithPoint.Count > 1)
					{
						var currentAngle = Double.MinValue;

						foreach (var item in curvesWithPoint)
						{
							// The candidate with the largest angle about the plane normal wins.
							// Because the test is greater-or-equal, a tie goes to the later
							// candidate.
							var itemAngle = vectorForComparision.AngleOnPlaneTo(item.GetVectorFromPoint(analyzePoint), plane.Normal);
							if (itemAngle.IsMoreOrEqual(currentAngle))
							{
								currentAngle = itemAngle;
								curveForAngleComprasion = item;
							}
						}
					}
					else
					{
						curveForAngleComprasion = curvesWithPoint[0];
					}
				}
				else
				{
					curveForAngleComprasion = curvesWithPoint[0];
				}
				if (curveForAngleComprasion != null)
				{
					profileCurves.Add(curveForAngleComprasion);
					// The next point is the candidate's end that does not match analyzePoint.
					var point = PointUtils.IsTwoPointsEqualByDoubleComparison(curveForAngleComprasion.GetEndPoint(0), analyzePoint, Constants.DefaultShortCurveTolerance) ? curveForAngleComprasion.GetEndPoint(1) : curveForAngleComprasion.GetEndPoint(0);
					if (!PointUtils.IsTwoPointsEqualByDoubleComparison(finishOnPoint, point, Constants.DefaultShortCurveTolerance))
					{
						CollectLinesInLoopByGoingToMaxAngle(plane, allCurves, curveForAngleComprasion, point, profileCurves, finishOnPoint, doc);
					}
				}
			}
		}

		/// <summary>
		/// Join two divided profiles by lines that are common for this profiles
		/// </summary>
		public static ProfileByVectors JoinProfilesByCommonLines(ProfileByVectors profile1, ProfileByVectors profile2, double curvesTolerance = Constants.DefaultShortCurveTolerance)
		{
			// All curves of both profiles are split at intersections and passed through
			// RemoveCurvesWithDuplicates. What remains is rebuilt as one profile in profile1's
			// plane and vectors, without collinear joining. An exception returns null.
			ProfileByVectors res = null;

			try
			{
				List<Curve> geomCurves = new List<Curve>();
				geomCurves.AddRange(profile1.AllProfileCurves);
				geomCurves.AddRange(profile2.AllProfileCurves);
				var divCurves = CurveArrayUtils.DivideCurvesByIntersections(geomCurves, curvesTolerance);
				var noDup = divCurves.RemoveCurvesWithDuplicates(curvesTolerance);
				res = ProfileByVectorsAnalyzer.GetProfileByVectors(noDup, profile1.P, profile1.PV, false, null, false, curvesTolerance);
				res?.ConnectCurvesIfPossible();
			}
			catch { }

			return res;
		}


		public static ProfileByVectors JoinProfilesWithGapToPlaneBetween(ProfileByVectors profile1, ProfileByVectors profile2, Plane plane, double shortCurveTolerance, DocumentContainer docH)
		{
			ProfileByVectors res = null;
			try
			{
				// Both profiles are stretched to the plane. If either returns no curves, the
				// result stays null.
				var lenPr1Curves = LenghtenProfileCurvesToNewSidePlane(profile1, plane, shortCurveTolerance, docH);
				var lenPr2Curves = LenghtenProfileCurvesToNewSidePlane(profile2, plane, shortCurveTolerance, docH);

				if (!lenPr1Curves.IsNullOrEmptyIList() && !lenPr2Curves.IsNullOrEmptyIList())
				{
					List<Curve> allCurvesForResultProfile = new List<Curve>();
					allCurvesForResultProfile.AddRange(lenPr1Curves);
					allCurvesForResultProfile.AddRange(lenPr2Curves);

					var divAllCurves = CurveArrayUtils.DivideCurvesByIntersections(allCurvesForResultProfile, shortCurveTolerance);
					var noDup = divAllCurves.RemoveCurvesWithDuplicates(shortCurveTolerance);
					noDup = noDup.RemoveCurvesIfAnyCurveTwoCurvesLieOneOnAnother(shortCurveTolerance);
					noDup = noDup.RemoveAllNotConnectedCurves(shortCurveTolerance);

					res = ProfileByVectorsAnalyzer.GetProfileByVectors(noDup, profile1.P, profile1.PV, false, null, false, shortCurveTolerance);
					res?.ConnectCurvesIfPossible();
				}
			}
			catch (Exception)
			{ }

			return res;
		}
		/// <summary>
		/// Finds the profile's bounding plane nearest to and parallel with the target plane. If
		/// that plane already lies on the target, all profile curves are returned unchanged.
		/// Otherwise the curves touching it are extended to the target, and the side curves on it
		/// are projected there. Returns null when no parallel bounding plane or no adjacent sides
		/// are found, or on an exception.
		/// </summary>
		private static List<Curve> LenghtenProfileCurvesToNewSidePlane(ProfileByVectors profile1, Plane plane, double shortCurveTolerance, DocumentContainer docH)
		{
			List<Curve> result = null;
			try
			{
				var nearestBoundingPosition = BoundingPlanePosition.None;
				Plane np1 = profile1.BP.FindNearestParallelPlaneToPlane(plane, ref nearestBoundingPosition);

				if (nearestBoundingPosition != BoundingPlanePosition.None)
				{
					List<Curve> sideCurves = profile1.GetSideCurvesByBoundingPosition(nearestBoundingPosition);
					var sideCurvesOnPlane = sideCurves.FindAll(c => np1.IsOnPlane(c, shortCurveTolerance));

					if (!np1.DistanceTo(plane).IsDoubleEqual(0))
					{
						var newResCurves = profile1.AllProfileCurves;
						newResCurves.RemoveAll(c => sideCurvesOnPlane.Any(c1 => c.AreEqual(c1)));

						var sidePlanePositionMin = BoundingPlanePosition.None;
						var sidePlanePositionMax = BoundingPlanePosition.None;
						profile1.GetBoundingSidesForBoundingPosition(nearestBoundingPosition, ref sidePlanePositionMin, ref sidePlanePositionMax);
						var sidePlaneMin = profile1.BP.FindPlaneByBoundingPosition(sidePlanePositionMin);
						var sidePlaneMax = profile1.BP.FindPlaneByBoundingPosition(sidePlanePositionMax);

						if (sidePlanePositionMin != BoundingPlanePosition.None && sidePlanePositionMax != BoundingPlanePosition.None)
						{
							//Collect curves for lenghtening
							sideCurves.RemoveAll(c => sideCurvesOnPlane.Any(c1 => c.AreEqual(c1)));
							var curvesOnSideCurves1 = profile1.GetSideCurvesByBoundingPosition(sidePlanePositionMin);
							// Curves from the two adjacent sides qualify for lengthening when
							// either of their end points lies on the nearest bounding plane.
							curvesOnSideCurves1 = curvesOnSideCurves1.FindAll(c => np1.IsOnPlane(c.GetEndPoint(0), Constants.DefaultShortCurveTolerance) || np1.IsOnPlane(c.GetEndPoint(1), Constants.DefaultShortCurveTolerance));

							var curvesOnSideCurves2 = profile1.GetSideCurvesByBoundingPosition(sidePlanePositionMax);
							curvesOnSideCurves2 = curvesOnSideCurves2.FindAll(c => np1.IsOnPlane(c.GetEndPoint(0), Constants.DefaultShortCurveTolerance) || np1.IsOnPlane(c.GetEndPoint(1), Constants.DefaultShortCurveTolerance));

							var curvesForLenghtening = new List<Curve>();
							curvesForLenghtening.AddRange(sideCurves.FindAll(c => np1.IsOnPlane(c.GetEndPoint(0), Constants.DefaultShortCurveTolerance) || np1.IsOnPlane(c.GetEndPoint(1), Constants.DefaultShortCurveTolerance)));
							curvesForLenghtening.AddRange(curvesOnSideCurves1);
							curvesForLenghtening.AddRange(curvesOnSideCurves2);

							newResCurves.RemoveAll(c => curvesForLenghtening.Any(c1 => c.AreEqual(c1)));

							var extendedCurvesOnPlane = new List<Tuple<Curve, Curve>>();
							//Extend
							foreach (var c in curvesForLenghtening)
							{
								var ext = CurveUtils.ExtendCurveToPlane(c, plane);
								if (ext != null)
								{
									newResCurves.Add(ext);

									//Make a new plane that will be intersect with the extended line in the point of extension

									var curveOnPlane = sideCurvesOnPlane.Find(x => x.GetConnectionPoint(c) != null);
									if (curveOnPlane != null)
									{
										var connectionPoint = curveOnPlane.GetConnectionPoint(c);
										if (connectionPoint != null)
										{
											var nPoint = ext.EndPoints().Find(x => plane.IsOnPlane(x, Constants.DefaultShortCurveTolerance));
											if (nPoint != null)
											{
												// A helper plane is built through the extended
												// curve's end on the target plane, using the minimum
												// side plane's normal. The projected side curve is
												// extended to meet that plane.
												var pForNewPlane = nPoint.NewPlane(sidePlaneMin.Normal);
												var projectedTempToPlane = plane.Project(curveOnPlane);
												// When a side curve connects to two extended curves,
												// the second extension starts from the first result,
												// so the projected curve reaches both extensions.
												if (extendedCurvesOnPlane.Any(ex => ex.Item1.AreEqual(curveOnPlane)))
												{
													projectedTempToPlane = extendedCurvesOnPlane.Find(ex => ex.Item1.AreEqual(curveOnPlane)).Item2;
													extendedCurvesOnPlane.RemoveAll(ex => ex.Item1.AreEqual(curveOnPlane));
												}
												var res = CurveUtils.ExtendCurveToPlane(projectedTempToPlane, pForNewPlane);

												if (res != null)
												{
													extendedCurvesOnPlane.Add(new Tuple<Curve, Curve>(curveOnPlane, res));
												}
											}
										}
									}
								}
							}
							extendedCurvesOnPlane.ForEach(ex => newResCurves.Add(ex.Item2));
							//Remove curves on plane

							sideCurvesOnPlane.RemoveAll(x => extendedCurvesOnPlane.Any(e => e.Item1.AreEqual(x, false)));

							foreach (var cOP in sideCurvesOnPlane)
							{
								//Everything should go to the plane
								var proj = plane.Project(cOP);

								if (proj != null)
								{
									newResCurves.Add(proj);
								}
							}

							result = newResCurves;
						}
					}
					else
					{
						result = profile1.AllProfileCurves;
					}
				}
			}
			catch (Exception)
			{ }
			return result;
		}

		/// <summary>
		/// Every face whose normal equals pv.N is turned into profiles, and the profiles of all
		/// faces are collected. In the join loop, each successful join becomes the base for the
		/// next one, and a failed join is skipped.
		/// </summary>
		public static List<ProfileByVectors> GetPossibleProfilesFromSolid(Solid solid, Plane p, PositionVectors pv, bool tryToJoin, double shortCurveTolerance)
		{
			var possibleProfiles = new List<ProfileByVectors>();
			try
			{
				var faces = solid.GetFaces().FindAll(x => x.GetNormal().AreEqual(pv.N));
				if (!faces.IsNullOrEmptyIList())
				{
					foreach (var face in faces)
					{
						var profileBVsForFace = ExtractPossibleProfiles(face.GetEdgesAsCurves().ToList(), p, pv);
						if (!profileBVsForFace.IsNullOrEmptyIList())
						{
							possibleProfiles.AddRange(profileBVsForFace);
						}
					}
					if (tryToJoin && !possibleProfiles.IsNullOrEmptyIList() && possibleProfiles.Count > 1)
					{
						var mainProfile = possibleProfiles[0];
						for (int i = 1; i < possibleProfiles.Count; i++)
						{
							var joinedProfile = ProfileByVectorsAnalyzer.JoinProfilesByCommonLines(mainProfile, possibleProfiles[i], shortCurveTolerance);
							if (joinedProfile != null)
							{
								mainProfile = joinedProfile;
							}
						}
					}
				}
			}
			catch (Exception)
			{ }
			return possibleProfiles;
		}

		/// <summary>
		/// The outer profile is added last, after any inner loop that became a profile of its own.
		/// </summary>
		public static List<ProfileByVectors> ExtractPossibleProfiles(List<Curve> curves, Plane p, PositionVectors pv)
		{
			var possibleProfiles = new List<ProfileByVectors>();
			try
			{
				var profileBVsForFace = GetProfileByVectors(curves, p, pv);
				if (profileBVsForFace != null)
				{
					if (!profileBVsForFace.InnerLoops.IsNullOrEmptyIList())
					{
						var contPf = profileBVsForFace.GetFaceForContour(false);
						if (contPf != null)
						{
							for (int i = 0; i < profileBVsForFace.InnerLoops.Count; i++)
							{
								// An inner loop with no curve on the contour's face is built as a
								// separate profile and moved out of InnerLoops.
								if (!profileBVsForFace.InnerLoops[i].Any(c => contPf.IsOnFace(c)))
								{
									var innerCurves = GetProfileByVectors(profileBVsForFace.InnerLoops[i], p, pv);
									if (innerCurves != null)
									{
										possibleProfiles.Add(innerCurves);
										profileBVsForFace.InnerLoops.RemoveAt(i);
										// Stepping back after RemoveAt keeps the next inner loop
										// from being skipped.
										i--;
									}
								}
							}
						}
					}
					possibleProfiles.Add(profileBVsForFace);
				}
			}
			catch (Exception)
			{ }
			return possibleProfiles;
		}
	}
}
