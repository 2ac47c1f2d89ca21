/*
 * Decides whether a neighbouring part's profile can be merged with this one across its top,
 * bottom, right or left edge. Each direction has a first-round method and a second-round method.
 * The first round needs a single shared edge that matches within 0.0001. The second round runs
 * only when IncludingPartsWithDifferentEdges is set, and accepts edges that merely overlap. Every
 * first-round method resets the one shared _continueOnSecondRound flag, so a second-round call
 * only reflects the first-round call made just before it on this instance. Every candidate edge
 * goes through IsMergible, and any exception inside a check yields false.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound
{
	/// <summary>
	/// Holds one part's profile curves, its size and an id, plus the frame directions used to
	/// measure it; Length, Width and Id are only stored here.
	/// </summary>
	public class ProfileInfo : BindableBase
	{
		/// <summary>
		/// Supplies LeftToRight and BottomToTop for measuring profile extents and filtering
		/// vertical curves, and Normal for building the split-curve plane in IsMergible.
		/// </summary>
		private FrameVectors _frameVectors;
		/// <summary>
		/// Split curves that must not be merged across; IsMergible reads it through the property,
		/// so it must be assigned before any merge check, otherwise the resulting exception is
		/// caught by the callers and reported as false.
		/// </summary>
		private List<Curve> _nonMergibleSplitCurves;
		/// <summary>
		/// Set to true by each first-round method and cleared only when an exactly matching edge
		/// lies on a non-mergible split curve; the second-round methods then refuse immediately.
		/// </summary>
		private bool _continueOnSecondRound;

		public ProfileInfo(ProfileCurveModel profile, double length, double width, int id, FrameVectors frameVectors)
		{
			Profile = profile;
			Length = length;
			Width = width;
			Id = id;
			_frameVectors = frameVectors;
		}

		public int Id { get; set; }
		public ProfileCurveModel Profile { get; set; }
		public double Length { get; set; }
		public double Width { get; set; }
		public List<Curve> NonMergibleSplitCurves { get => _nonMergibleSplitCurves; set => SetProperty(ref _nonMergibleSplitCurves, value); }
		public bool IncludingPartsWithDifferentEdges { get; set; }

		/// <summary>
		/// First-round top check. With one top curve here and one bottom curve on next, both must
		/// be equal in either direction and not blocked by a split curve. For a three-curve
		/// neighbour, one of our top curves must equal its bottom curve, and one of its top curves,
		/// extended to an unbound line, must hit our left or right side.
		/// </summary>
		internal bool CanMergePartOnTop(ProfileInfo next)
		{
			// Reset first so a blocked result from an earlier check on this instance does not
			// carry over.
			_continueOnSecondRound = true;
			try
			{
				if (Profile.TopCurves.Count == 1 && next.Profile.BottomCurves.Count == 1)
				{
					if (CurveUtils.IsCurvesEqualAnyDirection(Profile.TopCurves[0], next.Profile.BottomCurves[0], 0.0001))
					{
						if (IsMergible(Profile.TopCurves[0]))
						{
							return true;
						}
						else
						{
							// The edges match but a split curve forbids the merge; this also
							// vetoes CanMergePartOnTopSecondRound for the same pair.
							_continueOnSecondRound = false;
						}
					}
				}
				else if (next.Profile.BottomCurves.Count == 1 && next.Profile.GetTotalCurveCount() == 3)
				{
					//fix for nonSquared profile
					if (Profile.TopCurves.Any(x => CurveUtils.IsCurvesEqualAnyDirection(x, next.Profile.BottomCurves[0],
						0.0001)))
					{
						foreach (Curve topCurve in next.Profile.TopCurves)
						{
							if (Profile.LeftSideCurves.Any(x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x,
								LineUtils.MakeLineUnbound(topCurve as Line))))
							{
								return true;
							}
							else if (Profile.RightSideCurves.Any(x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x,
								LineUtils.MakeLineUnbound(topCurve as Line))))
							{
								return true;
							}
						}
					}
				}
			}
			catch
			{
				// Any failure in the geometry helpers, such as a curve that is not a Line, counts
				// as not mergible.
				return false;
			}
			return false;
		}

		/// <summary>
		/// Relaxed top check: our top edge only has to lie fully on next's bottom edge and connect
		/// to it, so parts with different edge lengths can still merge.
		/// </summary>
		internal bool CanMergePartOnTopSecondRound(ProfileInfo next)
		{
			if (!IncludingPartsWithDifferentEdges)
			{
				return false;
			}
			if (!_continueOnSecondRound)
			{
				return false;
			}

			try
			{
				// Profiles with more than four curves are refused if a top curve spans the whole
				// LeftToRight extent, e.g. an extent of 2.5 and a top curve of length 2.5. The
				// comparison uses exact equality, without tolerance.
				if (Profile.AllCurves.Count > 4)
				{
					var profileLength =
						CurveUtils.GetAllPointsOfCurves(Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.LeftToRight);
					if (Profile.TopCurves.Any(x => x.Length == profileLength))
					{
						return false;
					}
				}
				if (next.Profile.AllCurves.Count > 4)
				{
					var profileLength =
						CurveUtils.GetAllPointsOfCurves(next.Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.LeftToRight);
					if (next.Profile.BottomCurves.Any(x => x.Length == profileLength))
					{
						return false;
					}
				}
				// Single-edge case: overlap plus connection, then IsMergible alone decides.
				if (Profile.TopCurves.Count == 1 && next.Profile.BottomCurves.Count == 1)
				{
					if (CurveUtils.IsOneCurveFullyOnAnother(Profile.TopCurves.First(), next.Profile.BottomCurves.First())
						&& LineUtils.IsLinesConnected(Profile.TopCurves.First() as Line, next.Profile.BottomCurves.First() as Line))
					{
						if (IsMergible(Profile.TopCurves[0]))
						{
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					// Several edges: curves pointing along BottomToTop are dropped first, so only
					// horizontal or slanted edges are paired.
					GetProfileTopAndBottomLines(Profile, out List<Curve> topLines, out List<Curve> bottomLines);
					GetProfileTopAndBottomLines(next.Profile, out List<Curve> nextTopLines, out List<Curve> nextBottomLines);
					foreach (Curve topLine in topLines)
					{
						foreach (Curve nextBottomLine in nextBottomLines)
						{
							// The first overlapping, connected pair decides the result through
							// IsMergible; later pairs are never examined.
							if (CurveUtils.IsOneCurveFullyOnAnother(topLine, nextBottomLine) && LineUtils.IsLinesConnected(topLine as Line, nextBottomLine as Line))
							{
								if (IsMergible(topLine))
								{
									return true;
								}
								else
								{
									return false;
								}
							}
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Mirror of CanMergePartOnTop with our bottom edge against next's top edge; in the
		/// three-curve case the right side is tested before the left, which does not change the
		/// result.
		/// </summary>
		internal bool CanMergePartOnBottom(ProfileInfo next)
		{
			// Reset for the same reason as in CanMergePartOnTop.
			_continueOnSecondRound = true;
			try
			{
				if (Profile.BottomCurves.Count == 1 && next.Profile.TopCurves.Count == 1)
				{
					if (CurveUtils.IsCurvesEqualAnyDirection(Profile.BottomCurves[0], next.Profile.TopCurves[0], 0.0001))
					{
						if (IsMergible(Profile.BottomCurves[0]))
						{
							return true;
						}
						else
						{
							_continueOnSecondRound = false;
						}
					}
				}
				else if (next.Profile.TopCurves.Count == 1 && next.Profile.GetTotalCurveCount() == 3)
				{
					//fix for nonSquared profile
					if (Profile.BottomCurves.Any(x => CurveUtils.IsCurvesEqualAnyDirection(x, next.Profile.TopCurves[0],
						0.0001)))
					{
						foreach (Curve bottomCurve in next.Profile.BottomCurves)
						{
							if (Profile.RightSideCurves.Any(x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x,
								LineUtils.MakeLineUnbound(bottomCurve as Line))))
							{
								return true;
							}
							else if(Profile.LeftSideCurves.Any(x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x,
								LineUtils.MakeLineUnbound(bottomCurve as Line))))
							{
								return true;
							}
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Mirror of CanMergePartOnTopSecondRound for our bottom edge against next's top edge.
		/// </summary>
		internal bool CanMergePartOnBottomSecondRound(ProfileInfo next)
		{
			if (!IncludingPartsWithDifferentEdges)
			{
				return false;
			}
			if (!_continueOnSecondRound)
			{
				return false;
			}
			try
			{
				if (Profile.AllCurves.Count > 4)
				{
					var profileLength =
						CurveUtils.GetAllPointsOfCurves(Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.LeftToRight);
					// Here a bottom curve spanning the full LeftToRight width blocks the merge.
					if (Profile.BottomCurves.Any(x => x.Length == profileLength))
					{
						return false;
					}
				}
				if (next.Profile.AllCurves.Count > 4)
				{
					var profileLength =
						CurveUtils.GetAllPointsOfCurves(next.Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.LeftToRight);
					if (next.Profile.TopCurves.Any(x => x.Length == profileLength))
					{
						return false;
					}
				}
				if (Profile.BottomCurves.Count == 1 && next.Profile.TopCurves.Count == 1)
				{
					if (CurveUtils.IsOneCurveFullyOnAnother(Profile.BottomCurves.First(), next.Profile.TopCurves.First())
						&& LineUtils.IsLinesConnected(Profile.BottomCurves.First() as Line, next.Profile.TopCurves.First() as Line))
					{
						if (IsMergible(Profile.BottomCurves[0]))
						{
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					GetProfileTopAndBottomLines(Profile, out List<Curve> topLines, out List<Curve> bottomLines);
					GetProfileTopAndBottomLines(next.Profile, out List<Curve> nextTopLines, out List<Curve> nextBottomLines);
					// As in the top case, only the first overlapping, connected bottom/top pair is
					// evaluated.
					foreach (Curve bottomLine in bottomLines)
					{
						foreach (Curve nextTopLine in nextTopLines)
						{
							if (CurveUtils.IsOneCurveFullyOnAnother(bottomLine, nextTopLine) && LineUtils.IsLinesConnected(bottomLine as Line, nextTopLine as Line))
							{
								if (IsMergible(bottomLine))
								{
									return true;
								}
								else
								{
									return false;
								}
							}
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// First-round right-side check: succeeds only when each profile has exactly one curve on
		/// the facing side and those curves are equal; there is no multi-curve fallback.
		/// </summary>
		internal bool CanMergePartOnSide(ProfileInfo next)
		{
			_continueOnSecondRound = true;
			try
			{
				if (Profile.RightSideCurves.Count == 1 && next.Profile.LeftSideCurves.Count == 1)
				{
					if (CurveUtils.IsCurvesEqualAnyDirection(Profile.RightSideCurves[0], next.Profile.LeftSideCurves[0], 0.0001))
					{
						if (IsMergible(Profile.RightSideCurves[0]))
						{
							return true;
						}
						else
						{
							_continueOnSecondRound = false;
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Relaxed right-side check. The facing sides must overlap, and the top or bottom edges
		/// must meet end to end. Both top and bottom pairs must also be parallel, so the two parts
		/// line up along the frame.
		/// </summary>
		internal bool CanMergePartOnSideSecondRound(ProfileInfo next)
		{
			if (!IncludingPartsWithDifferentEdges)
			{
				return false;
			}
			if (!_continueOnSecondRound)
			{
				return false;
			}
			try
			{
				// FirstOrDefault plus "as Line" gives null for an empty side or a non-line curve;
				// the null check below catches both.
				var profileSide = Profile.RightSideCurves.FirstOrDefault() as Line;
				var nextProfileSide = next.Profile.LeftSideCurves.FirstOrDefault() as Line;

				GetProfileMostTopAndBottomLines(Profile, out Curve profileTop, out Curve profileBottom);
				GetProfileMostTopAndBottomLines(next.Profile, out Curve nextProfileTop, out Curve nextProfileBottom);
				// A missing side or a missing outermost top or bottom line cancels the check,
				// rather than raising an exception.
				if (new List<Curve>() { profileSide, nextProfileSide, profileTop, profileBottom,
					nextProfileTop, nextProfileBottom }.Contains(null))
				{
					return false;
				}
				// The extent is measured along BottomToTop here, so a side curve covering the full
				// height of a many-curve profile blocks the merge.
				if (Profile.AllCurves.Count > 4)
				{
					var solidWidth =
						CurveUtils.GetAllPointsOfCurves(Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.BottomToTop);
					if (Profile.RightSideCurves.Any(x => x.Length == solidWidth))
					{
						return false;
					}
				}
				if (next.Profile.AllCurves.Count > 4)
				{
					var profileWidth =
						CurveUtils.GetAllPointsOfCurves(next.Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.BottomToTop);
					if (next.Profile.LeftSideCurves.Any(x => x.Length == profileWidth))
					{
						return false;
					}
				}
				// One side must contain both end points of the other. Either direction is
				// accepted, so a short side sitting within a longer one passes.
				if (!LineUtils.IsAllPointsInLine(profileSide, LineUtils.GetPointsOfLine(nextProfileSide))
					&& !LineUtils.IsAllPointsInLine(nextProfileSide, LineUtils.GetPointsOfLine(profileSide)))
				{
					return false;
				}
				// At least one of the outer top or bottom pairs has to share an end point, so the
				// profiles touch at a corner.
				if (!LineUtils.IsLinesConnectedByEndPoints(profileTop as Line, nextProfileTop as Line)
					&& !LineUtils.IsLinesConnectedByEndPoints(profileBottom as Line, nextProfileBottom as Line))
				{
					return false;
				}
				// Unlike the connection test, both the top pair and the bottom pair must be
				// parallel.
				if (!LineUtils.IsLinesParallel(profileTop as Line, nextProfileTop as Line)
					|| !LineUtils.IsLinesParallel(profileBottom as Line, nextProfileBottom as Line))
				{
					return false;
				}
				if (!IsMergible(profileSide))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			// Reached only when every rejection test above was passed.
			return true;
		}

		/// <summary>
		/// Mirror of CanMergePartOnSide with our left side against next's right side.
		/// </summary>
		internal bool CanMergePartOnLeftSide(ProfileInfo next)
		{
			_continueOnSecondRound = true;
			try
			{
				if (Profile.LeftSideCurves.Count == 1 && next.Profile.RightSideCurves.Count == 1)
				{
					if (CurveUtils.IsCurvesEqualAnyDirection(Profile.LeftSideCurves[0], next.Profile.RightSideCurves[0], 0.0001))
					{
						if (IsMergible(Profile.LeftSideCurves[0]))
						{
							return true;
						}
						else
						{
							_continueOnSecondRound = false;
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Mirror of CanMergePartOnSideSecondRound for our left side against next's right side; the
		/// tests run in the same order.
		/// </summary>
		internal bool CanMergePartOnLeftSideSecondRound(ProfileInfo next)
		{
			if (!IncludingPartsWithDifferentEdges)
			{
				return false;
			}
			if (!_continueOnSecondRound)
			{
				return false;
			}
			try
			{
				var profileSide = Profile.LeftSideCurves.FirstOrDefault() as Line;
				var nextProfileSide = next.Profile.RightSideCurves.FirstOrDefault() as Line;

				GetProfileMostTopAndBottomLines(Profile, out Curve profileTop, out Curve profileBottom);
				GetProfileMostTopAndBottomLines(next.Profile, out Curve nextProfileTop, out Curve nextProfileBottom);
				if (new List<Curve>() { profileSide, nextProfileSide, profileTop, profileBottom, nextProfileTop, nextProfileBottom }.Contains(null))
				{
					return false;
				}
				if (Profile.AllCurves.Count > 4)
				{
					var solidWidth =
						CurveUtils.GetAllPointsOfCurves(Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.BottomToTop);
					if (Profile.LeftSideCurves.Any(x => x.Length == solidWidth))
					{
						return false;
					}
				}
				if (next.Profile.AllCurves.Count > 4)
				{
					var profileWidth =
						CurveUtils.GetAllPointsOfCurves(next.Profile.AllCurves)
						.GetDimensionInVector(_frameVectors.BottomToTop);
					if (next.Profile.RightSideCurves.Any(x => x.Length == profileWidth))
					{
						return false;
					}
				}
				if (!LineUtils.IsAllPointsInLine(profileSide, LineUtils.GetPointsOfLine(nextProfileSide))
					&& !LineUtils.IsAllPointsInLine(nextProfileSide, LineUtils.GetPointsOfLine(profileSide)))
				{
					return false;
				}
				if (!LineUtils.IsLinesConnectedByEndPoints(profileTop as Line, nextProfileTop as Line)
					&& !LineUtils.IsLinesConnectedByEndPoints(profileBottom as Line, nextProfileBottom as Line))
				{
					return false;
				}
				if (!LineUtils.IsLinesParallel(profileTop as Line, nextProfileTop as Line)
					|| !LineUtils.IsLinesParallel(profileBottom as Line, nextProfileBottom as Line))
				{
					return false;
				}
				if (!IsMergible(profileSide))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
	
		/// <summary>
		/// Splits out the top and bottom curves that are not parallel to BottomToTop, leaving only
		/// horizontal or slanted edges for pairing in the second-round top and bottom checks.
		/// </summary>
		private void GetProfileTopAndBottomLines(ProfileCurveModel profile, out List<Curve> topLines, out List<Curve> bottomLines)
		{
			topLines = new List<Curve>();
			bottomLines = new List<Curve>();
			List<XYZ> topPoints = new List<XYZ>();
			List<Curve> topCurves = new List<Curve>();
			topCurves.AddRange(profile.TopCurves);
			topPoints = CurveUtils.GetEndPoints(topCurves);
			foreach (Curve topCurve in profile.TopCurves)
			{
				if (!VectorUtils.IsVectorsEqual(VectorUtils.GetVectorOfCurveByToPositiveDirection(topCurve), _frameVectors.BottomToTop))
				{
					topLines.Add(topCurve);
				}
			}
			foreach (Curve bottomCurve in profile.BottomCurves)
			{
				if (!VectorUtils.IsVectorsEqual(VectorUtils.GetVectorOfCurveByToPositiveDirection(bottomCurve), _frameVectors.BottomToTop))
				{
					bottomLines.Add(bottomCurve);
				}
			}
		}

		/// <summary>
		/// Finds one representative top and bottom line. A single curve is taken directly.
		/// Otherwise the end points of all top and bottom curves are sorted along BottomToTop. The
		/// top line is the first top curve touching the highest point and not running along that
		/// direction, and the bottom line uses the lowest point in the same way. Either output
		/// stays null if nothing qualifies.
		/// </summary>
		private void GetProfileMostTopAndBottomLines(ProfileCurveModel profile, out Curve mostTopLine, out Curve mostBottomLine)
		{
			mostTopLine = null;
			mostBottomLine = null;
			if (profile.TopCurves.Count() == 1)
			{
				mostTopLine = profile.TopCurves.First();
			}
			if (profile.BottomCurves.Count() == 1)
			{
				mostBottomLine = profile.BottomCurves.First();
			}
			if (mostTopLine != null && mostBottomLine != null)
			{
				return;
			}
			List<XYZ> profilePoints = new List<XYZ>();
			List<Curve> allProfileCurves = new List<Curve>();
			allProfileCurves.AddRange(profile.TopCurves);
			allProfileCurves.AddRange(profile.BottomCurves);
			profilePoints = CurveUtils.GetEndPoints(allProfileCurves);
			List<XYZ> sortedPoints = PointUtils.SortPointsInDirection(profilePoints, _frameVectors.BottomToTop);
			// Reference line along BottomToTop, used only to reject vertical curves through the
			// extreme points.
			Line brandLine = LineUtils.NewLine(sortedPoints.First(), _frameVectors.BottomToTop, true);
			if (mostTopLine == null)
			{
				XYZ topPoint = sortedPoints.Last();
				foreach (Curve profileTopCurve in profile.TopCurves)
				{
					if (LineUtils.GetPointsOfLine(profileTopCurve as Line).Any(x => PointUtils.IsTwoPointsEqual(x, topPoint)))
					{
						if (!LineUtils.IsLinesParallel(profileTopCurve as Line, brandLine))
						{
							mostTopLine = profileTopCurve;
							break;
						}
					}
				}
			}
			if (mostBottomLine == null)
			{
				XYZ bottomPoint = sortedPoints.First();
				foreach (Curve profileBottomCurve in profile.BottomCurves)
				{
					if (LineUtils.GetPointsOfLine(profileBottomCurve as Line).Any(x => PointUtils.IsTwoPointsEqual(x, bottomPoint)))
					{
						if (!LineUtils.IsLinesParallel(profileBottomCurve as Line, brandLine))
						{
							mostBottomLine = profileBottomCurve;
							break;
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Projects the candidate edge onto the plane of the first split curve, using the frame
		/// normal. It is blocked when any split curve lies fully on it according to the helper. An
		/// empty list allows every merge.
		/// </summary>
		private bool IsMergible(Curve curveToCheck)
		{
			if (!NonMergibleSplitCurves.Any())
			{
				return true;
			}
			Plane splitCurvePlane = PlaneUtils.GetCurvePlane(NonMergibleSplitCurves[0], _frameVectors.Normal);
			curveToCheck = ProjectionUtils.CurveProjectionOnPlane(curveToCheck, splitCurvePlane);

			if (NonMergibleSplitCurves.Any(x => CurveUtils.IsOneCurveFullyOnAnother(x, curveToCheck)))
			{
				return false;
			}
			return true;
		}
	}
}
