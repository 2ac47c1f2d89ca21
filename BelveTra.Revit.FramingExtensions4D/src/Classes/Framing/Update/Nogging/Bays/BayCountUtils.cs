/*
 * Works out which ends of a wall frame an L-type nogging bay position applies to, and whether a
 * single frame end qualifies for it. Each L-type position is matched against the join type of the
 * frame's left and right end segments, each with its own test. LCorner and LButt use a broad L or
 * free-L predicate, and the corner variants use an exact join type. Both public methods pair
 * positions with join tests in the same way, so a change to one needs the same change in the
 * other.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays
{
	public static class BayCountUtils
	{
		public static BaysPossitionType GetLBayPosition(TotalFrame frame, BaysPossitionType bayPosition)
		{
			var endSegmentStart = frame.GetLeftEndFrameSegment();
			var endSegmentEnd = frame.GetRightEndFrameSegment();
			// Positions other than the six L kinds fall through and are returned unchanged.
			switch (bayPosition)
			{
				case BaysPossitionType.LCorner:
					{
						// A missing end segment counts as not matching. The null-conditional
						// comparisons below give the same result, because null never equals a join
						// type.
						bool isStartL = endSegmentStart != null && WallJoinTypeUtils.IsLJoin(endSegmentStart.JoinType);
						bool isEndL = endSegmentEnd != null && WallJoinTypeUtils.IsLJoin(endSegmentEnd.JoinType);
						bayPosition = GetLBayPosition(bayPosition, isStartL, isEndL);
					}
					break;
				case BaysPossitionType.LOuterCorner:
					{
						var isStartL = endSegmentStart?.JoinType == WallJoinType.L;
						var isEndL = endSegmentEnd?.JoinType == WallJoinType.L;
						bayPosition = GetLBayPosition(bayPosition, isStartL, isEndL);
					}
					break;
				case BaysPossitionType.LInnerCorner:
					{
						var isStartL = endSegmentStart?.JoinType == WallJoinType.LI;
						var isEndL = endSegmentEnd?.JoinType == WallJoinType.LI;
						bayPosition = GetLBayPosition(bayPosition, isStartL, isEndL);
					}
					break;
				case BaysPossitionType.LButt:
					{
						bool isStartL = endSegmentStart != null && WallJoinTypeUtils.IsFreeLJoin(endSegmentStart.JoinType);
						bool isEndL = endSegmentEnd != null && WallJoinTypeUtils.IsFreeLJoin(endSegmentEnd.JoinType);
						bayPosition = GetLBayPosition(bayPosition, isStartL, isEndL);
					}
					break;
				case BaysPossitionType.LButtInnerCorner:
					{
						var isStartL = endSegmentStart?.JoinType == WallJoinType.FLI;
						var isEndL = endSegmentEnd?.JoinType == WallJoinType.FLI;
						bayPosition = GetLBayPosition(bayPosition, isStartL, isEndL);
						}
					break;
				case BaysPossitionType.LButtOuterCorner:
					{
						var isStartL = endSegmentStart?.JoinType == WallJoinType.FLE;
						var isEndL = endSegmentEnd?.JoinType == WallJoinType.FLE;
						bayPosition = GetLBayPosition(bayPosition, isStartL, isEndL);
					}

					break;
			}

			return bayPosition;
		}

		/// <summary>
		/// A match at both ends gives BothSides, and a match at one end gives StartSide or EndSide.
		/// No match keeps the L position passed in, so for example LInnerCorner with an LI join
		/// only on the right end gives EndSide.
		/// </summary>
		private static BaysPossitionType GetLBayPosition(BaysPossitionType bayPosition, bool isStartL, bool isEndL)
		{
			if (isStartL && isEndL)
			{
				bayPosition = BaysPossitionType.BothSides;
			}
			else if (isStartL)
			{
				bayPosition = BaysPossitionType.StartSide;
			}
			else if (isEndL)
			{
				bayPosition = BaysPossitionType.EndSide;
			}

			return bayPosition;
		}

		public static bool IsWallEndSetAsPlaceNoggingsInsideJoin(EndFrameSegment frameEndSegment, BaysPossitionType bayPosition)
		{
			// A null segment, or a position not accepted by IsLConnection, yields false.
			if (BaysPositionTypeExtensions.IsLConnection(bayPosition) && frameEndSegment != null)
			{
				if (WallJoinTypeUtils.IsLJoin(frameEndSegment.JoinType) && bayPosition == BaysPossitionType.LCorner ||
					WallJoinTypeUtils.IsFreeLJoin(frameEndSegment.JoinType) && bayPosition == BaysPossitionType.LButt ||
					(bayPosition == BaysPossitionType.LOuterCorner && frameEndSegment.JoinType == WallJoinType.L ||
					bayPosition == BaysPossitionType.LInnerCorner && frameEndSegment.JoinType == WallJoinType.LI ||
					bayPosition == BaysPossitionType.LButtInnerCorner && frameEndSegment.JoinType == WallJoinType.FLI ||
					(bayPosition == BaysPossitionType.LButtOuterCorner && frameEndSegment.JoinType == WallJoinType.FLE)))
				{
					return true;
				}
			}

			return false;
		}
	}
}
